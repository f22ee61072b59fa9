/*
 * Downloads the partner offer categories once and shows the first category's offers. The user can
 * then switch category, search offer names across all categories, open one offer in a popup, or
 * open the map page with the whole list. isBusy stays true until the first load succeeds; a failed
 * load shows an alert and leaves the page.
 */
using lk.Core;
using lk.Models;
using lk.Pages.Personal;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;

namespace lk.ViewModels.MainPageMenu
{
    /// <summary>
    /// The partner offers: the categories on top, the offers of the chosen category (or of a
    /// search) below; an offer opens in LoyaltyPopupView.
    /// </summary>
    public class NewLoyaltyPageViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        void OnPropertyChanged(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

        List<Loyalty> loyaltyList = new List<Loyalty>();
        public List<Loyalty> LoyaltyList { get => loyaltyList; set { loyaltyList = value; OnPropertyChanged(nameof(LoyaltyList)); } }

        List<LoyaltyItem> lItem = new List<LoyaltyItem>();
        public List<LoyaltyItem> LItem { get => lItem; set { lItem = value; OnPropertyChanged(nameof(LItem)); } }

        string titleLoyalty;
        public string TitleLoyalty { get => titleLoyalty; set { titleLoyalty = value; OnPropertyChanged(nameof(TitleLoyalty)); } }

        /// <summary>
        /// Starts true so the busy state shows during the first request; only a successful Load
        /// clears it.
        /// </summary>
        bool busy = true;
        public bool isBusy { get => busy; set { busy = value; OnPropertyChanged(nameof(isBusy)); } }

        public Command SearchCommand { get; }
        public Command<string> SelectCategoryCommand { get; }
        public Command<int> LItemSelectedCommand { get; }
        public Command GoToMap { get; }

        public NewLoyaltyPageViewModel()
        {
            SearchCommand = new Command(OnSearch);
            SelectCategoryCommand = new Command<string>(OnSelectCategory);
            LItemSelectedCommand = new Command<int>(OnLItemSelected);
            // Passes the list held at the time of the tap; before the first load, that is the
            // empty starting list.
            GoToMap = new Command(async () => await Application.Current.MainPage.Navigation.PushAsync(new LoyaltyMap(LoyaltyList)));
            Load();
        }

        async void Load()
        {
            try
            {
                LoyaltyList = JsonConvert.DeserializeObject<List<Loyalty>>(await HttpHelper.Get(Glob.APP_PATH + "/api/Content/GetLoyalty", 0d));
                // An empty answer makes LoyaltyList[0] throw, and a null answer throws at the same
                // line. Both end in the catch, which pops this page.
                OnSelectCategory(LoyaltyList[0].NameSection);
                isBusy = false;
                Helper.AnalyticsAdd("Просмотр программы лояльности");
            }
            catch (Exception)
            {
                await Application.Current.MainPage.DisplayAlert("", "Произошла ошибка при получении данных, попробуйте позже", "OK");
                await Application.Current.MainPage.Navigation.PopAsync();
            }
        }

        void OnSelectCategory(string nameSection)
        {
            // Categories are matched by exact name; an unknown name returns early and leaves the
            // offers on screen unchanged.
            var category = LoyaltyList.FirstOrDefault(l => l.NameSection == nameSection);
            if (category == null)
                return;
            TitleLoyalty = category.NameSection;
            LItem = category.Items;
        }

        async void OnSearch()
        {
            var text = await Application.Current.MainPage.DisplayPromptAsync("Поиск", "Название партнера", "Найти", "Отмена");
            // Cancel returns null and blank input is ignored, so the current list stays.
            if (string.IsNullOrWhiteSpace(text))
                return;
            TitleLoyalty = "Результаты поиска: " + text.Trim();
            // Case-insensitive substring match of the trimmed text over every category; for
            // example, "cafe" matches an offer named "Blue Cafe".
            LItem = LoyaltyList.SelectMany(l => l.Items).Where(i => i.name.IndexOf(text.Trim(), StringComparison.OrdinalIgnoreCase) >= 0).ToList();
        }

        async void OnLItemSelected(int id)
        {
            // Ids are looked up across all categories and the first match wins; an unknown id or
            // an already open popup does nothing.
            var item = LoyaltyList.SelectMany(l => l.Items).FirstOrDefault(i => i.id == id);
            if (item != null && PopupNavigation.Instance.PopupStack.Count == 0)
                await PopupNavigation.Instance.PushAsync(new View.LoyaltyPopupView(item), true);
        }
    }
}
