/*
 * Shows a transport card web page in a WebView and remembers one card number in Preferences.
 * OnTCStartAsync shows the page only if the API returns exactly "true" and the user has accepted
 * the terms; the acceptance is kept in Preferences, so the dialog appears only once.
 * RememberButtonClicked uses the button's text as its state: "Сохранить" reads the card field from
 * the page and saves it, and any other text clears the saved number. The two navigation handlers
 * hide the view when a load starts and inject styling, then fill in the saved number and show the
 * view again. Exceptions in every handler are caught and ignored.
 */
using System;
using lk.Core;
using Newtonsoft.Json;
using Xam.Plugin.WebView.Abstractions.Delegates;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lk.Pages.Personal
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TransportCardPage
    {
        private string transportCard;
        public TransportCardPage()
        {
            InitializeComponent();

            OnTCStartAsync();
        }

        private async void OnTCStartAsync()
        {
            try
            {
                var IsTransportCard = await HttpHelper.Get(Glob.APP_PATH + "/api/Personal/IsTransportCardEnable");
                // Only the exact response "true" enables the service; any other value, including
                // an empty one, hides the button and the web view and shows a message.
                if (IsTransportCard == "true")
                {
                    bool TransportCardLic = Preferences.Get("TransportCardLic", false);
                    // DisplayAlert returns true for the "agree" button; declining closes the page
                    // below without saving anything.
                    if (!TransportCardLic)
                        TransportCardLic = await DisplayAlert("УСЛОВИЯ ИСПОЛЬЗОВАНИЯ СЕРВИСА", "Право пользования данным сервисом имеет только владелец электронного проездного билета \"Социальная карта\". Владельцем сервиса является ОАО \"Социальная карта\".\r\n\nКатегорически запрещается использование сервиса третьими лицами с целью получения конфиденциальной информации.\r\n\nОАО \"Социальная карта\" оставляет за собой право отказать в использовании сервиса без объяснения причин", "Я Согласен", "Я не согласен");


                    if (TransportCardLic)
                    {
                        Preferences.Set("TransportCardLic", true);
                        // GlobalRegisteredHeaders is a static dictionary shared by every
                        // FormsWebView, so removing Authorization here stops that header from
                        // being sent with this page's requests and with any later web view
                        // requests.
                        if (Xam.Plugin.WebView.Abstractions.FormsWebView.GlobalRegisteredHeaders.ContainsKey("Authorization"))
                            Xam.Plugin.WebView.Abstractions.FormsWebView.GlobalRegisteredHeaders.Remove("Authorization");

                        // Page address comes from the LK_TRANSPORT_CARD_URL environment variable,
                        // with a built-in fallback when it is unset.
                        WebContent.Source = Environment.GetEnvironmentVariable("LK_TRANSPORT_CARD_URL") ?? "http://203.0.113.8:81/default.aspx";
                        transportCard = Preferences.Get("TransportCard", "");

                        if (string.IsNullOrEmpty(transportCard))
                        {
                            TCLabel.Text = "Номер транспортной карты отсутствует. Введите номер транспортной карты в поле \"Номер карты\" и нажмите кнопку \"Сохранить\".";
                        }
                        else
                        {
                            TCLabel.Text = "Номер транспортной карты: " + transportCard;
                            // Button text doubles as state: "Удалить" means a number is saved, and
                            // RememberButtonClicked branches on it.
                            RememberButton.Text = "Удалить";
                        }
                    }
                    else
                    {
                        await Navigation.PopAsync();
                    }
                }
                else
                {
                    RememberButton.IsVisible = false;
                    WebContent.IsVisible = false;
                    TCLabel.Text = "Невозможно получить данные по транспортной карте, попробуйте позже.";
                }
            }
            catch
            { }
        }

        private async void RememberButtonClicked(object sender, EventArgs e)
        {
            try
            {
                if (((Button)sender).Text == "Сохранить")
                {
                    // InjectJavascriptAsync returns the value of the cardnum field as a string; if
                    // it is empty, nothing is saved and the button keeps its text.
                    transportCard = await WebContent.InjectJavascriptAsync("document.getElementById(\"cardnum\").value");
                    if (!string.IsNullOrEmpty(transportCard))
                    {
                        Preferences.Set("TransportCard", transportCard);
                        TCLabel.Text = "Номер транспортной карты: " + transportCard;
                        RememberButton.Text = "Удалить";
                    }
                }
                else
                {
                    Preferences.Set("TransportCard", "");
                    TCLabel.Text = "Номер транспортной карты отсутствует. Введите номер транспортной карты в поле \"Номер карты\" и нажмите кнопку \"Сохранить\".";
                    RememberButton.Text = "Сохранить";
                }
            }
            catch
            { }
        }

        private async void WebContent_OnNavigationCompleted(object sender, string e)
        {
            try
            {
                // The field gates the injection, but the value injected is read again from
                // Preferences.
                if (!string.IsNullOrEmpty(transportCard))
                {
                    // JsonConvert.ToString turns the number into a quoted, escaped string literal,
                    // so 1234 becomes "1234" and the script runs as value = "1234".
                    await WebContent.InjectJavascriptAsync("document.getElementById(\"cardnum\").value = " + JsonConvert.ToString(Preferences.Get("TransportCard", "")));
                }

                // The view is hidden when navigation starts; here it is shown again one second
                // after the load completes.
                if (!WebContent.IsVisible)
                {
                    await System.Threading.Tasks.Task.Delay(1000);
                    WebContent.IsVisible = true;
                }

                Helper.AnalyticsAdd("Просмотр Транспортной карты");
            }
            catch
            { }
        }

        private async void WebContent_OnNavigationStarted(object sender, DecisionHandlerDelegate e)
        {
            try
            {
                // Hiding is done on the UI thread because navigation events may arrive on another
                // thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    WebContent.IsVisible = false;
                });
                // After a 500 ms wait, the styles are injected into whatever document is loaded at
                // that moment.
                await System.Threading.Tasks.Task.Delay(500);
                await WebContent.InjectJavascriptAsync("document.getElementById(\"form1\").style.backgroundColor = 'white'");

                // On iOS only, the first META tag is rewritten into a viewport tag that fits the
                // device width and disables zoom.
                if (Device.RuntimePlatform == "iOS")
                {
                    await WebContent.InjectJavascriptAsync("document.getElementsByTagName(\"META\")[0].setAttribute( 'name', 'viewport' );");
                    await WebContent.InjectJavascriptAsync("document.getElementsByTagName(\"META\")[0].setAttribute( 'content', 'width=device-width,initial-scale=1,user-scalable=0' );");
                }

                // With left at 50% and a -100px left margin, the button's left edge ends up 100px
                // left of the page midpoint and 20px above its normal top.
                await WebContent.InjectJavascriptAsync("document.getElementById(\"Button2\").style.position = 'absolute'");
                await WebContent.InjectJavascriptAsync("document.getElementById(\"Button2\").style.left = '50%'");
                await WebContent.InjectJavascriptAsync("document.getElementById(\"Button2\").style.margin = '-20px 0px 0px -100px'");
            }
            catch
            { }
        }
    }
}
