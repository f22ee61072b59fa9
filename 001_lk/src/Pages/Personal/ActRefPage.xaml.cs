/*
 * Loads the user's active orders from the server and shows each one through an OrderView. The view
 * model starts loading as soon as it is built. It fetches the order list, reverses it, then
 * requests each order's info items one order at a time and appends them to that order's
 * OrderInfoList. MainState switches the layout between loading and loaded, and NoRef marks an
 * empty list. If fetching the list fails, an alert is shown and the page is popped from
 * navigation.
 */
using lk.Core;
using lk.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lk.Pages.Personal
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActRefPage : ContentPage
    {
        public ActRefPage()
        {
            InitializeComponent();
            // Each order is an OrderView: its items and, for an active order, the cancel button.
            BindableLayout.SetItemTemplateSelector(orders, new OrderTemplateSelector { Page = this });
            // The view model's constructor starts Load without awaiting it, so the page appears in
            // the Loading state and fills in once the requests finish.
            BindingContext = new ActRefPageVM();
        }
        class OrderTemplateSelector : DataTemplateSelector
        {
            public ActRefPage Page;
            /// <summary>
            /// Every item is cast to Order, so a non-Order item in the bound collection would throw
            /// here; the page itself is passed on to each OrderView.
            /// </summary>
            protected override DataTemplate OnSelectTemplate(object item, BindableObject container) => new DataTemplate(() => new View.OrderView((Order)item, Page));
        }
        public class ActRefPageVM : System.ComponentModel.INotifyPropertyChanged
        {
            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
            public LayoutState MainState
            {
                get => mainState;
                set
                {
                    mainState = value;
                    OnPropertyChanged("MainState");
                }
            }
            /// <summary>
            /// Starts as Loading so the first render shows the loading layout before Load has set
            /// anything.
            /// </summary>
            private LayoutState mainState = LayoutState.Loading;
            private bool noRef;
            public bool NoRef
            {
                get => noRef;
                set
                {
                    noRef = value;
                    OnPropertyChanged("NoRef");
                }
            }
            public void OnPropertyChanged(string prop = "") => PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(prop));

            public ObservableCollection<Order> ActReferences { get; set; }
            public ActRefPageVM()
            {
                ActReferences = new ObservableCollection<Order>();
                // Not awaited: the constructor returns while requests are pending, and Load
                // handles its own exceptions.
                Load();
            }
            public async Task Load()
            {
                try
                {

                    MainState = LayoutState.Loading;
                    // Assigns a new collection instead of filling the existing one; the
                    // auto-property raises no change event, so the UI only sees it after the
                    // explicit notification below.
                    ActReferences = JsonConvert.DeserializeObject<ObservableCollection<Order>>(await HttpHelper.Get($"{Glob.APP_PATH}/api/Content/GetOrders?version=1.0", 0d));
                    if (ActReferences.Count == 0)
                    {
                        Core.Helper.AnalyticsAdd("Просмотр активных заказов на справки", new Dictionary<string, string>
                        {
                            { "Status","Нет активных заявок" },
                        });
                        NoRef = true;

                    }
                    else
                    {
                        // Reverses the server's order, e.g. a response of [A, B, C] is displayed
                        // as [C, B, A].
                        ActReferences = new ObservableCollection<Order>(ActReferences.Reverse());

                        // A failed info request ends the loop silently: orders already handled
                        // keep their items, the rest are shown without any, and no alert appears.
                        try
                        {
                            foreach (var item in ActReferences)
                            {
                                List<OrderInfo> ord = JsonConvert.DeserializeObject<List<OrderInfo>>(await HttpHelper.Get($"{Glob.APP_PATH}/api/Content/GetOrdersInfo?orderid={item.Id}", 0d));
                                // An empty info list leaves OrderInfoList untouched, which may
                                // still be null.
                                if (ord.Count == 0)
                                    continue;
                                else
                                {
                                    if (item.OrderInfoList == null)
                                    {
                                        item.OrderInfoList = new List<OrderInfo>();
                                    }
                                    item.OrderInfoList.AddRange(ord);
                                }
                            }
                        }
                        catch (Exception)
                        {
                            MainState = LayoutState.Success;
                        }
                        
                        Core.Helper.AnalyticsAdd("Просмотр активных заказов на справки", new Dictionary<string, string>
                        {
                            { "Status","Успешно" },
                        });
                    }
                    // Required because ActReferences was replaced without notification; without it
                    // the bound list would stay empty.
                    OnPropertyChanged("ActReferences");
                    MainState = LayoutState.Success;

                }
                catch (Exception e)
                {
                    // Also reached when the list response deserializes to null, since the Count
                    // check then throws; the user is sent back to the previous page.
                    await Application.Current.MainPage.DisplayAlert("", "Произошла ошибка при получении данных, попробуйте позже", "OK");
                    await Application.Current.MainPage.Navigation.PopAsync();
                }
            }
        }
    }
}
