/*
 * Shows the chat bot web page in a WebView and connects it to the chat once content has loaded, or
 * again on reappearing if not connected. Credentials come from secure storage, or from preferences
 * if that throws, and are posted for a token. The token is passed to the page script along with
 * the name of the "showPage" callback, which hides the spinner and shows the WebView. Leaving the
 * page stops the connection so it can reconnect later.
 */
using lk.Core;
using lk.View;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using Xam.Plugin.WebView.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace lk.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatBotPage : ContentPage
    {
        bool isContentLoaded;
        bool isConnChat;
        public string token = "token_not_loaded";
        string callbackName = "showPage";


        public ChatBotPage()
        {
           

            InitializeComponent();


            webbr.AddLocalCallback(callbackName, (str) =>
            {
                // The visibility changes are sent to the main thread, because view properties must
                // be set there.
                Device.BeginInvokeOnMainThread(() =>
                {
                    ActInd.IsVisible = false;
                    webbr.IsVisible = true;

                });

            });


            // The handler is attached before Source is set, so the first load cannot be missed.
            webbr.OnContentLoaded += OnContentLoaded;
            webbr.Source = Glob.APP_PATH + "/chatbot/";
        }

        void OnContentLoaded(object sender, EventArgs e)
        {
            isContentLoaded = true;
            if (!isConnChat)
            {
                // The flag is set before the unawaited call so that OnAppearing does not start a
                // second connection meanwhile.
                isConnChat = true;
              ConnChat();
            }
        }

        protected override void OnAppearing()
        {


            // Before the page has loaded there is no script to receive ConnAs.
            if (isContentLoaded)
                if (!isConnChat)
                {
                    isConnChat = true;
                     ConnChat();
                }
        }

        protected override void OnDisappearing()
        {
            try
            {
                base.OnDisappearing();
                StopConn();
            }
            catch (Exception)
            {

            }

        }
        async void OnButtonClicked(object sender, EventArgs args)
        {
            if (await DisplayAlert(null, "Вызвать в чат консультанта службы поддержки", "Да", "Отмена"))
            {
                 CallSupport();
            }
        }
        public async Task ConnChat()
        {
            Tuple<string, string> user = null;

            try
            {
                var SecureLogin = await SecureStorage.GetAsync("AdLogin");
                var SecurePass = await SecureStorage.GetAsync("AdPass");

                user = new Tuple<string, string>(SecureLogin, SecurePass);
            }
            catch
            {
                user = new Tuple<string, string>(Preferences.Get("AdLogin", ""), Preferences.Get("AdPass", ""));
            }




            token = await HttpHelper.Post(Glob.APP_PATH + "/chatbot/auth/mobiletoken", JsonConvert.SerializeObject(user));
            try
            {
                // The token is serialized to a quoted, escaped JS string literal so that its
                // characters cannot break the injected call. A null token becomes "".
                var tokenLiteral = JsonConvert.SerializeObject(token ?? string.Empty, new JsonSerializerSettings { StringEscapeHandling = StringEscapeHandling.EscapeNonAscii });
                webbr.InjectJavascriptAsync("ConnAs(" + tokenLiteral + ", " + callbackName + ");");
                isConnChat = true;
            }
            catch (Exception)
            {

            }
        }
        public void StopConn()
        {
            // Clearing the flag lets OnAppearing reconnect.
            isConnChat = false;
            webbr.InjectJavascriptAsync("StopConn();");
        }
        public async Task CallSupport()
        {
            await webbr.InjectJavascriptAsync("CallSupport();");
        }
    }
}
