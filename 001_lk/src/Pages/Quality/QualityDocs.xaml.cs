/*
 * Loads the list of quality document names from the server when the page is created and shows them
 * in a list. Tapping a row opens that document's URL in the browser. On a load failure, the error
 * is sent to App Center, shown in an alert, and the page closes.
 */
using lk.Core;
using lk.Models;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lk.Pages.Quality
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QualityDocs : ContentPage
    {
        /// <summary>
        /// Holds an empty model until Load replaces it; it becomes the BindingContext only after a
        /// successful response.
        /// </summary>
        FileTransNamesModel ftnm = new FileTransNamesModel();
        public QualityDocs()
        {
            InitializeComponent();
            Helper.AnalyticsAdd("Просмотр Раздела Качество - Документы");
            // Load is async void, so the constructor returns before the request completes.
            Load();
        }


        private async void Load()
        {
            try
            {
                string responseString = await HttpHelper.Get($"{Glob.APP_PATH}/api/Quality/GetDocumentsNames", 15);
                ftnm = JsonConvert.DeserializeObject<FileTransNamesModel>(responseString);
                BindingContext = ftnm;

                // The indicator and list are switched only after binding, so the list never
                // appears without data.
                ActInd.IsVisible = false;
                mainStack.IsVisible = true;

            }
            catch (Exception ex)
            {
                Dictionary<string, string> properties = new Dictionary<string, string>
                {
                    {"Page","QualityDocs" },
                    {"Method","Load" }
                };

                Crashes.TrackError(ex, properties);
                await DisplayAlert("Ошибка", ex.Message, "Ок");
                // Leaving the page on any failure avoids showing an empty list.
                await Navigation.PopAsync();
            }
        }


        //Открытие файла
        private async void filesList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                // Clears the selection highlight after each tap.
                filesList.SelectedItem = null;
                FileTransNameModel ftn = e.Item as FileTransNameModel;

                // A tapped item that is not a FileTransNameModel, or a malformed fileUrl, throws
                // here and is reported by the catch below.
                await OpenBrowser(new Uri(ftn.fileUrl));
            }
            catch (Exception ex)
            {
                Dictionary<string, string> properties = new Dictionary<string, string>
                {
                    {"Page","QualityDocs" },
                    {"Method","filesList_ItemTapped" }
                };

                Crashes.TrackError(ex, properties);
                await DisplayAlert("Ошибка", ex.Message, "Ок");
            }
        }

        //Открыть в браузере
        private async Task OpenBrowser(Uri uri)
        {
            // SystemPreferred uses the in-app browser where the platform offers one.
            await Browser.OpenAsync(uri, BrowserLaunchMode.SystemPreferred);
        }
    }
}
