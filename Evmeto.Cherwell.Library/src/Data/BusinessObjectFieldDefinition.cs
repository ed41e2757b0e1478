/*
 * Wraps a field-definition contract behind IBusinessObjectFieldDefinition and passes its metadata
 * through unchanged. It adds two helpers: GetClrType maps the contract's type name to a .NET type,
 * and the static GetFieldDefinition picks one definition out of a list by exact name. The flags
 * stay nullable, so a flag the contract leaves out stays null rather than becoming false.
 */
using IO.Swagger.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Evmeto.Cherwell.Library.Data
{
    public class BusinessObjectFieldDefinition : IBusinessObjectFieldDefinition
    {
        private readonly TrebuchetWebApiDataContractsBusinessObjectFieldDefinition _fieldDefinition;

        public BusinessObjectFieldDefinition(TrebuchetWebApiDataContractsBusinessObjectFieldDefinition fieldDefinition)
        {
            if (fieldDefinition == null)
            {
                throw new ArgumentNullException(nameof(fieldDefinition));
            }

            _fieldDefinition = fieldDefinition;
        }

        public bool? AutoFill => _fieldDefinition.AutoFill;

        public bool? Calculated => _fieldDefinition.Calculated;

        public string Name => _fieldDefinition.Name;

        public string DisplayName => _fieldDefinition.DisplayName;

        public bool? Required => _fieldDefinition.Required;

        public string FieldId => _fieldDefinition.FieldId;

        public string Type => _fieldDefinition.Type;

        public string Description => _fieldDefinition.Description;

        public bool? IsFullTextSearchable => _fieldDefinition.IsFullTextSearchable;

        public bool? HasDate => _fieldDefinition.HasDate;

        public bool? HasTime => _fieldDefinition.HasTime;

        /// <summary>
        /// Matching is exact and case-sensitive: "Number" becomes double and "Logical" becomes
        /// bool, while a null type, another spelling such as "text" and any unlisted type name all
        /// fall back to string.
        /// </summary>
        public Type GetClrType()
        {
            switch (_fieldDefinition.Type)
            {
                case "Text":
                    return typeof(string);
                
                case "Number":
                    return typeof(double);

                case "DateTime":
                    return typeof(DateTime);

                case "Logical":
                    return typeof(bool);
                
                default:
                    return typeof(string);
            }
        }

        public static IBusinessObjectFieldDefinition GetFieldDefinition(IEnumerable<IBusinessObjectFieldDefinition> fieldDefinitions, string fieldName)
        {
            if (fieldDefinitions == null)
            {
                throw new ArgumentNullException(nameof(fieldDefinitions));
            }

            // An empty name is rejected with ArgumentNullException as well, not ArgumentException.
            if (string.IsNullOrEmpty(fieldName))
            {
                throw new ArgumentNullException(nameof(fieldName));
            }

            // String equality here is ordinal and case-sensitive, and when several definitions
            // share the name the first in enumeration order wins; no match throws instead of
            // returning null.
            var fieldDefinition = fieldDefinitions.FirstOrDefault(f => f.Name == fieldName);
            if (fieldDefinition == null)
            {
                throw new ArgumentException("Cannot locate field with name " + fieldName);
            }

            return fieldDefinition;
        }
    }
}
