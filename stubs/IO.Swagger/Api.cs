// Stand-in for IO.Swagger.Api, the generated Cherwell REST client's endpoints: only the calls that
// Evmeto.Cherwell.Library makes, each a real HTTP request to the Cherwell REST API.
using System.Collections.Generic;
using IO.Swagger.Client;
using IO.Swagger.Model;
using RestSharp;

namespace IO.Swagger.Api
{
    public class ServiceApi : ApiBase
    {
        public ServiceApi(Configuration configuration) : base(configuration)
        {
        }

        /// <summary>
        /// Password grant with username and password; refresh grant with the refresh token, which
        /// callers pass as refreshToken or as token.
        /// </summary>
        public TrebuchetWebApiDataContractsSecurityTokenResponse ServiceToken(string grantType, string clientId, string refreshToken = null, string username = null, string password = null, string token = null, string authId = null, string host = null)
        {
            var fields = new Dictionary<string, string>
            {
                ["grant_type"] = grantType,
                ["client_id"] = clientId,
                ["username"] = username,
                ["password"] = password,
                ["refresh_token"] = refreshToken ?? token
            };

            return Send<TrebuchetWebApiDataContractsSecurityTokenResponse>(nameof(ServiceToken), Method.POST, "token", build: request =>
            {
                if (authId != null)
                {
                    request.AddQueryParameter("auth_mode", authId);
                }
                foreach (var field in fields)
                {
                    if (field.Value != null)
                    {
                        request.AddParameter(field.Key, field.Value, ParameterType.GetOrPost);
                    }
                }
            });
        }

        public void ServiceLogoutUserV1()
        {
            Send(nameof(ServiceLogoutUserV1), Method.DELETE, "api/V1/logout");
        }
    }

    public class BusinessObjectApi : ApiBase
    {
        public BusinessObjectApi(string basePath) : base(basePath)
        {
        }

        public TrebuchetWebApiDataContractsBusinessObjectSaveResponse BusinessObjectSaveBusinessObjectV1(TrebuchetWebApiDataContractsBusinessObjectSaveRequest request)
        {
            return Send<TrebuchetWebApiDataContractsBusinessObjectSaveResponse>(nameof(BusinessObjectSaveBusinessObjectV1), Method.POST, "api/V1/savebusinessobject", request);
        }

        public void BusinessObjectDeleteBusinessObjectByRecIdV1(string busobid, string busobrecid)
        {
            Send(nameof(BusinessObjectDeleteBusinessObjectByRecIdV1), Method.DELETE, $"api/V1/deletebusinessobject/busobid/{Segment(busobid)}/busobrecid/{Segment(busobrecid)}");
        }

        public TrebuchetWebApiDataContractsBusinessObjectReadResponse BusinessObjectGetBusinessObjectByRecIdV1(string busobid, string busobrecid)
        {
            return Send<TrebuchetWebApiDataContractsBusinessObjectReadResponse>(nameof(BusinessObjectGetBusinessObjectByRecIdV1), Method.GET, $"api/V1/getbusinessobject/busobid/{Segment(busobid)}/busobrecid/{Segment(busobrecid)}");
        }

        /// <summary>
        /// Uploads the body as one chunk and returns the new attachment's file id as a JSON string.
        /// </summary>
        public string BusinessObjectUploadBusinessObjectAttachmentByIdAndRecIdV1(byte[] body, string filename, string busobid, string busobrecid, long offset, long totalsize, string attachmentid, string displaytext)
        {
            return Send(nameof(BusinessObjectUploadBusinessObjectAttachmentByIdAndRecIdV1), Method.POST,
                $"api/V1/uploadbusinessobjectattachment/filename/{Segment(filename)}/busobid/{Segment(busobid)}/busobrecid/{Segment(busobrecid)}/offset/{Segment(offset)}/totalsize/{Segment(totalsize)}",
                build: request =>
                {
                    request.AddQueryParameter("attachmentid", attachmentid ?? string.Empty);
                    request.AddQueryParameter("displaytext", displaytext ?? string.Empty);
                    request.AddParameter("application/octet-stream", body, ParameterType.RequestBody);
                }).Content;
        }

