/*
 * Turns the choices made in GetRecordDesigner into a Get-CherwellRecord call: the Search By value
 * picks the ByRecordId or ByFilter parameter set, the record type is fixed as a constant object
 * name, and discovery inputs are mapped to cmdlet parameters. The strings must match those the
 * designer offers exactly, as comparisons are ordinal.
 */
extern alias library;
using System;
using System.Linq;
using library.Evmeto.Cherwell.Domain;
using library.Evmeto.Cherwell.Library.Domain;
using Evmeto.IntegrationModule.Common;
using Evmeto.IntegrationModule.Common.Extensions;
using Evmeto.IntegrationModule.Discovery;

namespace Evmeto.Cherwell.Discovery
{
    public class GetRecordFinalizer : DiscoveryFinalizer
    {
        public GetRecordFinalizer(ICherwellClient cherwellClient) : base(cherwellClient)
        {
        }

        public override void FinalizeActivity(IFinalizeContext context)
        {
            var recordType = context.Properties.GetValueOrDefault("Record Type");
            // A missing record type throws here, whereas the designer simply stops.
            if (recordType.IsNullOrEmpty()) throw ExceptionFactory.EmptyTableNameException();

            var searchBy = context.Properties.GetValueOrDefault("Search By") ?? "Filters";

            // A Search By value other than these two matches neither branch, so no parameter set
            // is chosen and nothing is thrown.
            if (searchBy.Equals("Record ID", StringComparison.Ordinal))
            {
                context.UseParameterSet("ByRecordId")
                    .SetParameter("RecordType").ToConstantValue(GetObjectName(recordType))
                    .SetParameter("Connection").ToParameter("Connection")
                    .SetParameter("RecordId").ToParameter("Record ID");
            }
            else if (searchBy.Equals("Filters", StringComparison.Ordinal))
            {
                var cmd = context.UseParameterSet("ByFilter")
                    .SetParameter("RecordType").ToConstantValue(GetObjectName(recordType))
                    .SetParameter("Connection").ToParameter("Connection")
                    .SetParameter("Limit").ToParameter("Limit")
                    .SetParameter("Ascending").ToParameter("Ascending")
                    .SetParameter("OrderBy").ToParameter("Order By");

                // Filters is set only when at least one filter is set, so otherwise the command
                // runs with no Filters argument.
                if (context.ListFiltersThatAreSet().Any())
                {
                    cmd.SetParameter("Filters").ToFilterExpression(new PowerShellFormatProvider());
                }
            }
        }
    }
}
