extern alias library;
using System.Management.Automation;
using library.Evmeto.Cherwell.Library.Domain;
using Evmeto.IntegrationModule.Common.Extensions;

#region remarks

/// <param name="RecordType">
///     Name of the record type. Can be in either the Cherwell internal name, or user-friendly display name.
/// </param>
/// <param name="RecordId">
///     Unique identifier (RecID) of Cherwell record.
/// </param>
/// <param name="AttachmentId">
///     Attachment ID of the attached object which contains the content.
/// </param>
/// <inputs>
///     <input type="type">System.String</input> The attachment ID of the attached object which contains the content.
/// </inputs>
/// <outputs>
///      <output type="type">System.String</output>
///      <output type="type">System.Byte[]</output>
/// </outputs>

#endregion

namespace Evmeto.Cherwell.Commands
{
    /// <summary> 
    /// <para type="synopsis">Gets the contents of a file attached to Cherwell record.</para> 
    /// <para type="description">Gets the contents of a file attached to Cherwell record.
    /// Both the record ID and attachement ID must be specified.</para> 
    /// </summary>
    ///
    /// <include file='Evmeto.Cherwell.dll-Help.xml' path='docs/command[@name="Get-CherwellAttachmentContent"]/*'/>
    
    [Cmdlet(VerbsCommon.Get, "CherwellAttachmentContent")]
    [OutputType(typeof(byte[]))]
    public class GetAttachmentContentCommand : CherwellCommand
    {
        [Parameter(Mandatory = true)]
        [ValidateNotNullOrEmpty]
        public string RecordType { get; set; }

        [Parameter(Mandatory = true)]
        [ValidateNotNullOrEmpty]
        [Alias("RecID")]
        public string RecordId { get; set; }

        /// <summary>
        /// Attachment IDs can come from the pipeline, so the cmdlet downloads one attachment for
        /// each piped ID.
        /// </summary>
        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true, ValueFromPipeline = true)]
        [ValidateNotNullOrEmpty]
        public string AttachmentId { get; set; }

        protected override void ProcessRecord()
        {
            // The licence is checked before connection settings are read, so a bad licence fails
            // before any request is sent.
            ValidateLicense();

            var connectionProps = GetConnectionProperties();
            // A new client is created for each pipeline record.
            var client = new CherwellClient(connectionProps);

            var content = client.DownloadAttachmentContent(RecordType, RecordId, AttachmentId);

            // The content is written as one object and not enumerated.
            WriteObject(content);
        }
    }
}
