/*
 * Shows a survey page in a web view and polls it until the survey looks finished. Polling starts
 * when a navigation completes, and a shared flag stops it when the page disappears. When a
 * finished survey is detected, two elements on the page are hidden and the completion is reported
 * to the server for this survey id. The page is popped only if the server replies "success".
 */
using System;
using System.Threading.Tasks;
using lk.Core;
using lk.Models;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;

namespace lk.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SurveyPassingPage : ContentPage
    {
        /// <summary>
        /// Checked before each polling pass; it is cleared when the page disappears or after a
        /// successful save.
        /// </summary>
        private bool monitorActive = true;
        private Task monitor;
        private SurveysStatus modelStatus;
        public SurveyPassingPage(string url, SurveysStatus modelStatus)
        {
            InitializeComponent();
            webView.Source = url;
            this.modelStatus = modelStatus;
        }

        public async Task<bool> IsSurveyFinished()
        {
            // The class count is compared with "1" below, so this check matches only when exactly
            // one such element is reported.
            var microFormsCheck =
                await webView.InjectJavascriptAsync(
                    $"document.getElementsByClassName('thank-you-page-comfirm-text').length");

            var bodyText = await webView.InjectJavascriptAsync($"document.body.innerText");
            if (bodyText.Contains("Благодарим за участие в опросе"))
            {
                // The body-text match is folded into the same "1" value, so one condition below
                // covers both kinds of finished page.
                bodyText = "1";
            }
            
            if (microFormsCheck == "1" || bodyText == "1")
            {
                return true;
            }

            return false;
        }

        public async Task Monitor()
        {
            while (monitorActive)
            {
                var containerExists = await IsSurveyFinished();
                if (containerExists)
                {
                    await webView.InjectJavascriptAsync(
                        $"document.getElementsByClassName('office-form-info-children')[0].style.visibility = 'hidden'");
                    await webView.InjectJavascriptAsync(
                        $"document.getElementsByClassName('freebirdFormviewerViewResponseLinksContainer')[0].style.visibility = 'hidden'");
                    var status =  JsonConvert.DeserializeObject<String>(await HttpHelper.Get(
                        $"{Glob.APP_PATH}/api/SaveStatus/SaveStatusUser?idSurvey={modelStatus.idSurvey}")) ;
                    // Any other reply ends the loop without popping, and the flag stays true, so a
                    // later navigation can start polling again.
                    if (status != "success")
                    {
                        break;
                    }
                    else
                    {
                        monitorActive = false;
                        await Navigation.PopAsync();
                        break;
                    }
                }

                // The loop waits 200 ms between checks and ends at its next flag check after the
                // page disappears.
                await Task.Delay(200);
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            monitorActive = false;
        }

        /// <summary>
        /// Runs after each completed navigation. Until then the web view stays hidden behind the
        /// indicator. One polling loop at a time, so a completed survey is saved and popped once.
        /// </summary>
        private void WebView_OnNavigationCompleted(object sender, string e)
        {
            webView.IsVisible = true;
            ActInd.IsVisible = false;

            if (monitor == null || monitor.IsCompleted)
                monitor = Monitor();
        }
    }
}
