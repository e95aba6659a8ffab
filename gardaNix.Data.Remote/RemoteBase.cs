/*
 * Holds the HTTP plumbing shared by the remote data classes: a base URL that the environment can
 * override, common header names, and a JSON GET helper that builds a fresh authorized client per
 * call, reads the body as text and converts it with FromJson.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using gardaNix.Common.Helpers;

namespace gardaNix.Data.Remote
{
    public abstract class RemoteBase
    {
        /// <summary>
        /// The account API; the gardaNix_ApiUrl environment variable points the client at another.
        /// </summary>
        protected string BaseUrl => Environment.GetEnvironmentVariable("gardaNix_ApiUrl") ?? "https://api.vpnservice.example/v3";

        #region Common Headers 
        protected const string Platform = "windows";

        protected const string PlatformKey = "x-platform";

        const string AUTHORIZATION = "Authorization";

        const string BEARER = "Bearer";

        #endregion

        /// <summary>
        /// Any exception from the request or from FromJson reaches the caller; the derived classes
        /// wrap their calls in try/catch and return default instead.
        /// </summary>
        protected async Task<T> GetJsonAsync<T>(string url, string token, Dictionary<string, object> headers = null, int timeoutInSeconds = 300)
        {
            using var client = GetClient(token, headers, timeoutInSeconds);
            using var message = await client.GetAsync(url);
            var result = await message?.Content?.ReadAsStringAsync();

            return result.FromJson<T>();
        }
        private HttpClient GetClient(string token, Dictionary<string, object> headers = null, int timeoutInSeconds = 300)
        {
            // A new client is built for every request; GetJsonAsync disposes it.
            var client = new HttpClient();

            // Only shorter timeouts are applied, so a value of 300 or more leaves HttpClient's
            // built-in default in place; FetchUpgradeData passes 5 to get a five-second limit.
            if (timeoutInSeconds < 300)
            {
                client.Timeout = TimeSpan.FromSeconds(timeoutInSeconds);
            }

            client.DefaultRequestHeaders.CacheControl = new System.Net.Http.Headers.CacheControlHeaderValue { NoCache = true };
            client.DefaultRequestHeaders.Add(AUTHORIZATION, BEARER + " " + token);

            if (headers != null)
            {
                // Extra header values are sent as their ToString text.
                headers.ToList()?.ForEach(x =>
                {
                    client.DefaultRequestHeaders.Add(x.Key, x.Value?.ToString());

                });
            }

            return client;
        }
    }
}
