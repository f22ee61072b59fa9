/*
 * Android renderer for the shared CustomWebView. When an element is attached, it enables
 * JavaScript, DOM storage, zoom and media playback without a user gesture. It then installs a
 * CustomWebViewClient that carries the element's credentials and headers, loads the URL with those
 * headers, and links the element's refresh action to a reload of the native view. Any exception
 * during this setup is swallowed, which leaves the view as the base renderer built it.
 */
using System;
using Android.Content;
using Android.Webkit;
using Xamarin.Forms.Platform.Android;
using lk.Droid.Renderer;
using lk.Renderers;

[assembly: Xamarin.Forms.ExportRenderer(typeof(CustomWebView), typeof(CustomWebViewRenderer))]
namespace lk.Droid.Renderer
{
    public class CustomWebViewRenderer : WebViewRenderer
    {
        private Context _localContext;

        public CustomWebViewRenderer(Context context) : base(context)
        {
            _localContext = context;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
            try
            {
                base.OnElementChanged(e);

                // NewElement is null when the renderer is being detached, so this setup runs only
                // for a newly attached element.
                if (e.NewElement != null)
                {
                    var customWebView = (CustomWebView)Element;
                    var headers = customWebView.CustomHeaders;
                    Control.Settings.JavaScriptEnabled = true;
                    Control.Settings.JavaScriptCanOpenWindowsAutomatically = true;
                    Control.Settings.SetSupportMultipleWindows(false);
                    Control.Settings.LoadsImagesAutomatically = true;
                    Control.Settings.SetPluginState(WebSettings.PluginState.On);
                    Control.Settings.MediaPlaybackRequiresUserGesture = false;
                    Control.Settings.DisplayZoomControls = false;
                    Control.Settings.BuiltInZoomControls = true;
                    Control.Settings.SetSupportZoom(true);
                    Control.Settings.DomStorageEnabled = true;

                    CustomWebViewClient customWebClient = new CustomWebViewClient();
                    customWebClient.Username = customWebView.Username;
                    customWebClient.Password = customWebView.Password;
                    customWebClient.Headers = headers;
                    Control.SetWebViewClient(customWebClient);
                    if (Element.Source != null)
                    {
                        // Only a UrlWebViewSource is loaded here with the custom headers. Other
                        // source types get no header-bearing load from this code.
                        if (Element.Source.GetType() == typeof(Xamarin.Forms.UrlWebViewSource))
                        {
                            var url = Element.Source as Xamarin.Forms.UrlWebViewSource;
                            Control.LoadUrl(url.Url, headers);
                        }
                    }
                    // The action is replaced each time a new element attaches, so a refresh always
                    // reloads the control this renderer currently owns.
                    customWebView.RefreshPageAction = () =>
                    {
                        Control.Reload();
                    };
                }
            }
            catch (Exception)
            {
                //Do Nothing
            }
        }
    }
}
