/*
 * Calls the account API for update checks, upgrade data and failure alerts, and probes VPN servers
 * directly. The update and upgrade fetches go through the base GetJsonAsync with an x-platform
 * header and return default on any error. IsServerReachable sends one concurrent probe per
 * comma-separated server name and turns each outcome into a small JSON status string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Flurl.Http;
using Newtonsoft.Json;
using gardaNix.Common.Helpers;
using gardaNix.Common.Interfaces;
using gardaNix.Common.Models;
using System.Threading;

namespace gardaNix.Data.Remote
{
    public class RemoteUpdates : RemoteBase, IRemoteData.IRemoteUpdates
    {
        private string CheckUpdatesUrl => $"{BaseUrl}/utilities/checkupdates?dev=1&new=1";

        private string UpgradeUrl => $"{BaseUrl}/upgrade?dev=1&new=1";

        public async Task<AppUpdate> FetchUpdates(string token)
        {
            try
            {
                // No timeout is passed, so the base default of 300 applies and HttpClient's own
                // default timeout stays in force.
                return await GetJsonAsync<AppUpdate>(CheckUpdatesUrl, token, new Dictionary<string, object> { { PlatformKey, Platform } });
            }
            catch
            {

            }
            return default;
        }

        public async Task<ResponseRoot<UpgradeData>> FetchUpgradeData(string token)
        {
            try
            {
                // The 5 caps this call at five seconds; a slower response cancels it and the catch
                // returns default.
                return await GetJsonAsync<ResponseRoot<UpgradeData>>(UpgradeUrl, token, new Dictionary<string, object> { { PlatformKey, Platform } }, 5);
            }
            catch
            {

            }
            return default;
        }
        public async Task<List<string>> SendAlertToServer(string token, string dnsList, string typeDesc, string protocol, string appLogs)
        {
            // Stays empty on success; it holds a single error message only when the post or the
            // log parsing throws.
            var responses = new List<string>();
            var url = $"{BaseUrl}/servers/alert";

            try
            {
                // appLogs must be JSON text; an empty or null value sends an empty object, and
                // unparsable text throws into the catch below.
                var serverReachable = new
                {
                    dns = dnsList,
                    host = "",
                    failure = typeDesc,
                    logs = string.IsNullOrEmpty(appLogs) ? new { } : JsonConvert.DeserializeObject<dynamic>(appLogs)
                };

                var response = await url.WithHeaders(new Dictionary<string, string>()
                {
                    { "Accept", "application/json" },
                    { "X-Platform", Platform },
                    { "Authorization", "Bearer " + token },
                    { "X-Application-Build-Number", $"{Constants.AppVersion}" }
                })
                .PostJsonAsync(serverReachable)
                .ReceiveString();
            }
            catch (Exception ex)
            {
                responses.Add($"Error for DNS {dnsList}: {ex.Message}");
            }

            return responses;
        }
        public async Task<List<string>> IsServerReachable(string dnsList, int timeoutSeconds)
        {
            var result = new List<string>();

            if (string.IsNullOrWhiteSpace(dnsList))
                return result;

            // Example: "a.x.net, ,b.y.net" gives two entries, a.x.net and b.y.net; blank pieces
            // are dropped so no probe is made for them.
            var dnsParts = dnsList.Split(',')
                                  .Select(d => d.Trim())
                                  .Where(d => !string.IsNullOrWhiteSpace(d))
                                  .ToList();

            if (dnsParts.Count == 0)
                return result;

            // Each entry gets its own HttpClient and runs concurrently; every path returns a JSON
            // string with HTTPErrorCode and PrivateDescription, so no task faults.
            var tasks = dnsParts.Select(async dns =>
            {
                try
                {
                    using (var httpClient = new HttpClient())
                    {
                        // A zero or negative timeoutSeconds makes this setter throw, which ends in
                        // the general catch as code 500.
                        httpClient.Timeout = TimeSpan.FromSeconds(timeoutSeconds);

                        // Only the first label is kept, so a.x.net probes the api-a host; a name
                        // with no dot is used whole.
                        var short_dns = dns.Split('.')[0];
                        var url = "http://api-" + short_dns + ".probe.example/_vpn_response_check.php";
                        var response = await httpClient.GetAsync(url);

                        if (response.IsSuccessStatusCode)
                        {
                            return JsonConvert.SerializeObject(new
                            {
                                HTTPErrorCode = (int)response.StatusCode,
                                PrivateDescription = "DNS: " + dns + " | " + "Success"
                            });
                        }
                        else
                        {
                            return JsonConvert.SerializeObject(new
                            {
                                HTTPErrorCode = (int)response.StatusCode,
                                PrivateDescription = $"DNS: {dns} | HTTP Error: {response.StatusCode}"
                            });
                        }
                    }
                }
                catch (HttpRequestException)
                {
                    // Connection-level failures such as name lookup or refused connections are
                    // reported as 404.
                    return JsonConvert.SerializeObject(new
                    {
                        HTTPErrorCode = 404,
                        PrivateDescription = "Not Found"
                    });
                }
                catch (TaskCanceledException)
                {
                    // HttpClient signals its timeout with TaskCanceledException, mapped here to
                    // 408.
                    return JsonConvert.SerializeObject(new
                    {
                        HTTPErrorCode = 408,
                        PrivateDescription = "Request Server Timeout"
                    });
                }
                catch (Exception)
                {
                    return JsonConvert.SerializeObject(new
                    {
                        HTTPErrorCode = 500,
                        PrivateDescription = "Internal Server Error"
                    });
                }
                
            });

            // Task.WhenAll keeps input order, so the nth string matches the nth server name.
            result.AddRange(await Task.WhenAll(tasks));

            return result;
        }
    }
}
