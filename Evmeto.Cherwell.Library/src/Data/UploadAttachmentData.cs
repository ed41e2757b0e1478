/*
 * Holds the settable inputs for one attachment upload: the target object and record, the file
 * bytes and name, and the display text.
 */
namespace Evmeto.Cherwell.Library.Data
{
    public class UploadAttachmentData
    {
        public UploadAttachmentData()
        {
            // Display text starts empty rather than null; the other properties start null.
            DisplayText = string.Empty;
        }

        public string ObjectName { get; set; }

        public string RecordId { get; set; }

        public byte[] Content { get; set; }

        public string Filename { get; set; }

        public string DisplayText { get; set; }
    }
}
