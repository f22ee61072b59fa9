/*
 * Shows the vacancy list as HTML from the server in a web view. The constructor may shrink the
 * menu row, starts GetVac without awaiting it and opens http and mailto links outside the app.
 * GetVac fills the web view on the main thread. It shows a fallback message when the request
 * fails, when the body is not a JSON string or when the text is empty.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using lk.Core;
using lk.View;

namespace lk.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VacmainPage : ContentPage
    {
        public VacmainPage()
        {
            InitializeComponent();

            // When the global small-menu flag is set, the row takes its height from Glob.
            if (Glob.SmallMenuViewRow)
                menuViewRow.Height = Glob.menuViewHeight;

            GetVac();

            Core.Helper.AnalyticsAdd("Просмотр вакансий");
            webbr.Navigating += (s, e) =>
            {
                try
                {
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

        private async Task GetVac()
        {
            try
            {
                var result = await HttpHelper.Get(Glob.APP_PATH + "/api/Vacancies/GetVac");

                HtmlWebViewSource htmlSource = new HtmlWebViewSource();
                // The body is read as a JSON-encoded string. A JSON null gives null, so the
                // fallback text is shown.
                htmlSource.Html = Newtonsoft.Json.JsonConvert.DeserializeObject<string>(result);

                if (string.IsNullOrEmpty(htmlSource.Html))
                    htmlSource.Html = "<center>Сервис временно недоступен! Попробуйте позднее.</center> ";


                Device.BeginInvokeOnMainThread(() =>
                {
                    webbr.Source = htmlSource;


                    ActInd.IsVisible = false; // hide
                    webbr.IsVisible = true;
                });
            }
            catch
            {
                // A failed request or a body that is not a JSON string shows the fallback message too.
                Device.BeginInvokeOnMainThread(() =>
                {
                    webbr.Source = new HtmlWebViewSource { Html = "<center>Сервис временно недоступен! Попробуйте позднее.</center> " };
                    ActInd.IsVisible = false;
                    webbr.IsVisible = true;
                });
            }
        }
    }
}
