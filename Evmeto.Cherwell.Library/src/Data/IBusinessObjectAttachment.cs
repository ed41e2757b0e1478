namespace Evmeto.Cherwell.Library.Data
{
    /// <summary>
    /// Metadata about an attachment on a Cherwell record.
    /// </summary>
    public interface IBusinessObjectAttachment
    {
        /// <summary>
        /// Gets an identifier for the attachment
        /// </summary>
        string AttachmentId { get; }

        /// <summary>
        /// Gets an identifier for the attachment file
        /// </summary>
        string AttachmentFileId { get; }

        /// <summary>
        /// Gets the text that will be displayed
        /// </summary>
        string DisplayText { get; }

        /// <summary>
        /// Gets the name of the file
        /// </summary>
        string FileName { get; }

        /// <summary>
        /// Gets the file extension
        /// </summary>
        string FileType { get; }
    }
}
