/*
 * Shows the news page: construction records an analytics event and binds a NewsPageVM, and tapping
 * a news frame opens that item's URL in the browser, reporting failures to App Center Crashes and
 * an alert.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Microsoft.AppCenter.Crashes;

using lk.Core;
using lk.Models;
using Xamarin.Essentials;

namespace lk.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewsPage : ContentPage
    {
        /// <summary>
        /// Set while an open is in progress so repeated taps are ignored.
        /// </summary>
        private bool isBlocked = false;
        public NewsPage()
        {
            InitializeComponent();
            Helper.AnalyticsAdd("Просмотр новостей");
            this.BindingContext = new NewsPageVM();
        }

        private async void News_SelectionChanged(object sender, EventArgs e)
        {
            if (!isBlocked)
            {
                isBlocked = true;
                try
                {
                    // Expects a Frame whose first recognizer is a TapGestureRecognizer carrying an
                    // InfoNew; any other shape throws and lands in the catch.
                    var frame = sender as Frame;
                    var recognizer = frame.GestureRecognizers[0] as TapGestureRecognizer;
                    var news = recognizer.CommandParameter as InfoNew;
                    if (news != null && news.NewsUrl != null)
                    {
                        await Browser.OpenAsync(new Uri(news.NewsUrl));
                    }
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex, new Dictionary<string, string>() {
                        { "Page", "NewsPage" },
                        { "Method", "News_SelectionChanged" }
                    });
                    await DisplayAlert("Ошибка", "Ошибка при открытии новости", "Ок");
                }
                // Runs after the awaited alert too, so taps stay blocked until it is dismissed.
                isBlocked = false;
            }
        }

        public InfoNew SelectInfoNews { get; set; }
    }
}
