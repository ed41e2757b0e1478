using System;

namespace Evmeto.Cherwell.Library.Data
{
    /// <summary>
    /// Metadata about a Business Object field in the Cherwell server
    /// </summary>
    public interface IBusinessObjectFieldDefinition
    {
        /// <summary>
        /// True if the field is automatically filled by the server
        /// </summary>
        bool? AutoFill { get; }

        /// <summary>
        /// True if the field is calculated rather than an attribute
        /// </summary>
        bool? Calculated { get; }

        /// <summary>
        /// The actual name of the field, which may differ from its <see cref="DisplayName"/>
        /// </summary>
        string Name { get; }

        /// <summary>
        /// The name of the field as presented in the UI
        /// </summary>
        string DisplayName { get; }

        /// <summary>
        /// True if data must be provided for this field
        /// </summary>
        bool? Required { get; }

        /// <summary>
        /// The GUID of the field
        /// </summary>
        string FieldId { get; }

        /// <summary>
        /// The type of the field, see <see cref="CherwellFieldType"/>
        /// </summary>
        string Type { get; }

        /// <summary>
        /// A description of the field
        /// </summary>
        string Description { get; }

        /// <summary>
        /// True if the field can be searched with the full text search engine
        /// </summary>
        bool? IsFullTextSearchable { get; }

        /// <summary>
        /// True if the field has a date component
        /// </summary>
        bool? HasDate { get; }

        /// <summary>
        /// True if the field has a time component
        /// </summary>
        bool? HasTime { get; }

        /// <summary>
        /// Get the CLR data type that the value of values of this type are associated with
        /// </summary>
        /// <returns>The type of the values of this field</returns>
        Type GetClrType();
    }
}