        public TrebuchetWebApiDataContractsBusinessObjectAttachmentsResponse BusinessObjectGetBusinessObjectAttachmentsByIdAndRecIdV1(string busobid, string busobrecid, string type, string attachmenttype)
        {
            return Send<TrebuchetWebApiDataContractsBusinessObjectAttachmentsResponse>(nameof(BusinessObjectGetBusinessObjectAttachmentsByIdAndRecIdV1), Method.GET,
                $"api/V1/getbusinessobjectattachments/busobid/{Segment(busobid)}/busobrecid/{Segment(busobrecid)}/type/{Segment(type)}/attachmenttype/{Segment(attachmenttype)}");
        }

        public byte[] BusinessObjectGetBusinessObjectAttachmentByAttachmentIdV1(string attachmentid, string busobid, string busobrecid)
        {
            return Send(nameof(BusinessObjectGetBusinessObjectAttachmentByAttachmentIdV1), Method.GET,
                $"api/V1/getbusinessobjectattachment/attachmentid/{Segment(attachmentid)}/busobid/{Segment(busobid)}/busobrecid/{Segment(busobrecid)}").RawBytes;
        }

        public List<TrebuchetWebApiDataContractsBusinessObjectSummary> BusinessObjectGetBusinessObjectSummariesV1(string type)
        {
            return Send<List<TrebuchetWebApiDataContractsBusinessObjectSummary>>(nameof(BusinessObjectGetBusinessObjectSummariesV1), Method.GET, $"api/V1/getbusinessobjectsummaries/type/{Segment(type)}");
        }

        public List<TrebuchetWebApiDataContractsBusinessObjectSummary> BusinessObjectGetBusinessObjectSummaryByNameV1(string busobname)
        {
            return Send<List<TrebuchetWebApiDataContractsBusinessObjectSummary>>(nameof(BusinessObjectGetBusinessObjectSummaryByNameV1), Method.GET, $"api/V1/getbusinessobjectsummary/busobname/{Segment(busobname)}");
        }

        public TrebuchetWebApiDataContractsBusinessObjectSchemaResponse BusinessObjectGetBusinessObjectSchemaV1(string busobid)
        {
            return Send<TrebuchetWebApiDataContractsBusinessObjectSchemaResponse>(nameof(BusinessObjectGetBusinessObjectSchemaV1), Method.GET, $"api/V1/getbusinessobjectschema/busobid/{Segment(busobid)}");
        }

        public TrebuchetWebApiDataContractsBusinessObjectTemplateResponse BusinessObjectGetBusinessObjectTemplateV1(TrebuchetWebApiDataContractsBusinessObjectTemplateRequest request)
        {
            return Send<TrebuchetWebApiDataContractsBusinessObjectTemplateResponse>(nameof(BusinessObjectGetBusinessObjectTemplateV1), Method.POST, "api/V1/getbusinessobjecttemplate", request);
        }

        public TrebuchetWebApiDataContractsBusinessObjectFieldValuesLookupResponse BusinessObjectFieldValuesLookupV1(TrebuchetWebApiDataContractsBusinessObjectFieldValuesLookupRequest request)
        {
            return Send<TrebuchetWebApiDataContractsBusinessObjectFieldValuesLookupResponse>(nameof(BusinessObjectFieldValuesLookupV1), Method.POST, "api/V1/fieldvalues", request);
        }
    }

    public class SearchesApi : ApiBase
    {
        public SearchesApi(string basePath) : base(basePath)
        {
        }

        public TrebuchetWebApiDataContractsSearchesSearchResultsResponse SearchesGetSearchResultsAdHocV1(TrebuchetWebApiDataContractsSearchesSearchResultsRequest request)
        {
            return Send<TrebuchetWebApiDataContractsSearchesSearchResultsResponse>(nameof(SearchesGetSearchResultsAdHocV1), Method.POST, "api/V1/getsearchresults", request);
        }
    }
}
