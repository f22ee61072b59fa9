/*
 * Shows the quality section's news list and opens a tapped item's link in the browser. The
 * constructor logs an analytics event and binds the page to its view model. The tap handler reads
 * the item from the tapped Frame's first gesture recognizer, and a flag stops a second open from
 * starting while one is still running.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lk.Pages.Quality
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QualityNewsPage : ContentPage
    {
        public lk.Models.InfoNew SelectInfoNews { get; set; }

        /// <summary>
        /// Set while a tap is being handled, so repeat taps during an open are ignored.
        /// </summary>
        bool isBlocked = false;

        //Новости
        public QualityNewsPage()
        {
            InitializeComponent();

            Core.Helper.AnalyticsAdd("Просмотр Раздела Качество - Новости");

            //Данные
            BindingContext = new QualityNewsPageVM();
        }

        private async void News_SelectionChanged(object sender, EventArgs e)
        {
            if (!isBlocked)
            {
                isBlocked = true;
                try
                {
                    // The sender must be a Frame whose first recognizer is a TapGestureRecognizer,
                    // or the casts throw and the catch reports the error.
                    Models.InfoNew infoNews = ((TapGestureRecognizer)((Frame)sender).GestureRecognizers[0]).CommandParameter as Models.InfoNew;
                    // Items without a URL are skipped silently, while a malformed URL makes the
                    // Uri constructor throw and shows the error alert.
                    if(infoNews != null && infoNews.NewsUrl != null)
                            await Browser.OpenAsync(new Uri(infoNews.NewsUrl));
                }
                catch (Exception ex)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, new System.Collections.Generic.Dictionary<string, string>()
                    {
                        { "Page", "QualityNewsPage"},
                        { "Method", "News_SelectionChanged"}
                    });

                    await DisplayAlert("Ошибка", "Ошибка при открытии новости", "Ок");
                }
                // Reached after both success and a handled failure, so the next tap is accepted.
                isBlocked = false;
            }
        }
    }
}
