using System;
using System.Collections.Generic;
using System.Linq;
using IO.Swagger.Api;
using IO.Swagger.Model;
using Evmeto.Cherwell.Library.Data;
using Newtonsoft.Json;
using RestSharp;
using IO.Swagger.Client;
using System.Text.RegularExpressions;
using System.Management.Automation;
using System.Net;
using System.Net.Security;

namespace Evmeto.Cherwell.Library.Domain
{
	public class CherwellClient : ICherwellClient
	{
		private IO.Swagger.Client.Configuration _configuration;
		private ServiceApi _serviceApi;
		private CherwellTokenManager _tokenManager;

		public ConnectionProperties Connection { get; set; }

		private string AccessToken
		{
			get
			{
				return _tokenManager.GetAccessToken(Connection);
			}
		}

		public CherwellClient(ConnectionProperties connection)
		{
			Connection = connection;
			Initialize();
		}

		public void Initialize()
		{
			_configuration = new IO.Swagger.Client.Configuration();
			_configuration.BasePath = Connection.WebServiceUrl;

			_serviceApi = new ServiceApi(_configuration);
			_tokenManager = new CherwellTokenManager(this);

			ConfigureSecurity();
			ConfigureWebProxy();
		}

		private void ConfigureSecurity()
		{
			if (!new Uri(Connection.WebServiceUrl).Scheme.ToLower().Contains("https"))
			{
				return;
			}

			ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

			if (Connection.SkipCertificateCheck)
			{
				_configuration.ApiClient.RestClient.RemoteCertificateValidationCallback = delegate (object sender, System.Security.Cryptography.X509Certificates.X509Certificate certification, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
				{
					return true;
				};
			}
		}

		private void ConfigureWebProxy()
		{
			if (string.IsNullOrEmpty(Connection.ProxyServerUrl))
			{
				return;
			}

			var webProxy = new WebProxy(Connection.ProxyServerUrl)
			{
				BypassProxyOnLocal = true,
				UseDefaultCredentials = false,
				Credentials = new NetworkCredential(Connection.ProxyUserName, Connection.ProxyPassword, Connection.ProxyDomain),
			};

			_configuration.ApiClient.RestClient.Proxy = webProxy;
		}


		/// <summary>
		/// Login to Cherwell
		/// </summary>
		/// <param name="connection"></param>
		/// <returns></returns>
		public ICherwellToken Login(ConnectionProperties connection)
		{
			try
			{
				return new CherwellToken(
					_serviceApi.ServiceToken(
						grantType: "password",
						clientId: connection.ClientKey,
						refreshToken: null,
						username: connection.Username,
						password: connection.Password,
						token: null,
						authId: "Internal",
						host: null));
			}
			catch (ApiException ex)
			{
				HandleError(ex);
				throw;
			}
		}


		private void Logout()
		{
			try
			{
				if (string.IsNullOrEmpty(AccessToken))
				{
					return; //No point logging out if never logged in or token none is available 
				}
				_serviceApi.Configuration.AccessToken = AccessToken;
				_serviceApi.ServiceLogoutUserV1();
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Login to Cherwell using Refresh Token
		/// </summary>
		public ICherwellToken RefreshToken(ConnectionProperties connection, string token)
		{
			try
			{
				return new CherwellToken(
					_serviceApi.ServiceToken(
						grantType: "refresh_token",
						clientId: connection.ClientKey,
						refreshToken: null,
						username: connection.Username,
						password: connection.Password,
						token: token,
						authId: "Internal",
						host: null));
			}
			catch (ApiException ex)
			{
				HandleError(ex);
				throw;
			}
		}

		/// <summary>
		/// Create a new record matching the specified business object type.
		/// </summary>
		/// <param name="objectName"></param>
		/// <param name="values"></param>
		/// <returns></returns>
		public string NewRecord(string objectName, IDictionary<string, string> values)
		{
			try
			{
				var businessObjectApi = CreateBusinessObjectApi(AccessToken);
				var boId = GetBusinessObjectId(businessObjectApi, objectName);
				var fieldValues = GetFieldTemplateItems(boId).ToList();
				SetFieldValues(values, fieldValues);

				var request = new TrebuchetWebApiDataContractsBusinessObjectSaveRequest
				{
					BusObId = boId,
					Fields = fieldValues
				};

				return businessObjectApi.BusinessObjectSaveBusinessObjectV1(request).BusObRecId;
			}
			catch (ApiException ex)
			{
				HandleError(ex);
				throw;
			}
		}

		/// <summary>
		/// Save changes to a record matching the specified business object type and ID.
		/// </summary>
		/// <param name="objectName"></param>
		/// <param name="recordId"></param>
		/// <param name="values"></param>
		public void SetRecord(string objectName, string recordId, IDictionary<string, string> values)
		{
			try
			{
				var businessObjectApi = CreateBusinessObjectApi(AccessToken);
				var boId = GetBusinessObjectId(businessObjectApi, objectName);
				var fieldValues = GetFieldTemplateItems(boId).ToList();
				SetFieldValues(values, fieldValues);

				var request = new TrebuchetWebApiDataContractsBusinessObjectSaveRequest
				{
					BusObRecId = recordId,
					BusObId = boId,
					Fields = fieldValues
				};

				businessObjectApi.BusinessObjectSaveBusinessObjectV1(request);
			}
			catch (ApiException ex)
			{
				HandleError(ex);
				throw;
			}
		}

		/// <summary>
		/// Delete the specified record
		/// </summary>
		/// <param name="objectName"></param>
		/// <param name="recordId"></param>
		public void DeleteRecord(string objectName, string recordId)
		{
			try
			{
				var businessObjectApi = CreateBusinessObjectApi(AccessToken);
				var boId = GetBusinessObjectId(businessObjectApi, objectName);

				businessObjectApi.BusinessObjectDeleteBusinessObjectByRecIdV1(boId, recordId);
			}
			catch (ApiException ex)
			{
				HandleError(ex);
				throw;
			}
		}

		/// <summary>
		/// Return a list of records which match the specified search data
		/// </summary>
		/// <param name="getRecordData"></param>
		public IEnumerable<IBusinessObjectRecord> GetRecord(GetRecordData getRecordData)
		{
			if (getRecordData.Limit == null || getRecordData.Limit == 0)
			{
				getRecordData.Limit = GetRecordData.MaxLimit;
			}

			if (getRecordData.Limit > GetRecordData.MaxLimit)
			{
				throw new ApplicationException(string.Format("Specified record limit must be under {0} records.", GetRecordData.MaxLimit));
			}

			getRecordData.PageSize = getRecordData.Limit.Value;
			return GetRecordWithPaging(getRecordData);
		}

		/// <summary>
		/// Get records data, paging records as results are downloaded
		/// </summary>
		/// <param name="getRecordData"></param>
		/// <returns></returns>
		public IEnumerable<IBusinessObjectRecord> GetRecordWithPaging(GetRecordData getRecordData)
		{
			try
			{
				var searchesApi = CreateSearchApi(AccessToken);
				var request = CreateRequest(getRecordData);
				var businessObjects = new List<IBusinessObjectRecord>();

				if (getRecordData.Limit <= getRecordData.PageSize)
				{
					request.PageSize = getRecordData.Limit.Value;
					var results = searchesApi.SearchesGetSearchResultsAdHocV1(request);

					businessObjects.AddRange(results.BusinessObjects.Select(r => new BusinessObjectRecord(r)));

					return businessObjects;
				}

				var page = getRecordData.PageNumber == 0 ? 1 : getRecordData.PageNumber;
				while (true)
				{
					request.PageNumber = page;
					request.PageSize = getRecordData.PageSize;

					var results = searchesApi.SearchesGetSearchResultsAdHocV1(request);
					var recordCount = results.BusinessObjects.Count;

					if (recordCount == 0)
					{
						break;
					}

					if (recordCount + businessObjects.Count > getRecordData.Limit)
					{
						var toAdd = getRecordData.Limit.Value - businessObjects.Count;
						businessObjects.AddRange(results.BusinessObjects.Take(toAdd).Select(r => new BusinessObjectRecord(r)));
						break;
					}

					businessObjects.AddRange(results.BusinessObjects.Select(r => new BusinessObjectRecord(r)));

					page++;
				}

				return businessObjects;
			}
			catch (ApiException ex)
			{
				HandleError(ex);
				throw;
			}
		}


		private TrebuchetWebApiDataContractsSearchesSearchResultsRequest CreateRequest(GetRecordData getRecordData)
		{
			var businessObjectApi = CreateBusinessObjectApi(AccessToken);
			var busObId = GetBusinessObjectId(businessObjectApi, getRecordData.ObjectName);

			var request = new TrebuchetWebApiDataContractsSearchesSearchResultsRequest
			{
				BusObId = busObId,
				IncludeAllFields = true,
			};

			//Including link properties (eg. CSMIncident.Requestor.Email) seems to significantly slow down calls
			//only include link properties if we're getting services. 
			if (getRecordData.ObjectName == "Service")
			{
				request.IncludeAllFields = false;
				request.Fields = GetFieldDefinitionItems(getRecordData.ObjectName).Where(f => f.Name != "PageDisplay").Select(f => f.FieldId).ToList();
			}

			if (getRecordData.Filters?.Any() == true)
				request.Filters = getRecordData.Filters.Select(f => f.ToCherwellFilterInfo()).ToList();

			if (getRecordData.Sorting?.Any() == true)
				request.Sorting = getRecordData.Sorting.Select(s => s.ToCherwellSortInfo()).ToList();

			return request;
		}

		/// <summary>
		/// Return a single record with the specified ID.
		/// </summary>
		/// <param name="objectName"></param>
		/// <param name="recordId"></param>
		public IBusinessObjectRecord GetRecord(string objectName, string recordId)
		{
			try
			{
				var businessObjectApi = CreateBusinessObjectApi(AccessToken);
				var boId = GetBusinessObjectId(businessObjectApi, objectName);

				var cherwellBusinessObject = businessObjectApi.BusinessObjectGetBusinessObjectByRecIdV1(boId, recordId);

				return new BusinessObjectRecord(cherwellBusinessObject);
			}
			catch (ApiException ex)
			{
				HandleError(ex);
				throw;
			}
		}

		/// <summary>
		/// Upload attachment contents to the specified record
		/// </summary>
		/// <param name="uploadAttachmentData"></param>
		public IBusinessObjectAttachment UploadAttachmentContent(UploadAttachmentData uploadAttachmentData)
		{
			try
			{
				var businessObjectApi = CreateBusinessObjectApi(AccessToken);
				var busObId = GetBusinessObjectId(businessObjectApi, uploadAttachmentData.ObjectName);

				var attachmentId = businessObjectApi.BusinessObjectUploadBusinessObjectAttachmentByIdAndRecIdV1(
					uploadAttachmentData.Content,
					uploadAttachmentData.Filename,
					busObId,
					uploadAttachmentData.RecordId,
					0,
					uploadAttachmentData.Content.Length,
					string.Empty,
					uploadAttachmentData.DisplayText);
							   
				attachmentId = attachmentId.Replace("\"", ""); //Remove " character from beginning and end of ID string

				var uploadAttachment = businessObjectApi
					.BusinessObjectGetBusinessObjectAttachmentsByIdAndRecIdV1(busObId, uploadAttachmentData.RecordId, "File", "Imported")
					.Attachments
					.Single(attachment => attachment.AttachmentFileId == attachmentId);

				return new BusinessObjectAttachment(uploadAttachment);
			}
			catch (ApiException ex)
			{
				HandleError(ex);
				throw;
			}
		}

		/// <summary>
		/// Download attachment
		/// </summary>
		/// <param name="objectName"></param>
		/// <param name="recordId"></param>
		/// <param name="attachmentId"></param>
		/// <returns></returns>
		public byte[] DownloadAttachmentContent(string objectName, string recordId, string attachmentId)
		{
			try
			{
				var businessObjectApi = CreateBusinessObjectApi(AccessToken);
				var busObId = GetBusinessObjectId(businessObjectApi, objectName);

				return businessObjectApi.BusinessObjectGetBusinessObjectAttachmentByAttachmentIdV1(attachmentId, busObId, recordId);
			}
			catch (ApiException ex)
			{
				HandleError(ex);
				throw;
			}
		}

		public IEnumerable<IBusinessObjectAttachment> GetAttachmentInfo(string objectName, string recordId)
		{
			try
			{
				var businessObjectApi = CreateBusinessObjectApi(AccessToken);
				var busObId = GetBusinessObjectId(businessObjectApi, objectName);

				return businessObjectApi
					.BusinessObjectGetBusinessObjectAttachmentsByIdAndRecIdV1(busObId, recordId, "File", "Imported")
					.Attachments
					.Select(attachment => new BusinessObjectAttachment(attachment));
			}
			catch (ApiException ex)
			{
				HandleError(ex);
				throw;
			}
		}

		/// <summary>
		/// Get a list of all available business objects.
		/// </summary>
		public IEnumerable<IBusinessObjectSummary> GetObjectSummaries()
		{
			try
			{
				var businessObjectApi = CreateBusinessObjectApi(AccessToken);
				var objectSummaries = businessObjectApi.BusinessObjectGetBusinessObjectSummariesV1(type: "All");

				var result = new List<BusinessObjectSummary>();

				//Include all group summaries just as regular objects. O365 in particular
				//includes the main objects as groups - this helps to find the type we're after.
				foreach (var summary in objectSummaries)
				{
					result.Add(new BusinessObjectSummary(summary));
					result.AddRange(summary.GroupSummaries.Select(x => new BusinessObjectSummary(x)));
				}

				return result;
			}
			catch (ApiException ex)
			{
				HandleError(ex);
				throw;
			}
		}


		/// <summary>
		/// Gets a list of fields/properties in the specified object.
		/// </summary>
		/// <param name="objectName"></param>
		public IEnumerable<IBusinessObjectFieldDefinition> GetFieldDefinitionItems(string objectName)
		{
			try
			{
				var businessObjectApi = CreateBusinessObjectApi(AccessToken);
				var businessObjectId = GetBusinessObjectId(businessObjectApi, objectName);

				return businessObjectApi.BusinessObjectGetBusinessObjectSchemaV1(businessObjectId)
					.FieldDefinitions.Select(r => new BusinessObjectFieldDefinition(r));
			}
			catch (ApiException ex)
			{
				HandleError(ex);
				throw;
			}
		}

		/// <summary>
		/// Gets a list of valid values in the specified field when certain field/value combinations are selected
		/// </summary>
		/// <param name="fieldId"></param>
		/// <param name="values"></param>
		/// <returns></returns>
		public IEnumerable<string> GetFieldValidValues(string fieldId, IDictionary<string, string> values)
		{
			try
			{
				var businessObjectId = GetBusinessObjectId(fieldId);
				var fieldName = GetFieldId(fieldId);

				var businessObjectApi = CreateBusinessObjectApi(AccessToken);
				var fieldValues = GetFieldTemplateItems(businessObjectId).ToList();
				SetFieldValues(values, fieldValues);

				var request = new TrebuchetWebApiDataContractsBusinessObjectFieldValuesLookupRequest
				{
					BusObId = businessObjectId,
					FieldId = fieldName,
					Fields = fieldValues
				};

				var response = businessObjectApi.BusinessObjectFieldValuesLookupV1(request);
				return response.Values.Distinct(); //Cherwell seems to produce lists with duplicate values...
			}
			catch (ApiException ex)
			{
				HandleError(ex);
				throw;
			}
		}

		private static string GetBusinessObjectId(string boQualifiedFieldId)
		{
			var match = Regex.Match(boQualifiedFieldId, @"BO:(.*),FI:.*");

			if (match.Success && match.Groups.Count > 0)
			{
				return match.Groups[1].Value;
			}

			return null;
		}

		private static string GetFieldId(string boQualifiedFieldId)
		{
			var match = Regex.Match(boQualifiedFieldId, @"BO:.*,FI:(.*)");

			if (match.Success && match.Groups.Count > 0)
			{
				return match.Groups[1].Value;
			}

			return null;
		}

		/// <summary>
		/// Return a BusinessObjectApi object bound to the specified bearer token
		/// </summary>
		private BusinessObjectApi CreateBusinessObjectApi(string accessToken)
		{
			var api = new BusinessObjectApi(Connection.WebServiceUrl);
			api.Configuration.ApiClient.RestClient.Proxy = _configuration.ApiClient.RestClient.Proxy;
			api.Configuration.ApiClient.RestClient.RemoteCertificateValidationCallback = _configuration.ApiClient.RestClient.RemoteCertificateValidationCallback;
			api.Configuration.AddDefaultHeader("Authorization", "Bearer " + accessToken);

			return api;
		}

		/// <summary>
		/// Return a SearchesApi object bound to the specified bearer token
		/// </summary>
		private SearchesApi CreateSearchApi(string accessToken)
		{
			var api = new SearchesApi(Connection.WebServiceUrl);
			api.Configuration.ApiClient.RestClient.Proxy = _configuration.ApiClient.RestClient.Proxy;
			api.Configuration.ApiClient.RestClient.RemoteCertificateValidationCallback = _configuration.ApiClient.RestClient.RemoteCertificateValidationCallback;
			api.Configuration.AddDefaultHeader("Authorization", "Bearer " + accessToken);

			return api;
		}

		/// <summary>
		/// Gets the ID (not the display name) of a business object matching the specified name.
		/// </summary>
		/// <param name="businessObjectApi"></param>
		/// <param name="objectName"></param>
		private string GetBusinessObjectId(BusinessObjectApi businessObjectApi, string objectName)
		{
			var businessObject = businessObjectApi.BusinessObjectGetBusinessObjectSummaryByNameV1(objectName);
			if (businessObject == null || !businessObject.Any())
			{
				throw new RuntimeException("Could not locate business object for: " + objectName + ".");
			}

			return businessObject[0].BusObId;
		}

		/// <summary>
		/// Gets a list of fields in the business object with the specified ID.
		/// </summary>
		/// <param name="businessObjectId"></param>
		private IEnumerable<TrebuchetWebApiDataContractsBusinessObjectFieldTemplateItem> GetFieldTemplateItems(string businessObjectId)
		{
			var businessObjectApi = CreateBusinessObjectApi(AccessToken);
			var request = new TrebuchetWebApiDataContractsBusinessObjectTemplateRequest
			{
				BusObId = businessObjectId,
				IncludeAll = true
			};

			return businessObjectApi.BusinessObjectGetBusinessObjectTemplateV1(request).Fields;
		}

		/// <summary>
		/// Sets the Cherwell fields in the given items dictionary to the value in the corresponding field in the PowerShell CmdLet.
		/// </summary>
		/// <remarks>
		/// This is expected to be used when generating fields from the values retrieved from <see cref="GetFieldTemplateItems"/>.
		/// Since setting of json on cmdlet properties is no possible at this time, this function is used to take in the generated items and set their 'value'.
		/// The Cherwell API serializes the object to json and sends it back on save.
		/// </remarks>
		private static void SetFieldValues(IDictionary<string, string> values, IList<TrebuchetWebApiDataContractsBusinessObjectFieldTemplateItem> templateValues)
		{
			foreach (var item in values)
			{
				var field = GetTemplateField(templateValues, item.Key);
				field.Value = item.Value;
				field.Dirty = true;
			}
		}

		/// <summary>
		/// Gets the specified field model from the template fields.
		/// </summary>
		/// <param name="templateFields">The fields to get the specified field from.</param>
		/// <param name="name">The name of the field to get.</param>
		/// <returns>The field that was requested.</returns>
		/// <exception cref="RuntimeException">Couldn't find a field where the name matched.</exception>
		private static TrebuchetWebApiDataContractsBusinessObjectFieldTemplateItem GetTemplateField(IEnumerable<TrebuchetWebApiDataContractsBusinessObjectFieldTemplateItem> templateFields, string name)
		{
			var field = templateFields.FirstOrDefault(s => s.Name.Equals(name));
			if (field == null)
			{
				throw new RuntimeException("Could not locate field: " + name + ".");
			}

			return field;
		}

		private void HandleError(ApiException e)
		{
			//Note: The swagger generator using in the calling c# program produces errors with an unhelpful message
			//related to the returned XML/JSON containing invalid characters. It may be necessary to recurse
			//innerexceptions to find the first(?) that is a recognised JSON exception and extract
			//the error data - but if the error messages encountered are unhelpful we'll have to revisit this.
			if (e.ErrorContent == null)
			{
				return;
			}

			try
			{
				dynamic errorJson = Newtonsoft.Json.JsonConvert.DeserializeAnonymousType(e.ErrorContent, new { errorMessage = "" });

				if (errorJson == null)
				{
					return;
				}

				if (string.IsNullOrEmpty(errorJson.errorMessage) == false)
				{
					throw new RuntimeException(errorJson.errorMessage);
				}
			}
			catch (JsonReaderException)
			{
				//We couldn't deserialise the error message to JSON properly. Throw a runtime
				//exception with as much information as we have.
				throw new RuntimeException($"Error code: {e.ErrorCode}. Error message: {e.Message}. Error content: {e.ErrorContent}.");
			}
		}

	}
}
