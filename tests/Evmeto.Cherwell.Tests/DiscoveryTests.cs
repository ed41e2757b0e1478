/*
 * Runs each designer on a DesignContext and each finalizer on a FinalizeContext, using the record
 * types StandInServer provides. Design shows what a designer offers for a record type and search
 * mode: discoveries, parameters, filters and outputs. Finalize shows the PowerShell command line
 * built from chosen filters and parameter values. Each command line is run through Harness.Outcome
 * to show it binds and stops at the licence check. The -Filters or -Values expression inside it is
 * evaluated in PowerShell and fed to CherwellFilterBuilder or CherwellRuntimeMapper to check what
 * it means.
 */
using System;
using System.Collections;
using System.Linq;
using System.Management.Automation;
using Evmeto.Cherwell.Commands;
using Evmeto.Cherwell.Discovery;
using Evmeto.Cherwell.Domain;
using Evmeto.Cherwell.Library.Data;
using Evmeto.Cherwell.Library.Domain;
using Evmeto.IntegrationModule.Discovery;
using Xunit;

namespace Evmeto.Cherwell.Tests
{
    /// <summary>
    /// Designers then finalizers, called as the integration host calls them.
    /// </summary>
    public class DiscoveryTests
    {
        private readonly CherwellClient _client = new CherwellClient(StandInServer.Connection());

        /// <summary>
        /// Properties passed as null are not set at all, so the designer sees an earlier stage of
        /// discovery, such as no record type chosen yet.
        /// </summary>
        private static DesignContext Design(IDesigner designer, string recordType = null, string searchBy = null)
        {
            var context = new DesignContext();
            if (recordType != null)
            {
                context.Properties["Record Type"] = recordType;
            }
            if (searchBy != null)
            {
                context.Properties["Search By"] = searchBy;
            }
            designer.DesignActivity(context);
            return context;
        }

        private static FinalizeContext Finalize(IFinalizer finalizer, string cmdlet, string recordType, Action<FinalizeContext> set = null)
        {
            var context = new FinalizeContext(cmdlet);
            context.Properties["Record Type"] = recordType;
            set?.Invoke(context);
            finalizer.FinalizeActivity(context);
            return context;
        }

        /// <summary>
        /// Every cmdlet ends in this message here, because the licence key Harness.Connection
        /// supplies is refused by the check.
        /// </summary>
        private static string Refused => "UnauthorizedAccessException: The licence key was refused for module " + CherwellCommand.ModuleId + ".";

