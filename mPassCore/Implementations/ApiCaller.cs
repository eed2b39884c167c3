/*
 * Sends JSON GET and POST requests with an optional bearer token through one shared HttpClient,
 * and turns each reply into an ApiResponse. On a successful HTTP status, the body itself is read
 * as ApiResponse JSON. Any other status becomes an ApiResponse with only ErrorMessage set. Network
 * exceptions are not caught here and reach the caller.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace mPassCore.Implementations
{
    public enum RestrictionType { None, MultipleDevices, EmailConfirmation, Premium }

    public class ApiResponse
    {
        public bool Successful { get; set; }
        public JToken Response { get; set; }
        public string ErrorMessage { get; set; }
        public RestrictionType Restriction { get; set; }
    }

    public static class ApiCaller
    {
        static readonly HttpClient Client = new HttpClient();

        public static Task<ApiResponse> Get(string url, string token = null) =>
            Send(new HttpRequestMessage(HttpMethod.Get, Rewrite(url)), token);

        public static Task<ApiResponse> Post<T>(string url, T body, string token = null) =>
            Send(new HttpRequestMessage(HttpMethod.Post, Rewrite(url))
            {
                Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json")
            }, token);

        // MPASS_API_URL, when set, replaces the scheme and host of every URL; its path and query stay.
        static string Rewrite(string url)
        {
            var api = Environment.GetEnvironmentVariable("MPASS_API_URL");
            // Only the path and query of the given URL are kept. The trailing slash of the base is
            // trimmed so that joining it with a path such as "/api/user/update?x=1" leaves a
            // single slash between them.
            return string.IsNullOrEmpty(api) ? url : api.TrimEnd('/') + new Uri(url).PathAndQuery;
        }

        static async Task<ApiResponse> Send(HttpRequestMessage request, string token)
        {
            if (!string.IsNullOrEmpty(token))
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            // Both the request and the response are disposed once the reply has been read.
            using (request)
            using (var response = await Client.SendAsync(request).ConfigureAwait(false))
            {
                if (!response.IsSuccessStatusCode)
                    return new ApiResponse { ErrorMessage = $"{(int)response.StatusCode} {response.ReasonPhrase}" };
                return JsonConvert.DeserializeObject<ApiResponse>(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
            }
        }
    }
}
