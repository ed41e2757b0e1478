using System;
using System.Globalization;
using System.Linq;
using IO.Swagger.Model;

namespace Evmeto.Cherwell.Library.Data
{
    /// <summary>
    /// Field of a record returned by the Cherwell server
    /// </summary>
    public class BusinessObjectRecordField : IBusinessObjectRecordField
    {
        /// <summary>
        /// Wrapped Cherwell API Field object
        /// </summary>
        private readonly TrebuchetWebApiDataContractsBusinessObjectFieldTemplateItem _field;

        /// <inheritdoc />
        public BusinessObjectRecordField(TrebuchetWebApiDataContractsBusinessObjectFieldTemplateItem field)
        {
            _field = field ?? throw new ArgumentNullException(nameof(field));
        }

        /// <inheritdoc />
        public string Name
        {
            get { return _field.Name; }
        }

        /// <inheritdoc />
        public string DisplayName
        {
            get { return _field.DisplayName; }
        }

        /// <inheritdoc />
        public object GetValue(IBusinessObjectFieldDefinition fieldDef)
        {
            if (fieldDef == null)
            {
                throw new ArgumentNullException(nameof(fieldDef));
            }

            // The definition passed in, not the field itself, decides the conversion. The type
            // string must match a CherwellFieldType constant exactly, including case; Text and any
            // unknown type return the raw string.
            switch (fieldDef.Type)
            {
                case CherwellFieldType.Number:
                    return GetDoubleValue(_field.Value);
                case CherwellFieldType.DateTime:
                    return GetDateTimeValue(_field.Value);
                case CherwellFieldType.Logical:
                    return GetBoolValue(_field.Value);
                default:
                    return _field.Value;
            }
        }

        /// <inheritdoc />
        public string GetValueRaw()
        {
            return _field.Value;
        }

        /// <summary>
        /// Try convert a string from the Cherwell server to a nullable bool
        /// </summary>
        private static bool? GetBoolValue(string strValue)
        {
            // Empty or unparsable text gives null instead of throwing, so callers must handle a
            // missing value.
            return !string.IsNullOrEmpty(strValue) && bool.TryParse(strValue, out bool outvalue)
                ? outvalue
                : (bool?)null;
        }

        /// <summary>
        /// Try convert a string from the Cherwell server to a nullable datetime
        /// </summary>
        private static DateTime? GetDateTimeValue(string strValue)
        {
            // Parsing uses the invariant culture, as values are written, so the same server text
            // gives the same date on every machine.
            return !string.IsNullOrEmpty(strValue) && DateTime.TryParse(strValue, CultureInfo.InvariantCulture, DateTimeStyles.None, out var outvalue)
                ? outvalue
                : (DateTime?)null;
        }

        /// <summary>
        /// Try convert a string from the Cherwell server to a nullable double
        /// </summary>
        private static double? GetDoubleValue(string strValue)
        {
            // The invariant culture sets the separators, so "1.5" is one and a half on every machine.
            return !string.IsNullOrEmpty(strValue) && double.TryParse(strValue, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var outvalue)
                ? outvalue
                : (double?)null;
        }
    }
}