        [Fact]
        public void GetRecordIsDesignedAndFinalizedByFilterOrById()
        {
            var design = Design(new GetRecordDesigner(_client), "Incident");
            // For Get, the record types include the group Configuration Item, and the second
            // discovery offers the two ways to search.
            Assert.Contains("Configuration Item", design.Discoveries[0].Values);
            Assert.Equal(new[] { "Filters", "Record ID" }, design.Discoveries[1].Values);
            Assert.Equal(new[] { "Connection", "Limit", "Ascending", "Order By" }, design.Parameters.Select(p => p.Name));
            var status = design.Filters.Single(f => f.Name == "Status");
            Assert.Equal(new[] { "New", "In Progress", "Resolved", "Closed" }, status.Values);
            // Operators follow the field: String for Status, Numeric for DueDate and DateTime for
            // CreatedDateTime. The boolean Urgent gets only equal and not equal.
            Assert.Equal(BasicFilterOperator.String, status.Operators);
            Assert.Equal(BasicFilterOperator.Numeric, design.Filters.Single(f => f.Name == "DueDate").Operators);
            Assert.Equal(BasicFilterOperator.DateTime, design.Filters.Single(f => f.Name == "CreatedDateTime").Operators);
            Assert.Equal(FilterOperator.EqualTo | FilterOperator.NotEqualTo, design.Filters.Single(f => f.Name == "Urgent").Operators);
            Assert.Equal("Customer", design.Outputs.Single(o => o.Name == "CustomerDisplayName").DisplayName);

            var context = Finalize(new GetRecordFinalizer(_client), "Get-CherwellRecord", "Incident", c =>
            {
                c.SetFilter("Status", FilterOperator.EqualTo, "New");
                c.SetFilter("Priority", FilterOperator.GreaterThan, 1);
                c.SetFilter("ShortDescription", FilterOperator.Contains, "toner");
                c.SetFilter("CreatedDateTime", FilterOperator.LessThan, new DateTime(2026, 12, 2));
                c.SetFilter("CustomerDisplayName", FilterOperator.StartsWith, "O'B");
            });
            Assert.Equal("ByFilter", context.ParameterSetName);
            // These variables are named after the parameters in the command line. Order By
            // contains a space, so the command line refers to it as ${Order By}.
            var inputs = new Hashtable { ["Limit"] = 10, ["Ascending"] = true, ["Order By"] = "Priority" };
            Assert.Equal(Refused, Harness.Outcome(context.CommandLine, inputs));

            // Everything after -Filters:, 9 characters, is the filter expression, so this relies
            // on -Filters being the last argument.
            var expression = context.CommandLine.Substring(context.CommandLine.IndexOf("-Filters:", StringComparison.Ordinal) + 9);
            var filters = CherwellFilterBuilder.BuildCherwellFilters(Harness.PowerShell(expression).ToArray(), _client.GetFieldDefinitionItems("Incident").ToList());
            // Operators are mapped in the order the filters were set: EqualTo to eq, GreaterThan
            // to gt, and so on.
            Assert.Equal(new[] { "eq", "gt", "contains", "lt", "startswith" }, filters.Select(f => f.ToCherwellFilterInfo().Operator));
            // All five filters together match only incident 1001, so the quoting of O'B survived
            // the trip through PowerShell.
            var found = Assert.Single(_client.GetRecord(new GetRecordData { ObjectName = "Incident", Filters = filters }));
            Assert.Equal("1001", found.GetFieldValueRaw("IncidentID"));

            context = Finalize(new GetRecordFinalizer(_client), "Get-CherwellRecord", "Incident", c => c.Properties["Search By"] = "Record ID");
            // Searching by Record ID drops the filter, limit and sort arguments and takes the IDs
            // from the Record ID variable.
            Assert.Equal("Get-CherwellRecord -RecordType:'Incident' -Connection:$Connection -RecordId:${Record ID}", context.CommandLine);
            Assert.Equal(Refused, Harness.Outcome(context.CommandLine, new Hashtable { ["Record ID"] = "a" }));
            Assert.Equal(new[] { "Connection", "Record ID" }, Design(new GetRecordDesigner(_client), "Incident", "Record ID").Parameters.Select(p => p.Name));
        }

        [Fact]
        public void NewRecordIsDesignedWithOneParameterPerFieldAndFinalizedWithValues()
        {
            var design = Design(new NewRecordDesigner(_client), "Task");
            // After Connection comes one parameter per Task field, RecID included.
            Assert.Equal(new[] { "Connection", "RecID", "Title", "DueDate", "Done", "Effort" }, design.Parameters.Select(p => p.Name));
            Assert.True(design.Parameters.Single(p => p.Name == "Title").Mandatory);
            Assert.Equal(typeof(DateTime), design.Parameters.Single(p => p.Name == "DueDate").DataType);
            Assert.Equal(new[] { typeof(string) }, design.OutputTypes);

            var due = new DateTime(2026, 12, 31, 23, 0, 0);
            var context = Finalize(new NewRecordFinalizer(_client), "New-CherwellRecord", "Task", c =>
            {
                // The embedded quotes must survive quoting in the generated command line, and the
                // mapped Title below shows they do.
                c.Parameters["Title"] = "Say 'cheers'";
                c.Parameters["DueDate"] = due;
                c.Parameters["Done"] = false;
                c.Parameters["Effort"] = 0.5;
            });
            Assert.Equal(Refused, Harness.Outcome(context.CommandLine));

            // Everything after -Values:, 8 characters, is the hashtable expression, evaluated in
            // PowerShell to recover the values.
            var values = (Hashtable)Harness.PowerShell(context.CommandLine.Substring(context.CommandLine.IndexOf("-Values:", StringComparison.Ordinal) + 8))[0].BaseObject;
            var mapped = new CherwellRuntimeMapper(ModuleConfig.Create(_client.Connection).GetBusinessObject("Task"), _client).Convert(values);
            Assert.Equal("Say 'cheers'", mapped["Title"]);
            // With this connection's TargetVersion the date goes out in
            // Constants.Formats.MicrosoftDateTime, unlike the 9.3 case in CommandTests.
            Assert.Equal(due.ToString(Constants.Formats.MicrosoftDateTime), mapped["DueDate"]);
            Assert.Equal("False", mapped["Done"]);
            Assert.Equal("0.5", mapped["Effort"]);
        }

