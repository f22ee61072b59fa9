/*
 * Opens another Android app by package name if it is installed, and otherwise passes the store
 * address to the system launcher so the user can install it. IsAppInstalled checks with the
 * package manager, and LaunchApp uses that answer to choose between starting the app's launch
 * intent and opening the store link.
 */
using System;
using Android.Content;
using Android.Content.PM;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Android.OS;
using lk.DependencyServices;
using Android.App;

[assembly: Xamarin.Forms.Dependency(typeof(lk.Droid.DependencyServices.OpenAppAndroid))]
namespace lk.Droid.DependencyServices
{
    public class OpenAppAndroid : IAppHandler
    {
        public async Task<bool> LaunchApp (string packageName, string storeName)
        {
            bool result = false;

            try
            {
                var packageManager = Application.Context.PackageManager;

                if (IsAppInstalled (packageName))
                {
                    Intent launchIntent = packageManager.GetLaunchIntentForPackage(packageName);
                    if (launchIntent != null)
                    {
                        // NewTask is required because the activity is started from the application
                        // context, not from an activity.
                        launchIntent.SetFlags (ActivityFlags.NewTask);
                        Application.Context.StartActivity (launchIntent);
                    }
                }
                else
                {
                    await Launcher.OpenAsync (new Uri (storeName));
                }
            }
            catch (ActivityNotFoundException)
            {
                result = false;
            }

            return result;
        }

        private bool IsAppInstalled (string packageName)
        {
            var manager = Application.Context.PackageManager;
            bool isAppInstalled = false;
            try
            {
                // GetPackageInfo throws NameNotFoundException for a package that is not installed,
                // and that exception is how a missing app is detected.
                manager.GetPackageInfo (packageName, PackageInfoFlags.Activities);
                isAppInstalled = true;
            }
            catch (PackageManager.NameNotFoundException)
            {
                isAppInstalled = false;
            }
            return isAppInstalled;
        }
    }
}
