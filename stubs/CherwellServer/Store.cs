// Stand-in for a Cherwell Service Management server: its business objects, records, attachments and
// tokens, held in memory and seeded from seed.json.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Http;

namespace CherwellServer
{
    public class CherwellError : Exception
    {
        public CherwellError(int status, string message, object body = null) : base(message)
        {
            Status = status;
            Body = body ?? new { errorMessage = message };
        }

        public int Status { get; }

        public object Body { get; }
    }

    public class FieldData
    {
        public string FieldId { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Type { get; set; } = "Text";
        public bool Required { get; set; }
        public bool HasDate { get; set; }
        public bool HasTime { get; set; }
        public string Description { get; set; }
        public List<string> ValidValues { get; set; } = new List<string>();
    }

    public class AttachmentData
    {
        public string AttachmentId { get; set; }
        public string AttachmentFileId { get; set; }
        public string AttachmentFileName { get; set; }
        public string AttachmentFileType { get; set; }
        public string DisplayText { get; set; }
        internal byte[] Content;
    }

    public class RecordData
    {
        public string RecId { get; set; }
        public Dictionary<string, string> Values { get; set; } = new Dictionary<string, string>();
        public List<AttachmentData> Attachments { get; set; } = new List<AttachmentData>();
    }

    public class BusinessObjectData
    {
        public string BusObId { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public List<FieldData> Fields { get; set; } = new List<FieldData>();
        public List<RecordData> Records { get; set; } = new List<RecordData>();
        public List<BusinessObjectData> GroupMembers { get; set; } = new List<BusinessObjectData>();
    }

    public record FieldItem(string Name, string Value, bool? Dirty);
    public record TemplateRequest(string BusObId);
    public record LookupRequest(string BusObId, string FieldId);
    public record SaveRequest(string BusObId, string BusObRecId, List<FieldItem> Fields);
    public record FilterItem(string FieldId, string Operator, string Value);
    public record SortItem(string FieldId, int SortDirection);
    public record SearchRequest(string BusObId, bool? IncludeAllFields, List<string> Fields, List<FilterItem> Filters, List<SortItem> Sorting, int? PageNumber, int? PageSize);

    public class Store
    {
        private const int TokenSeconds = 1200;

        public string ClientKey { get; set; }
        public Dictionary<string, string> Users { get; set; }
        public List<BusinessObjectData> BusinessObjects { get; set; }

        private readonly Dictionary<string, DateTime> _accessTokens = new Dictionary<string, DateTime>();
        private readonly Dictionary<string, string> _refreshTokens = new Dictionary<string, string>();

        public static Store Load(string path)
        {
            return JsonSerializer.Deserialize<Store>(File.ReadAllText(path), new JsonSerializerOptions(JsonSerializerDefaults.Web));
        }

        private IEnumerable<BusinessObjectData> AllObjects => BusinessObjects.SelectMany(bo => bo.GroupMembers.Prepend(bo));

        private static string NewId() => Guid.NewGuid().ToString("N");

        private static string FullId(BusinessObjectData bo, FieldData field) => $"BO:{bo.BusObId},FI:{field.FieldId}";

        // Tokens: the password grant checks the client key and the user; a refresh token works once.
        public object Token(IFormCollection form)
        {
            lock (this)
            {
                string user = form["username"];
                var holder = form["client_id"] + "|" + user;
                if (form["grant_type"] == "password")
                {
                    if (form["client_id"] != ClientKey)
                    {
                        throw new CherwellError(400, "Invalid client ID.");
                    }
                    if (user == null || !Users.TryGetValue(user, out var password) || password != form["password"])
                    {
                        throw new CherwellError(400, "Invalid username or password.");
                    }
                }
                else if (form["grant_type"] == "refresh_token")
                {
                    if (!_refreshTokens.Remove(form["refresh_token"].ToString(), out var owner) || owner != holder)
                    {
                        throw new CherwellError(400, "Invalid refresh token.", new { error = "invalid_grant", error_description = "The refresh token is invalid or was already used." });
                    }
                }
                else
                {
                    throw new CherwellError(400, "Unsupported grant type.", new { error = "unsupported_grant_type" });
                }

                var access = NewId();
                var refresh = NewId();
                _accessTokens[access] = DateTime.UtcNow.AddSeconds(TokenSeconds);
                _refreshTokens[refresh] = holder;
                return new { access_token = access, token_type = "bearer", expires_in = TokenSeconds, refresh_token = refresh };
            }
        }

        public void Authorize(string header)
        {
            lock (this)
            {
                var token = header.StartsWith("Bearer ") ? header.Substring(7) : null;
                if (token == null || !_accessTokens.TryGetValue(token, out var expires) || expires < DateTime.UtcNow)
                {
                    throw new CherwellError(401, "Authorization has been denied for this request.");
                }
            }
        }

        public IResult Logout(string header)
        {
            lock (this)
            {
                _accessTokens.Remove(header.Substring(7));
                return Results.Ok();
            }
        }

        // Business objects and their schema
        public static object Summary(BusinessObjectData bo)
        {
            return new { busObId = bo.BusObId, name = bo.Name, displayName = bo.DisplayName, groupSummaries = bo.GroupMembers.Select(Summary) };
        }

