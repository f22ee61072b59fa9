using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace lk.Renderers
{
    /// <summary>
    /// A web view that signs in to its site with Username and Password and sends CustomHeaders;
    /// the platform renderer may replace RefreshPageAction and CustomGoBack.
    /// </summary>
    public class CustomWebView : WebView
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public IDictionary<string, string> CustomHeaders { get; set; } = new Dictionary<string, string>();
        public Action RefreshPageAction { get; set; }
        public Action CustomGoBack { get; set; }

        public CustomWebView()
        {
            RefreshPageAction = Reload;
            CustomGoBack = GoBack;
        }
    }
}
