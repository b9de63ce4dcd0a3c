/*
 * Posts JSON to an Infosight endpoint and wraps the reply in an InfosightOuput. RequestPostAsync
 * serializes an Inputs model itself and takes a cancellation token, while RawPostAsync sends a
 * JSON string supplied by the caller. Both reject an empty URL, add a bearer token only when one
 * is given, read a successful body into an ExpandoObject before wrapping it, turn any other status
 * into an Exception, and trace the elapsed time.
 */
using Infosight.Models;
using IdentityModel.Client;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.Dynamic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Infosight
{
    public class API
    {
        /// <summary>
        /// Returns results from Infosight api
        /// </summary>
        public static async Task<InfosightOuput> RequestPostAsync(string AccessToken, string request_url, Inputs infosight_inputs, CancellationToken cancellationToken)
        {
            if (string.IsNullOrEmpty(request_url))
            {
                throw new Exception("Infosight Request failed: request_url can't be null");
            }
            if (infosight_inputs == null)
            {
                throw new Exception("Infosight Request failed: infosight_inputs can't be null");
            }
            // Inputs is serialized with default settings, so its property names become the JSON
            // keys as written and members marked JsonIgnore are left out.
            var json = JsonConvert.SerializeObject(infosight_inputs);
            InfosightOuput deserialized_infosightData = null;
            Stopwatch chrono = Stopwatch.StartNew();
            using (var client = new HttpClient())
            {
                // A null or empty token sends the request without an Authorization header.
                if (!string.IsNullOrEmpty(AccessToken))
                {
                    client.SetBearerToken(AccessToken);
                }

                HttpResponseMessage response = await client.PostAsync(request_url, new StringContent(json, Encoding.UTF8, "application/json"), cancellationToken);
                // If cancellation was requested but the response still arrived, the body is never
                // read and the method returns null.
                if (!cancellationToken.IsCancellationRequested)
                {
                    if (response.IsSuccessStatusCode)
                    {
                        // Deserializing to ExpandoObject turns nested JSON objects into
                        // ExpandoObjects too, and the dynamic result goes to InfosightOuput
                        // unchanged.
                        dynamic objResponse = JsonConvert.DeserializeObject<ExpandoObject>(await response.Content.ReadAsStringAsync());
                        deserialized_infosightData = new InfosightOuput(objResponse);
                    }
                    else
                    {
                        // The time is traced here because the throw below skips the trace at the
                        // end; the server's body text is put into the exception message.
                        Trace.WriteLine($"InfosightRequestAsync took in {chrono.Elapsed}");
                        var error = await response.Content.ReadAsStringAsync();
                        throw new Exception($"Infosight Request failed: {response.ReasonPhrase} ({response.StatusCode}) - {error}");
                    }
                }
            }
            Trace.WriteLine($"InfosightRequestAsync took in {chrono.Elapsed}");
            return deserialized_infosightData;
        }

        /// <summary>
        /// Returns results from Infosight api
        /// </summary>
        public static async Task<InfosightOuput> RawPostAsync(string AccessToken, string request_url, string inputs)
        {
            if (string.IsNullOrEmpty(request_url))
            {
                throw new Exception("Infosight Request failed: request_url can't be null");
            }
            InfosightOuput deserialized_infosightData = null;
            Stopwatch chrono = Stopwatch.StartNew();
            using (var client = new HttpClient())
            {
                if (!string.IsNullOrEmpty(AccessToken))
                {
                    client.SetBearerToken(AccessToken);
                }

                // Unlike RequestPostAsync, no cancellation token is passed, and inputs is sent
                // exactly as given.
                HttpResponseMessage response = await client.PostAsync(request_url, new StringContent(inputs, Encoding.UTF8, "application/json"));
                if (response.IsSuccessStatusCode)
                {
                    dynamic objResponse = JsonConvert.DeserializeObject<ExpandoObject>(await response.Content.ReadAsStringAsync());
                    deserialized_infosightData = new InfosightOuput(objResponse);
                }
                else
                {
                    // This message carries only the reason phrase and status code, not the
                    // response body.
                    throw new Exception($"Infosight Request failed: {response.ReasonPhrase} ({response.StatusCode})");
                }
            }
            Trace.WriteLine($"InfosightRequestAsync took in {chrono.Elapsed}");
            return deserialized_infosightData;
        }
    }
}
