// Stand-in for Xam.Plugin.WebView's FormsWebView. There is no browser engine here: setting Source
// fetches the page over HTTP with the registered headers (so the server sees the request), then
// raises the navigation and content-loaded events as a phone's web view would. Scripts it is asked
// to inject are recorded in InjectedScripts and none is evaluated (each returns an empty string).
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Xam.Plugin.WebView.Abstractions.Delegates;
using Xam.Plugin.WebView.Abstractions.Enumerations;
using Xamarin.Forms;

namespace Xam.Plugin.WebView.Abstractions.Delegates
{
    public class DecisionHandlerDelegate : EventArgs
    {
        public string Uri { get; set; }
        public bool Cancel { get; set; }
    }
}

namespace Xam.Plugin.WebView.Abstractions.Enumerations
{
    public enum WebViewContentType { Internet, LocalFile, StringData }
}

namespace Xam.Plugin.WebView.Abstractions
{
    public class FormsWebView : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(string), typeof(FormsWebView),
            propertyChanged: (b, o, n) => Device.BeginInvokeOnMainThread(((FormsWebView)b).Navigate));
        public static readonly BindableProperty ContentTypeProperty = BindableProperty.Create(nameof(ContentType), typeof(WebViewContentType), typeof(FormsWebView), WebViewContentType.Internet);

        public static Dictionary<string, string> GlobalRegisteredHeaders { get; } = new Dictionary<string, string>();

        private static readonly HttpClient http = new HttpClient();

        public string Source { get => (string)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public WebViewContentType ContentType { get => (WebViewContentType)GetValue(ContentTypeProperty); set => SetValue(ContentTypeProperty, value); }

        /// <summary>Callbacks the page's scripts may call by name (a test calls them in the page's place).</summary>
        public Dictionary<string, Action<string>> LocalRegisteredCallbacks { get; } = new Dictionary<string, Action<string>>();

        /// <summary>The scripts the app asked to run, in order.</summary>
        public List<string> InjectedScripts { get; } = new List<string>();

        /// <summary>The body of the last page loaded (the HTML itself for StringData).</summary>
        public string Content { get; private set; }

        public event EventHandler<DecisionHandlerDelegate> OnNavigationStarted;
        public event EventHandler<string> OnNavigationCompleted;
        public event EventHandler<int> OnNavigationError;
        public event EventHandler OnContentLoaded;

        public void AddLocalCallback(string functionName, Action<string> action) => LocalRegisteredCallbacks[functionName] = action;

        public Task<string> InjectJavascriptAsync(string js)
        {
            lock (InjectedScripts)
                InjectedScripts.Add(js);
            return Task.FromResult("");
        }

        // Loads on the next main-thread pass, as a phone's view loads once it is shown: headers the
        // page adds right after setting Source still go with the request.
        private async void Navigate()
        {
            var source = Source;
            if (string.IsNullOrEmpty(source))
                return;
            var start = new DecisionHandlerDelegate { Uri = source };
            OnNavigationStarted?.Invoke(this, start);
            if (start.Cancel)
                return;
            int error = 0;
            if (ContentType == WebViewContentType.Internet)
            {
                try
                {
                    var request = new HttpRequestMessage(HttpMethod.Get, source);
                    foreach (var header in GlobalRegisteredHeaders)
                        request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    using (var response = await http.SendAsync(request))
                    {
                        Content = await response.Content.ReadAsStringAsync();
                        if (!response.IsSuccessStatusCode)
                            error = (int)response.StatusCode;
                    }
                }
                catch (Exception)
                {
                    error = -1; // as a phone's web view reports an unknown load error
                }
            }
            else
                Content = source;
            Device.BeginInvokeOnMainThread(() =>
            {
                if (error != 0)
                    OnNavigationError?.Invoke(this, error);
                OnNavigationCompleted?.Invoke(this, source);
                OnContentLoaded?.Invoke(this, EventArgs.Empty);
            });
        }
    }
}
