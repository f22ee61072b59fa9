/*
 * A view model that fetches the user's active trip orders from the server, shapes each one for
 * display and exposes commands that act on a single order. Load requests a JSON list, deserializes
 * it into MissOrder items, marks orders that have a route, splits Reconciliation_Address into
 * three name parts, then publishes the result through MissOrders and IsEmpty, whose setters raise
 * PropertyChanged for binding. The info, cancel, continue, docs and recall handlers share the
 * IsBlocked flag, so a second tap is ignored while one is still running. After a successful cancel
 * or recall the list is reloaded, and failures are shown as alerts instead of being rethrown.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using lk.Models;
using Newtonsoft.Json;
using lk.Core;

namespace lk.Pages.Mission
{
    public class ActOrdPageVM : INotifyPropertyChanged
    {
        /// <summary>
        /// Guard shared by five command handlers: each sets it on entry and clears it when done,
        /// and any tap that arrives while it is set returns at once. ButtonRefresh and
        /// ButtonOpenSwipe do not check it.
        /// </summary>
        bool IsBlocked = false;

        public ICommand ButtonInfoCommand { get; }
        public ICommand ButtonCancelCommand { get; }
        public ICommand ButtonDocsCommand { get; }
        public ICommand ButtonReCallCommand { get; }
        public ICommand ButtonContinueCommand { get; }
        public ICommand ButtonRefreshCommand { get; }
        public ICommand ButtonOpenSwipeCommand { get; }

        public event PropertyChangedEventHandler PropertyChanged;

        public ActOrdPageVM()
        {
            this.ButtonInfoCommand = new Command(this.ButtonInfo);
            this.ButtonCancelCommand = new Command(this.ButtonCancel);
            this.ButtonDocsCommand = new Command(this.ButtonDocs);
            this.ButtonContinueCommand = new Command(this.ButtonContinue);
            this.ButtonRefreshCommand = new Command(this.ButtonRefresh);
            this.ButtonOpenSwipeCommand = new Command(this.ButtonOpenSwipe);
            this.ButtonReCallCommand = new Command(this.ButtonReCall);
            // Load is started without being awaited, so the constructor returns before any data
            // arrives and MissOrders stays null until the request completes.
            Load();
        }

        private async Task Load()
        {
            // Prevents overlapping loads. A refresh tap during the initial load reaches this check
            // and is dropped.
            if (IsLoading)
                return;
            IsLoading = true;
            IsEmpty = false;
            try
            {
                // Any exception from the request, the parsing or the loop below lands in the outer
                // catch and is shown as an alert.
                var result = await HttpHelper.Get($"{Glob.APP_PATH}/api/Mission/GetKomList?operation_code=2&test={Glob.isTestKom}");
                var list = Newtonsoft.Json.JsonConvert.DeserializeObject< List < MissOrder >> (result);
                var orders = new ObservableCollection<MissOrder>();
                foreach (var i in list)
                    orders.Add(i);

                // An empty result is still assigned, so a previously shown list is cleared before
                // IsEmpty switches the view to its empty state.
                if (orders.Count == 0)
                {
                    Helper.AnalyticsAdd("Просмотр активных заявок на командировку", new Dictionary<string, string>()
                    {
                        {"Статус", $"нет активных заявок"}
                    });
                    MissOrders = orders;
                    IsEmpty = true;
                }
                else
                {
                    foreach(var i in orders)
                    {
                        // Only ever sets the flag to true, and only when RouteType holds non-blank
                        // text.
                        if (!string.IsNullOrWhiteSpace(i.RouteType))
                            i.IsHasRoute = true;
                        try
                        {
                            // Splits on single spaces. For example "ab cd ef" gives FioF "AB",
                            // FioI "cd" and FioO "ef", while "ab" alone leaves FioI and FioO
                            // empty. Two spaces in a row produce an empty part. A failure here,
                            // such as a null address, is swallowed for this order only: its name
                            // fields stay unset and the loop moves on.
                            var nameParts = i.Reconciliation_Address.Split(' ');
                            i.FioF = nameParts[0].ToUpper();
                            i.FioI = nameParts.Count()>1? nameParts[1] : "";
                            i.FioO = nameParts.Count() > 2 ? nameParts[2] : "";
                        }
                        catch
                        {

                        }
                    }
                    // Assigned after the loop, so bindings receive a fully shaped collection in a
                    // single change notification.
                    MissOrders = orders;
                    IsEmpty = false;
                    Helper.AnalyticsAdd("Просмотр активных заявок на командировку", new Dictionary<string, string>()
                    {
                        {"Статус", $"Успешно {orders.Count} шт"}
                    });
                }

            }
            catch (Exception e)
            {
                await Application.Current.MainPage.DisplayAlert("Ошибка", e.Message, "Ок");
            }
            // Cleared after the catch so that a later refresh can run even when this load failed.
            IsLoading = false;
        }

        /// <summary>
        /// The setters pass literal names, and these must match the property names exactly for
        /// bindings to update.
        /// </summary>
        protected void OnPropertyChanged(string propName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }


        private ObservableCollection<MissOrder> _missOrders;

        /// <summary>
        /// The setter compares references, so it raises a change only when a new collection is
        /// assigned. Changes to the items of the current collection rely on ObservableCollection's
        /// own events.
        /// </summary>
        public ObservableCollection<MissOrder> MissOrders
        {
            get { return _missOrders; }
            set
            {
                if (_missOrders != value)
                {
                    _missOrders = value;
                    OnPropertyChanged("MissOrders");
                }
            }
        }

        private bool _IsLoading;
        public bool IsLoading
        {
            get { return _IsLoading; }
            set
            {
                if (_IsLoading != value)
                {
                    _IsLoading = value;
                    OnPropertyChanged("IsLoading");
                }
            }
        }
        private bool _IsEmpty = false;
        public bool IsEmpty
        {
            get { return _IsEmpty; }
            set
            {
                if (_IsEmpty != value)
                {
                    _IsEmpty = value;
                    OnPropertyChanged("IsEmpty");
                }
            }
        }

        /// <summary>
        /// Fire-and-forget call. Overlapping calls are stopped by the IsLoading check inside Load.
        /// </summary>
        public void ButtonRefresh() { Load(); }
        private async void ButtonInfo(object param)
        {
            if (IsBlocked)
                return;
            IsBlocked = true;
            try
            {
                // The command parameter is the bound order. A null parameter or one of another
                // type does nothing.
                MissOrder item = param as MissOrder;
                if (item != null)
                {
                    // Hands this view model together with the selected order to the info page.
                    await (Application.Current.MainPage).Navigation.PushAsync(new MOrderInfoPage(this, item));
                }
            }
            catch (Exception e)
            {
                await Application.Current.MainPage.DisplayAlert("Ошибка", e.Message, "Ок");
            }
            IsBlocked = false;
        }

        private async void ButtonCancel(object param)
        {
            if (IsBlocked)
                return;
            IsBlocked = true;
            try
            {
                MissOrder item = param as MissOrder;
                if (item != null)
                {
                    // Cancelling is allowed only when Status is exactly "Закрыт". IsBlocked must
                    // be cleared before returning, because the return skips the reset at the end
                    // of the method.
                    if (item.Status != "Закрыт")
                    {
                        await Application.Current.MainPage.DisplayAlert("", $"Отменить командировку можно только со статусом \"Закрыт\"", "ok");
                        IsBlocked = false;
                        return;
                    }
                    if (await Application.Current.MainPage.DisplayAlert("Подтвердить действие", $"Вы хотите отменить командировку?", "Да", "Отмена"))
                    {
                        var res = await HttpHelper.KomCancellation(item.UID);
                        // The cancellation call returns text. "Успешно" means success and triggers
                        // a reload. An empty string gets a generic error message, and any other
                        // text is shown to the user as it is.
                        switch (res)
                        {
                            case "Успешно":
                                await Application.Current.MainPage.DisplayAlert("", "Успешно", "ok");
                                this.ButtonRefresh();
                                break;
                            case "":
                                await Application.Current.MainPage.DisplayAlert("", "Произошла ошибка попробуйте позднее", "ok");
                                break;
                            default:
                                await Application.Current.MainPage.DisplayAlert("", res, "ok");
                                break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                await Application.Current.MainPage.DisplayAlert("Ошибка", e.Message, "Ок");
            }
            IsBlocked = false;
        }

        private async void ButtonContinue(object param)
        {
            if (IsBlocked)
                return;
            IsBlocked = true;
            try
            {
                MissOrder item = param as MissOrder;
                if (item != null)
                {
                    // Same status rule as cancelling, with the same manual reset of IsBlocked
                    // before the early return.
                    if (item.Status != "Закрыт")
                    {
                        await Application.Current.MainPage.DisplayAlert("", $"Продлить командировку можно только со статусом \"Закрыт\"", "ok");
                        IsBlocked = false;
                        return;
                    }
                    if (await Application.Current.MainPage.DisplayAlert("Подтвердить действие", $"Вы хотите продлить командировку?", "Да", "Отмена"))
                    {
                        // Opens the add page for the selected order and passes false, so the push
                        // is not animated.
                        await (Application.Current.MainPage).Navigation.PushAsync(new AddMissPage(item), false);
                    }
                }
            }
            catch (Exception e)
            {
                await Application.Current.MainPage.DisplayAlert("Ошибка", e.Message, "Ок");
            }
            IsBlocked = false;
        }

        private async void ButtonDocs(object param)
        {
            if (IsBlocked)
                return;
            IsBlocked = true;
            try
            {
                MissOrder item = param as MissOrder;
                if (item != null)
                {
                    // The documents page receives only the order's UID and Number.
                    await (Application.Current.MainPage).Navigation.PushAsync(new AddDocumetPage2(item.UID, item.Number));
                }

            }
            catch (Exception e)
            {
                await Application.Current.MainPage.DisplayAlert("Ошибка", e.Message, "Ок");
            }
            IsBlocked = false;
        }
        private async void ButtonReCall(object param)
        {
            if (IsBlocked)
                return;
            IsBlocked = true;
            try
            {
                MissOrder item = param as MissOrder;
                if (item != null)
                {
                    // CanRecall is compared as the exact, case-sensitive string "true", so a value
                    // such as "True" is treated as not recallable.
                    if(item.CanRecall == "true")
                    {
                        // The response body is parsed as a JSON boolean. A body that is not a
                        // boolean throws and is reported through the catch below.
                        bool response = JsonConvert.DeserializeObject<bool>(await HttpHelper.Get($"{Glob.APP_PATH}/api/Mission/ReCallKom?Guid={item.UID}&test={Glob.isTestKom}"));
                        if (response)
                        {
                            await Application.Current.MainPage.DisplayAlert("Информация", "Командировка успешно отозвана", "Ок");
                            ButtonRefresh();
                        }
                        else
                            await Application.Current.MainPage.DisplayAlert("Ошибка", "Не удалось отозвать командировку", "Ок");
                    }
                    else
                        await Application.Current.MainPage.DisplayAlert("Подсказка", "Данную командировку невозможно отозвать.", "Ок");
                }

            }
            catch (Exception e)
            {
                await Application.Current.MainPage.DisplayAlert("Ошибка", e.Message, "Ок");
            }
            IsBlocked = false;
        }

        /// <summary>
        /// Toggles a swipe row open or closed. This handler does not use IsBlocked and shows no
        /// alerts: a parameter of the wrong type makes a cast throw, and the exception is swallowed
        /// silently.
        /// </summary>
        private void ButtonOpenSwipe(object param)
        {
            try
            {
                ISwipeViewController controller = (ISwipeViewController)param;
                // The parameter is expected to be the SwipeView itself, cast both to the
                // controller interface and to the view class. Casting null does not throw, so a
                // null parameter reaches the null check and nothing happens.
                SwipeView swipeView = (SwipeView)param;
                if (swipeView != null && controller != null)
                {
                    // An open view is closed. A closed view is opened to reveal its right-hand
                    // items.
                    if (controller.IsOpen)
                    {
                        swipeView.Close();
                    }
                    else
                    {
                        swipeView.Open(OpenSwipeItem.RightItems);
                    }
                }
            }
            catch
            {

            }
        }
    }
}
