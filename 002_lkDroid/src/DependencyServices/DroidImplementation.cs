/*
 * Removes every cookie from the Android WebView cookie store and exposes this to shared code as
 * the cookie-clearing dependency service.
 */
using Android.Webkit;
using lk.DependencyServices;

[assembly: Xamarin.Forms.Dependency(typeof(lk.Droid.DependencyServices.DroidImplementation))]
namespace lk.Droid.DependencyServices
{
    public class DroidImplementation : IClearCookiesInterface
    {
        public void ClearAllCookies()
        {
            CookieManager.Instance.RemoveAllCookie();
        }
    }
}
