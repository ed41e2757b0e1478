/*
 * Deletes Cherwell records of one type by ID. Each ID is written to the pipeline after its delete
 * call returns.
 */
using System.Management.Automation;
using Evmeto.Cherwell.Domain;
using Evmeto.Cherwell.Library;
using Evmeto.Cherwell.Library.Domain;

namespace Evmeto.Cherwell.Commands
{
    [Cmdlet(VerbsCommon.Remove, "CherwellRecord")]
    [OutputType(typeof(string))]
    public class RemoveRecordCommand : CherwellCommand
    {
        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true)]
        [ValidateNotNullOrEmpty]
        public string RecordType { get; set; }

        [Parameter(Mandatory = true, ValueFromPipeline = true, ValueFromPipelineByPropertyName =true)]
        [ValidateNotNull]
        [AllowEmptyCollection]
        [Alias("RecID")]
        public string[] RecordId { get; set; }

        protected override void ProcessRecord()
        {
            ValidateLicense();

            var client = new CherwellClient(GetConnectionProperties());

            foreach (var id in RecordId)
            {
                // If a delete throws, that ID is not written and the remaining IDs in this call
                // are not processed.
                client.DeleteRecord(RecordType, id);
                WriteObject(id);
            }
        }
    }
}
