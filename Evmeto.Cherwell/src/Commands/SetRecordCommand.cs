/*
 * Applies the same field values to one or more Cherwell records of a given type, writing each ID
 * after its update call returns. The hashtable is mapped once per ProcessRecord call through a
 * CherwellRuntimeMapper built from the module configuration's entry for RecordType. The mapped
 * result is then reused for every ID.
 */
using System.Collections;
using System.Management.Automation;
using Evmeto.IntegrationModule.Common.Extensions;
using Evmeto.Cherwell.Library.Domain;
using Evmeto.Cherwell.Domain;
using Evmeto.Cherwell.Library;

namespace Evmeto.Cherwell.Commands
{
    [Cmdlet(VerbsCommon.Set, "CherwellRecord")]
    [OutputType(typeof(string))]
    public class SetRecordCommand : CherwellCommand
    {
        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true)]
        [ValidateNotNullOrEmpty]
        public string RecordType { get; set; }
        
        [Parameter(Mandatory = true, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true)]
        [ValidateNotNullOrEmpty]
        [Alias("RecID")]
        public string[] RecordId { get; set; }

        [Parameter(Mandatory = true)]
        [ValidateNotNull]
        public Hashtable Values { get; set; }

        protected override void ProcessRecord()
        {
            ValidateLicense();

            ConnectionProperties connectionProperties = GetConnectionProperties();
            var client = new CherwellClient(connectionProperties);
            ModuleConfig config = ModuleConfig.Create(connectionProperties);
            var mapper = new CherwellRuntimeMapper(config.GetBusinessObject(RecordType), client);
            var mappedValues = mapper.Convert(Values);

            foreach (string id in RecordId)
            {
                client.SetRecord(RecordType, id, mappedValues);
                WriteObject(id);
            }
        }
    }
}
