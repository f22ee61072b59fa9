/*
 * Shows a page of three fixed cards, each naming a page type to open. The constructor logs an
 * analytics event, builds Cards and binds the page to itself for the XAML. A tapped card's Frame
 * calls menuList_SelectionChanged, which creates that card's page type by reflection and pushes
 * it.
 */
using lk.Core;
using lk.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lk.Pages.Quality
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QualityPage : ContentPage
    {
        /// <summary>
        /// Set while a navigation runs so that taps arriving during the await are ignored rather
        /// than pushing a second page.
        /// </summary>
        private bool isBlocked = false;
        public QualityPage()
        {
            InitializeComponent();
            Helper.AnalyticsAdd("Просмотр Раздела Качество", null);
            Cards = new ObservableCollection<MainViewModel>
            {
                new MainViewModel
                {
                    Icon = "quality.png",
                    Text = "Новости",
                    Title = "Новости",
                    OpnPage = typeof (QualityNewsPage)
                },
                new MainViewModel
                {
                    Icon = "quality.png",
                    Text = "Обращение на Горячую линию",
                    Title = "Горячая линия",
                    OpnPage = typeof (QualityFeedBack)
                },
                new MainViewModel
                {
                    Icon = "quality.png",
                    Text = "Получение любой полезной информации",
                    Title = "Полезная документация",
                    OpnPage = typeof (QualityDocs)
                }
            };
            BindingContext = this;
        }

        public ObservableCollection<MainViewModel> Cards { get; set; }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        private async void menuList_SelectionChanged(object sender, EventArgs e)
        {
            if (isBlocked == false)
            {
                isBlocked = true;
                try
                {
                    // Expects the sender to be a Frame whose first recognizer is a
                    // TapGestureRecognizer carrying the card. Other shapes throw and are caught
                    // below, so nothing opens.
                    var card = ((TapGestureRecognizer)((Frame)sender).GestureRecognizers[0]).CommandParameter as MainViewModel;
                    if (card != null)
                    {
                        // OpnPage needs a public parameterless constructor.
                        var opnPage = (Page)Activator.CreateInstance(card.OpnPage);
                        await Navigation.PushAsync(opnPage);
                    }
                }
                catch
                {
                }

                // Cleared after the push finishes or fails, so later taps work again.
                isBlocked = false;
            }
        }
    }
}
