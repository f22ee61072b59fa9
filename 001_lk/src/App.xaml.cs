/*
 * Boots the app and routes outside entry points to pages. The constructor reloads cards
 * synchronously when the installed version changes, enables the Expander flag, initialises the
 * shadow library, wires push notifications and builds a NavigationPage root. Push notifications
 * and Android home-screen shortcuts both end in navigation, through state shared in Glob
 * (anotherPage, SplashIsComplete, IsAut, SecPass). OnStart registers the four shortcuts whose ids
 * AppActions_OnAppAction matches and starts App Center. OnSleep clears SecPass and, on iOS, closes
 * the chat connection, which OnResume reopens.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Com.OneSignal;
using Com.OneSignal.Abstractions;
using System.Collections.Generic;

using lk.Core;
using lk.Pages;
using lk.Pages.Phones;
using lk.Pages.Personal;

using Xamarin.Essentials;

using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using lk.Models;

using AndroidSpecific = Xamarin.Forms.PlatformConfiguration.AndroidSpecific;

namespace lk
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        /// <summary>
        /// Payloads with no additional data or no "page" key are ignored. Otherwise the page is
        /// stored in Glob.anotherPage. The "ForceChangePage" message is sent only once the splash
        /// has completed; before that, only the stored value remains.
        /// </summary>
        private static void HandleNotificationOpened(OSNotificationOpenedResult result)
        {
            var additionalData = result.notification.payload.additionalData;
            if (additionalData != null)
            {
                if (additionalData.ContainsKey("page"))
                {
                    Glob.anotherPage = additionalData["page"].ToString();
                    if (Glob.SplashIsComplete)
                    {
                        MessagingCenter.Send(Application.Current.MainPage, "ForceChangePage");
                    }
                }
            }
        }

        public App()
        {
            InitializeComponent();



            VersionTracking.Track();
            string currentVersion = VersionTracking.CurrentVersion;

            // On first install the default "-1" never equals a real version, so the card load runs
            // once. After that it runs only when the version string changes.
            if (Preferences.Get("SavedVersion", "-1") != currentVersion)
            {
                // Wait() blocks the constructor until loading ends. If the load throws,
                // Preferences.Set is never reached, so the reload is attempted again on the next
                // launch.
                Glob.LoadCards(false).Wait();
                Preferences.Set("SavedVersion", currentVersion);
            }

            // Enables the experimental Expander control before any page is built below.
            Device.SetFlags(new[]
                {
                  "Expander_Experimental"
                });

            Sharpnado.Shades.Initializer.Initialize(false, false);

            // InFocusDisplaying(Notification) shows pushes as system notifications even while the
            // app is in the foreground.
            OneSignal.Current.StartInit("YOUR_ONESIGNAL_APP_ID")
                .InFocusDisplaying(OSInFocusDisplayOption.Notification)
                .HandleNotificationOpened(HandleNotificationOpened)
                .EndInit();

            // The shortcut and lifecycle handlers in this class navigate through
            // MainPage.Navigation and read its NavigationStack, which relies on this root being a
            // NavigationPage.
            MainPage = new NavigationPage(new NewMainPage())
            {
                BackgroundColor = Color.WhiteSmoke,
                BarTextColor = Color.FromHex("000000"),
                BarBackgroundColor = Color.White
            };

            AppActions.OnAppAction += AppActions_OnAppAction;
            // On Android, Resize shrinks the window when the soft keyboard opens.
            AndroidSpecific.Application.SetWindowSoftInputModeAdjust(this, AndroidSpecific.WindowSoftInputModeAdjust.Resize);
        }

        /// <summary>
        /// The ids compared here are the ones registered in OnStart. For "rasch_page",
        /// "reference_page" and "adress_page", a user with Glob.IsAut false is sent to AutPage
        /// instead. "loyalty_page" opens without that check, and unknown ids push nothing.
        /// </summary>
        void AppActions_OnAppAction(object sender, AppActionEventArgs e)
        {
            try
            {
                // Navigation runs only when this instance is the current application; a stale
                // instance only removes its own handler and opens nothing.
                if (App.Current != this && App.Current is App app)
                {
                    AppActions.OnAppAction -= AppActions_OnAppAction;
                }
                else
                {
                    // Navigation is posted to the main thread. Errors inside the posted delegate
                    // are logged and shown in an alert, while errors raised outside it are
                    // swallowed.
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        try
                        {
                            if (e.AppAction.Id == "rasch_page")
                            {
                                if (Glob.IsAut)
                                {
                                    await Application.Current.MainPage.Navigation.PushAsync(new RaschPage(null));
                                }
                                else
                                {
                                    await Application.Current.MainPage.Navigation.PushAsync(new AutPage());
                                }
                            }

                            if (e.AppAction.Id == "reference_page")
                            {
                                if (Glob.IsAut)
                                {
                                    await Application.Current.MainPage.Navigation.PushAsync(new ReferencePage());
                                }
                                else
                                {
                                    await Application.Current.MainPage.Navigation.PushAsync(new AutPage());
                                }
                            }

                            if (e.AppAction.Id == "adress_page")
                            {
                                if (Glob.IsAut)
                                {
                                    await Application.Current.MainPage.Navigation.PushAsync(new ContactPage());
                                }
                                else
                                {
                                    await Application.Current.MainPage.Navigation.PushAsync(new AutPage());
                                }
                            }

                            if (e.AppAction.Id == "loyalty_page")
                            {
                                await Application.Current.MainPage.Navigation.PushAsync(new NewLoyaltyPage());
                            }
                        }
                        catch (Exception ex)
                        {
                            // Logs the exception message with the local time, page and method
                            // name, then shows an error alert without awaiting it.
                            Helper.AnalyticsAdd("BeginInvokeOnMainThread", new Dictionary<string, string> { { "DATETIME-USER", DateTime.Now.ToString() }, { "Page", "App" }, { "Method", nameof(AppActions_OnAppAction) }, { "Exception", ex.Message } }); Application.Current.MainPage.DisplayAlert("Ошибка", "Возникла непредвиденная ошибка, пожалуйста, обратитесь в тех. поддержку Quaderen Mobile", "Ок");
                        }
                    });
                }
            }
            catch (Exception)
            { }
        }

        protected override async void OnStart()
        {
            // Shortcuts are registered only on Android. FeatureNotSupportedException is swallowed
            // so devices without shortcut support still start.
            if ("Android" == Device.RuntimePlatform)
            {
                try
                {
                    await AppActions.SetAsync(
                        new AppAction("rasch_page", "Расчетные листы", "Перейти к расчетным листам", "shortcut2"),
                        new AppAction("reference_page", "Заказ справок", "Перейти к заказу справок", "shortcut1"),
                        new AppAction("adress_page", "Адресная книга", "Перейти к адресной книге", "shortcut3"),
                        new AppAction("loyalty_page", "Программа лояльности", "Перейти к программе лояльности", "shortcut4")
                        );
                }
                catch (FeatureNotSupportedException)
                {
                }
            }

            try
            {
                // Any failure to start App Center is swallowed, so startup continues without
                // analytics or crash reporting.
                AppCenter.Start("android=YOUR_ANDROID_APP_SECRET;uwp=YOUR_UWP_APP_SECRET;ios=YOUR_IOS_APP_SECRET",
                       typeof(Analytics), typeof(Crashes));
            }
            catch (Exception)
            { }
        }

        protected override void OnSleep()
        {
            // защита прилы, при переходе в режим сна
            try
            {
                // SecPass is reset on every sleep, whatever the platform.
                Glob.SecPass = false;
                if ("iOS" == Device.RuntimePlatform)
                {
                    // Finds the first ChatBotPage on the root navigation stack. The
                    // null-conditional call does nothing when no chat page is open.
                    var chatPage = (lk.Pages.ChatBotPage)((Application.Current as App).MainPage).Navigation.NavigationStack.FirstOrDefault(x => x.GetType() == typeof(lk.Pages.ChatBotPage));
                    chatPage?.StopConn();
                }
            }
            catch (Exception)
            {
            }
        }

        protected override void OnResume()
        {
            try
            {
                if ("iOS" == Device.RuntimePlatform)
                {
                    // Mirrors OnSleep: on iOS the open ChatBotPage, if any, reconnects when the
                    // app returns.
                    var chatPage = (lk.Pages.ChatBotPage)((Application.Current as App).MainPage).Navigation.NavigationStack.FirstOrDefault(x => x.GetType() == typeof(lk.Pages.ChatBotPage));
                    chatPage?.ConnChat();
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
