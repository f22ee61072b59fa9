using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace lk.Core
{
    /// <summary>
    /// The app's calls to its backend. Callers build the whole URL; the body comes back raw, for
    /// any status, and null when there is no answer. A timeout throws.
    /// </summary>
    public static class HttpHelper
    {
        static readonly HttpClient client = new HttpClient();

        /// <summary>timeoutSec 0 or less keeps the client's default timeout.</summary>
        public static Task<string> Get(string url, double timeoutSec = 0)
        {
            return Send(new HttpRequestMessage(HttpMethod.Get, url), timeoutSec);
        }

        public static Task<string> Post(string url, string json)
        {
            return Send(new HttpRequestMessage(HttpMethod.Post, url) { Content = new StringContent(json, Encoding.UTF8, "application/json") });
        }

        public static Task<string> Put(string url, string json)
        {
            return Send(new HttpRequestMessage(HttpMethod.Put, url) { Content = new StringContent(json, Encoding.UTF8, "application/json") });
        }

        /// <summary>Checks the network login: "Ok|name" as a JSON string, or "error|Authorization"; the error text on failure.</summary>
        public static async Task<string> ADAuthorization(string user, string pass)
        {
            try
            {
                var json = JsonConvert.SerializeObject(new Dictionary<string, string> { { "Login", user }, { "Password", pass } });
                using (var response = await client.PostAsync(Glob.APP_PATH + "/api/Account/ADAuthorization", new StringContent(json, Encoding.UTF8, "application/json")))
                    return await response.Content.ReadAsStringAsync();
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>OAuth password grant: access_token, or error and error_description; empty when there is no answer.</summary>
        public static async Task<Dictionary<string, string>> GetTokenDictionary(string user, string pass, double timeoutSec)
        {
            try
            {
                var form = new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    { "grant_type", "password" }, { "username", user }, { "password", pass }
                });
                var body = await Send(new HttpRequestMessage(HttpMethod.Post, Glob.APP_PATH + "/token") { Content = form }, timeoutSec);
                return JsonConvert.DeserializeObject<Dictionary<string, string>>(body) ?? new Dictionary<string, string>();
            }
            catch
            {
                return new Dictionary<string, string>();
            }
        }

        /// <summary>The HTML of a business trip order.</summary>
        public static async Task<string> KomInfo(string uid)
        {
            return JsonConvert.DeserializeObject<string>(await Get($"{Glob.APP_PATH}/api/Mission/KomInfo?Guid={uid}&test={Glob.isTestKom}"));
        }

        /// <summary>Approves or rejects a business trip order; false on failure.</summary>
        public static Task<bool> KomAns(string uid, bool approve, string comment)
        {
            return Answer("KomAns", uid, approve, comment);
        }

        /// <summary>Cancels a business trip: "Успешно", the server's reason, or "" on failure.</summary>
        public static async Task<string> KomCancellation(string uid)
        {
            try
            {
                return JsonConvert.DeserializeObject<string>(await Get($"{Glob.APP_PATH}/api/Mission/KomCancellation?Guid={uid}&test={Glob.isTestKom}")) ?? "";
            }
            catch
            {
                return "";
            }
        }

        /// <summary>The HTML of an expense report.</summary>
        public static async Task<string> ERInfo(string uid)
        {
            return JsonConvert.DeserializeObject<string>(await Get($"{Glob.APP_PATH}/api/Mission/ERInfo?Guid={uid}&test={Glob.isTestKom}"));
        }

        /// <summary>Approves or rejects an expense report; false on failure.</summary>
        public static Task<bool> ERAns(string uid, bool approve, string comment)
        {
            return Answer("ERAns", uid, approve, comment);
        }

        /// <summary>GET with Basic authorization (an outside portal); null when there is no answer.</summary>
        public static async Task<string> GetBasicAuth(string absoluteUrl, string user, string pass)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, absoluteUrl);
            request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + pass)));
            try
            {
                using (var response = await client.SendAsync(request))
                    return await response.Content.ReadAsStringAsync();
            }
            catch (HttpRequestException)
            {
                return null;
            }
        }

        static async Task<bool> Answer(string method, string uid, bool approve, string comment)
        {
            try
            {
                var body = await Get($"{Glob.APP_PATH}/api/Mission/{method}?Guid={uid}&ans={approve}&comment={Uri.EscapeDataString(comment ?? "")}&test={Glob.isTestKom}");
                return JsonConvert.DeserializeObject<bool>(body);
            }
            catch
            {
                return false;
            }
        }

        static async Task<string> Send(HttpRequestMessage request, double timeoutSec = 0)
        {
            if (!string.IsNullOrEmpty(Glob.AccessToken))
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", Glob.AccessToken);
            using (var cts = timeoutSec > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeoutSec)) : new CancellationTokenSource())
            {
                try
                {
                    using (var response = await client.SendAsync(request, cts.Token))
                        return await response.Content.ReadAsStringAsync();
                }
                catch (HttpRequestException)
                {
                    return null;
                }
            }
        }
    }
}
