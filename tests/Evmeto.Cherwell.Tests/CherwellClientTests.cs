/*
 * Drives CherwellClient against the StandInServer connection and checks token handling, proxy and
 * certificate settings, record create, update, read and delete, filtered searches, object
 * summaries, field metadata and attachments. Most tests use the client in _client. Its FieldId
 * helper turns a field name into the field ID that filters and sorts need. Token rules are checked
 * two ways: end to end through repeated logins, and in isolation by giving CherwellTokenManager a
 * DispatchProxy that records which client calls it makes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using System.Net;
using System.Reflection;
using System.Text;
using Evmeto.Cherwell.Library.Data;
using Evmeto.Cherwell.Library.Domain;
using IO.Swagger.Model;
using Xunit;
using FilterInfo = Evmeto.Cherwell.Library.Data.FilterInfo;

namespace Evmeto.Cherwell.Tests
{
    public class CherwellClientTests
    {
        /// <summary>
        /// xUnit creates a new instance of the class for every test, so each test gets its own
        /// client on the default connection.
        /// </summary>
        private readonly CherwellClient _client = new CherwellClient(StandInServer.Connection());

        private string FieldId(string objectName, string fieldName)
        {
            // Single throws when the object has no field with that name or more than one, so a
            // misspelled name fails the test at once rather than building an empty filter.
            return _client.GetFieldDefinitionItems(objectName).Single(f => f.Name == fieldName).FieldId;
        }

        [Fact]
        public void TokensLogInOnceThenRefreshAndABadPasswordEndsInTheServerMessage()
        {
            // Only this test uses the Reader user, so no token is cached for it yet.
            var error = Assert.Throws<RuntimeException>(() => new CherwellClient(StandInServer.Connection("Reader", "wrong")).GetObjectSummaries());
            // The server's own message comes through unchanged as the RuntimeException message.
            Assert.Equal("Invalid username or password.", error.Message);

            Assert.NotEmpty(new CherwellClient(StandInServer.Connection("Reader", "Reader1!")).GetObjectSummaries());

            // The cached token is reused without the password, so a login would have failed here.
            var later = new CherwellClient(StandInServer.Connection("Reader", "wrong"));
            // Two different calls both succeed, so the cached token serves more than one request.
            Assert.NotEmpty(later.GetObjectSummaries());
            Assert.NotEmpty(later.GetFieldDefinitionItems("Incident"));
        }

        /// <summary>
        /// Counts the manager's logins and refreshes and answers each with a token of the given lifetime.
        /// </summary>
        public class TokenSource : DispatchProxy
        {
            public int ExpiresIn;
            public List<string> Calls { get; } = new List<string>();

            /// <summary>
            /// Every call, whatever the method, is recorded and answered with a fresh token. Its
            /// access token is the method name plus the call count, such as Login1 or
            /// RefreshToken2.
            /// </summary>
            protected override object Invoke(MethodInfo method, object[] args)
            {
                Calls.Add(method.Name);
                return new CherwellToken(new TrebuchetWebApiDataContractsSecurityTokenResponse { AccessToken = method.Name + Calls.Count, RefreshToken = "r", ExpiresIn = ExpiresIn });
            }
        }

        [Fact]
        public void ValidTokensAreReusedAndExpiredOnesRefreshed()
        {
            // 1200 seconds is far outside the one-minute margin, so the second GetAccessToken
            // reuses the token. 30 seconds is inside it, so the second call refreshes.
            foreach (var expiresIn in new[] { 1200, 30 })
            {
                var client = DispatchProxy.Create<ICherwellClient, TokenSource>();
                // DispatchProxy.Create returns the interface, but the object behind it is the
                // TokenSource, so the cast through object reaches its Calls and ExpiresIn.
                var source = (TokenSource)(object)client;
                source.ExpiresIn = expiresIn;
                var manager = new CherwellTokenManager(client);
                // A new random user name on each pass means the first GetAccessToken finds no
                // token cached under it and has to log in.
                var connection = new ConnectionProperties { Username = Guid.NewGuid().ToString(), ClientKey = "key" };

                manager.GetAccessToken(connection);
                manager.GetAccessToken(connection);
                // Within a minute of its end a token counts as expired.
                Assert.Equal(expiresIn > 60 ? new[] { "Login" } : new[] { "Login", "RefreshToken" }, source.Calls);
            }
        }

        [Fact]
        public void ProxyAndCertificateSettingsStayWithTheClient()
        {
            // The unknown host is reached only through the proxy, which is the stand-in itself.
            var connection = StandInServer.Connection();
            // The .invalid domain never resolves, so success below can only come through the
            // proxy.
            connection.WebServiceUrl = "http://cherwell.invalid/";
            connection.ProxyServerUrl = StandInServer.Url;
            Assert.NotEmpty(new CherwellClient(connection).GetFieldDefinitionItems("Incident"));

            // The client is only constructed. The check is that building one with
            // SkipCertificateCheck leaves the process-wide validation callback untouched.
            new CherwellClient(new ConnectionProperties { WebServiceUrl = "https://cherwell.invalid/", SkipCertificateCheck = true });
#pragma warning disable SYSLIB0014
            Assert.Null(ServicePointManager.ServerCertificateValidationCallback);
#pragma warning restore SYSLIB0014
        }

        [Fact]
        public void RecordsAreCreatedUpdatedReadAndDeleted()
        {
            var id = _client.NewRecord("ConfigComputer", new Dictionary<string, string> { ["FriendlyName"] = "WS-1", ["IPAddress"] = "10.0.0.1" });
            _client.SetRecord("ConfigComputer", id, new Dictionary<string, string> { ["IPAddress"] = "10.0.0.2" });

            var record = _client.GetRecord("ConfigComputer", id);
            Assert.Equal(id, record.RecordId);
            // The field was written as FriendlyName and is read back as Friendly Name, so
            // GetFieldValueRaw matches display names. WS-1 still being there shows SetRecord kept
            // fields it was not given.
            Assert.Equal("WS-1", record.GetFieldValueRaw("Friendly Name"));
            Assert.Equal("10.0.0.2", record.GetFieldValueRaw("IPAddress"));

            _client.DeleteRecord("ConfigComputer", id);
            // After deletion the server's Record not found text is carried in the
            // RuntimeException.
            Assert.Contains("Record not found", Assert.Throws<RuntimeException>(() => _client.GetRecord("ConfigComputer", id)).Message);
        }

        [Fact]
        public void SearchFiltersSortsAndLimits()
        {
            // Runs one filter against Incident and returns each hit's IncidentID, optionally
            // sorted by Priority. The default limit of 0 still returns every match, as the calls
            // without a limit show.
            IEnumerable<string> Search(string field, FilterInfo.Operator op, string value, int limit = 0, SortInfo.SortDirection? sort = null)
            {
                var data = new GetRecordData { ObjectName = "Incident", Limit = limit, Filters = new List<FilterInfo> { new FilterInfo(FieldId("Incident", field), op, value) } };
                if (sort != null)
                {
                    data.Sorting = new List<SortInfo> { new SortInfo(FieldId("Incident", "Priority"), sort.Value) };
                }
                return _client.GetRecord(data).Select(r => r.GetFieldValueRaw("IncidentID"));
            }

            Assert.Equal(new[] { "1001" }, Search("Status", FilterInfo.Operator.Eq, "new"));
            // Descending priority puts 1003, whose priority is above 2.5, before 1002, whose
            // priority is 1.0.
            Assert.Equal(new[] { "1003", "1002" }, Search("ShortDescription", FilterInfo.Operator.StartsWith, "Disk", sort: SortInfo.SortDirection.Descending));
            // Limit 1 with ascending order keeps only the lowest priority, 1002.
            Assert.Equal(new[] { "1002" }, Search("ShortDescription", FilterInfo.Operator.StartsWith, "Disk", 1, SortInfo.SortDirection.Ascending));
            // The brackets make the underscore and percent sign match literally instead of acting
            // as wildcards. The cmdlet tests pass a_b% plain and get the same record.
            Assert.Equal(new[] { "1002" }, Search("ShortDescription", FilterInfo.Operator.Contains, "a[_]b[%]"));
            // The apostrophe is doubled here. The cmdlet tests pass O'Brien as is and reach the
            // same record.
            Assert.Equal(new[] { "1001" }, Search("CustomerDisplayName", FilterInfo.Operator.Eq, "O''Brien"));
            Assert.Equal(new[] { "1002", "1003" }, Search("CreatedDateTime", FilterInfo.Operator.Gt, "2026-12-02T00:00:00"));
            Assert.Equal(new[] { "1002" }, Search("DueDate", FilterInfo.Operator.Lt, "2026-12-04T00:00:00"));
            Assert.Equal(new[] { "1003" }, Search("Priority", FilterInfo.Operator.Gt, "2.5"));

            // A limit of 1001 is refused before any search runs.
            Assert.Throws<ApplicationException>(() => _client.GetRecord(new GetRecordData { ObjectName = "Incident", Limit = 1001 }));
        }

        [Fact]
        public void SummariesIncludeGroupMembersAndFieldsHaveDefinitionsAndValidValues()
        {
            var names = _client.GetObjectSummaries().Select(s => s.Name).ToList();
            Assert.Contains("ConfigItem", names);
            // ConfigPrinter appears beside ConfigItem, so members of a group are listed along with
            // the group.
            Assert.Contains("ConfigPrinter", names);

            var status = _client.GetFieldDefinitionItems("Incident").Single(f => f.Name == "Status");
            Assert.Equal(true, status.Required);
            Assert.Equal(typeof(double), _client.GetFieldDefinitionItems("Incident").Single(f => f.Name == "Priority").GetClrType());
            // Valid values are compared in order, so the order they come back in is part of what
            // is checked.
            Assert.Equal(new[] { "New", "In Progress", "Resolved", "Closed" }, _client.GetFieldValidValues(status.FieldId, new Dictionary<string, string>()));
        }

        [Fact]
        public void AttachmentsAreUploadedListedAndDownloaded()
        {
            var recordId = _client.GetRecord(new GetRecordData { ObjectName = "ConfigPrinter" }).First().RecordId;
            // The zero-length file checks that empty content survives the round trip.
            var files = new Dictionary<string, byte[]> { ["notes.txt"] = Encoding.UTF8.GetBytes("toner low"), ["empty.log"] = new byte[0] };

            // ToList runs the lazy Select now, so both uploads finish before the listing below.
            var uploaded = files.Select(f => _client.UploadAttachmentContent(new UploadAttachmentData
            {
                ObjectName = "ConfigPrinter", RecordId = recordId, Content = f.Value, Filename = f.Key, DisplayText = "from test"
            })).ToList();
            // uploaded[0] comes from notes.txt, the first entry added, and its file type is the
            // extension without the dot.
            Assert.Equal("txt", uploaded[0].FileType);

            var listed = _client.GetAttachmentInfo("ConfigPrinter", recordId).ToList();
            foreach (var attachment in uploaded)
            {
                Assert.Contains(listed, a => a.AttachmentId == attachment.AttachmentId && a.FileName == attachment.FileName);
                // The downloaded bytes must equal what was sent, including the empty array.
                Assert.Equal(files[attachment.FileName], _client.DownloadAttachmentContent("ConfigPrinter", recordId, attachment.AttachmentId));
            }
        }
    }
}
