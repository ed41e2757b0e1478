/*
 * Creates one Cherwell record of the given type from a hashtable of field values and writes what
 * the client returns for it. Before sending, the values go through a CherwellRuntimeMapper built
 * from the module configuration's entry for RecordType, so the client receives the mapped values
 * rather than the raw hashtable.
 */
using System.Management.Automation;
using System.Collections;
using Evmeto.Cherwell.Library.Domain;
using Evmeto.Cherwell.Domain;

namespace Evmeto.Cherwell.Commands
{
    [Cmdlet(VerbsCommon.New, "CherwellRecord")]
    [OutputType(typeof(string))]
    public class NewRecordCommand : CherwellCommand
    {
        [Parameter(Mandatory = true)]
        [ValidateNotNullOrEmpty]
        public string RecordType { get; set; }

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
            var newRecord = client.NewRecord(RecordType, mappedValues);

            WriteObject(newRecord);
        }
    }
}
