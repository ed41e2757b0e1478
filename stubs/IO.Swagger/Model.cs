// Stand-in for IO.Swagger.Model, the generated Cherwell REST data contracts: only the properties
// that Evmeto.Cherwell.Library reads or sets, sent and read as the API's camelCase JSON.
using System.Collections.Generic;
using Newtonsoft.Json;

namespace IO.Swagger.Model
{
    public class TrebuchetWebApiDataContractsSecurityTokenResponse
    {
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        [JsonProperty("refresh_token")]
        public string RefreshToken { get; set; }

        [JsonProperty("expires_in")]
        public int? ExpiresIn { get; set; }
    }

    public class TrebuchetWebApiDataContractsBusinessObjectFieldTemplateItem
    {
        public string Name { get; set; }

        public string DisplayName { get; set; }

        public string Value { get; set; }

        public bool? Dirty { get; set; }
    }

    public class TrebuchetWebApiDataContractsBusinessObjectSaveRequest
    {
        public string BusObId { get; set; }

        public string BusObRecId { get; set; }

        public List<TrebuchetWebApiDataContractsBusinessObjectFieldTemplateItem> Fields { get; set; }
    }

    public class TrebuchetWebApiDataContractsBusinessObjectSaveResponse
    {
        public string BusObRecId { get; set; }
    }

    public class TrebuchetWebApiDataContractsBusinessObjectReadResponse
    {
        public string BusObId { get; set; }

        public string BusObRecId { get; set; }

        public string BusObPublicId { get; set; }

        public List<TrebuchetWebApiDataContractsBusinessObjectFieldTemplateItem> Fields { get; set; }
    }

    public class TrebuchetWebApiDataContractsBusinessObjectTemplateRequest
    {
        public string BusObId { get; set; }

        public bool? IncludeAll { get; set; }
    }

    public class TrebuchetWebApiDataContractsBusinessObjectTemplateResponse
    {
        public List<TrebuchetWebApiDataContractsBusinessObjectFieldTemplateItem> Fields { get; set; }
    }

    public class TrebuchetWebApiDataContractsBusinessObjectFieldValuesLookupRequest
    {
        public string BusObId { get; set; }

        public string FieldId { get; set; }

        public List<TrebuchetWebApiDataContractsBusinessObjectFieldTemplateItem> Fields { get; set; }
    }

    public class TrebuchetWebApiDataContractsBusinessObjectFieldValuesLookupResponse
    {
        public List<string> Values { get; set; }
    }

    public class TrebuchetWebApiDataContractsBusinessObjectSummary
    {
        public string BusObId { get; set; }

        public string Name { get; set; }

        public string DisplayName { get; set; }

        public List<TrebuchetWebApiDataContractsBusinessObjectSummary> GroupSummaries { get; set; }
    }

    public class TrebuchetWebApiDataContractsBusinessObjectFieldDefinition
    {
        public bool? AutoFill { get; set; }

        public bool? Calculated { get; set; }

        public string Name { get; set; }

        public string DisplayName { get; set; }

        public bool? Required { get; set; }

        public string FieldId { get; set; }

        public string Type { get; set; }

        public string Description { get; set; }

        public bool? IsFullTextSearchable { get; set; }

        public bool? HasDate { get; set; }

        public bool? HasTime { get; set; }
    }

    public class TrebuchetWebApiDataContractsBusinessObjectSchemaResponse
    {
        public List<TrebuchetWebApiDataContractsBusinessObjectFieldDefinition> FieldDefinitions { get; set; }
    }

    public class TrebuchetWebApiDataContractsBusinessObjectAttachment
    {
        public string AttachmentId { get; set; }

        public string AttachmentFileId { get; set; }

        public string AttachmentFileName { get; set; }

        public string AttachmentFileType { get; set; }

        public string DisplayText { get; set; }
    }

    public class TrebuchetWebApiDataContractsBusinessObjectAttachmentsResponse
    {
        public List<TrebuchetWebApiDataContractsBusinessObjectAttachment> Attachments { get; set; }
    }

    public class TrebuchetWebApiDataContractsSearchesFilterInfo
    {
        /// <summary>
        /// Unlike the Swagger-generated model, whose constructor parameters are all optional and
        /// whose properties have setters, this stub needs all three arguments and leaves FieldId,
        /// Operator and Value read-only once built.
        /// </summary>
        public TrebuchetWebApiDataContractsSearchesFilterInfo(string fieldId, string _operator, string value)
        {
            FieldId = fieldId;
            Operator = _operator;
            Value = value;
        }

        public string FieldId { get; }

        public string Operator { get; }

        public string Value { get; }
    }

    public class TrebuchetWebApiDataContractsSearchesSortInfo
    {
        /// <summary>
        /// Here too both arguments are required and the properties cannot be set later, whereas the
        /// generated model takes optional constructor parameters and exposes settable properties.
        /// </summary>
        public TrebuchetWebApiDataContractsSearchesSortInfo(string fieldId, int sortDirection)
        {
            FieldId = fieldId;
            SortDirection = sortDirection;
        }

        public string FieldId { get; }

        public int SortDirection { get; }
    }

    public class TrebuchetWebApiDataContractsSearchesSearchResultsRequest
    {
        public string BusObId { get; set; }

        public bool? IncludeAllFields { get; set; }

        public List<string> Fields { get; set; }

        public List<TrebuchetWebApiDataContractsSearchesFilterInfo> Filters { get; set; }

        public List<TrebuchetWebApiDataContractsSearchesSortInfo> Sorting { get; set; }

        public int? PageNumber { get; set; }

        public int? PageSize { get; set; }
    }

    public class TrebuchetWebApiDataContractsSearchesSearchResultsResponse
    {
        public List<TrebuchetWebApiDataContractsBusinessObjectReadResponse> BusinessObjects { get; set; }
    }
}
