/*
 * Exercises the code each cmdlet runs after its licence check. It builds the command objects
 * directly, calls their non-public methods through Harness.Call and uses Harness.Output to catch
 * what they write. Record tests go through GetRecordCommand, CherwellRuntimeMapper and
 * CherwellFilterBuilder against StandInServer, then read the results back with CherwellClient. The
 * attachment test runs GetAttachmentInfoCommand's Filter on a list the client fetched. The last
 * test runs every cmdlet in a real PowerShell session, where each must bind its parameters and
 * then be refused at the licence check.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Management.Automation;
using System.Text;
using Evmeto.Cherwell.Commands;
using Evmeto.Cherwell.Domain;
using Evmeto.Cherwell.Library.Data;
using Evmeto.Cherwell.Library.Domain;
using IO.Swagger.Model;
using Xunit;

namespace Evmeto.Cherwell.Tests
{
    /// <summary>
    /// The cmdlets stop at the licence check; these run the code behind it as each cmdlet joins it.
    /// </summary>
    public class CommandTests
    {
        /// <summary>
        /// Harness.Output must run before Harness.Call, because it installs the runtime that
        /// collects WriteObject calls. The defaults sort descending with a limit of 1000.
        /// </summary>
        private static List<PSObject> GetByFilter(PSObject[] filters, string orderBy = null, bool ascending = false, int limit = 1000)
        {
            var command = new GetRecordCommand { Connection = Harness.Connection(), RecordType = "Incident", Filters = filters, OrderBy = orderBy, Ascending = ascending, Limit = limit };
            var output = Harness.Output(command);
            Harness.Call(command, "GetRecordByFilter");
            return output.Cast<PSObject>().ToList();
        }

        /// <summary>
        /// Output properties are keyed by display name, so IncidentID is read as Incident ID.
        /// </summary>
        private static IEnumerable<string> Ids(IEnumerable<PSObject> records) => records.Select(r => (string)r.Properties["Incident ID"].Value);

        [Fact]
        public void GetRecordByFilterSortsLimitsAndWritesOneObjectPerRecord()
        {
            var disks = Harness.Filters("ShortDescription", "StartsWith", "Disk");
            // Without Ascending the Priority order is descending, giving 1003 before 1002.
            Assert.Equal(new[] { "1003", "1002" }, Ids(GetByFilter(disks, "Priority")));

            var first = Assert.Single(GetByFilter(disks, "Priority", true, 1));
            Assert.Equal("1002", first.Properties["Incident ID"].Value);
            // Values are typed from the field definitions: Priority is the double 1.0 and Urgent
            // the boolean true, not their raw strings.
            Assert.Equal(1.0, first.Properties["Priority"].Value);
            Assert.Equal(true, first.Properties["Urgent"].Value);
            Assert.Equal("Incident", first.Properties["RecordType"].Value);
            // RecID must appear exactly once on the output object.
            Assert.Single(first.Properties, p => p.Name == "RecID");
        }

        [Fact]
        public void GetRecordByIdAndDefault()
        {
            var all = GetByFilter(null);
            // The IDs are sorted before comparing, so the check doesn't depend on the order the
            // unfiltered search returns.
            Assert.Equal(new[] { "1001", "1002", "1003" }, Ids(all).OrderBy(id => id));

            var ids = all.Take(2).Select(r => (string)r.Properties["RecID"].Value).ToArray();
            var command = new GetRecordCommand { Connection = Harness.Connection(), RecordType = "Incident", RecordId = ids };
            var output = Harness.Output(command);
            Harness.Call(command, "GetRecordById");
            // Records come out in the order their IDs were given.
            Assert.Equal(ids, output.Cast<PSObject>().Select(r => r.Properties["RecID"].Value));
        }

        [Fact]
        public void FilterValuesAreEscapedAndOperatorsMappedOrRefused()
        {
            // The plain apostrophe is escaped on the way through, giving the same hit as the
            // doubled O''Brien at client level.
            Assert.Equal(new[] { "1001" }, Ids(GetByFilter(Harness.Filters("CustomerDisplayName", "EqualTo", "O'Brien"))));
            Assert.Equal(new[] { "1002" }, Ids(GetByFilter(Harness.Filters("ShortDescription", "Contains", "a_b%"))));
            // Both filters must hold: created after 2 December and priority below 5 leaves 1002
            // and 1003. Ascending priority puts 1002, at 1.0, first. DateTime and int values are
            // accepted as well as strings.
            Assert.Equal(new[] { "1002", "1003" }, Ids(GetByFilter(Harness.Filters("CreatedDateTime", "GreaterThan", new DateTime(2026, 12, 2), "Priority", "LessThan", 5), "Priority", true)));
            // A priority of at least 2 drops 1002, whose priority is 1.0.
            Assert.Equal(new[] { "1001", "1003" }, Ids(GetByFilter(Harness.Filters("Priority", "GreaterThanOrEqual", 2), "Priority", true)));

            var definitions = new CherwellClient(StandInServer.Connection()).GetFieldDefinitionItems("Incident").ToList();
            // NotEqualTo is a known operator the builder cannot express, so it gets
            // NotSupportedException. An unknown name such as Near gets ArgumentException.
            Assert.Throws<NotSupportedException>(() => CherwellFilterBuilder.BuildCherwellFilters(Harness.Filters("Status", "NotEqualTo", "New"), definitions));
            Assert.Throws<ArgumentException>(() => CherwellFilterBuilder.BuildCherwellFilters(Harness.Filters("Status", "Near", "New"), definitions));
            // An OrderBy field that doesn't exist on the record type is reported by name.
            Assert.Equal("Could not find field ID for field Nope.", Assert.Throws<RuntimeException>(() => GetByFilter(null, "Nope")).Message);
        }

        [Fact]
        public void NewSetAndRemoveRecordMapValuesThroughTheModuleConfig()
        {
            var connection = StandInServer.Connection();
            var client = new CherwellClient(connection);
            // The mapper takes the Task business object from the module config built for this
            // connection. It turns typed values into the strings the client sends.
            var mapper = new CherwellRuntimeMapper(ModuleConfig.Create(connection).GetBusinessObject("Task"), client);
            var due = new DateTime(2026, 12, 24, 15, 30, 0);

            var id = client.NewRecord("Task", mapper.Convert(new Hashtable { ["Title"] = "Wrap gifts", ["DueDate"] = due, ["Done"] = false, ["Effort"] = 1.5 }));
            // A value wrapped in PSObject, as PowerShell passes it, is unwrapped before
            // conversion.
            client.SetRecord("Task", id, mapper.Convert(new Hashtable { ["Done"] = new PSObject(true) }));

            var record = client.GetRecord("Task", id);
            Assert.Equal(due, DateTime.Parse(record.GetFieldValueRaw("DueDate")));
            // Booleans go out as True or False, and the double 1.5 goes out as 1.5.
            Assert.Equal("True", record.GetFieldValueRaw("Done"));
            Assert.Equal("1.5", record.GetFieldValueRaw("Effort"));
            var effort = client.GetFieldDefinitionItems("Task").Single(f => f.Name == "Effort");
            var culture = CultureInfo.CurrentCulture;
            // German culture uses a comma as decimal separator, so reading 1.5 back as 1.5 shows
            // GetFieldValue parses the stored text independent of the current culture. The finally
            // restores the culture for whatever runs next on this thread.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal(1.5, record.GetFieldValue(effort.DisplayName, effort));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }

            client.DeleteRecord("Task", id);
            Assert.Throws<RuntimeException>(() => client.GetRecord("Task", id));

            // With TargetVersion 9.3 a date string is rewritten in
            // Constants.Formats.CherwellDateTime. The lowercase task also shows the business
            // object lookup ignores case.
            connection.TargetVersion = "9.3";
            Assert.Equal(due.ToString(Constants.Formats.CherwellDateTime, System.Globalization.CultureInfo.InvariantCulture),
                new CherwellRuntimeMapper(ModuleConfig.Create(connection).GetBusinessObject("task"), client).Convert(new Hashtable { ["DueDate"] = "2026-12-24 15:30:00" })["DueDate"]);
            // A key that is not a field of Task is refused rather than passed through.
            Assert.Throws<ArgumentException>(() => mapper.Convert(new Hashtable { ["Nope"] = 1 }));
        }

        [Fact]
        public void AttachmentsAreAddedListedWithFiltersAndDownloaded()
        {
            var client = new CherwellClient(StandInServer.Connection());
            var recordId = client.GetRecord(new GetRecordData { ObjectName = "Incident" }).First().RecordId;
            // Each file's content is its own name, so the final download can be checked against
            // notes.txt.
            var ids = new[] { "report.pdf", "notes.txt" }.Select(name => client.UploadAttachmentContent(new UploadAttachmentData
            {
                ObjectName = "Incident", RecordId = recordId, Content = Encoding.UTF8.GetBytes(name), Filename = name, DisplayText = "Attached " + name
            }).AttachmentId).ToList();

            // Applies the command's Filter method to the attachment list fetched straight from the
            // client. The filters are given as name, operator, value triples.
            List<IBusinessObjectAttachment> Info(params object[] filters)
            {
                var command = new GetAttachmentInfoCommand { Connection = Harness.Connection(), RecordType = "Incident", RecordId = recordId, Filters = Harness.Filters(filters) };
                return (List<IBusinessObjectAttachment>)Harness.Call(command, "Filter", client.GetAttachmentInfo("Incident", recordId).ToList());
            }

            Assert.Equal(ids[0], Assert.Single(Info("FileName", "Equals", "report.pdf", "DisplayText", "StartsWith", "Attached")).AttachmentId);
            // Like matches part of a value, so tx finds the txt file type. NotEqualTo on the ID
            // drops report.pdf.
            Assert.Equal(ids[1], Assert.Single(Info("FileType", "Like", "tx", "AttachmentId", "NotEqualTo", ids[0])).AttachmentId);
            // DoesNotContain .pdf drops the report and EndsWith t keeps notes.txt. The filter on
            // the field Unknown removes nothing.
            Assert.Equal(ids[1], Assert.Single(Info("DisplayText", "DoesNotContain", ".pdf", "FileName", "EndsWith", "t", "Unknown", "EqualTo", "x")).AttachmentId);
            // With no filters every attachment comes back, in upload order.
            Assert.Equal(ids, Info().Select(a => a.AttachmentId));

            Assert.Equal(Encoding.UTF8.GetBytes("notes.txt"), client.DownloadAttachmentContent("Incident", recordId, ids[1]));
        }

        [Fact]
        public void ConnectionKeysAndTheLicenceAreChecked()
        {
            var command = new GetRecordCommand { Connection = Harness.Connection() };
            // The Hashtable's keys are read into ConnectionProperties.
            Assert.Equal(StandInServer.Url, ((ConnectionProperties)Harness.Call(command, "GetConnectionProperties")).WebServiceUrl);

            command.Connection.Remove("Password");
            command.Connection["ClientKey"] = "";
            // The error names the empty key in quotes.
            Assert.Contains("'ClientKey'", Assert.Throws<ArgumentException>(() => Harness.Call(command, "GetConnectionProperties")).Message);

            command.Connection["LicenseKey"] = "";
            Assert.Contains("'LicenseKey'", Assert.Throws<ArgumentException>(() => Harness.Call(command, "ValidateLicense")).Message);
            command.Connection["LicenseKey"] = new PSObject("ANY-KEY");
            // A key wrapped in PSObject gets past the emptiness check and reaches the licence
            // check itself, which refuses it with UnauthorizedAccessException.
            Assert.Throws<UnauthorizedAccessException>(() => Harness.Call(command, "ValidateLicense"));
        }

        [Fact]
        public void ToPsObjectLeavesOutSecretsAndAddsRecIdAndRecordTypeOnce()
        {
            var fields = new[] { "RecID", "FullName", "SecretQuestion", "SecretAnswer" };
            var record = new BusinessObjectRecord(new TrebuchetWebApiDataContractsBusinessObjectReadResponse
            {
                BusObRecId = "rec-1",
                Fields = fields.Select(f => new TrebuchetWebApiDataContractsBusinessObjectFieldTemplateItem { Name = f, DisplayName = f, Value = f + "-value" }).ToList()
            });
            var definitions = fields.Select(f => (IBusinessObjectFieldDefinition)new BusinessObjectFieldDefinition(new TrebuchetWebApiDataContractsBusinessObjectFieldDefinition { Name = f, Type = "Text" })).ToList();

            // ToPsObject is static, so Harness.Call is given the type rather than an instance.
            var output = (PSObject)Harness.Call(typeof(CherwellCommand), "ToPsObject", "Customer", record, definitions);
            // Both Secret fields are left out, RecordType comes first and RecID appears once.
            Assert.Equal(new[] { "RecordType", "RecID", "FullName" }, output.Properties.Select(p => p.Name));
            // RecID takes the field's value, not the record's BusObRecId of rec-1.
            Assert.Equal("RecID-value", output.Properties["RecID"].Value);
        }

        [Fact]
        public void InPowerShellEveryCmdletBindsAndStopsAtTheLicenceCheck()
        {
            var names = Harness.PowerShell("(Get-Command -Module Evmeto.Cherwell).Name").Select(n => n.ToString());
            Assert.Equal(new[] { "Add-CherwellAttachmentContent", "Get-CherwellAttachmentContent", "Get-CherwellAttachmentInfo", "Get-CherwellRecord", "New-CherwellRecord", "Remove-CherwellRecord", "Set-CherwellRecord" }, names.OrderBy(n => n));

            var refused = "UnauthorizedAccessException: The licence key was refused for module " + CherwellCommand.ModuleId + ".";
            foreach (var line in new[]
            {
                "Get-CherwellRecord $Connection -RecordType Incident -Filters @{Name='Status'; Operator='Equals'; Value='New'} -OrderBy Priority -Ascending -Limit 5",
                "[pscustomobject]@{RecID='a'} | Get-CherwellRecord -Connection $Connection -RecordType Incident",
                "Get-CherwellRecord -Connection $Connection -RecordType Incident",
                "New-CherwellRecord -Connection $Connection -RecordType Task -Values @{Title='x'}",
                "'a', 'b' | Set-CherwellRecord -Connection $Connection -RecordType Task -Values @{Done=$true}",
                "Remove-CherwellRecord -Connection $Connection -RecordType Task -RecordId @()",
                "[pscustomobject]@{RecID='a'} | Add-CherwellAttachmentContent -Connection $Connection -RecordType Incident -Content @() -Filename a.txt",
                "Get-CherwellAttachmentInfo -Connection $Connection -RecordType Incident -RecordId a -Filters @{Name='FileName'; Operator='Contains'; Value='a'}",
                "'x' | Get-CherwellAttachmentContent -Connection $Connection -RecordType Incident -RecordId a"
            })
            {
                // Reaching the licence refusal means parameter binding succeeded. A positional
                // connection, piped objects with RecID, piped strings, an empty array and
                // hashtable filters all bind.
                Assert.Equal(refused, Harness.Outcome(line));
            }
            // An empty licence key fails the emptiness check before the licence check is reached.
            Assert.Equal("ArgumentException: The configuration field 'LicenseKey' is empty.", Harness.Outcome("$Connection.LicenseKey = ''; Get-CherwellRecord $Connection -RecordType Incident"));
        }
    }
}
