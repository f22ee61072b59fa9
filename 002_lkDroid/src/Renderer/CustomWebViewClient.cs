using System.Collections.Generic;
using Android.Webkit;

namespace lk.Droid.Renderer
{
    /// <summary>
    /// Answers the portal's HTTP sign-in with the stored login and loads every link with the
    /// element's headers.
    /// </summary>
    public class CustomWebViewClient : WebViewClient
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public IDictionary<string, string> Headers { get; set; }

        public override void OnReceivedHttpAuthRequest(WebView view, HttpAuthHandler handler, string host, string realm)
        {
            handler.Proceed(Username, Password);
        }

        public override bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request)
        {
            view.LoadUrl(request.Url.ToString(), Headers ?? new Dictionary<string, string>());
            return true;
        }
    }
}
