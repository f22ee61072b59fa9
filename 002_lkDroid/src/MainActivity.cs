/*
 * Hosts the shared Xamarin.Forms app in an Android activity. OnCreate sets up the platform and the
 * plugin renderers, then loads App. The resume, new-intent and permission-result callbacks are
 * passed on to Xamarin.Essentials so that work it is waiting on can finish. The back key goes to
 * popups before the activity acts on it.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Plugin.CurrentActivity;
using Plugin.Fingerprint;
using Xamarin.Forms.Platform.Android;

namespace lk.Droid
{
    /// <summary>
    /// Hosts the shared app once the splash animation ends (SplashActivity starts it).
    /// </summary>
    [Activity(Theme = "@style/MainTheme",
            Icon = "@mipmap/ic_launcher",
            RoundIcon = "@mipmap/ic_round_launcher",
            LaunchMode = LaunchMode.SingleTop,
            ScreenOrientation = ScreenOrientation.Portrait,
            ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode)]
    [IntentFilter(new[] { Xamarin.Essentials.Platform.Intent.ActionAppAction }, Categories = new[] { Intent.CategoryDefault })]
    public class MainActivity : FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Essentials and Forms are set up before the plugins that build on Forms.
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            Xamarin.Forms.Forms.Init(this, savedInstanceState);
            Rg.Plugins.Popup.Popup.Init(this);
            // The resolver is a lambda, so CrossCurrentActivity is read only when a fingerprint
            // prompt needs an activity. That is why it can be set before the Init call on the next
            // line.
            CrossFingerprint.SetCurrentActivityResolver(() => CrossCurrentActivity.Current.Activity);
            CrossCurrentActivity.Current.Init(this, savedInstanceState);
            ZXing.Net.Mobile.Forms.Android.Platform.Init();
            PanCardView.Droid.CardsViewRenderer.Preserve();
            Lottie.Forms.Platforms.Android.AnimationViewRenderer.Init();
            Xam.Plugin.WebView.Droid.FormsWebViewRenderer.Initialize();
            Refractored.XamForms.PullToRefresh.Droid.PullToRefreshLayoutRenderer.Init();

            // LoadApplication comes last so every library above is ready before App runs.
            LoadApplication(new App());
        }

        protected override void OnResume()
        {
            base.OnResume();
            Xamarin.Essentials.Platform.OnResume(this);
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            // With LaunchMode SingleTop, an intent for the running activity, such as the app
            // action in the IntentFilter, arrives here instead of starting a new activity.
            // Essentials receives it so the action is dispatched.
            Xamarin.Essentials.Platform.OnNewIntent(intent);
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            // Essentials sees the result before the base class, so its pending permission requests
            // can complete.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        // Popup calls base.OnBackPressed only when no popup took the key, and only then does the
        // activity go back or close.
        public override void OnBackPressed()
        {
            // An open popup takes the back button first.
            Rg.Plugins.Popup.Popup.SendBackPressed(base.OnBackPressed);
        }
    }
}
