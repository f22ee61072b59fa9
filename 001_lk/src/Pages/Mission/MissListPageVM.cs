/*
 * Loads the trips awaiting the user's decision, fills each card's display fields, and runs the
 * card actions. These are: approve one trip or all selected ones, open documents or details,
 * reject through ComPopView, and open or close a card's swipe actions. After a decision, Success
 * empties the list and starts the animation; FinishAnimationCommand then reloads from the server.
 * Approve, documents and details share the IsBlocked guard, so a second tap during one of them is
 * dropped. The popup commands instead refuse to open while any popup is on the stack, and Load has
 * its own IsLoading guard.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using lk.Core;
using lk.Models;
using lk.View;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace lk.Pages.Mission
{
    /// <summary>
    /// The trips the user must approve (and his own ones sent back for rework), with the card
    /// actions of MissListPage, select mode and the success animation. IsBlocked ignores a tap
    /// while another action runs, as in ActOrdPageVM.
    /// </summary>
    public class MissListPageVM : INotifyPropertyChanged
    {
        /// <summary>
        /// Set at the start of a guarded command and cleared at its end, including after a caught
        /// exception. It is a plain field, not a bound property, so the view never sees it.
        /// </summary>
        bool IsBlocked = false;
        /// <summary>
        /// SelectMode looks through this layout's Grid children for their SwipeView children, so
        /// only swipe views placed directly in such a Grid are closed.
        /// </summary>
        readonly StackLayout cards;

        public ICommand ButtonRefreshCommand { get; }
        public ICommand ButtonOtherCommand { get; }
        public ICommand FinishAnimationCommand { get; }
        public ICommand ButtonConfirmAllCommand { get; }
        public ICommand ButtonClearSelectedCommand { get; }
        public ICommand ButtonConfirmCommand { get; }
        public ICommand ButtonDocsCommand { get; }
        public ICommand ButtonCancelCommand { get; }
        public ICommand ButtonInfoCommand { get; }
        public ICommand ButtonOpenSwipeCommand { get; }
        public ICommand ButtonSelectCommand { get; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>cards is the page's layout of swipe cards, closed when select mode starts.</summary>
        public MissListPageVM(StackLayout cards)
        {
            this.cards = cards;
            // The returned task is dropped; Load handles its own errors and ignores overlapping
            // calls.
            ButtonRefreshCommand = new Command(() => Load());
            ButtonOtherCommand = new Command(ButtonOther);
            FinishAnimationCommand = new Command(FinishAnimation);
            ButtonConfirmAllCommand = new Command(ButtonConfirmAll);
            ButtonClearSelectedCommand = new Command(ButtonClearSelected);
            ButtonConfirmCommand = new Command(ButtonConfirm);
            ButtonDocsCommand = new Command(ButtonDocs);
            ButtonCancelCommand = new Command(ButtonCancel);
            ButtonInfoCommand = new Command(ButtonInfo);
            ButtonOpenSwipeCommand = new Command(ButtonOpenSwipe);
            ButtonSelectCommand = new Command(p => { if (p is MissOrder item) item.IsSelected = !item.IsSelected; });
            // Started without waiting, so the constructor returns before the list arrives and
            // IsLoading is true in the meantime.
            Load();
        }

        private async Task Load()
        {
            // A refresh while a load runs is ignored, not queued.
            if (IsLoading)
                return;
            IsLoading = true;
            IsEmpty = false;
            try
            {
                var result = await HttpHelper.Get($"{Glob.APP_PATH}/api/Mission/GetKomList?operation_code=1&test={Glob.isTestKom}");
                // A null answer deserializes to null and the collection constructor throws. That,
                // like a network error, lands in the empty catch, which leaves the previous list
                // in place and IsEmpty false.
                var orders = new ObservableCollection<MissOrder>(JsonConvert.DeserializeObject<List<MissOrder>>(result));
                foreach (var i in orders)
                {
                    // Cards sent back for rework are those with a non-blank ImprovementStage. They
                    // get the edit caption, and ButtonConfirm and ButtonConfirmAll treat them
                    // differently.
                    i.IsHasRoute = !string.IsNullOrWhiteSpace(i.RouteType);
                    if (!string.IsNullOrWhiteSpace(i.ImprovementStage))
                        i.ButtonText = "Редактировать";
                    // The card shows the traveller, split like ActOrdPageVM splits the approver.
                    var nameParts = (i.Employee ?? "").Split(' ');
                    // Example: "aa bb cc" gives FioF "AA", FioI "bb" and FioO "cc". A null
                    // Employee splits into one empty part, so all three are empty, and a double
                    // space yields an empty part in its place.
                    i.FioF = nameParts[0].ToUpper();
                    i.FioI = nameParts.Length > 1 ? nameParts[1] : "";
                    i.FioO = nameParts.Length > 2 ? nameParts[2] : "";
                }
                MissOrders = orders;
                IsEmpty = orders.Count == 0;
            }
            catch
            {
            }
            // Reached both after success and after a swallowed error, so the loading indicator
            // clears on both paths.
            IsLoading = false;
        }

        /// <summary>
        /// Called after a trip was approved or rejected: the decided cards go at once, the
        /// animation plays and its end reloads the list.
        /// </summary>
        public void Success()
        {
            // Leaving select mode and swapping in an empty collection hides the decided cards
            // until FinishAnimation asks the server again.
            IsSelectMode = false;
            MissOrders = new ObservableCollection<MissOrder>();
            IsAnimating = true;
        }

        private void FinishAnimation()
        {
            IsAnimating = false;
            Load();
        }

        public void SelectMode()
        {
            // Closes each card's swipe actions before select mode is switched on.
            foreach (var swipe in cards.Children.OfType<Grid>().SelectMany(grid => grid.Children.OfType<SwipeView>()))
                swipe.Close();
            IsSelectMode = true;
        }

        public void SelectAll()
        {
            SelectMode();
            // MissOrders is null until the first load succeeds, hence the empty fallback here and
            // in the other loops over it.
            foreach (var i in MissOrders ?? new ObservableCollection<MissOrder>())
                i.IsSelected = true;
        }

        private void ButtonClearSelected()
        {
            foreach (var i in MissOrders ?? new ObservableCollection<MissOrder>())
                i.IsSelected = false;
            IsSelectMode = false;
        }

        private async void ButtonOther()
        {
            // Opening is refused while any popup is shown, so repeated taps cannot stack menus.
            if (PopupNavigation.Instance.PopupStack.Count == 0)
                await PopupNavigation.Instance.PushAsync(new ToolbaritemPopupView(this));
        }

        /// <summary>Approves every selected trip that awaits approval (not those sent back for rework).</summary>
        private async void ButtonConfirmAll()
        {
            if (IsBlocked)
                return;
            IsBlocked = true;
            try
            {
                // Cards sent back for rework are skipped even when selected; if only those are
                // selected, the user gets the choose-requests alert.
                var selected = (MissOrders ?? new ObservableCollection<MissOrder>()).Where(x => x.IsSelected && string.IsNullOrWhiteSpace(x.ImprovementStage)).ToList();
                if (selected.Count == 0)
                    await Application.Current.MainPage.DisplayAlert("", "Выберите заявки для согласования", "Ок");
                else if (await Application.Current.MainPage.DisplayAlert("Подтвердить действие", $"Вы хотите согласовать выбранные заявки ({selected.Count})?", "Да", "Отмена"))
                {
                    int done = 0;
                    // Requests go one at a time. A false answer only lowers the count, while an
                    // exception stops the loop and goes to the catch, which skips the analytics
                    // and Success for the trips already sent.
                    foreach (var item in selected)
                        if (await HttpHelper.KomAns(item.UID, true, ""))
                            done++;
                    Helper.AnalyticsAdd("Согласование командировки", new Dictionary<string, string> { { "Datetime", DateTime.Now.ToString() }, { "Количество", $"{done} из {selected.Count}" } });
                    // Example: with 3 selected and 2 approved, the alert reports 2 of 3, and
                    // Success still runs because at least one trip changed.
                    if (done < selected.Count)
                        await Application.Current.MainPage.DisplayAlert("", $"Согласовано {done} из {selected.Count}. Произошла ошибка попробуйте позднее", "OK");
                    if (done > 0)
                        Success();
                }
            }
            catch (Exception e)
            {
                await Application.Current.MainPage.DisplayAlert("Ошибка", e.Message, "Ок");
            }
            IsBlocked = false;
        }

        /// <summary>Approves the trip, or opens it for editing when it was sent back for rework.</summary>
        private async void ButtonConfirm(object param)
        {
            // Card commands pass the tapped MissOrder; any other parameter, or a tap during
            // another guarded action, does nothing.
            if (IsBlocked || !(param is MissOrder item))
                return;
            IsBlocked = true;
            try
            {
                // A card sent back for rework is opened for editing in AddMissPage instead of
                // approved; nothing is sent to the server in that branch.
                if (!string.IsNullOrWhiteSpace(item.ImprovementStage))
                {
                    if (await Application.Current.MainPage.DisplayAlert("Подтвердить действие", "Вы хотите редактировать командировку?", "Да", "Отмена"))
                        await Application.Current.MainPage.Navigation.PushAsync(new AddMissPage(item), false);
                }
                else if (await Application.Current.MainPage.DisplayAlert("Подтвердить действие", "Вы хотите согласовать данную заявку?", "Да", "Отмена"))
                {
                    // true approves, and the comment is empty, unlike a rejection sent from
                    // ComPopView.
                    if (await HttpHelper.KomAns(item.UID, true, ""))
                    {
                        Helper.AnalyticsAdd("Согласование командировки", new Dictionary<string, string> { { "Datetime", DateTime.Now.ToString() } });
                        Success();
                    }
                    else
                    {
                        Helper.AnalyticsAdd("Согласование командировки(ОШИБКА)", new Dictionary<string, string> { { "Datetime", DateTime.Now.ToString() } });
                        await Application.Current.MainPage.DisplayAlert("", "Произошла ошибка попробуйте позднее", "OK");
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
            if (IsBlocked || !(param is MissOrder item))
                return;
            IsBlocked = true;
            try
            {
                // The flag lifts once the push completes, not when the pushed page closes.
                await Application.Current.MainPage.Navigation.PushAsync(new AddDocumetPage2(item.UID, item.Number));
            }
            catch (Exception e)
            {
                await Application.Current.MainPage.DisplayAlert("Ошибка", e.Message, "Ок");
            }
            IsBlocked = false;
        }

        /// <summary>Rejects through the comment popup, which calls Success when the answer is sent.</summary>
        private async void ButtonCancel(object param)
        {
            // Not guarded by IsBlocked; the popup stack check alone keeps a second rejection popup
            // from opening. ComPopView calls Success on this instance after a successful send.
            if (param is MissOrder item && PopupNavigation.Instance.PopupStack.Count == 0)
                await PopupNavigation.Instance.PushAsync(new ComPopView(this, item.UID));
        }

        private async void ButtonInfo(object param)
        {
            if (IsBlocked || !(param is MissOrder item))
                return;
            IsBlocked = true;
            try
            {
                await Application.Current.MainPage.Navigation.PushAsync(new MinfoPage(this, item));
            }
            catch (Exception e)
            {
                await Application.Current.MainPage.DisplayAlert("Ошибка", e.Message, "Ок");
            }
            IsBlocked = false;
        }

        /// <summary>Opens a closed card's actions and closes an open one.</summary>
        private void ButtonOpenSwipe(object param)
        {
            if (param is SwipeView swipeView)
            {
                // The open state is read through the ISwipeViewController interface.
                if (((ISwipeViewController)swipeView).IsOpen)
                    swipeView.Close();
                else
                    swipeView.Open(OpenSwipeItem.RightItems);
            }
        }

        protected void OnPropertyChanged(string propName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }

        private ObservableCollection<MissOrder> _missOrders;
        public ObservableCollection<MissOrder> MissOrders
        {
            get { return _missOrders; }
            // These setters raise PropertyChanged only on a real change; for the collection, that
            // means a new instance, since changes to its items are not detected here.
            set { if (_missOrders != value) { _missOrders = value; OnPropertyChanged("MissOrders"); } }
        }

        private bool _IsLoading;
        public bool IsLoading
        {
            get { return _IsLoading; }
            set { if (_IsLoading != value) { _IsLoading = value; OnPropertyChanged("IsLoading"); } }
        }

        private bool _IsEmpty;
        public bool IsEmpty
        {
            get { return _IsEmpty; }
            set { if (_IsEmpty != value) { _IsEmpty = value; OnPropertyChanged("IsEmpty"); } }
        }

        private bool _IsSelectMode;
        public bool IsSelectMode
        {
            get { return _IsSelectMode; }
            set { if (_IsSelectMode != value) { _IsSelectMode = value; OnPropertyChanged("IsSelectMode"); } }
        }

        private bool _IsAnimating;
        public bool IsAnimating
        {
            get { return _IsAnimating; }
            set { if (_IsAnimating != value) { _IsAnimating = value; OnPropertyChanged("IsAnimating"); } }
        }
    }
}
