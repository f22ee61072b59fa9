/*
 * Shows a popup listing version notes in a web view. When it closes, it asks the server whether
 * the installed version is outdated and records the current version as seen. The constructor
 * builds the HTML once from the given list, and OnDisappearing starts the server check.
 */
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using lk.Core;
namespace lk.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VersionInfoPopupView : PopupPage
    {
        List<List<string>> VersionList;
        public VersionInfoPopupView(List<List<string>> VersionList)
        {
            InitializeComponent();
            this.VersionList = VersionList;
            Load();
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // CheckVersion is async void and not awaited, so the preference below is written
            // before the server replies.
            CheckVersion();
            Preferences.Set("seenVersion", VersionTracking.CurrentVersion);
        }
        async void Load()
        {

            HtmlWebViewSource htmlSource = new HtmlWebViewSource();
            // Reverse works in place, so the caller's list order flips too; each inner list needs
            // at least two entries, the title first and then the notes.
            VersionList.Reverse();
            for (int i = 0; i < VersionList.Count; i++)
            {
              // Html starts null, and concatenation treats null as empty; with an empty list the
              // source stays null.
              htmlSource.Html += "<p>" + VersionList[i][0] + "</p>" + "<p>" + VersionList[i][1].Replace("\r\n", "</br>") + "</p></br>";
            }
            WV.Source = htmlSource;
        }
        private async void Breakbtn_Clicked(object sender, EventArgs e)
        {

            try
            {
                // Any failure to pop the popup is ignored.
                await Navigation.PopPopupAsync();
            }
            catch (Exception)
            {

            }
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();

        }
        public async void CheckVersion()
        {
            try
            {
                // Any network, parse or index failure here is swallowed, so no alert appears.
                var reply = JsonConvert.DeserializeObject<List<string>>(await HttpHelper.Get(Glob.APP_PATH + "/api/Content/CheckVersion?VersionOnPhone=" + VersionTracking.CurrentVersion + "&device=" + Device.RuntimePlatform));
                // Lowercasing makes the marker match regardless of case; reply[1] is shown as the
                // latest version.
                if (reply[0].ToLower().Contains("устаревшая версия"))
                {
                    if (await Application.Current.MainPage.DisplayAlert("Вышла новая версия", "Текущая версия - " + VersionTracking.CurrentVersion + "\nПоследняя версия - " + reply[1], "Обновить", "Отмена"))
                    {
                        // Every platform other than Android gets the iTunes link.
                        Device.OpenUri(new Uri(Device.RuntimePlatform == Device.Android ? "market://details?id=com.example.sample_mobile" : "itms://itunes.apple.com/ru/app/sample-mobile/id0000000000"));
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
