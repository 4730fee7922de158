/*
 * Wraps one HttpClient to call the API: the path is appended to the configured base URL, an
 * optional bearer token and JSON body are added, and the response body is parsed as an ApiResult.
 * No HTTP status, empty body or exception escapes to the caller; each one ends up as an ApiResult
 * carrying an error text. The HttpClient lives as long as the instance and is disposed with it.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Common.Data;
using Newtonsoft.Json;

namespace wsDnfService.Network
{
    /// <summary>
    /// Sends requests to the API's base URL (<see cref="Configuration.ApiUrl"/>) and returns the
    /// <see cref="ApiResult"/> it answers, or an error result when the call fails.
    /// </summary>
    public class WebClientEx : IDisposable
    {
        private readonly HttpClient mHttpClient = new HttpClient();

        public Task<ApiResult> ExecuteRequest(HttpMethod method, string path, string accessToken)
        {
            return ExecuteRequest(method, path, accessToken, null);
        }

        /// <summary>
        /// The body, when given, goes as JSON.
        /// </summary>
        public async Task<ApiResult> ExecuteRequest(HttpMethod method, string path, string accessToken, object body)
        {
            try
            {
                using (var request = new HttpRequestMessage(method, Configuration.ApiUrl + path))
                {
                    // Calls such as login and refresh pass no token and go without an
                    // Authorization header.
                    if (!string.IsNullOrEmpty(accessToken))
                    {
                        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
                    }
                    if (body != null)
                    {
                        request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
                    }

                    using (var response = await mHttpClient.SendAsync(request))
                    {
                        var text = await response.Content.ReadAsStringAsync();
                        // The body is parsed whatever the HTTP status, so an error status with a
                        // JSON body still returns the API's own result.
                        var result = string.IsNullOrWhiteSpace(text) ? null : JsonConvert.DeserializeObject<ApiResult>(text);
                        // An empty body, or one that parses to null, becomes an error built from
                        // the status, for example "404 Not Found".
                        return result ?? new ApiResult($"{(int)response.StatusCode} {response.ReasonPhrase}");
                    }
                }
            }
            catch (Exception ex)
            {
                // Network failures, timeouts and bad JSON all end here and come back as an error
                // result instead of an exception.
                return new ApiResult(ex.Message);
            }
        }

        public void Dispose()
        {
            mHttpClient.Dispose();
        }
    }
}
