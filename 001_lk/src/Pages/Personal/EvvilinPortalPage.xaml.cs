/*
 * Shows a web portal inside an in-app web view, signed in with the login and password saved on the
 * device. On construction, Load reads the credentials, hands them to the web view and sets its
 * source to Url. It then reloads the view and reveals it and the two navigation buttons on the
 * main thread. If any step throws, the whole page content is replaced by an "unavailable" label.
 * The system back button and the on-page back and home buttons each ask for confirmation before
 * navigating, and the icon opens the same Url in an external browser.
 */
#pragma warning disable XFS0004 // Incorrect namespace for file location compared to project and folder structure
#pragma warning disable XFS0003 // File path in XAML file is incorrect for case sensitive file systems
#pragma warning disable XFS0006 // API not available in selected version of Xamarin.Forms
using lk.Core;
using Refractored.XamForms.PullToRefresh;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lk.Pages.Personal
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EvvilinPortalPage : ContentPage
    {
        /// <summary>
        /// Read once per page instance. The environment variable, when set, overrides the default
        /// address. Load, icon_Clicked and the non-iOS home action all use this value.
        /// </summary>
        private string Url = Environment.GetEnvironmentVariable("LK_PORTAL_URL") ?? "https://portal.example/view_doc.html";
        public EvvilinPortalPage()
        {
            InitializeComponent();
            // Load is not awaited; the constructor returns at its first pending await (the stored
            // password's read) or its main-thread post, before the reload and button visibility
            // take effect.
            Load();
        }

        /// <summary>
        /// The dialog runs in a posted lambda, so this method cannot wait for the answer. The page
        /// is popped only if the user confirms.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            try
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (await DisplayAlert("Внимание", "Вы действительно хотите выйти? Весь прогресс будет потерян.", "Да", "Нет"))
                    {
                        await Navigation.PopAsync();
                    }
                    base.OnBackButtonPressed();
                });
            }
            catch (Exception)
            {
            }

            // Returning true marks the press as handled, so the platform does not leave the page
            // on its own.
            return true;
        }

        async Task Load()
        {
            try
            {
                // A missing login or password yields an empty string, so the web view is still
                // given credentials and the analytics event still records a successful sign-in.
                var login = Preferences.Get("Login", "");
                // A null result becomes an empty string. If secure storage throws, control goes to
                // the catch block and the error label is shown.
                var password = await SecureStorage.GetAsync("Password") ?? "";
                CustomWeb.Username = login;
                CustomWeb.Password = password;

                CustomWeb.Source = new UrlWebViewSource { Url = Url };
                CustomWeb.HorizontalOptions = LayoutOptions.FillAndExpand;
                CustomWeb.VerticalOptions = LayoutOptions.FillAndExpand;
                // The buttons and web view become visible only inside this posted block. Until it
                // runs, the page shows neither.
                Device.BeginInvokeOnMainThread(() =>
                {
                    CustomWeb.Reload();
                    BackButtonClicked.IsVisible = true;
                    HomeButtonClicked.IsVisible = true;
                    CustomWeb.IsVisible = true;
                });
                Helper.AnalyticsAdd("Просмотр Портала РОСТа", new Dictionary<string, string> { { "Авторизация", "Успешная авторизация" } });
            }
            catch { 
                // Assigning Content discards the web view and both buttons, so the page stays on
                // this message until it is reopened.
                var labelCatch = new Label() { Text = "Сервис временно недоступен! Попробуйте позднее.", HorizontalTextAlignment = TextAlignment.Center, TextColor = Color.Black, HorizontalOptions = LayoutOptions.FillAndExpand, Margin = new Thickness(0, 10, 0, 10), FontSize = 18 };
                Device.BeginInvokeOnMainThread(() => Content = labelCatch);
            }
        }

        async void icon_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Any failure to open the browser is swallowed, and the user gets no feedback.
                await Browser.OpenAsync(Url, BrowserLaunchMode.SystemPreferred);
            }
            catch
            {
            }
        }

        void OnBackButtonClicked(object sender, EventArgs e)
        {
            try
            {
                Device.BeginInvokeOnMainThread(async () =>
                {

                    if (await DisplayAlert("Внимание", "Вы действительно хотите вернуться назад?", "Да", "Нет"))
                    {
                        // On iOS the web view's own CustomGoBack is used. Other platforms use the
                        // standard WebView.GoBack.
                        if (Device.RuntimePlatform == "iOS")
                        {
                            CustomWeb.CustomGoBack();
                        }
                        else
                        {
                            CustomWeb.GoBack();
                        }
                    }
                });

            }
            catch (Exception)
            {
            }
        }
        void OnHomeButtonClicked(object sender, EventArgs e)
        {
            try
            {
                Device.BeginInvokeOnMainThread(async () =>
                {

                    if (await DisplayAlert("Внимание", "Вы действительно хотите перейти на главную страницу?", "Да", "Нет"))
                    {
                        if (Device.RuntimePlatform == "iOS")
                        {
                            // On iOS the web view's RefreshPageAction handles returning home.
                            // Other platforms reassign Source, which reloads Url from the start.
                            CustomWeb.RefreshPageAction();
                        }
                        else
                        {
                            CustomWeb.Source = new UrlWebViewSource { Url = Url };
                        }
                    }
                });
            }
            catch (Exception)
            {
            }
        }
    }
}
