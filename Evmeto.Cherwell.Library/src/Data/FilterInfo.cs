/*
 * Describes one search filter as a field id, an operator and a value, and converts to the
 * generated filter contract either explicitly or through an implicit conversion, so it can be
 * passed wherever that contract is expected.
 */
using IO.Swagger.Model;
using System;

namespace Evmeto.Cherwell.Library.Data
{
    public class FilterInfo
    {
        public enum Operator
        {
            Eq,
            Gt,
            Lt,
            Contains,
            StartsWith
        }

        private readonly string _fieldId;
        private readonly Operator _op;
        private readonly string _value;

        public FilterInfo(string fieldId, Operator op, string value)
        {
            if (string.IsNullOrEmpty(fieldId))
            {
                throw new ArgumentNullException(nameof(fieldId));
            }

            _fieldId = fieldId;
            _op = op;
            _value = value;
        }

        /// <summary>
        /// A null FilterInfo makes this conversion throw NullReferenceException, because it calls a
        /// method on the argument.
        /// </summary>
        public static implicit operator TrebuchetWebApiDataContractsSearchesFilterInfo(FilterInfo filterInfo)
        {
            return filterInfo.ToCherwellFilterInfo();
        }

        public TrebuchetWebApiDataContractsSearchesFilterInfo ToCherwellFilterInfo()
        {
            // The operator travels as its enum name lower-cased, so Operator.StartsWith becomes
            // "startswith"; the value passes unchanged and may be null.
            return new TrebuchetWebApiDataContractsSearchesFilterInfo( _fieldId, _op.ToString().ToLower(), _value);
        }
    }
}
