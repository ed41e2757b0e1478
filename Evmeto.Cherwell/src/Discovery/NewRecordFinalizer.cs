/*
 * Maps the New Record design onto the cmdlet's Default parameter set: the record type becomes a
 * constant object name, Connection passes through, and the field inputs are gathered into one
 * hashtable expression for Values.
 */
extern alias library;
using library.Evmeto.Cherwell.Domain;
using library.Evmeto.Cherwell.Library.Domain;
using Evmeto.IntegrationModule.Common;
using Evmeto.IntegrationModule.Common.Extensions;
using Evmeto.IntegrationModule.Discovery;

namespace Evmeto.Cherwell.Discovery
{
    public class NewRecordFinalizer : DiscoveryFinalizer
    {
        public NewRecordFinalizer(ICherwellClient cherwellClient) : base(cherwellClient)
        {
        }

        public override void FinalizeActivity(IFinalizeContext context)
        {
            var recordType = context.Properties.GetValueOrDefault("Record Type");
            // A missing record type throws before any parameter set is chosen.
            if (recordType.IsNullOrEmpty()) throw ExceptionFactory.EmptyTableNameException();

            var valuesExpressionProvider = new PowerShellFormatProvider();

            context.UseParameterSet("Default")
                .SetParameter("RecordType").ToConstantValue(GetObjectName(recordType))
                .SetParameter("Connection").ToParameter("Connection")
                .SetParameter("Values").ToHashTableExpression(valuesExpressionProvider);
        }
    }
}
