/*
 * Shows a menu of cards, each pointing at a page type, and handles a tap on a card by navigating
 * or launching an app. A tap on the request card pushes one reused page instance. A card with no
 * page type launches an external app through a dependency service. Any other card gets a new page
 * created by reflection. A flag rejects further taps while one is still being handled, and the
 * page binds to itself so the markup can read Cards.
 */
using lk.Core;
using lk.DependencyServices;
using lk.Pages.Mission.ExpenseReport.Page;
using lk.Models;
using Plugin.Fingerprint;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lk.Pages.Mission
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MissMainPage : ContentPage
    {
        /// <summary>
        /// Plain auto-property with no change notification, so it is filled before BindingContext
        /// is set. None of the four cards has a null OpnPage, so the app-launch branch runs only if
        /// such a card is added.
        /// </summary>
        public List<Card> Cards { get; set; }
        /// <summary>
        /// Created once in the constructor and pushed on every tap of the request card, so whatever
        /// it holds carries over between visits.
        /// </summary>
        Page _addMissPage;

        public MissMainPage()
        {

            InitializeComponent();

            if (Glob.isTestKom) this.Title += " ТЕСТ";
            Cards = new List<Card>
            {
                new Card()                {                    Icon="newcomn.png",                    Text="Заявка с указанием даты и места назначения, билетов и гостиниц, расчетом сметы",                    Title="Подача заявки",                    OpnPage=typeof(AddMissPage)                },
                new Card()                {                    Icon="newcomn.png",                    Text=$"Активные заявки {Environment.NewLine}Продление и отмена заявки, отзыв на редактирование",                    Title="Ваши заявки",                    OpnPage=typeof(ActOrdPage)                },
                new Card()                {                    Icon="newcomn.png",                    Text=$"Согласование или отклонение заявок, редактирование отозванной заявки",                    Title="Согласование заявок",                    OpnPage=typeof(MissListPage)                },
                new Card()                {                    Icon="newcomn.png",                    Text=$"Активные авансовые отчеты " +"" +
                $"{Environment.NewLine}Согласование авансовых отчетов",
                    Title="Согласование авансовых отчетов",
                    OpnPage=typeof(ERMainPage)
                },
            };
            _addMissPage = new AddMissPage(null);
            // Set after Cards is assigned, so the first binding pass already sees the full list.
            BindingContext = this;
        }

        /// <summary>
        /// Blocks a second tap from starting another navigation while an awaited push or alert is
        /// still pending.
        /// </summary>
        bool isBlocked;
        private async void CollectionView_SelectionChanged(object sender, EventArgs e)
        {
            if (!isBlocked)
            {
                isBlocked = true;
                try
                {
                    // Expects the sender to be a Frame whose first gesture recognizer is a
                    // TapGestureRecognizer carrying the Card. Any other sender makes the cast
                    // throw, and the outer catch shows the message.
                    var card = ((TapGestureRecognizer)((Frame)sender).GestureRecognizers[0]).CommandParameter as Card;
                    // The name of the topmost page type, used below to push only while this page
                    // is still on top.
                    var curPage = Navigation.NavigationStack[Navigation.NavigationStack.Count - 1].GetType().Name;
                    if (card != null)
                    {
                        if (card.OpnPage == typeof(AddMissPage))
                        {
                            await Navigation.PushAsync(_addMissPage);
                        }
                        else if (card.OpnPage == null)
                        {
                            try
                            {
                                // On Android the first argument is a package id and the second a
                                // market link. Other platforms pass the same store URL for both.
                                await DependencyService.Get<IAppHandler>().LaunchApp(Device.RuntimePlatform == "Android" ? "com.microsoft.powerbim" : "https://apps.apple.com/ru/app/microsoft-power-bi/id929738808" /*This is the string id for your app*/,
                                Device.RuntimePlatform == "Android" ? "market://details?id=com.microsoft.powerbim" : "https://apps.apple.com/ru/app/microsoft-power-bi/id929738808" /*This is the link to your apps page on the related market place, where a user can go to download your app*/
                                );
                            }
                            catch
                            {
                                await DisplayAlert("Ошибка", "Невозможно открыть приложение Power BI", "OK");
                            }
                        }
                        else
                        {
                            // Needs a public parameterless constructor, or Activator throws into
                            // the outer catch. The page is created even when it is not pushed.
                            var userOpnPage = (Page)Activator.CreateInstance(card.OpnPage);
                            if (curPage == this.GetType().Name) await Navigation.PushAsync(userOpnPage);
                        }
                    }
                }
                catch (Exception ex) { await DisplayAlert("Ошибка", ex.Message, "OK"); }
                finally
                {
                    // Runs in finally so that a failed tap still unblocks later taps.
                    isBlocked = false;
                }

            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
    }

}
