/*
 * Uploads a byte array as a file attachment to one Cherwell record and writes the new attachment's
 * ID to the pipeline. On each ProcessRecord call, one per piped record ID, the code checks the
 * license and builds a new client from the connection properties. It then puts the parameters into
 * one upload request and sends it.
 */
using System.Management.Automation;
using Evmeto.IntegrationModule.Common.Extensions;
using Evmeto.Cherwell.Library.Domain;
using Evmeto.Cherwell.Library.Data;

namespace Evmeto.Cherwell.Commands
{
    [Cmdlet(VerbsCommon.Add, "CherwellAttachmentContent")]
    [OutputType(typeof(string))]
    public class AddAttachmentContentCommand : CherwellCommand
    {
        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true)]
        [ValidateNotNullOrEmpty]
        public string RecordType { get; set; }

        [Parameter(Mandatory = true, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true)]
        [ValidateNotNullOrEmpty]
        [Alias("RecID")]
        public string RecordId { get; set; }

        /// <summary>
        /// Null is rejected but an empty array passes, so a zero-length file can be uploaded.
        /// </summary>
        [Parameter(Mandatory = true)]
        [ValidateNotNull]
        [AllowEmptyCollection]
        public byte[] Content { get; set; }

        [Parameter(Mandatory = true)]
        [ValidateNotNullOrEmpty]
        public string Filename { get; set; }

        /// <summary>
        /// When omitted, DisplayText stays null and is passed into the request as null.
        /// </summary>
        [Parameter(Mandatory = false)]
        [ValidateNotNullOrEmpty]
        public string DisplayText { get; set; }

        protected override void ProcessRecord()
        {
            ValidateLicense();

            var client = new CherwellClient(GetConnectionProperties());
            var data = new UploadAttachmentData
            {
                ObjectName = RecordType,
                RecordId = RecordId,
                Content = Content,
                Filename = Filename,
                DisplayText = DisplayText
            };

            IBusinessObjectAttachment result = client.UploadAttachmentContent(data);
            WriteObject(result.AttachmentId);
        }
    }
}
