/*
 * Wraps a Cherwell business object read response so callers can read its ids and look up fields by
 * name. Each lookup searches the response's field list, wraps the match in a
 * BusinessObjectRecordField and passes value conversion to it, either typed by a field definition
 * or as the raw server string. A missing or empty name raises ArgumentException rather than
 * returning null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IO.Swagger.Model;

namespace Evmeto.Cherwell.Library.Data
{
    /// <summary>
    /// Result of a Business Object query, containing a set of Fields
    /// </summary>
    public class BusinessObjectRecord : IBusinessObjectRecord
    {
        /// <summary>
        /// Wrapped Cherwell API Business Object read response
        /// </summary>
        private readonly TrebuchetWebApiDataContractsBusinessObjectReadResponse _response;

        /// <inheritdoc />
        public BusinessObjectRecord(TrebuchetWebApiDataContractsBusinessObjectReadResponse response)
        {
            _response = response ?? throw new ArgumentNullException(nameof(response));
        }

        /// <inheritdoc />
        public string RecordId
        {
            get { return _response.BusObRecId; }
        }

        /// <inheritdoc />
        public string PublicId
        {
            get { return _response.BusObPublicId; }
        }

        /// <inheritdoc />
        public string BusinessObjectId
        {
            get { return _response.BusObId; }
        }

        /// <inheritdoc />
        public object GetFieldValue(string name, IBusinessObjectFieldDefinition fieldDef)
        {
            // The field lookup runs first, so an unknown name throws before fieldDef is checked
            // for null.
            return GetField(name).GetValue(fieldDef);
        }

        /// <inheritdoc />
        public string GetFieldValueRaw(string name)
        {
            return GetField(name).GetValueRaw();
        }

        /// <inheritdoc />
        public IBusinessObjectRecordField GetField(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException(nameof(name));
            }

            // The comparison is ordinal and case-sensitive, and when a name matches the
            // DisplayName or Name of several fields, the first in response order wins.
            var field = _response.Fields.FirstOrDefault(f => f.DisplayName == name || f.Name == name);

            if (field == null)
            {
                throw new ArgumentException("Response does not contain field " + name);
            }

            return new BusinessObjectRecordField(field);
        }

        /// <inheritdoc />
        public IEnumerable<IBusinessObjectRecordField> GetFields()
        {
            // Select is deferred, so each enumeration builds new wrappers over the response's
            // current field list.
            return _response.Fields.Select(f => new BusinessObjectRecordField(f));
        }
    }
}
