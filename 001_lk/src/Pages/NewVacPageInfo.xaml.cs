/*
 * Shows one vacancy's details in a web view. The constructor keeps the url, starts GetVac for it
 * and opens outside links in another app. GetVac fetches the vacancy's HTML and puts it in the web
 * view on the main thread, or shows a fallback message when the load fails or the text is empty.
 * The toolbar icon opens a popup for the same url.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using lk.Core;
using lk.View;

namespace lk.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewVacPageInfo : ContentPage
    {
        /// <summary>
        /// Kept so that icon_Clicked can pass it to the popup.
        /// </summary>
        string Url = "";

        public NewVacPageInfo(string url)
        {
            InitializeComponent();
            Url = url;

            // Not awaited: the constructor returns while the request runs, and GetVac shows its
            // own outcome on screen.
            GetVac(url);

            Core.Helper.AnalyticsAdd("Просмотр вакансий");
            webbr.Navigating += (s, e) =>
            {
                try
                {
                    // A link starting with http or mailto opens outside the app and is cancelled
                    // here, so the page stays as it is. An exception, such as a Uri that fails to
                    // parse, is dropped and the navigation goes on.
                    if (e.Url.StartsWith("http") | e.Url.StartsWith("mailto"))
                    {
                        Device.OpenUri(new Uri(e.Url));
                        e.Cancel = true;
                    }
                }
                catch (Exception)
                {

                }
            };
        }

        private async Task GetVac(string url)
        {
            try
            {
                // The url is escaped so that its own characters cannot break the query string: a&b
                // becomes a%26b.
                var result = await HttpHelper.Get(Glob.APP_PATH + "/api/Vacancies/GetInfo?url=" + Uri.EscapeDataString(url));

                HtmlWebViewSource htmlSource = new HtmlWebViewSource();
                // The body is a JSON string literal, so deserializing removes its quotes and
                // escapes. A body of null gives null, which falls to the message below.
                htmlSource.Html = Newtonsoft.Json.JsonConvert.DeserializeObject<string>(result);

                if (string.IsNullOrEmpty(htmlSource.Html))
                    htmlSource.Html = "<center>Сервис временно недоступен! Попробуйте позднее.</center>";


                // The web view and indicator are only changed inside a call posted to the main
                // thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        webbr.Source = htmlSource;

                        ActInd.IsVisible = false; // hide
                        webbr.IsVisible = true;
                    }
                    catch (Exception exp)
                    {
                        // The failure is logged with the local time and then reported to the user
                        // in an alert.
                        Helper.AnalyticsAdd("BeginInvokeOnMainThread", new Dictionary<string, string>()
                        {
                            {"DATETIME-USER", DateTime.Now.ToString() },
                            {"Page", "NewVacPageInfo" },
                            {"Method", "GetVac" },
                            {"Exception", exp.Message}
                        });
                        DisplayAlert("Ошибка", "Возникла непредвиденная ошибка, пожалуйста, обратитесь в тех. поддержку Quaderen Mobile", "Ок");
                    }
                });
            }
            catch
            {
                // A failed request or a body that is not a JSON string shows the fallback message too.
                Device.BeginInvokeOnMainThread(() =>
                {
                    webbr.Source = new HtmlWebViewSource { Html = "<center>Сервис временно недоступен! Попробуйте позднее.</center>" };
                    ActInd.IsVisible = false;
                    webbr.IsVisible = true;
                });
            }
        }

        //menu popup
        async void icon_Clicked(object sender, EventArgs e)
        {
            // The popup opens only when no popup is showing, so repeated taps cannot stack copies.
            if (PopupNavigation.Instance.PopupStack.Count == 0)
            {
                await PopupNavigation.Instance.PushAsync(new VacToolbaritemPopupView(Url), true);
            }
        }



    }

}
