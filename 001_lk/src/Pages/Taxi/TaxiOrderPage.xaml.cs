/*
 * Builds a taxi order form. The constructor sets up the date and time pickers and starts Load,
 * which pre-fills the phone number from the server. Typing in the from and to fields queries an
 * address search endpoint and shows the results as buttons, while an empty field shows up to five
 * addresses kept in preferences instead. Picking a button copies its text into the field and sets
 * the shared Lock flag, so the text change this causes does not start another search.
 * Button_Clicked validates the fields, posts the order, saves both addresses and closes the page
 * when the server's reply contains "принята".
 */
using lk.Core;
using lk.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lk.Pages.Taxi
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TaxiOrderPage : ContentPage
    {
        /// <summary>
        /// Shared by both address fields: ItemF_Clicked and ItemT_Clicked set it just before
        /// writing an entry's text, and the next TextChanged handler that reaches its Lock check
        /// clears it and skips the search.
        /// </summary>
        bool Lock;
        public TaxiOrderPage()
        {
            InitializeComponent();
            if (Device.RuntimePlatform == "iOS")
            {
                datep.HeightRequest = 30;
                timep.HeightRequest = 30;
                datep.Effects.Add(new Xamarin.CommunityToolkit.Effects.RemoveBorderEffect());
                timep.Effects.Add(new Xamarin.CommunityToolkit.Effects.RemoveBorderEffect());
            }
            // Dates before today cannot be picked, and the time starts at the current time of day,
            // so by default the pickup is now.
            datep.MinimumDate = DateTime.Now;
            timep.Time = DateTime.Now.TimeOfDay;
            // Load is async void and not awaited, so the page finishes building before the phone
            // number arrives.
            Load();
        }
        async void Load()
        {
            try
            {
                Helper.AnalyticsAdd("Просмотр корпоративного такси");
                // The endpoint returns a JSON string. Any network or parse failure is swallowed
                // and the field keeps whatever it already held.
                var phon = JsonConvert.DeserializeObject<string>(await HttpHelper.Get(Glob.APP_PATH + "/api/Personal/GetPhone"));
                if (!string.IsNullOrEmpty(phon))
                {
                    PhonedEntry.Text = phon;
                }
            }
            catch (Exception)
            {

            }
        }
        async void Button_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Blocking is called with false here and with true on every way out: both early
                // returns and the end of the method after the catch.
                Helper.Blocking(sender, false);

                if (string.IsNullOrEmpty(FromEntry.Text) | string.IsNullOrEmpty(ToEntry.Text) | string.IsNullOrEmpty(PhonedEntry.Text))
                {
                    await DisplayAlert("", "Заполните обязательные поля!", "ОK");
                    Helper.Blocking(sender, true);
                    return;
                }
                // Only the length is checked. Exactly 12 characters passes and 11 or 13 are
                // rejected, but the characters themselves are not validated.
                if (PhonedEntry.Text.Length != 12)
                {
                    await DisplayAlert("", "Проверьте правильность номера телефона!", "ОK");
                    Helper.Blocking(sender, true);
                    return;
                }

                var model = new TaxiOrder();
                model.COMMENT = TextEntry.Text;
                model.FROM = FromEntry.Text;
                model.PHONE = PhonedEntry.Text;
                model.TO = ToEntry.Text;

                var pickup = datep.Date;
                // datep.Date is the chosen day at midnight, and adding the picker's time of day as
                // ticks combines the two, so a chosen day plus 14:30 becomes 14:30 on that day.
                pickup=pickup.AddTicks(timep.Time.Ticks);
                model.DATETIME = pickup;
                var response = await HttpHelper.Post(Glob.APP_PATH + "/api/Taxi/Add", JsonConvert.SerializeObject(model));
                // The reply is a JSON string that is shown to the user as it is and then tested
                // for success.
                var answer = JsonConvert.DeserializeObject<string>(response);

                // Both addresses are saved before the reply is inspected, so they are remembered
                // whether or not the order was accepted.
                SetSavedAdrs(model.FROM);
                SetSavedAdrs(model.TO);
                await DisplayAlert("", answer, "ОK");
                // Success is detected only by the reply text containing "принята". Any other reply
                // logs a failed attempt and keeps the page open.
                if (answer.Contains("принята"))
                {
                    Helper.AnalyticsAdd("Успешный заказ такси", new Dictionary<string, string>() { { "FROM", model.FROM }, { "TO", model.TO }, { "DATETIME", model.DATETIME.ToString() } });
                    await Navigation.PopAsync();
                }
                else
                    Helper.AnalyticsAdd("Не успешная попытка заказа такси", new Dictionary<string, string>() { { "FROM", model.FROM }, { "TO", model.TO }, { "DATETIME", model.DATETIME.ToString() } });
            }
            catch (Exception)
            {
                await DisplayAlert("", "Сервис временно недоступен!", "ОK");
            }
            Helper.Blocking(sender, true);
        }
        private void ItemF_Clicked(object sender, EventArgs e)
        {
            try
            {
                Helper.Blocking(sender, false);
                scrolfrom.IsVisible = false;
                // The cast expects the ExtendedButton type that GetAddress and GetSavedAdrs
                // create, and its text is the chosen address.
                Renderers.ExtendedButton button = (Renderers.ExtendedButton)sender;
                // Lock must be set before FromEntry.Text is written, because that write raises
                // FromEntry_TextChanged, which needs the flag to skip searching for the address
                // just chosen.
                Lock = true;
                FromEntry.Text = button.Text;
            }
            catch (Exception)
            {
            }
            Helper.Blocking(sender, true);
        }
        private void ItemT_Clicked(object sender, EventArgs e)
        {
            try
            {
                Helper.Blocking(sender, false);
                // Mirrors ItemF_Clicked for the destination field and shares the same Lock flag.
                scrolto.IsVisible = false;
                Renderers.ExtendedButton button = (Renderers.ExtendedButton)sender;
                Lock = true;
                ToEntry.Text = button.Text;
            }
            catch (Exception)
            {
            }
            Helper.Blocking(sender, true);
        }
        private void datep_DateSelected(object sender, DateChangedEventArgs e)
        {
        }
        private async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            var number = "+70000000000";
            try
            {
                // PhoneDialer is tried first. If it throws, iOS falls back to opening a tel: URI
                // and other platforms show an error alert with the number.
                Xamarin.Essentials.PhoneDialer.Open(number);
            }
            catch
            {
                try
                {
                    if (Device.RuntimePlatform == "iOS")
                    {
                        Device.OpenUri(new Uri("tel:" + number));
                    }
                    else
                        await Application.Current.MainPage.DisplayAlert("Ошибка", "Не удалось набрать номер" + number, "ОK");
                }
                catch (Exception)
                {
                    await Application.Current.MainPage.DisplayAlert("Ошибка", "Не удалось набрать номер" + number, "ОK");
                }
            }
        }
        private async void FromEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Fewer than two characters never triggers a search. An empty field shows the
                // saved addresses if any exist, and one character hides both views. A null Text
                // throws here and the catch leaves the views unchanged.
                if (FromEntry.Text.Length < 2)
                {
                    if (string.IsNullOrEmpty(FromEntry.Text))
                    {
                        bvfrom.IsVisible = scrolfrom.IsVisible = true;
                        var savedList = GetSavedAdrs(new EventHandler(ItemF_Clicked));
                        if (savedList != null)
                        {
                            scrolfrom.Content = savedList;
                        }
                        else  bvfrom.IsVisible = scrolfrom.IsVisible = false;
                    }
                    else
                        bvfrom.IsVisible = scrolfrom.IsVisible = false;
                    return;
                }
                // Reached only for text of two or more characters, so a text change caused by
                // picking a suggestion ends here.
                if (Lock)
                {
                    Lock = false;
                    return;
                }

                bvfrom.IsVisible = scrolfrom.IsVisible = true;

                // Every change past one character starts its own request, and replies can arrive
                // out of order.
                var suggestions = await GetAddress(FromEntry.Text, new EventHandler(ItemF_Clicked));
                // A reply for text that has changed since is dropped, so an older search cannot
                // overwrite the list of a newer one.
                if (suggestions != null && FromEntry.Text == e.NewTextValue)
                {
                    scrolfrom.Content = suggestions;
                }
            }
            catch (Exception)
            {
            }
        }
        private async void ToEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Same flow as FromEntry_TextChanged, using the destination views and
                // ItemT_Clicked.
                if (ToEntry.Text.Length < 2)
                {
                    if (string.IsNullOrEmpty(ToEntry.Text))
                    {
                        bvto.IsVisible = scrolto.IsVisible = true;
                        var savedList = GetSavedAdrs(new EventHandler(ItemT_Clicked));
                        if (savedList != null)
                        {
                            scrolto.Content = savedList;
                        }
                        else bvto.IsVisible = scrolto.IsVisible = false;
                    }
                    else
                        bvto.IsVisible = scrolto.IsVisible = false;
                    return;
                }
                if (Lock)
                {
                    Lock = false;
                    return;
                }

                bvto.IsVisible = scrolto.IsVisible = true;

                var suggestions = await GetAddress(ToEntry.Text, new EventHandler(ItemT_Clicked));
                // A reply for text that has changed since is dropped, so an older search cannot
                // overwrite the list of a newer one.
                if (suggestions != null && ToEntry.Text == e.NewTextValue)
                {
                    scrolto.Content = suggestions;
                }
            }
            catch (Exception)
            {
            }
        }
        async System.Threading.Tasks.Task<StackLayout> GetAddress(string query, EventHandler eventHandler)
        {
            try
            {
                // The query is URL-escaped. A null or failed response throws and is caught, so the
                // method returns null for errors as well as for an empty result.
                var addresses = JsonConvert.DeserializeObject<List<TaxiAddress>>(await HttpHelper.Get(Glob.APP_PATH + "/api/Content/SearchAddress?text=" + Uri.EscapeDataString(query)));
                if (addresses.Count > 0)
                {
                    // The list is reversed in place, so the server's last address appears at the
                    // top.
                    addresses.Reverse();

                    var stackl = new StackLayout();
                    stackl.Spacing = 1;
                    stackl.HorizontalOptions = LayoutOptions.CenterAndExpand;
                    stackl.Padding = new Thickness(7, 0, 7, 0);
                    foreach (var address in addresses)
                    {
                        var butt = new Renderers.ExtendedButton();
                        butt.BackgroundColor = Color.Transparent;
                        butt.TextColor = Color.FromHex("#696969");

                        butt.Text = address.Address;
                        butt.HorizontalContentAlignment = TextAlignment.Start;
                        // Each button gets the caller's handler, which lets the same builder serve
                        // both fields.
                        butt.Clicked += eventHandler;
                        stackl.Children.Add(butt);
                    }
                    return stackl;
                }
            }
            catch (Exception)
            {
            }
            return null;
        }
        /// <summary>
        /// Unlike the TextChanged path, focusing only shows the scroll view and does not hide it
        /// when no addresses are saved.
        /// </summary>
        private void ToEntry_Focused(object sender, FocusEventArgs e)
        {
            if (string.IsNullOrEmpty(ToEntry.Text))
            {
                scrolto.IsVisible = true;
                var savedList = GetSavedAdrs(new EventHandler(ItemT_Clicked));
                if (savedList != null)
                {
                    scrolto.Content = savedList;
                }
            }
        }
        private void FromEntry_Focused(object sender, FocusEventArgs e)
        {
            if (string.IsNullOrEmpty(FromEntry.Text))
            {
                scrolfrom.IsVisible = true;
                var savedList = GetSavedAdrs(new EventHandler(ItemF_Clicked));
                if (savedList != null)
                {
                    scrolfrom.Content = savedList;
                }
            }
        }
        /// <summary>
        /// Builds buttons for the addresses stored under the "STaxiAdrs" preference in stored
        /// order, oldest first, with colours that differ from search results. Returns null when
        /// nothing is stored or the JSON cannot be read.
        /// </summary>
        StackLayout GetSavedAdrs(EventHandler eventHandler)
        {
            try
            {
                var savedJson = Xamarin.Essentials.Preferences.Get("STaxiAdrs", "");
                if (!string.IsNullOrEmpty(savedJson))
                {
                    var savedTaxiAdres = JsonConvert.DeserializeObject<List<TaxiAddress>>(savedJson);
                    var stackl = new StackLayout();
                    stackl.Spacing = 1;
                    foreach (var address in savedTaxiAdres)
                    {
                        var butt = new Renderers.ExtendedButton();
                        butt.BackgroundColor = Color.FromHex("#757575");
                        butt.TextColor = Color.White;
                        butt.Text = address.Address;
                        butt.HorizontalContentAlignment = TextAlignment.Start;
                        butt.Clicked += eventHandler;
                        stackl.Children.Add(butt);
                    }
                    return stackl;
                }
                else
                    return null;
            }
            catch
            {
            }
            return null;
        }
        /// <summary>
        /// Keeps a list of at most five distinct addresses in the order they were first added.
        /// </summary>
        void SetSavedAdrs(string text)
        {
            try
            {
                var savedTaxiAdres = new List<TaxiAddress>();
                var savedJson = Xamarin.Essentials.Preferences.Get("STaxiAdrs", "");
                if (!string.IsNullOrEmpty(savedJson))
                {
                    savedTaxiAdres = JsonConvert.DeserializeObject<List<TaxiAddress>>(savedJson);
                }
                // Matching is exact string equality. A repeated address is left where it is rather
                // than moved to the end.
                var duplicates = savedTaxiAdres.Where(x => x.Address == text).Count();
                if (duplicates > 0)
                {
                    return;
                }
                // With A, B, C, D and E saved, adding F removes A at index 0 and stores B, C, D,
                // E, F.
                if (savedTaxiAdres.Count >= 5)
                {
                    savedTaxiAdres.RemoveAt(0);
                }
                savedTaxiAdres.Add(new TaxiAddress() { Address = text });
                // Rewrites the whole list. Any failure is swallowed, so a saving error does not
                // stop the order flow in Button_Clicked.
                Xamarin.Essentials.Preferences.Set("STaxiAdrs", JsonConvert.SerializeObject(savedTaxiAdres));
            }
            catch (Exception)
            {
            }
        }
    }
}