        [Fact]
        public void SetRecordIsDesignedWithARecordIdAndFinalizedWithIt()
        {
            var design = Design(new SetRecordDesigner(_client), "Task");
            Assert.Equal(new[] { "Connection", "Record ID", "RecID", "Title" }, design.Parameters.Take(4).Select(p => p.Name));
            // Record ID is the only mandatory input besides Connection. Title, which is mandatory
            // for New, is optional here.
            Assert.Equal(new[] { "Record ID" }, design.Parameters.Where(p => p.Mandatory && p.Name != "Connection").Select(p => p.Name));

            var context = Finalize(new SetRecordFinalizer(_client), "Set-CherwellRecord", "Task", c => c.Parameters["Done"] = true);
            // Only parameters given a value appear in -Values, with true written as the PowerShell
            // literal $true.
            Assert.Equal("Set-CherwellRecord -RecordType:'Task' -Connection:$Connection -RecordId:${Record ID} -Values:@{'Done'=$true}", context.CommandLine);
            Assert.Equal(Refused, Harness.Outcome(context.CommandLine, new Hashtable { ["Record ID"] = new[] { "a", "b" } }));
        }

        [Fact]
        public void DesignAndFinalizeRules()
        {
            Assert.Throws<DiscoveryException>(() => Design(new GetRecordDesigner(_client), "Incident", "Everything"));
            Assert.Empty(Design(new GetRecordDesigner(_client)).Parameters);

            foreach (var finalizer in new IFinalizer[] { new GetRecordFinalizer(_client), new NewRecordFinalizer(_client), new SetRecordFinalizer(_client) })
            {
                // Every finalizer refuses a missing record type, whatever the cmdlet name.
                Assert.Throws<ArgumentException>(() => Finalize(finalizer, "Any", null));
            }

            foreach (var designer in new IDesigner[] { new NewRecordDesigner(_client), new SetRecordDesigner(_client) })
            {
                // New and Set list concrete types such as Config - Printer but not the group
                // Configuration Item, which Get offers.
                var recordTypes = Design(designer).Discoveries.Single().Values;
                Assert.Contains("Config - Printer", recordTypes);
                Assert.DoesNotContain("Configuration Item", recordTypes);
            }

            // RecID is output once for Task, whether matched by its name or its display name.
            Assert.Single(Design(new GetRecordDesigner(_client), "Task").Outputs, o => o.Name == "RecID" || o.DisplayName == "RecID");
            // Incident has exactly ten outputs: eight fields, then RecID and RecordType.
            Assert.Equal(new[] { "RecID", "RecordType" }, Design(new GetRecordDesigner(_client), "Incident").Outputs.Select(o => o.Name).Skip(8));

            var unfiltered = Finalize(new GetRecordFinalizer(_client), "Get-CherwellRecord", "Incident").CommandLine;
            // With no filters set, the command line has no -Filters argument and passes Limit,
            // Ascending and Order By from variables.
            Assert.Equal("Get-CherwellRecord -RecordType:'Incident' -Connection:$Connection -Limit:$Limit -Ascending:$Ascending -OrderBy:${Order By}", unfiltered);
        }
    }
}
