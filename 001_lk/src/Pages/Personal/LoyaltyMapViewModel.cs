using lk.Models;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;

namespace lk.Pages.Personal
{
    /// <summary>
    /// The offers that have a place on the map, all or one category's (Сбросить shows all again).
    /// Xamarin.Forms.Maps is not available, so the map is the list of those offers, each opening
    /// LoyaltyPopupView, whose addresses open the phone's maps.
    /// </summary>
    public class LoyaltyMapViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        void OnPropertyChanged(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

        public List<Loyalty> LoyaltyList { get; }
        public Command<string> SelectCategoryCommand { get; }
        public Command DischargeCommand { get; }

        Xamarin.Forms.View loyaltyMap;
        public Xamarin.Forms.View LoyaltyMap { get => loyaltyMap; set { loyaltyMap = value; OnPropertyChanged(nameof(LoyaltyMap)); } }

        bool dischargeIsVisible;
        public bool DischargeIsVisible { get => dischargeIsVisible; set { dischargeIsVisible = value; OnPropertyChanged(nameof(DischargeIsVisible)); } }

        public LoyaltyMapViewModel(List<Loyalty> loyalties)
        {
            LoyaltyList = loyalties;
            SelectCategoryCommand = new Command<string>(ShowCategory);
            DischargeCommand = new Command(() => ShowCategory(null));
            ShowCategory(null);
        }

        void ShowCategory(string nameSection)
        {
            var offers = new StackLayout();
            foreach (var item in LoyaltyList.Where(l => nameSection == null || l.NameSection == nameSection).SelectMany(l => l.Items).Where(i => i.Geopositions.Count > 0))
                offers.Children.Add(new View.LoyaltyView(item));
            LoyaltyMap = new ScrollView { Content = offers };
            DischargeIsVisible = nameSection != null;
        }
    }
}
