namespace Evmeto.Cherwell.Library.Data
{
    /// <summary>
    /// Constants specifying the possible data types in the Cherwell server
    /// </summary>
    public static class CherwellFieldType
    {
        /// <summary>
        /// GetValue compares these exactly and case-sensitively against the server's type strings.
        /// </summary>
        public const string Text = "Text";
        public const string Logical = "Logical";
        public const string Number = "Number";
        public const string DateTime = "DateTime";
    }
}
