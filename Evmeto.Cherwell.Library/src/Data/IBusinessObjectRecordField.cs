namespace Evmeto.Cherwell.Library.Data
{
    /// <summary>
    /// A field from a <see cref="IBusinessObjectRecord"/>
    /// </summary>
    public interface IBusinessObjectRecordField
    {
        /// <summary>
        /// Gets the internal name of this field in the Cherwell server
        /// </summary>
        /// <remarks>
        /// <para><strong>Do not</strong> compare this value as the Field Name is rarely
        /// what is shown in the UI. Consider using <see cref="DisplayName"/> instead.</para>
        /// </remarks>
        string Name { get; }

        /// <summary>
        /// Gets the name of this field as presented in the UI of the Cherwell server
        /// </summary>
        string DisplayName { get; }

        /// <summary>
        /// Gets the value of this field with strongly-typed interpretation
        /// </summary>
        /// <returns>
        /// The value of the field. When passed to a PowerShell cmdlet that has
        /// declared the output type correctly, PowerShell will coerce this object
        /// to its correct type so will appear as <see cref="double"/>, <see cref="System.DateTime"/>,
        /// <see cref="bool"/> or <see cref="string"/> depending on the type of the
        /// field.
        /// </returns>
        object GetValue(IBusinessObjectFieldDefinition fieldDef);

        /// <summary>
        /// Get the string information returned by the Cherwell server
        /// </summary>
        string GetValueRaw();
    }
}
