using System.Collections.Generic;

namespace Evmeto.Cherwell.Library.Data
{
    /// <summary>
    /// A row from a Cherwell Business Object
    /// </summary>
    public interface IBusinessObjectRecord
    {
        /// <summary>
        /// Gets the identifier of this record.
        /// </summary>
        string RecordId { get; }

        /// <summary>
        /// Gets the user-friendly string identifier of this record.
        /// </summary>
        string PublicId { get; }

        /// <summary>
        /// Gets the identifier of the Business Object to which this record belongs.
        /// </summary>
        string BusinessObjectId { get; }

        /// <summary>
        /// Gets the strongly-typed value of the field specified. Where a field has
        /// been deleted from the server, or the authorised user does not have read
        /// permissions, the field will be missing and an ArgumentException will be
        /// thrown.
        /// </summary>
        /// <param name="name">
        /// The field to search for. <c>name</c> can be either <see cref="IBusinessObjectRecordField.Name"/>
        /// or <see cref="IBusinessObjectRecordField.DisplayName"/>
        /// </param>
        /// <param name="fieldDef">
        /// The field definition that this field was taken from, for example from <see cref="Domain.ICherwellClient.GetFieldDefinitionItems(string)"/>
        /// </param>
        /// <returns>
        /// The strongly-typed value of the field data returned from the Cherwell server
        /// </returns>
        object GetFieldValue(string name, IBusinessObjectFieldDefinition fieldDef);

        /// <summary>
        /// Gets the string representation of the value of the field specified. Where a field has
        /// been deleted from the server, or the authorised user does not have read
        /// permissions, the field will be missing and an ArgumentException will be
        /// thrown.
        /// </summary>
        /// <param name="name">
        /// The field to search for. <c>name</c> can be either <see cref="IBusinessObjectRecordField.Name"/>
        /// or <see cref="IBusinessObjectRecordField.DisplayName"/>
        /// </param>
        /// <returns>The exact string data returned from the Cherwell server</returns>
        string GetFieldValueRaw(string name);

        /// <summary>
        /// Get the field with the specified Name or Display Name
        /// </summary>
        /// <param name="name">
        /// The name of the field to find. This record must contain this field
        /// for the call to succeed.
        /// </param>
        IBusinessObjectRecordField GetField(string name);

        /// <summary>
        /// Get the fields in this record
        /// </summary>
        IEnumerable<IBusinessObjectRecordField> GetFields();
    }
}
