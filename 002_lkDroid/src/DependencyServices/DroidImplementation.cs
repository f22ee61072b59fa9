using Android.Webkit;
using lk.DependencyServices;

namespace lk.Droid.DependencyServices
{
    public class DroidImplementation : IClearCookiesInterface
    {
        public void ClearAllCookies()
        {
            // Clears every web cookie the app's WebViews hold, ending any web sign-in.
            CookieManager.Instance.RemoveAllCookie();
        }
    }
}
