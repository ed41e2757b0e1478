// Stand-in for IO.Swagger.Client, the generated Cherwell REST client's plumbing: written from the
// calls that Evmeto.Cherwell.Library makes, over RestSharp and Newtonsoft.Json.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using RestSharp;

namespace IO.Swagger.Client
{
    public class ApiClient
    {
        public RestClient RestClient { get; } = new RestClient();
    }

    public class Configuration
    {
        public ApiClient ApiClient { get; } = new ApiClient();

        public IDictionary<string, string> DefaultHeader { get; } = new Dictionary<string, string>();

        public string AccessToken { get; set; }

        public string BasePath
        {
            get { return ApiClient.RestClient.BaseUrl?.ToString(); }
            set { ApiClient.RestClient.BaseUrl = new Uri(value); }
        }

        public void AddDefaultHeader(string key, string value)
        {
            DefaultHeader[key] = value;
        }
    }

    /// <summary>
    /// Thrown for every response outside 2xx; ErrorContent is the response body as text.
    /// </summary>
    public class ApiException : Exception
    {
        public int ErrorCode { get; }

        public string ErrorContent { get; }

        public ApiException(int errorCode, string message, string errorContent) : base(message)
        {
            ErrorCode = errorCode;
            ErrorContent = errorContent;
        }
    }

    /// <summary>
    /// Sends one request with the configuration's headers and turns a non-success status into an
    /// ApiException.
    /// </summary>
    public abstract class ApiBase
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver(),
            NullValueHandling = NullValueHandling.Ignore
        };

        public Configuration Configuration { get; }

        protected ApiBase(Configuration configuration)
        {
            Configuration = configuration;
        }

        protected ApiBase(string basePath) : this(new Configuration { BasePath = basePath })
        {
        }

        protected static string Segment(object value)
        {
            return Uri.EscapeDataString(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
        }

        protected IRestResponse Send(string operation, Method method, string resource, object body = null, Action<RestRequest> build = null)
        {
            var request = new RestRequest(resource, method);
            foreach (var header in Configuration.DefaultHeader)
            {
                request.AddHeader(header.Key, header.Value);
            }
            if (!string.IsNullOrEmpty(Configuration.AccessToken))
            {
                request.AddHeader("Authorization", "Bearer " + Configuration.AccessToken);
            }
            if (body != null)
            {
                request.AddParameter("application/json", JsonConvert.SerializeObject(body, Settings), ParameterType.RequestBody);
            }
            build?.Invoke(request);

            var response = Configuration.ApiClient.RestClient.Execute(request);
            var status = (int)response.StatusCode;
            // This stub throws for every status outside 200 to 299, including 1xx and 3xx, and it
            // puts the transport error message ahead of the body in the message text. The
            // generated Swagger C# client's default exception factory throws only for status 400
            // and above, with the body in the message, or for status 0 (no response), with the
            // error message.
            if (status < 200 || status > 299)
            {
                throw new ApiException(status, $"Error calling {operation}: {response.ErrorMessage ?? response.Content}", response.Content);
            }
            return response;
        }

        protected T Send<T>(string operation, Method method, string resource, object body = null, Action<RestRequest> build = null)
        {
            return JsonConvert.DeserializeObject<T>(Send(operation, method, resource, body, build).Content, Settings);
        }
    }
}
