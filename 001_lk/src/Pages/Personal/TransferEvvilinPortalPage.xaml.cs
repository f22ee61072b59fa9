/*
 * Logs the user into a learning portal over HTTP basic auth and, on success, replaces this page
 * with EvvilinPortalPage. Load runs first: it reads the stored login from Preferences and the
 * password from SecureStorage, fetches credentials from the app API, and adopts those when they
 * differ and the portal accepts them. A login counts as accepted only when the portal HTML has
 * non-empty text between the my_account anchor markers. If no working pair remains,
 * EvvilinPortalAuthPopupView is shown with this page, and AuthPopup runs the same check on a typed
 * pair. Any exception replaces the page content with a "service unavailable" label.
 */
using System;
using lk.Core;
using lk.Models;
using lk.View;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lk.Pages.Personal
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TransferEvvilinPortalPage
    {
        /// <summary>
        /// Portal address comes from the LK_LEARNING_PORTAL_URL environment variable, with a
        /// built-in fallback when it is unset.
        /// </summary>
        string Url = Environment.GetEnvironmentVariable("LK_LEARNING_PORTAL_URL") ?? "https://learning-portal.example/view_doc.html";
        public TransferEvvilinPortalPage()
        {
            InitializeComponent();
            Helper.AnalyticsAdd("Просмотр Портала РОСТа");
            // Load is started without being awaited, so the constructor returns before the network
            // checks finish; Load catches its own exceptions.
            Load();
        }
        public async void AuthPopup(string user = "", string pass = "")
        {
            try
            {
                // A blank login or password is rejected before any request is made, showing an
                // alert and closing the page.
                if (string.IsNullOrEmpty(user) || string.IsNullOrEmpty(pass))
                {
                    // The alert and the pop are queued on the UI thread; the analytics event below
                    // is recorded without waiting for them.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await DisplayAlert("Ошибка", "Не удалось войти в портал РОСТа", "OK");
                        await Navigation.PopAsync();
                    });
                    Helper.AnalyticsAdd("Просмотр Портала РОСТа", new System.Collections.Generic.Dictionary<string, string> { { "Авторизация", $"Пустой логин или пароль" } });
                }
                else
                {
                    // Substring returns the text between the two markers; an empty result means
                    // the portal did not show the account link, which is treated as a wrong login
                    // or password.
                    var res = StringHelper.Substring(await HttpHelper.GetBasicAuth(Url, user, pass), "<a href=\"view_doc.html?mode=my_account\">", "</a>");
                    if (string.IsNullOrEmpty(res))
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await DisplayAlert("Ошибка", "Не удалось войти в портал РОСТа", "OK");
                            await Navigation.PopAsync();
                        });
                        Helper.AnalyticsAdd("Просмотр Портала РОСТа", new System.Collections.Generic.Dictionary<string, string> { { "Авторизация", $"Неверный логин или пароль" } });
                    }
                    else
                    {
                        // Credentials are stored only after the portal accepts them, so the next
                        // Load can reuse them without the popup.
                        Preferences.Set("Login", user);
                        await SecureStorage.SetAsync("Password", pass);

                        await Navigation.PushAsync(new EvvilinPortalPage(), false);

                        // Pushing first and then removing the entry at Count - 2 takes this page
                        // out of the stack, so Back skips it: [Main, Transfer] becomes [Main,
                        // Transfer, Portal], Count is 3, index 1 (Transfer) is removed, leaving
                        // [Main, Portal].
                        int lengthBefore = Navigation.NavigationStack.Count;
                        Page pageBeforePrevious = Navigation.NavigationStack[lengthBefore - 2];
                        Navigation.RemovePage(pageBeforePrevious);
                    }
                }
            }
            catch (Exception)
            {
                {
                    // On any failure the whole page content is swapped for this label instead of
                    // closing the page.
                    var labelCatch = new Label
                    {
                        Text = "Сервис временно недоступен! Попробуйте позднее.",
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        HorizontalTextAlignment = TextAlignment.Center,
                        Margin = new Thickness(0, 10, 0, 10),
                        FontSize = 18,
                        TextColor = Color.Black
                    };
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        Content = labelCatch;
                    });
                }
            }
        }
        async System.Threading.Tasks.Task Load()
        {
            try
            {
                var logValue = Preferences.Get("Login", "");
                // A missing password becomes "" so the comparison and the empty checks below
                // handle it like a blank value.
                var passValue = await SecureStorage.GetAsync("Password") ?? "";

                var portalData = await HttpHelper.Get($"{Glob.APP_PATH}/api/PortalAuth/GetPortalData");
                // An empty API response shows an alert and pops the page through the application's
                // main page, then stops before any portal request.
                if (string.IsNullOrEmpty(portalData))
                {
                    await Application.Current.MainPage.DisplayAlert("Внимание", "Сервис временно недоступен! Попробуйте позднее.", "OK");
                    await Application.Current.MainPage.Navigation.PopAsync();
                    Helper.AnalyticsAdd("Просмотр Портала РОСТа", new System.Collections.Generic.Dictionary<string, string> { { "Авторизация", $"Не удалось войти в Портал РОСТа" } });
                    return;
                }
                else
                {
                    var result = JsonConvert.DeserializeObject<EvvilinPortalLogPass>(portalData);
                    // Server credentials replace the stored pair only when they differ and the
                    // portal accepts them; otherwise the stored pair is kept as is.
                    if (logValue != result.Login || passValue != result.Password)
                    {
                        if (!string.IsNullOrEmpty(StringHelper.Substring(await HttpHelper.GetBasicAuth(Url, result.Login, result.Password), "<a href=\"view_doc.html?mode=my_account\">", "</a>")))
                        {
                            logValue = result.Login;
                            passValue = result.Password;

                            Preferences.Set("Login", logValue);
                            await SecureStorage.SetAsync("Password", passValue);
                        }
                    }
                }

                // With no stored pair, the user is asked to type one in the popup.
                if (string.IsNullOrEmpty(logValue) || string.IsNullOrEmpty(passValue))
                {

                    var popup = new EvvilinPortalAuthPopupView(this);
                    await PopupNavigation.Instance.PushAsync(popup);
                }
                else
                {
                    // A stored pair is checked against the portal again on every open; if it is
                    // rejected, the popup is shown.
                    if (string.IsNullOrEmpty(StringHelper.Substring(await HttpHelper.GetBasicAuth(Url, logValue, passValue), "<a href=\"view_doc.html?mode=my_account\">", "</a>")))
                    {
                        var popup = new EvvilinPortalAuthPopupView(this);
                        await PopupNavigation.Instance.PushAsync(popup);
                    }
                    else
                    {
                        await Navigation.PushAsync(new EvvilinPortalPage(), false);

                        int lengthBefore = Navigation.NavigationStack.Count;
                        Page pageBeforePrevious = Navigation.NavigationStack[lengthBefore - 2];
                        Navigation.RemovePage(pageBeforePrevious);

                        // The "successful login" analytics event is recorded only on this path,
                        // not after a login through AuthPopup.
                        Helper.AnalyticsAdd("Просмотр Портала РОСТа", new System.Collections.Generic.Dictionary<string, string> { { "Авторизация", $"Успешная авторизация" } });
                    }
                }
            }
            catch
            {
                var labelCatch = new Label
                {
                    Text = "Сервис временно недоступен! Попробуйте позднее.",
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.Center,
                    Margin = new Thickness(0, 10, 0, 10),
                    FontSize = 18,
                    TextColor = Color.Black
                };
                Device.BeginInvokeOnMainThread(() =>
                {
                    Content = labelCatch;
                });
            }
        }
    }
}