        public object Summaries()
        {
            return BusinessObjects.Select(Summary).ToList();
        }

        public BusinessObjectData FindByName(string name)
        {
            return AllObjects.FirstOrDefault(bo => string.Equals(bo.Name, name, StringComparison.OrdinalIgnoreCase))
                ?? throw new CherwellError(404, $"Business object not found: {name}.");
        }

        private BusinessObjectData Find(string busObId)
        {
            return AllObjects.FirstOrDefault(bo => bo.BusObId == busObId)
                ?? throw new CherwellError(404, $"Business object not found: {busObId}.");
        }

        private static RecordData FindRecord(BusinessObjectData bo, string recId)
        {
            return bo.Records.FirstOrDefault(r => r.RecId == recId)
                ?? throw new CherwellError(404, $"Record not found: {recId}.");
        }

        private static FieldData FindField(BusinessObjectData bo, string fieldId)
        {
            return bo.Fields.FirstOrDefault(f => f.FieldId == fieldId || FullId(bo, f) == fieldId)
                ?? throw new CherwellError(400, $"Field not found: {fieldId}.");
        }

        public object Schema(string busObId)
        {
            var bo = Find(busObId);
            // Only fieldDefinitions is returned; the Cherwell schema response also carries the
            // object's busObId, name, relationships and grid definitions.
            return new
            {
                fieldDefinitions = bo.Fields.Select(f => new
                {
                    fieldId = FullId(bo, f),
                    name = f.Name,
                    displayName = f.DisplayName,
                    type = f.Type,
                    required = f.Required,
                    hasDate = f.HasDate,
                    hasTime = f.HasTime,
                    description = f.Description,
                    autoFill = false,
                    calculated = false,
                    isFullTextSearchable = f.Type == "Text"
                })
            };
        }

        private static object Fields(BusinessObjectData bo, RecordData record, Func<FieldData, bool> include)
        {
            return bo.Fields.Where(include).Select(f => new
            {
                fieldId = FullId(bo, f),
                name = f.Name,
                displayName = f.DisplayName,
                value = f.Name == "RecID" ? record?.RecId ?? string.Empty : record != null && record.Values.TryGetValue(f.Name, out var value) ? value : string.Empty,
                dirty = false
            }).ToList();
        }

        public object Template(string busObId)
        {
            lock (this)
            {
                // Every field is returned; the Cherwell template request also takes includeAll,
                // includeRequired and fieldNames to choose which fields come back, and
                // TemplateRequest has no place for them, so they are dropped.
                return new { fields = Fields(Find(busObId), null, f => true) };
            }
        }

        public object FieldValues(LookupRequest request)
        {
            lock (this)
            {
                return new { values = FindField(Find(request.BusObId), request.FieldId).ValidValues };
            }
        }

        // Records
        private static object ReadResponse(BusinessObjectData bo, RecordData record, Func<FieldData, bool> include)
        {
            return new { busObId = bo.BusObId, busObRecId = record.RecId, busObPublicId = record.RecId, fields = Fields(bo, record, include) };
        }

        public object Save(SaveRequest request)
        {
            lock (this)
            {
                var bo = Find(request.BusObId);
                var record = request.BusObRecId == null ? new RecordData { RecId = NewId() } : FindRecord(bo, request.BusObRecId);
                var values = new Dictionary<string, string>(record.Values);

                foreach (var item in request.Fields ?? new List<FieldItem>())
                {
                    var field = bo.Fields.FirstOrDefault(f => f.Name == item.Name) ?? throw new CherwellError(400, $"Field not found: {item.Name}.");
                    if (item.Dirty == true)
                    {
                        values[field.Name] = Normalize(field, item.Value);
                    }
                }
                var missing = bo.Fields.FirstOrDefault(f => f.Required && string.IsNullOrEmpty(values.GetValueOrDefault(f.Name)));
                if (missing != null)
                {
                    throw new CherwellError(400, $"Required field is empty: {missing.DisplayName}.");
                }

                record.Values = values;
                if (request.BusObRecId == null)
                {
                    bo.Records.Add(record);
                }
                return new { busObRecId = record.RecId, busObPublicId = record.RecId };
            }
        }

        public object Read(string busObId, string recId)
        {
            lock (this)
            {
                var bo = Find(busObId);
                return ReadResponse(bo, FindRecord(bo, recId), f => true);
            }
        }

        public IResult Delete(string busObId, string recId)
        {
            lock (this)
            {
                var bo = Find(busObId);
                bo.Records.Remove(FindRecord(bo, recId));
                return Results.Ok();
            }
        }

        // Values are kept as text; typed fields must parse, and dates are kept in ISO 8601.
        private static string Normalize(FieldData field, string value)
        {
            if (string.IsNullOrEmpty(value) || field.Type == "Text")
            {
                return value ?? string.Empty;
            }
            if (field.Type == "DateTime" && ParseDate(value) is DateTime date)
            {
                return date.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
            }
            if (field.Type == "Number" && ParseNumber(value) != null || field.Type == "Logical" && ParseBool(value) != null)
            {
                return value;
            }
            throw new CherwellError(400, $"Invalid value for {field.DisplayName}: {value}.");
        }

