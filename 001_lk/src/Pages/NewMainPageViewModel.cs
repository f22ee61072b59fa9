/*
 * Drives the main screen: it shows a greeting, a set of tappable cards and commands that push
 * pages or launch an external app, and starts background start-up work. The constructor wires
 * every command, subscribes to MessagingCenter messages, loads the card list from the JSON saved
 * in Preferences under "ActiveMainCards", and fires several calls to the server without awaiting
 * them. Shared state lives in the static Glob members (IsAut, TryAut, anotherPage, ChiefStatus,
 * TabNumber) and in Preferences, so results arrive later and update bound properties through
 * INotifyPropertyChanged. Network and parsing failures are mostly caught and dropped, leaving
 * earlier values in place.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Com.OneSignal;
using Com.OneSignal.Abstractions;
using lk.Core;
using lk.DependencyServices;
using lk.Models;
using lk.Pages.Phones;
using lk.Pages.Quality;
using lk.Pages.Taxi;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Command = Xamarin.Forms.Command;

namespace lk.Pages
{
    /// <summary>
    /// Exposes greeting, busy flag, cards and navigation commands to the page's bindings; every
    /// property setter raises PropertyChanged only when the value actually changes.
    /// </summary>
    public class NewMainPageViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Set to true once a greeting has been built from a known user name, and set to false
        /// after logout or when no name could be fetched.
        /// </summary>
        bool isBusy;

        public bool IsBusy
        {
            set
            {
                if (isBusy != value)
                {
                    isBusy = value;
                    OnPropertyChanged(nameof(IsBusy));
                }
            }
            get { return isBusy; }
        }

        /// <summary>
        /// Backing field for HelloLabel; writing it directly skips the change notification, so the
        /// code goes through the property.
        /// </summary>
        public string helloLabel = "";

        public string HelloLabel
        {
            set
            {
                if (helloLabel != value)
                {
                    helloLabel = value;
                    OnPropertyChanged(nameof(HelloLabel));
                }
            }
            get { return helloLabel; }
        }

        public ICommand NavigateCommands { get; private set; }
        public ICommand GetChatPage { get; private set; }
        public ICommand GetAssistantCommand { get; private set; }
        public ICommand GetSettingsPage { get; private set; }
        public ICommand GetContactPage { get; private set; }
        public ICommand OnTapCardCommand { get; private set; }
        /// <summary>
        /// Backing store for Cards; replacing the collection through Cards notifies the view, while
        /// edits to a card's Text rely on the card's own notifications.
        /// </summary>
        ObservableCollection<MainViewModel> cards { get; set; }

        public ObservableCollection<MainViewModel> Cards
        {
            get { return cards; }
            set
            {
                if (cards != value)
                {
                    cards = value;
                    OnPropertyChanged(nameof(Cards));
                }
            }
        }

        public Command GoToCardsSettingsCommand { get; set; }
        public ICommand PageAppearingCommand { get; private set; }

        /// <summary>
        /// Ordering matters: Cards is loaded before the navigation commands can run, and the
        /// card-tap command reads Cards at tap time, so it sees whatever list the most recent load
        /// produced.
        /// </summary>
        public NewMainPageViewModel()
        {
            ChangeName();

            // Reloads the card list from Preferences each time the page appears, picking up
            // changes saved by the card settings page.
            PageAppearingCommand = new Command(() =>
            {
                Cards = JsonConvert.DeserializeObject<ObservableCollection<MainViewModel>>(Preferences.Get("ActiveMainCards", null));
            });

            // Each of the four navigation commands pushes its page only when Glob.IsAut is true;
            // otherwise it shows an alert telling the user to sign in to the personal account.
            GetChatPage = new Command(async () =>
            {
                if (Glob.IsAut)
                    await Application.Current.MainPage.Navigation.PushAsync(new Personal.PMTabbedPage());
                else
                    await Application.Current.MainPage.DisplayAlert("", "Вам нужно авторизоваться в Личном кабинете", "ОK");
            });
            GetAssistantCommand = new Command(async () =>
            {
                if (Glob.IsAut)
                    await Application.Current.MainPage.Navigation.PushAsync(new ChatBotPage());
                else
                    await Application.Current.MainPage.DisplayAlert("", "Вам нужно авторизоваться в Личном кабинете", "ОK");
            });
            GetSettingsPage = new Command(async () =>
            {
                if (Glob.IsAut)
                    await Application.Current.MainPage.Navigation.PushAsync(new SettingsPage());
                else
                    await Application.Current.MainPage.DisplayAlert("", "Вам нужно авторизоваться в Личном кабинете", "ОK");
            });
            GetContactPage = new Command(async () =>
            {
                if (Glob.IsAut)
                    await Application.Current.MainPage.Navigation.PushAsync(new ContactTabbedPage());
                else
                    await Application.Current.MainPage.DisplayAlert("", "Вам нужно авторизоваться в Личном кабинете", "ОK");
            });
            // The command parameter is cast straight to int, so the binding must pass a boxed int
            // card Id.
            OnTapCardCommand = new Command(async id =>
            {
                await GetCurrentPage((int)id);
            });
            Subscribe();
            // Set after the subscriptions are registered, so messages posted once this flag is
            // seen can already reach this view model.
            Glob.SplashIsComplete = true;
            GetTabNumber();
            // Opens the card settings page, passing NewMainPage as the page whose cards are
            // configured; any push failure is swallowed.
            GoToCardsSettingsCommand = new Command(async () =>
            {
                try
                {
                    await Application.Current.MainPage.Navigation.PushAsync(new CardsSettingsPage(typeof(NewMainPage))
                    {
                        Title = "Главная",
                    });
                }
                catch (Exception)
                {
                }
            });
            Cards = JsonConvert.DeserializeObject<ObservableCollection<MainViewModel>>(Preferences.Get("ActiveMainCards", null));
            // Builds a page from the given type and pushes it unless a page of that exact type is
            // already on top of the stack, which stops double taps from stacking duplicates. When
            // the user is not signed in, a PersCPage request is redirected to AutPage. Any
            // failure, including an empty stack or a type without a parameterless constructor, is
            // caught and ignored.
            NavigateCommands = new Command<Type>(async pageType =>
            {
                try
                {
                    var pageObject = (Page)Activator.CreateInstance(pageType);
                    var navStack = Application.Current.MainPage.Navigation.NavigationStack;
                    if ((navStack[navStack.Count - 1]).GetType() != pageType)
                    {
                        if (!Glob.IsAut)
                        {
                            if (pageObject is PersCPage)
                            {
                                await Application.Current.MainPage.Navigation.PushAsync(new AutPage());
                                return;
                            }
                        }
                        await Application.Current.MainPage.Navigation.PushAsync(pageObject);
                    }
                }
                catch
                {
                }
            });
            // Not awaited: the push registration runs in the background and the constructor
            // continues immediately.
            SendIdForPush();

            // Start-up work is queued to the UI thread so its alerts and navigation run there; a
            // synchronous failure is logged to analytics with the page and method name and
            // reported in an alert.
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    MainLogic();
                }
                catch (Exception ex)
                {
                    Helper.AnalyticsAdd("BeginInvokeOnMainThread", new Dictionary<string, string> {
                    { "DATETIME-USER", DateTime.Now.ToString() }, {"Page", "NewMainPage"}, {"Method", "NewMainPageViewModel"},{"Exception", ex.Message}
                });
                    Application.Current.MainPage.DisplayAlert("Ошибка", "Возникла непредвиденная ошибка, пожалуйста, обратитесь в тех. поддержку Quaderen Mobile", "Ок");
                }
            });
        }

        /// <summary>
        /// Resolves the tapped card by Id and instantiates its OpnPage type. Signed-out users are
        /// stopped before MissMainPage or QualityPage with a sign-in alert. TaxiOrderPage is never
        /// pushed; instead the external taxi app is launched, with the second argument giving the
        /// store address to fall back to. Every other page type is pushed normally.
        /// </summary>
        async Task GetCurrentPage(int id)
        {
            var mycard = Cards.FirstOrDefault(x => x.Id == id);
            var page = (Page)Activator.CreateInstance(mycard.OpnPage);
            if (!Glob.IsAut)
            {
                if (page is Mission.MissMainPage || page is QualityPage)
                {
                    await Application.Current.MainPage.DisplayAlert("", "Вам нужно авторизоваться в Личном кабинете", "ОK");
                    return;
                }

            }
            if (page is TaxiOrderPage)
            {
                try
                {
                    Helper.AnalyticsAdd("Просмотр корпоративного такси");
                    await DependencyService.Get<IAppHandler>().LaunchApp(
                    Device.RuntimePlatform == "Android" ? "ru.quaderen.client" : "https://apps.apple.com/ru/app/quaderen-taxi/idYOUR_APP_ID",
                    Device.RuntimePlatform == "Android" ? "market://details?id=ru.quaderen.client" : "https://apps.apple.com/ru/app/quaderen-taxi/idYOUR_APP_ID");
                }
                catch
                {
                    // A launch failure is recorded in analytics and the user sees an alert instead
                    // of a crash.
                    Helper.AnalyticsAdd("Неуспешная попытка заказа такси");
                    await Application.Current.MainPage.DisplayAlert("Ошибка", "Невозможно открыть приложение Quaderen Taxi", "OK");
                }
            }
            else
            {
                await Application.Current.MainPage.Navigation.PushAsync(page);
            }
        }

        /// <summary>
        /// The "ForceChangePage" handler accepts any Page sender, while the login and logout
        /// handlers only listen to messages sent by Application.Current.
        /// </summary>
        void Subscribe()
        {
            MessagingCenter.Subscribe<Page>(this, "ForceChangePage", (sender) =>
            {
                ChangePage();
            });

            MessagingCenter.Subscribe<Application>(Application.Current, "UserLoggedOut", async (sender) =>
            {
                IsBusy = false;
            });

            // After login the greeting and the tab number are refreshed, because both depend on
            // the signed-in user.
            MessagingCenter.Subscribe<Application>(Application.Current, "UserLoggedIn", async (sender) =>
            {
                ChangeName();
                GetTabNumber();
            });
        }

        /// <summary>
        /// Uses the cached name only when Preferences holds a non-empty "userName" and
        /// SecureStorage holds a non-empty "AdLogin"; otherwise it asks the server through
        /// GetUserNameInfo. A SecureStorage exception also falls through to the server request.
        /// </summary>
        async void ChangeName()
        {
            try
            {
                if (Preferences.ContainsKey("userName") && !string.IsNullOrEmpty(await SecureStorage.GetAsync("AdLogin")) && !string.IsNullOrEmpty(Preferences.Get("userName", "")))
                {
                    HelloLabel = $"Здравствуйте, {Preferences.Get("userName", "")}";
                    IsBusy = true;
                    return;
                }
                GetUserNameInfo();
            }
            catch
            {
                GetUserNameInfo();
            }
        }

        /// <summary>
        /// Opens a page that Glob.anotherPage asked for, once authentication is done. While a
        /// sign-in attempt is running (TryAut true, IsAut false) it polls every 3 s for at most 3
        /// rounds, so it waits up to 9 s. For example, if IsAut turns true during the second delay,
        /// the loop exits after 6 s. Errors are sent to App Center Crashes.
        /// </summary>
        async Task ChangePage()
        {
            try
            {
                int counter = 0;
                while (Glob.TryAut && !Glob.IsAut && counter < 3)
                {
                    await Task.Delay(3000);
                    counter++;
                }
                if (Glob.IsAut && !string.IsNullOrEmpty(Glob.anotherPage))
                {
                    // Glob.anotherPage must hold a type name that Type.GetType can resolve; it is
                    // cleared before the page is created so the same request is never opened
                    // twice.
                    var type = Type.GetType(Glob.anotherPage);
                    Glob.anotherPage = "";
                    var pageObject = (Page)Activator.CreateInstance(type);
                    await Application.Current.MainPage.Navigation.PushAsync(pageObject);
                }
            }
            catch (Exception ex)
            {
                var dict = new Dictionary<string, string> { { "Page", "NewMainPage" }, { "Method", "ChangePage" } };
                Crashes.TrackError(ex, dict);
            }
        }

        /// <summary>
        /// The server returns the tab number as a JSON string; on any error Glob.TabNumber keeps
        /// its previous value.
        /// </summary>
        public async void GetTabNumber()
        {
            try
            {
                string response = await HttpHelper.Get($"{Glob.APP_PATH}/api/Personal/GetTabnum");
                Glob.TabNumber = JsonConvert.DeserializeObject<string>(response); 
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Registers this device for push notifications. The OneSignal callback fills deviceId
        /// asynchronously, so the method waits 3 s before sending; if the callback has not run by
        /// then, the initial value of deviceId is sent unchanged.
        /// </summary>
        async Task SendIdForPush()
        {
            string deviceId = "00000000-0000-0000-0000-000000000000";
            OneSignal.Current.IdsAvailable((string playerID, string pushToken) => {
                deviceId = playerID;
            });
            await Task.Delay(3000);
            await HttpHelper.Get($"{Glob.APP_PATH}/api/Personal/AddIndividualId?deviceId={deviceId}&platform={Device.RuntimePlatform}&senderType={"onesignal"}");
        }

        /// <summary>
        /// Neither CheckVersion nor GetForChief is awaited, so the version check, the chief lookup
        /// and ChangePage run concurrently.
        /// </summary>
        async void MainLogic()
        {
            CheckVersion();
            // An empty ChiefStatus means the status is not known yet; a failed lookup resets it to
            // empty so the next run tries again.
            if (Glob.ChiefStatus == "")
            {
                GetForChief();
            }

            ChangePage();
        }

        /// <summary>
        /// The server answers with a list whose first item holds a status message and whose second
        /// item holds the latest version. The match on the first item ignores case. If the user
        /// taps the update button, the download page opens in the browser; any failure, including a
        /// list that is too short, is ignored.
        /// </summary>
        public async void CheckVersion()
        {
            try
            {
                string response = await HttpHelper.Get($"{Glob.APP_PATH}/api/Content/CheckVersion?VersionOnPhone={VersionTracking.CurrentVersion}&device={Device.RuntimePlatform}");
                var list = JsonConvert.DeserializeObject<List<string>>(response);
                if (list[0].ToLower().Contains("устаревшая версия"))
                {
                    if (await Application.Current.MainPage.DisplayAlert("Вышла новая версия", $"Текущая версия - {VersionTracking.CurrentVersion}\nПоследняя версия - {list[1]}", "Обновить", "Отмена"))
                    {
                        await Launcher.OpenAsync(new Uri(Device.RuntimePlatform == "Android" ? "https://company.example/career/mobile-app/" : "https://company.example/career/mobile-app/"));
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Stores the server's boolean as "True" or "False". Only for "True" does it fetch today's
        /// data, with the date formatted yyyy-MM-dd and a 2-second timeout argument, and keep the
        /// raw response string in Glob for later parsing.
        /// </summary>
        async Task GetForChief()
        {
            try
            {
                string response = await HttpHelper.Get($"{Glob.APP_PATH}/api/Content/CheckChief?NewVersion={true}");
                Glob.ChiefStatus = JsonConvert.DeserializeObject<bool>(response).ToString();
                if (Glob.ChiefStatus == "True")
                {
                    Glob.chiefCabModelsOriginalResp = await HttpHelper.Get($"{Glob.APP_PATH}/api/Content/GetInfoForChief?date={DateTime.Today:yyyy-MM-dd}", timeoutSec: 2);
                }
            }
            catch
            {
                Glob.ChiefStatus = "";
            }
        }   

        /// <summary>
        /// Fetches the personal card's text only when signed in. The card update is queued to the
        /// UI thread because it changes bound data.
        /// </summary>
        private async void GetCardPersonalInfo()
        {
            try
            {
                string response = null;
                if (Glob.IsAut)
                {
                    response = await HttpHelper.Get($"{Glob.APP_PATH}/api/Card/GetCardPersonalInfo");
                }
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (!String.IsNullOrEmpty(response))
                    {
                        CardTextInfo cardInfo = JsonConvert.DeserializeObject<CardTextInfo>(response);
                        if (!String.IsNullOrEmpty(cardInfo.CardTitle) && !String.IsNullOrEmpty(cardInfo.CardText))
                        {
                            try
                            {
                                // If no card has that title, FirstOrDefault returns null and the
                                // resulting exception is absorbed by the surrounding catch.
                                Cards.FirstOrDefault(x => x.Title == cardInfo.CardTitle).Text = cardInfo.CardText;
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                    else
                    {
                        // Without a server response, the card titled "Персонал" gets this default
                        // text; the comparison avoids a redundant change notification.
                        string textForCard = "Заказ справок, просмотр расчетных листов и баланса транспортной карты ЫЫЫ";
                        var card = Cards.FirstOrDefault(x => x.Title == "Персонал");
                        if (card.Text != textForCard)
                        {
                            card.Text = textForCard;
                        }
                    }
                });
                await Task.Delay(1000);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Looks up the card titled "Командировки"; First throws when it is absent, and the outer
        /// catch then ends the method.
        /// </summary>
        private async void GetCardMissionInfo()
        {
            try
            {
                MainViewModel mycard = Cards.First(x => x.Title == "Командировки");
                if (mycard == null)
                    return;
                string response = null;
                if (Glob.IsAut)
                {
                    response = await HttpHelper.Get($"{Glob.APP_PATH}/api/Card/GetCardMissionInfo");
                }
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (!String.IsNullOrEmpty(response))
                    {
                        CardTextInfo cardInfo = JsonConvert.DeserializeObject<CardTextInfo>(response);
                        if (!String.IsNullOrEmpty(cardInfo.CardTitle) && !String.IsNullOrEmpty(cardInfo.CardText))
                        {
                            // Only a response with both a title and a text replaces the card text;
                            // otherwise the current text stays.
                            mycard.Text = cardInfo.CardText;
                        }
                    }
                    else
                    {
                        string textForCard = "Просмотр текущих заявок и создание новых";
                        if (mycard.Text != textForCard)
                        {
                            mycard.Text = textForCard;
                        }
                    }
                });
                await Task.Delay(1000);
            }
            catch { }
        }

        /// <summary>
        /// Requests the unread-message count only when signed in and parses it as an int on the UI
        /// thread; parse errors are caught there.
        /// </summary>
        private async void GetUnreadMessagesCountInfo()
        {
            try
            {
                string response = null;
                if (Glob.IsAut)
                {
                    response = await HttpHelper.Get($"{Glob.APP_PATH}/api/Card/GetUnreadMessagesCountInfo");
                }
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        if (!String.IsNullOrEmpty(response))
                        {
                            int unreadCount = JsonConvert.DeserializeObject<int>(response);
                        }
                    }
                    catch { }
                });
                await Task.Delay(1000);
            }
            catch { }
        }

        /// <summary>
        /// Fetches the user's name only when signed in. The name is saved to Preferences only when
        /// no "userName" key exists yet, so an existing cached value is never overwritten, but the
        /// greeting always shows the freshly fetched name.
        /// </summary>
        private async void GetUserNameInfo()
        {
            try
            {
                string response = null;
                if (Glob.IsAut)
                {
                    response = await HttpHelper.Get($"{Glob.APP_PATH}/api/Card/GetUserNameInfo");
                }
                if (!String.IsNullOrEmpty(response))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            // A JSON null deserializes to null, so the greeting is still built and
                            // shows an empty name, but nothing is cached.
                            string userName = JsonConvert.DeserializeObject<string>(response);
                            if (userName != null && !Preferences.ContainsKey("userName"))
                            {
                                Preferences.Set("userName", userName);
                            }
                            HelloLabel = $"Здравствуйте, {userName}";
                            IsBusy = true;
                        }
                        catch (Exception ex)
                        {
                            Helper.AnalyticsAdd("BeginInvokeOnMainThread", new Dictionary<string, string> {
    { "DATETIME-USER", DateTime.Now.ToString() }, {"Page", "NewMainPage"}, {"Method", "GetUserNameInfo"},{"Exception", ex.Message}
});
                            Application.Current.MainPage.DisplayAlert("Ошибка", "Возникла непредвиденная ошибка, пожалуйста, обратитесь в тех. поддержку Quaderen Mobile", "Ок");
                        }
                    });
                }
                else
                {
                    // A missing or empty response, including the signed-out case, clears IsBusy on
                    // the UI thread.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        IsBusy = false;
                    });
                }
            }
            catch { }
        }

        /// <summary>
        /// Raises PropertyChanged for the named property; nothing happens when no handler is
        /// attached.
        /// </summary>
        protected void OnPropertyChanged(string propName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
