/*
 * Holds the certificate lines the user picked and lets the plus and minus commands change each
 * line's count. It turns the lines with a count above zero into one order posted to the server.
 * MainState switches the page to Loading while the post runs and back to Success if it fails. A
 * successful order pops two pages off the navigation stack.
 */
using lk.Core;
using lk.Models;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;

namespace lk.Pages
{
    /// <summary>
    /// The chosen certificate types with a count and a comment each; ButtonReady sends those with
    /// a count above zero as one order.
    /// </summary>
    public class ConfirmPageVM : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Starts as Success so the list shows at once. Unlike the setters elsewhere, this one
        /// raises PropertyChanged even when the value is unchanged.
        /// </summary>
        LayoutState mainState = LayoutState.Success;
        public LayoutState MainState
        {
            get => mainState;
            set
            {
                mainState = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("MainState"));
            }
        }

        public ObservableCollection<BCCaseType> ConfirmReferences { get; }
        public Command<BCCaseType> TapMinus { get; }
        public Command<BCCaseType> TapPlus { get; }
        public ICommand ButtonReady { get; }

        public ConfirmPageVM(List<BCCaseType> lines)
        {
            // The passed list is copied into the observable collection, so later changes to that
            // list do not reach the page.
            ConfirmReferences = new ObservableCollection<BCCaseType>(lines);
            TapMinus = new Command<BCCaseType>(r => SetCount(r, r.Count - 1));
            TapPlus = new Command<BCCaseType>(r => SetCount(r, r.Count + 1));
            ButtonReady = new Command(OnButtonReady);
        }

        /// <summary>Keeps Count at 0 or more; at 0 the hint shows and "-" greys out.</summary>
        void SetCount(BCCaseType reference, int count)
        {
            // Minus at zero asks for -1 and is ignored here, so a count never goes below zero;
            // plus has no upper bound.
            if (count < 0)
                return;
            reference.Count = count;
            reference.IsVisibleInfo = count == 0;
            // Example: a line at 1 tapped minus becomes 0, the hint shows, and text and border
            // take the first colour; tapped plus again, both take the second.
            reference.MTextColor = reference.MBorderColor = Color.FromHex(count == 0 ? "#b3b3b3" : "#00487c");
        }

        async void OnButtonReady()
        {
            var order = ConfirmReferences.Where(r => r.Count > 0).Select(r => new OrderIn { Name = r.Name, OCount = r.Count, Dinfo = r.TextInfo }).ToList();
            if (order.Count == 0)
            {
                await Application.Current.MainPage.DisplayAlert("", "Укажите количество справок", "OK");
                return;
            }
            MainState = LayoutState.Loading;
            try
            {
                var response = await HttpHelper.Post(Glob.APP_PATH + "/api/Content/AddOrders", JsonConvert.SerializeObject(order));
                // The server answers with a JSON boolean; false falls through to the same failure
                // path as an exception, which restores the layout and shows the error alert.
                if (JsonConvert.DeserializeObject<bool>(response))
                {
                    Helper.AnalyticsAdd("Заказ справок", new Dictionary<string, string> { { "Status", "Успешно" } });
                    await Application.Current.MainPage.DisplayAlert("", "Заявка отправлена", "OK");
                    await Application.Current.MainPage.Navigation.PopAsync();
                    await Application.Current.MainPage.Navigation.PopAsync();
                    return;
                }
            }
            catch (System.Exception) { }
            MainState = LayoutState.Success;
            await Application.Current.MainPage.DisplayAlert("", "Не удалось отправить заявку, попробуйте позднее.", "OK");
        }
    }
}
