using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace lk.Core
{
    public static class Helper
    {
        /// <summary>
        /// Guards against double taps: disables the button or toolbar item, and enables it again
        /// with unblock = true. Any other sender is ignored.
        /// </summary>
        public static void Blocking(object sender, bool unblock = false)
        {
            if (sender is Button button)
                button.IsEnabled = unblock;
            else if (sender is MenuItem item)
                item.IsEnabled = unblock;
        }

        /// <summary>Sends an event to analytics; never throws.</summary>
        public static void AnalyticsAdd(string name, Dictionary<string, string> props = null)
        {
            try
            {
                Analytics.TrackEvent(name, props);
            }
            catch { }
        }

        /// <summary>The text of an embedded file of the app, by its manifest name.</summary>
        public static string GetFile(string manifestName)
        {
            using (var stream = typeof(Helper).Assembly.GetManifestResourceStream(manifestName))
            using (var reader = new StreamReader(stream))
                return reader.ReadToEnd();
        }

        /// <summary>After sign-in, tells the user how many private messages are unread.</summary>
        public static async void CheckPM()
        {
            try
            {
                int count = JsonConvert.DeserializeObject<int>(await HttpHelper.Get($"{Glob.APP_PATH}/api/Card/GetUnreadMessagesCountInfo"));
                if (count > 0)
                    await Application.Current.MainPage.DisplayAlert("Сообщения", $"Непрочитанных сообщений: {count}", "OK");
            }
            catch { }
        }

        /// <summary>
        /// The automatic sign-in at start: signs in again with the stored login, holding
        /// Glob.TryAut while it runs, sends "UserLoggedIn" when it succeeds and then checks
        /// whether the user is a manager.
        /// </summary>
        public static async void StartAuth()
        {
            Glob.TryAut = true;
            try
            {
                string user = await Read("AdLogin");
                string pass = await Read("AdPass");
                if (string.IsNullOrEmpty(user) || string.IsNullOrEmpty(pass))
                    return;

                var token = await HttpHelper.GetTokenDictionary(user, pass, 0);
                if (!token.ContainsKey("access_token") || string.IsNullOrEmpty(token["access_token"]))
                    return;

                Glob.AccessToken = token["access_token"];
                Glob.IsAut = true;
                try
                {
                    await SecureStorage.SetAsync("expire_date", DateTime.Now.ToString());
                    await SecureStorage.SetAsync("access_token", token["access_token"]);
                    Glob.FinAuth = await SecureStorage.GetAsync("FinAuth") == "true";
                }
                catch
                {
                    Preferences.Set("expire_date", DateTime.Now.ToString());
                    Preferences.Set("access_token", token["access_token"]);
                }
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    if (Application.Current != null)
                        MessagingCenter.Send(Application.Current, "UserLoggedIn");
                });

                // As after a sign-in on AutPage: whether the user is a manager (the start-up
                // check may have run before the token was there).
                try
                {
                    Glob.ChiefStatus = JsonConvert.DeserializeObject<bool>(await HttpHelper.Get(Glob.APP_PATH + "/api/Content/CheckChief?NewVersion=True")).ToString();
                    if (Glob.ChiefStatus == "True")
                        Glob.chiefCabModelsOriginalResp = await HttpHelper.Get(Glob.APP_PATH + "/api/Content/GetInfoForChief?date=" + DateTime.Today.ToString("yyyy-MM-dd"), 2);
                }
                catch
                {
                    Glob.ChiefStatus = "";
                }
            }
            catch { }
            finally
            {
                Glob.TryAut = false;
            }
        }

        /// <summary>A stored value: SecureStorage, else Preferences (as AutPage writes them).</summary>
        static async System.Threading.Tasks.Task<string> Read(string key)
        {
            try
            {
                var value = await SecureStorage.GetAsync(key);
                if (!string.IsNullOrEmpty(value))
                    return value;
            }
            catch { }
            return Preferences.Get(key, "");
        }
    }
}
