/*
 * Popup offering two actions on a single URL fixed at construction: opening it in the platform's
 * preferred browser, or sending it through the system share sheet.
 */
using Rg.Plugins.Popup.Pages;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lk.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VacToolbaritemPopupView : PopupPage
    {
        /// <summary>
        /// Holds the URL passed to the constructor; both handlers read it and nothing changes it
        /// afterwards.
        /// </summary>
        string Url = "";
        public VacToolbaritemPopupView(string url)
        {
            InitializeComponent();
            Url = url;
        }

        async void ToolbarItemOpen_Clicked(object sender, System.EventArgs e)
        {
            await Browser.OpenAsync(Url, BrowserLaunchMode.SystemPreferred);
        }

        async void ToolbarItemShare_Clicked(object sender, System.EventArgs e)
        {
            // The URL goes in Uri rather than Text, so the share sheet receives it as a link,
            // under the fixed title "Вакансия" (vacancy).
            ShareTextRequest request = new ShareTextRequest
            {
                Uri = Url,
                Title = "Вакансия"
            };

            await Share.RequestAsync(request);
        }
    }
}
