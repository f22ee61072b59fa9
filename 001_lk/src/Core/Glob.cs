using System;
using Xamarin.Forms;

namespace lk.Core
{
    /// <summary>
    /// The app's global state: sign-in, the current user's data and a few settings.
    /// </summary>
    public static partial class Glob
    {
        static string appPath;

        /// <summary>
        /// The backend root, without a trailing "/": the environment variable LK_APP_PATH when set,
        /// else the company's server. Read at first use; settable.
        /// </summary>
        public static string APP_PATH
        {
            get { return appPath ?? (appPath = Environment.GetEnvironmentVariable("LK_APP_PATH") ?? "https://s-mobile.example"); }
            set { appPath = value; }
        }

        /// <summary>Signed in.</summary>
        public static bool IsAut = false;
        /// <summary>The automatic sign-in at start (Helper.StartAuth) is running.</summary>
        public static bool TryAut = false;
        /// <summary>The bearer token of the session.</summary>
        public static string AccessToken = "";
        /// <summary>Sign-in by fingerprint is on.</summary>
        public static bool FinAuth = false;
        /// <summary>The individual password was entered in this session.</summary>
        public static bool SecPass = false;
        /// <summary>The AES key derived from the individual password.</summary>
        public static string Pass = "";
        public static string FIO = "";
        static string chiefStatus = "";

        /// <summary>
        /// "True", "False", or "" while not known yet. A newly known status rewrites the cards,
        /// since the manager's cabinet card is shown only to managers.
        /// </summary>
        public static string ChiefStatus
        {
            get { return chiefStatus; }
            set
            {
                bool changed = chiefStatus != value;
                chiefStatus = value;
                if (changed && value != "")
                    OnChiefStatusChanged();
            }
        }

        static partial void OnChiefStatusChanged();
        /// <summary>The raw GetInfoForChief reply.</summary>
        public static string chiefCabModelsOriginalResp = "";
        public static string TabNumber = "";
        /// <summary>The full type name of a page a push notification asks for.</summary>
        public static string anotherPage = "";
        public static bool SplashIsComplete = false;
        public static bool IsQROpened = false;

        /// <summary>Business trips and expense reports go to the test base (sent as test=True/False).</summary>
        public static bool isTestKom = false;
        /// <summary>The largest attachment in Mb; 0 or less turns the check off.</summary>
        public static int MaxFileSizeToSendMb = 10;
        /// <summary>Shrink the bottom menu row to menuViewHeight.</summary>
        public static bool SmallMenuViewRow = false;
        public static GridLength menuViewHeight = new GridLength(50);
    }
}
