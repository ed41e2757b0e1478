using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Management.Automation;
using Evmeto.Cherwell.Domain.ModuleConfig;
using Evmeto.Cherwell.Library.Data;
using Evmeto.Cherwell.Library.Domain;

namespace Evmeto.Cherwell.Domain
{
    /// <summary>
    /// Turns the values that a user passes for a record type into the field texts that Cherwell
    /// takes, keyed by field name.
    /// </summary>
    public class CherwellRuntimeMapper
    {
        private readonly BusinessObject _businessObject;
        private readonly ICherwellClient _client;

        public CherwellRuntimeMapper(BusinessObject businessObject, ICherwellClient client)
        {
            _businessObject = businessObject ?? throw new ArgumentNullException(nameof(businessObject));
            _client = client ?? throw new ArgumentNullException(nameof(client));
        }

        /// <summary>
        /// Each key must be a field name of the record type; values of DateTime fields are written
        /// in the date format of the target version, all others as FormatCherwellValue writes them.
        /// </summary>
        public IDictionary<string, string> Convert(Hashtable values)
        {
            var fieldDefinitions = _client.GetFieldDefinitionItems(_businessObject.Name).ToList();
            var result = new Dictionary<string, string>();

            foreach (DictionaryEntry entry in values)
            {
                var fieldDef = BusinessObjectFieldDefinition.GetFieldDefinition(fieldDefinitions, entry.Key.ToString());
                var value = entry.Value is PSObject psObject ? psObject.BaseObject : entry.Value;

                if (value != null && fieldDef.GetClrType() == typeof(DateTime))
                {
                    var date = LanguagePrimitives.ConvertTo<DateTime>(value);
                    result[fieldDef.Name] = date.ToString(GetDateTimeFormat(_client.Connection.TargetVersion), CultureInfo.InvariantCulture);
                }
                else
                {
                    result[fieldDef.Name] = FormatCherwellValue(value);
                }
            }

            return result;
        }

        /// <summary>
        /// 9.x (null, "9", "9.x") takes Constants.Formats.CherwellDateTime; later versions take
        /// Constants.Formats.MicrosoftDateTime.
        /// </summary>
        private static string GetDateTimeFormat(string targetVersion)
        {
            return string.IsNullOrEmpty(targetVersion) || targetVersion == "9" || targetVersion.StartsWith("9.")
                ? Constants.Formats.CherwellDateTime
                : Constants.Formats.MicrosoftDateTime;
        }

        /// <summary>
        /// Writes a value as Cherwell text: null as empty, dates in ISO 8601, numbers in the invariant
        /// culture, anything else as its text.
        /// </summary>
        public static string FormatCherwellValue(object value)
        {
            value = value is PSObject psObject ? psObject.BaseObject : value;

            switch (value)
            {
                case null:
                    return string.Empty;
                case DateTime date:
                    return date.ToString(Constants.Formats.MicrosoftDateTime, CultureInfo.InvariantCulture);
                case IFormattable formattable:
                    return formattable.ToString(null, CultureInfo.InvariantCulture);
                default:
                    return value.ToString();
            }
        }
    }
}
