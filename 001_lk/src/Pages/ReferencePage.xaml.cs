/*
 * Shows two cards, each naming a page type; tapping a card's frame creates that page by reflection
 * and pushes it onto the navigation stack. The page is its own binding context, so the XAML binds
 * to Cards.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using lk.Models;
using lk.Pages.Personal;

namespace lk.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReferencePage : ContentPage
    {
        public List<MainViewModel> Cards { get; set; }
        public ReferencePage()
        {
            InitializeComponent();

            // Each OpnPage must be a Page subclass with a public parameterless constructor,
            // because it is created with Activator.CreateInstance.
            Cards = new List<MainViewModel> {

                new MainViewModel {
                    Icon="newpersn.png",
                    Text="Заказ справок по кадровому администрированию и оплате труда",
                    Title="Заказ справок",OpnPage=typeof(RefPage)
				},
                new MainViewModel {
                    Icon="newpersn.png",
                    Text="Активные заказы на справки по кадровому администрированию и оплате труда "+Environment.NewLine+
                    "Отмена активных заказов",
                    Title="Ваши заказы",
                    OpnPage=typeof(Pages.Personal.ActRefPage)
                },
            };

            this.BindingContext = this;
        }
        /// <summary>
        /// Set while a push is awaited, so a second tap cannot open a second page.
        /// </summary>
        bool isBlocked = false;
        private async void menuList_SelectionChanged(object sender, EventArgs e)
        {
            if (!isBlocked)
            {
                isBlocked = true;
                try
                {
                    // Expects sender to be a Frame whose first recognizer is a
                    // TapGestureRecognizer carrying the card; otherwise an exception is raised and
                    // the empty catch ends the attempt.
                    TapGestureRecognizer recognizer = (((Frame)sender).GestureRecognizers[0] as TapGestureRecognizer);
                    MainViewModel card = (recognizer.CommandParameter as MainViewModel);
                    if (card != null)
                    {

                        Page page = (Page)Activator.CreateInstance(card.OpnPage);
                        await Navigation.PushAsync(page);

                    }
                }
                catch
                { }
                // Cleared after the try/catch, so later taps still work after a failed navigation.
                isBlocked = false;
            }
        }
    }
}
