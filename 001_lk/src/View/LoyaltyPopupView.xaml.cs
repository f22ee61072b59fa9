/*
 * Shows one loyalty item in a popup: its name, discount, site, addresses and phones, all filled in
 * by the constructor from the item passed in. Address and phone labels are built at runtime, and
 * each gets a tap recognizer that calls Adress_Tapped or Phone_Tapped, which open the map app or
 * the phone dialer. Sity_Clicked opens the site in a browser. The item is kept in a readonly field
 * so these handlers can read it later. Failures while loading and in the link handlers are sent to
 * App Center, tagged with page and method names, and shown to the user as an alert.
 */
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lk.View{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoyaltyPopupView : PopupPage {
        /// <summary>
        /// Read after construction by the handlers, which use its site, name, Addresses and
        /// Geopositions.
        /// </summary>
        private readonly Models.LoyaltyItem loyaltyItem;
        public LoyaltyPopupView (Models.LoyaltyItem loyaltyItem){
            InitializeComponent();
            this.loyaltyItem = loyaltyItem;
            try
            {
                // Only the first non-empty line of name is shown. A name that is empty or has only
                // line breaks shows no name, as on the item's button.
                LoyaltyName.Text = loyaltyItem.name.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();
                Loyaltydiscount.Text = loyaltyItem.discount;
                // A present site is prefixed with a line break; a null or empty site leaves the
                // label empty.
                Loyaltysite.Text = string.IsNullOrEmpty(loyaltyItem.site) ? "" : Environment.NewLine + loyaltyItem.site;
                if (string.IsNullOrEmpty(loyaltyItem.discount))
                { Loyaltydiscount.IsVisible = false; }
                // Each address gets its own label. Labels are blue only when the item has at least
                // one geoposition, but a tap on any label still runs Adress_Tapped.
                loyaltyItem.Addresses.ForEach(a => {
                    var addressLabel = new Label { Text = a };
                    if (loyaltyItem.Geopositions.Count > 0) addressLabel.TextColor = Color.Blue;
                    var addressTap = new TapGestureRecognizer();
                    addressTap.Tapped += (s, e) => { Adress_Tapped(s, e); };
                    addressLabel.GestureRecognizers.Add(addressTap);
                    Addresses.Children.Add(addressLabel); });
                // The label text is what Phone_Tapped dials, so each entry of Phones is used both
                // as shown text and as the number.
                loyaltyItem.Phones.ForEach(p => {
                    var phone = new Label { Text = p, TextColor = Color.Blue, TextDecorations = TextDecorations.Underline };
                    var phoneTap = new TapGestureRecognizer();
                    phoneTap.Tapped += (s, e) => { Phone_Tapped(s, e); };
                    phone.GestureRecognizers.Add(phoneTap);
                    Phones.Children.Add(phone); });
                Phones.Margin = new Thickness(0, 20, 0, 0);
            }
            catch (Exception ex)
            {
                // Any failure while filling the popup, such as a null name or a null list, lands
                // here; it is logged with the constructor as method name, then the user is
                // alerted.
                var properties = new Dictionary<string, string> { { "Page", "LoyaltyPopupView" }, { "Method", "LoyaltyPopupView" }, };
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, properties);
                Application.Current.MainPage.DisplayAlert("Ошибка", "Ошибка при загрузке данных", "Ок");
                Application.Current.MainPage.Navigation.PopAsync(); }
        }

        /// <summary>
        /// Closes this popup; any error from the popup stack is ignored.
        /// </summary>
        private async void Breakbtn_Clicked(object sender, EventArgs e) {
            try { await Navigation.PopPopupAsync(); }
            catch (Exception) { }
        }

        private async void Sity_Clicked(object sender, EventArgs e)
        {
            try
            {
                string uri = loyaltyItem.site.Replace(",", "").Replace(";", "");
                if (uri.StartsWith("www.")) { uri = "http://" + uri.Substring(4); }
                Device.OpenUri(new Uri(uri));
            }
            catch (Exception ex)
            {
                var properties = new Dictionary<string, string> { { "Page", "LoyaltyPopupView" }, { "Method", "Sity_Clicked" }, };
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, properties);
                await Application.Current.MainPage.DisplayAlert("Ошибка", "Ошибка при загрузке данных", "Ок");
            }
        }

        async void Phone_Tapped(object sender, EventArgs e) {
            // The sender is the tapped Label. Its text goes to the dialer unchanged, and each of
            // the three catch blocks logs and alerts in the same way.
            try { PhoneDialer.Open(((Label)sender).Text); }
            catch (ArgumentNullException ex)
            {
                var properties = new Dictionary<string, string> { { "Page", "LoyaltyPopupView" }, { "Method", "Phone_Tapped" }, };
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, properties);
                await Application.Current.MainPage.DisplayAlert("Ошибка", "Ошибка при загрузке данных", "Ок");
            }
            catch (FeatureNotSupportedException ex)
            {
                var properties = new Dictionary<string, string> { { "Page", "LoyaltyPopupView" }, { "Method", "Phone_Tapped" }, };
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, properties);
                await Application.Current.MainPage.DisplayAlert("Ошибка", "Ошибка при загрузке данных", "Ок");
            }
            catch (Exception ex)
            {
                var properties = new Dictionary<string, string> { { "Page", "LoyaltyPopupView" }, { "Method", "Phone_Tapped" }, };
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, properties);
                await Application.Current.MainPage.DisplayAlert("Ошибка", "Ошибка при загрузке данных", "Ок");
            }
        }

        async void Adress_Tapped(object sender, EventArgs e)
        {
            try
            {
                // If several addresses have the tapped text, the last match wins: with the same
                // text at 0 and 2, index 2 is used. When nothing matches, the index stays 0.
                int addressIndex = 0;
                for (int i = 0; i < loyaltyItem.Addresses.Count; i++)
                { if (loyaltyItem.Addresses[i] == ((Label)sender).Text) addressIndex = i; }
                // Geopositions are paired with Addresses by position. An address with no
                // geoposition at its index opens nothing.
                if (addressIndex < loyaltyItem.Geopositions.Count)
                {
                    // Location's constructor takes latitude first.
                    var location = new Location(loyaltyItem.Geopositions[addressIndex].Latitude, loyaltyItem.Geopositions[addressIndex].Longitude);
                    // The map pin uses the full name, not only the first line shown in the popup.
                    var options = new MapLaunchOptions { Name = loyaltyItem.name };
                    // Map launch failures are caught here, and lookup errors such as a null list
                    // are caught by the outer block. Both log under the same method name.
                    try { await Map.OpenAsync(location, options); }
                    catch (Exception ex)
                    {
                        var properties = new Dictionary<string, string> { { "Page", "LoyaltyPopupView" }, { "Method", "Adress_Tapped" }, };
                        Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, properties);
                        await Application.Current.MainPage.DisplayAlert("Ошибка", "Ошибка при загрузке данных", "Ок");
                    }
                }
            }
            catch (Exception ex)
            {
                var properties = new Dictionary<string, string> { { "Page", "LoyaltyPopupView" }, { "Method", "Adress_Tapped" }, };
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, properties);
                await Application.Current.MainPage.DisplayAlert("Ошибка", "Ошибка при загрузке данных", "Ок");
            }
        }
    }
}
