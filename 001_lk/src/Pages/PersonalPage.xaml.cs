using lk.Models;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lk.Pages
{
    /// <summary>
    /// The "Персонал" screen: the cards saved under "ActivePersonalCards" (CardsSettingsPage edits
    /// them), each opening its page.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PersonalPage : ContentPage
    {
        private bool isBlocked = false;

        public PersonalPage()
        {
            InitializeComponent();
            BindingContext = this;
        }

        public ObservableCollection<MainViewModel> Cards { get; set; }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Re-read on every return, so changes made in the cards settings show at once.
            Cards = JsonConvert.DeserializeObject<ObservableCollection<MainViewModel>>(Preferences.Get("ActivePersonalCards", "[]"));
            OnPropertyChanged(nameof(Cards));
        }

        private async void Card_Tapped(object sender, EventArgs e)
        {
            if (isBlocked)
                return;
            isBlocked = true;
            try
            {
                var card = ((TapGestureRecognizer)((Frame)sender).GestureRecognizers[0]).CommandParameter as MainViewModel;
                if (card != null)
                    await Navigation.PushAsync((Page)Activator.CreateInstance(card.OpnPage));
            }
            catch
            {
            }
            isBlocked = false;
        }
    }
}
