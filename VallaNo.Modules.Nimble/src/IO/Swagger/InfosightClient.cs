// The REST client of the remote sizing service (log in, then ask for the workload statistics),
// in the form of the client generated from the service's description, on RestSharp.
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using IO.Swagger.Client;
using IO.Swagger.Model;

namespace IO.Swagger.Client
{
    /// <summary>
    /// Holds one API object's base address and default headers. Each API class below builds its own
    /// Configuration, so a header added to one client's DefaultHeader, such as a bearer token, is
    /// not sent by the other.
    /// </summary>
    public class Configuration
    {
        public Configuration(string basePath) { BasePath = basePath; }

        public string BasePath { get; }

        /// <summary>Headers sent with every call, such as the bearer token.</summary>
        public IDictionary<string, string> DefaultHeader { get; } = new Dictionary<string, string>();

        /// <summary>Posts a JSON body and reads the JSON answer; a failed call throws <see cref="ApiException"/>.</summary>
        internal async Task<T> PostAsync<T>(string path, object body)
        {
            // Every call builds a new request and a new RestClient and copies each default header
            // onto the request, so nothing from one call carries over to the next.
            var request = new RestRequest(path, Method.POST);
            foreach (var header in DefaultHeader)
            {
                request.AddHeader(header.Key, header.Value);
            }
            // The body goes through Json.NET, so the JsonProperty names on the model classes (such
            // as "username") are what the service receives.
            request.AddParameter("application/json", JsonConvert.SerializeObject(body), ParameterType.RequestBody);
            var response = await new RestClient(BasePath).ExecuteAsync(request);
            // A status of 0 together with an error exception means no HTTP answer arrived, for
            // example when the host cannot be reached; the exception then carries code 0 and the
            // transport's message.
            if (response.ErrorException != null && response.StatusCode == 0)
            {
                throw new ApiException(0, $"Error calling {path}: {response.ErrorMessage}", response.ErrorMessage);
            }
            // Any status from 400 upward throws, with the response body kept as ErrorContent.
            // Lower codes fall through, and their content is deserialized as T.
            if ((int)response.StatusCode >= 400)
            {
                throw new ApiException((int)response.StatusCode, $"Error calling {path}: {response.StatusDescription}", response.Content);
            }
            return JsonConvert.DeserializeObject<T>(response.Content);
        }
    }

    /// <summary>
    /// ErrorCode is the HTTP status, or 0 when no response came back; ErrorContent is the response
    /// body for HTTP errors and the transport's error message otherwise.
    /// </summary>
    public class ApiException : Exception
    {
        public ApiException(int errorCode, string message, object errorContent) : base(message)
        {
            ErrorCode = errorCode;
            ErrorContent = errorContent;
        }

        public int ErrorCode { get; }
        public object ErrorContent { get; }
    }
}

namespace IO.Swagger.Model
{
    public class LoginRequest
    {
        public LoginRequest(string username = null, string password = null)
        {
            Username = username;
            Password = password;
        }

        [JsonProperty("username")] public string Username { get; set; }
        [JsonProperty("password")] public string Password { get; set; }
    }

    public class AccessTokenResponse
    {
        [JsonProperty("access_token")] public string AccessToken { get; set; }
        /// <summary>Unix time in seconds, as text.</summary>
        [JsonProperty("expires_on")] public string ExpiresOn { get; set; }
    }

    public class InputParameters
    {
        /// <summary>
        /// Json.NET's default settings write null members, so a request built without arguments
        /// sends "answer" and "async" as null.
        /// </summary>
        public InputParameters(string answer = null, bool? async = null)
        {
            Answer = answer;
            Async = async;
        }

        [JsonProperty("answer")] public string Answer { get; set; }
        [JsonProperty("async")] public bool? Async { get; set; }
    }

    public class OutputParameters
    {
        /// <summary>
        /// Typed as object, so Json.NET gives a JSON object or array here as a token tree, and a
        /// plain value as the matching primitive; the caller decides how to read it.
        /// </summary>
        [JsonProperty("answer")] public object Answer { get; set; }
    }

    public class WebServiceResult
    {
        [JsonProperty("success")] public bool? Success { get; set; }
        [JsonProperty("errorMessage")] public string ErrorMessage { get; set; }
        [JsonProperty("outputParameters")] public OutputParameters OutputParameters { get; set; }
    }
}

namespace IO.Swagger.Api
{
    public class UserApi
    {
        public UserApi(string basePath) { Configuration = new Configuration(basePath); }

        public Configuration Configuration { get; }

        /// <summary>
        /// The returned AccessToken is not stored. To send it with later calls, a caller adds it to
        /// the other API's Configuration.DefaultHeader, since the two APIs share no configuration.
        /// </summary>
        public Task<AccessTokenResponse> LoginAsync(LoginRequest loginRequest) => Configuration.PostAsync<AccessTokenResponse>("/login", loginRequest);
    }

    public class InfosightServiceApi
    {
        public InfosightServiceApi(string basePath) { Configuration = new Configuration(basePath); }

        public Configuration Configuration { get; }

        /// <summary>
        /// PostAsync throws only on transport or HTTP-status errors. A failure reported inside a
        /// successful answer (Success, ErrorMessage) therefore arrives as a normal result, and the
        /// caller has to check it.
        /// </summary>
        public Task<WebServiceResult> AllStatsAsync(InputParameters inputParameters) => Configuration.PostAsync<WebServiceResult>("/api/InfosightService/1.0", inputParameters);
    }
}