        private static double? ParseNumber(string text) => double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var n) ? n : null;

        private static DateTime? ParseDate(string text) => DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : null;

        private static bool? ParseBool(string text) => bool.TryParse(text, out var b) ? b : null;

        private static int Compare(FieldData field, string left, string right)
        {
            switch (field.Type)
            {
                case "Number":
                    return Nullable.Compare(ParseNumber(left), ParseNumber(right));
                case "DateTime":
                    return Nullable.Compare(ParseDate(left), ParseDate(right));
                case "Logical":
                    return Nullable.Compare(ParseBool(left), ParseBool(right));
                default:
                    return string.Compare(left ?? string.Empty, right ?? string.Empty, StringComparison.OrdinalIgnoreCase);
            }
        }

        // Text filter values come with single quotes doubled, and a lone quote is refused. Contains and
        // startswith match as SQL LIKE does: % and _ are wildcards, and [[], [%] and [_] stand for the
        // plain characters.
        private static Func<RecordData, bool> Matches(BusinessObjectData bo, FilterItem filter)
        {
            var field = FindField(bo, filter.FieldId);
            var value = filter.Value ?? string.Empty;
            if (field.Type == "Text")
            {
                if (value.Replace("''", string.Empty).Contains('\''))
                {
                    throw new CherwellError(400, $"Invalid filter value: {value}.");
                }
                value = value.Replace("''", "'");
            }
            var like = Regex.Replace(value, @"\[([\[%_])\]|%|_|[^\[%_]+|\[", m =>
                m.Groups[1].Success ? Regex.Escape(m.Groups[1].Value) : m.Value == "%" ? ".*" : m.Value == "_" ? "." : Regex.Escape(m.Value));
            string Stored(RecordData r) => r.Values.GetValueOrDefault(field.Name) ?? string.Empty;

            switch (filter.Operator)
            {
                case "eq":
                    return r => Compare(field, Stored(r), value) == 0;
                case "gt":
                    return r => Compare(field, Stored(r), value) > 0;
                case "lt":
                    return r => Compare(field, Stored(r), value) < 0;
                case "contains":
                    return r => Regex.IsMatch(Stored(r), like, RegexOptions.IgnoreCase | RegexOptions.Singleline);
                case "startswith":
                    return r => Regex.IsMatch(Stored(r), "^" + like, RegexOptions.IgnoreCase | RegexOptions.Singleline);
                default:
                    throw new CherwellError(400, $"Unsupported filter operator: {filter.Operator}.");
            }
        }

        public object Search(SearchRequest request)
        {
            lock (this)
            {
                var bo = Find(request.BusObId);
                // Filters on the same field are ORed, filters on different fields ANDed.
                var filters = (request.Filters ?? new List<FilterItem>()).GroupBy(f => f.FieldId).Select(g => g.Select(f => Matches(bo, f)).ToList()).ToList();
                IEnumerable<RecordData> records = bo.Records.Where(r => filters.All(field => field.Any(match => match(r))));

                foreach (var sort in Enumerable.Reverse(request.Sorting ?? new List<SortItem>()))
                {
                    var field = FindField(bo, sort.FieldId);
                    var direction = sort.SortDirection < 0 ? -1 : 1;
                    records = records.OrderBy(r => r, Comparer<RecordData>.Create((a, b) =>
                        direction * Compare(field, a.Values.GetValueOrDefault(field.Name), b.Values.GetValueOrDefault(field.Name))));
                }

                var page = Math.Max(request.PageNumber ?? 1, 1);
                var size = request.PageSize > 0 ? request.PageSize.Value : int.MaxValue;
                Func<FieldData, bool> include = f => request.IncludeAllFields != false || request.Fields?.Contains(FullId(bo, f)) == true;

                return new { businessObjects = records.Skip((page - 1) * size).Take(size).Select(r => ReadResponse(bo, r, include)).ToList() };
            }
        }

        // Attachments
        public string Upload(string busObId, string recId, string filename, string displayText, byte[] content)
        {
            lock (this)
            {
                var attachment = new AttachmentData
                {
                    AttachmentId = NewId(),
                    AttachmentFileId = NewId(),
                    AttachmentFileName = filename,
                    AttachmentFileType = Path.GetExtension(filename).TrimStart('.'),
                    DisplayText = displayText,
                    Content = content
                };
                FindRecord(Find(busObId), recId).Attachments.Add(attachment);
                return attachment.AttachmentFileId;
            }
        }

        public object Attachments(string busObId, string recId)
        {
            lock (this)
            {
                return new { attachments = FindRecord(Find(busObId), recId).Attachments.ToList() };
            }
        }

        public byte[] Download(string busObId, string recId, string attachmentId)
        {
            lock (this)
            {
                return FindRecord(Find(busObId), recId).Attachments.FirstOrDefault(a => a.AttachmentId == attachmentId)?.Content
                    ?? throw new CherwellError(404, $"Attachment not found: {attachmentId}.");
            }
        }
    }
}
