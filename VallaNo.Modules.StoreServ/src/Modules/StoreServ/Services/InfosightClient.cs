using VallaNo.Services.Infosight;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace VallaNo.Modules.StoreServ.Services
{
    public class InfosightClient
    {
        public string BaseUrl { get; set; } = Properties.Settings.Default.InfosightUrl;
        public string DefaultFilter { get; set; } = "system.productFamily:8000";
        public string UserName { get; set; }
        public User User { get; set; }
        public bool SignedIn => IsUserSignedIn();
        private RestClient client;
        const string errorMessage = "Error retrieving Infosight data.";

        /// <summary>
        /// Default Constructor
        /// </summary>
        public InfosightClient()
        {
            // Forces TLS 1.2 for every connection in the process, not only this client, since the
            // setting is global.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            client = new RestClient(BaseUrl);
            // The container carries the sign-in cookie, so every later request on this client is
            // sent as the signed-in user.
            client.CookieContainer = new CookieContainer();
        }

        /// <summary>
        /// Synchronously sign into Infosight sets the user cookie 
        /// </summary>
        /// <param name="username">Infosight Username </param>
        /// <param name="password"></param>
        /// <returns>Authenticated user</returns>
        public User Authenticate(string username, string password)
        {
            var request = new RestRequest("auth/authenticate", Method.POST);
            request.AddParameter("username", username);
            request.AddParameter("password", password);

            // Cleared first so a failed sign-in leaves SignedIn false instead of keeping an
            // earlier user.
            User = null;

            var response = Execute(request);

            if (response.ErrorException != null)
            {
                throw response.ErrorException;
            }

            // A refused sign-in (an error status) returns null and leaves SignedIn false.
            if (!response.IsSuccessful)
            {
                return null;
            }

            // Takes the first cookie returned.
            var cookie = response.Cookies.FirstOrDefault();
            client.CookieContainer.Add(new Cookie(cookie.Name, cookie.Value, cookie.Path, cookie.Domain));
            User = JsonConvert.DeserializeObject<User>(response.Content);

            return User;
        }

        /// <summary>
        /// Asynchronously sign into Infosight sets the user cookie 
        /// </summary>
        /// <param name="username">Infosight Username </param>
        /// <param name="password"></param>
        /// <returns>Authenticated user</returns>
        public async Task<User> AuthenticateAsync(string username, string password)
        {
            User = null;

            var request = new RestRequest("auth/authenticate", Method.POST);
            request.AddParameter("username", username);
            request.AddParameter("password", password);


            var response = await ExecuteAsync(request);

            // On transport failure, an error message or an error status (a refused sign-in) the
            // method returns null rather than throwing, unlike the synchronous version.
            if (response.ErrorException == null && string.IsNullOrEmpty(response.ErrorMessage) && response.IsSuccessful)
            {
                var cookie = response.Cookies.FirstOrDefault();
                client.CookieContainer.Add(new Cookie(cookie.Name, cookie.Value, cookie.Path, cookie.Domain));
                User = JsonConvert.DeserializeObject<User>(response.Content);
            }

            return User;
        }

        /// <summary>
        /// Method to verify authentication
        /// </summary>
        /// <returns>Connect response</returns>
        public User Authenticate()
        {
            var request = new RestRequest("auth/authenticate", Method.GET);
            return Execute<User>(request);
        }

        /// <summary>
        /// Method to verify authentication
        /// </summary>
        /// <returns>User object</returns>
        public async Task<User> AuthenticateAsync()
        {
            var request = new RestRequest("auth/authenticate", Method.GET);
            return await ExecuteAsync<User>(request);
        }

        /// <summary>
        /// Synchronous method to sign out and clear the cookie
        /// </summary>
        public void Logout()
        {
            var request = new RestRequest("auth/authenticate", Method.DELETE);
            var response = Execute(request);
            User = null;
            client.CookieContainer = new CookieContainer();
        }

        /// <summary>
        /// Asynchronous method to sign out and clear the cookie
        /// </summary>
        public async Task LogoutAsync()
        {
            var request = new RestRequest("auth/authenticate", Method.DELETE);
            await ExecuteAsync<User>(request);
            User = null;
            client.CookieContainer = new CookieContainer();
        }

        /// <summary>
        /// Get user information
        /// </summary>
        /// <returns>Current infosight user information</returns>
        public User GetUserInformation()
        {
            var request = new RestRequest(Method.GET)
            {
                Resource = "auth/user"
            };
            return Execute<User>(request);
        }

        /// <summary>
        /// Gets all system view for each storage array registered in Infosight.  Results may span multiple pages
        /// </summary>
        /// <param name="filterString">String value to filter results by</param>
        /// <param name="count">Number per page</param>
        /// <param name="start">Index of the first result</param>
        /// <returns></returns>
        public async Task<RootObject> GetSystemsAsync(string filterString = null, int count = 10, int start = 0)
        {
            var request = new RestRequest("api/storeserv/systems", Method.GET);
            if (!string.IsNullOrEmpty(filterString))
            {
                // Matches the search text against serial numbers and company name in one filter
                // group.
                request.AddParameter("f", $"(serialNumberInserv:{filterString} serialNumberHP:{filterString} companyName:{filterString})");
            }
            if (!string.IsNullOrEmpty(DefaultFilter))
            {
                // The default filter is sent as a second "f" parameter alongside any search
                // filter, so both are applied.
                request.AddParameter("f", DefaultFilter);
            }
            // Start is sent only when past the first page; count is always sent.
            if (start > 0)
                request.AddParameter("start", start);
            request.AddParameter("count", count);

            return await ExecuteAsync<RootObject>(request);
        }

        /// <summary>
        /// Gets detail from the specified uri
        /// </summary>
        /// <param name="uri">Uri of resource detail </param>
        /// <returns></returns>
        public async Task<RootObject> GetSystemsByUri(string uri)
        {
            // The uri may arrive escaped and is unescaped before it becomes the request resource.
            uri = Uri.UnescapeDataString(uri);
            var request = new RestRequest(uri, Method.GET);

            return await ExecuteAsync<RootObject>(request);
        }

        /// <summary>
        /// Gets all node pairs from the specified uri
        /// </summary>
        /// <param name="uri">Uri of the node pairs resource</param>
        /// <returns>List of node pair members</returns>
        public async Task<System.Collections.Generic.List<NodePairMember>> GetNodePairsAsync(string uri)
        {
            var request = new RestRequest(uri);

            var nodePairQueryResponse = await ExecuteAsync<NodePairQueryResponse>(request);

            // Throws if the response deserialized to null.
            return nodePairQueryResponse.Members;
        }

        public async Task<System.Collections.Generic.List<DiskMember>> GetDisksAsync(string uri)
        {
            var request = new RestRequest(uri);
            // A large page size requests all disks in one response instead of paging.
            request.AddParameter("count", 9999);

            var diskQueryResponse = await ExecuteAsync<DiskQueryResponse>(request);

            return diskQueryResponse.Members;
        }

        /// <summary>
        /// Execute the request and returns response synchronously
        /// </summary>
        /// <typeparam name="T">Type to return - must be a new object</typeparam>
        /// <param name="request">Rest Request</param>
        /// <returns>Response type T</returns>
        public T Execute<T>(RestRequest request) where T : new()
        {
            // Only transport and deserialization failures raise; an HTTP error status returns
            // whatever Data deserialized, possibly null.
            IRestResponse<T> response = client.Execute<T>(request);

            if (response.ErrorException != null)
            {
                throw new ApplicationException(errorMessage, response.ErrorException);
            }

            return response.Data;
        }

        /// <summary>
        /// Execute the request and returns response asynchronously
        /// </summary>
        /// <typeparam name="T">Type to return - must be a new object</typeparam>
        /// <param name="request">Rest Request</param>
        /// <returns>Response type T</returns>
        public Task<T> ExecuteAsync<T>(RestRequest request) where T : new()
        {
            var taskCompletionSource = new TaskCompletionSource<T>();
            // Adapts RestSharp's callback API to a Task; errors fault the task with the raw
            // exception, not wrapped as in Execute.
            client.ExecuteAsync<T>(request, (response) =>
            {
                if (response.ErrorException != null)
                {
                    taskCompletionSource.SetException(response.ErrorException);
                    return;
                }
                taskCompletionSource.SetResult(response.Data);
            });

            return taskCompletionSource.Task;
        }

        /// <summary>
        /// Execute the request returning base restsharp response synchronously
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public IRestResponse Execute(RestRequest request)
        {
            IRestResponse response = client.Execute(request);

            if (response.ErrorException != null)
            {
                throw new ApplicationException(errorMessage, response.ErrorException);
            }

            return response;
        }

        /// <summary>
        /// Execute the request returning base restsharp response asynchronously
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public Task<IRestResponse> ExecuteAsync(RestRequest request)
        {
            var taskCompletionSource = new TaskCompletionSource<IRestResponse>();
            // Never faults: the caller must inspect ErrorException and ErrorMessage itself.
            client.ExecuteAsync(request, (RestSharp.IRestResponse response) =>
            {
                taskCompletionSource.SetResult(response);
            });

            return taskCompletionSource.Task;
        }

        public bool IsUserSignedIn()
        {
            bool retval = false;
            if (User != null)
            {
                // Signed in only while the user's expiry, compared in UTC, is still in the future;
                // no request is made.
                retval = User.Expires.ToUniversalTime() > DateTime.UtcNow;
            }

            return retval;
        }
    }
}
