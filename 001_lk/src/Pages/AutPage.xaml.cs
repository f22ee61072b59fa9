/*
 * Russian-language sign-in screen: it checks the typed network login and password, authenticates
 * them through HttpHelper, then gets an access token and stores it with the credentials. After
 * success it broadcasts a login message and restores or resets the per-user FinAuth flag. It also
 * starts a background chief-status query, plays an animation, registers the push device id and
 * removes itself from the navigation stack. The constructor pre-fills saved credentials through
 * SetLoginPassAsync without awaiting it. Pressing Return moves focus from the username to the
 * password, then runs the same sign-in handler as the button. Results are shared with the rest of
 * the app through the static Glob fields, SecureStorage and Preferences.
 */
using Com.OneSignal;
using lk.Core;
using lk.Renderers;
using Lottie.Forms;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lk.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AutPage : ContentPage
    {
        /// <summary>
        /// Bound as the page's BindingContext; OnSignUpButtonClicked sets IsBusy true for the whole
        /// sign-in attempt and clears it in its finally block.
        /// </summary>
        private AutViewModel viewModel { get; set; }

        public AutPage()
        {
            InitializeComponent();
            viewModel = new AutViewModel();
            BindingContext = viewModel;

            try
            {
                // Not awaited: the fields fill in once the storage reads finish. SetLoginPassAsync
                // catches its own exceptions, so the surrounding catch never sees them.
                SetLoginPassAsync().ConfigureAwait(false);

                this.UsernameEntry.Completed += (object sender, EventArgs e) =>
                {
                    this.PasswordEntry.Focus();
                };

                // Passes the button, not the entry, as sender, so Helper.Blocking acts on the
                // button exactly as a real tap would.
                this.PasswordEntry.Completed += async (object sender, EventArgs e) =>
                {
                    OnSignUpButtonClicked(OnSignUpButton, e);
                };
            }
            catch { }
        }

        /// <summary>
        /// Checks proceed in order: empty fields, then two login-format rules, then the server
        /// call. The response text is then tested for a quota ban, then for "Ok", and any other
        /// text is turned into an error message. The finally block undoes the busy state on every
        /// path, including the early returns.
        /// </summary>
        private async void OnSignUpButtonClicked(object sender, EventArgs e)
        {
            try
            {
                // Paired with Blocking(sender, true) on each exit path, so a second tap cannot
                // start a parallel attempt.
                Core.Helper.Blocking(sender);

                viewModel.IsBusy = true;
                OnSignUpButton.TextColor = Color.FromHex("#b3b3b3");

                var user = UsernameEntry.Text;
                var pass = PasswordEntry.Text;

                // Whitespace-only input counts as empty.
                if (String.IsNullOrWhiteSpace(user) || String.IsNullOrWhiteSpace(pass))
                {
                    await DisplayAlert("Внимание!", "Введите логин/пароль.", "OK");
                    Core.Helper.Blocking(sender, true);
                    return;
                }

                // Both format checks compare in lower case and reject a mail address or a
                // domain-prefixed login before any network call is made.
                if (user.ToLower().Contains("@quaderen"))
                {
                    await DisplayAlert("Внимание!", "В качестве имени пользователя используется сетевой логин, а не почта.", "OK");
                    Core.Helper.Blocking(sender, true);
                    return;
                }

                if (user.ToLower().Contains("quaderen/"))
                {
                    await DisplayAlert("Внимание!", "Сетевой логин используется без приставки QUADEREN/", "OK");
                    Core.Helper.Blocking(sender, true);
                    return;
                }

                // The result is a plain string; the checks below are substring matches, so the
                // quota text is tested before "Ok".
                var resp = await HttpHelper.ADAuthorization(user, pass);

                if (resp.Contains("API calls quota exceeded"))
                {
                    Core.Helper.AnalyticsAdd("Авторизация", new Dictionary<string, string>()
                    {
                        { "Status", "Бан на количество попыток" },
                    });
                    await DisplayAlert("Внимание!", "Превышен лимит попыток входа в приложение. Совершить повторную попытку входа можно будет через 1 час.", "OK");
                    Core.Helper.Blocking(sender, true);
                    return;
                }

                if (resp.Contains("Ok"))
                {
                    // The response is split on '|' and the last field, minus its final character,
                    // is saved as userName; for example a last field "name;" gives "name". An
                    // empty last field makes Remove throw, and that ends in the general catch
                    // alert.
                    var arrayDetail = resp.Split('|');
                    string lastField = arrayDetail.Last();


                    string login = lastField.Remove(lastField.Length - 1);
                    Preferences.Set("userName", login);
                    var token = await HttpHelper.GetTokenDictionary(user, pass, 0);

                    // Success requires a non-empty access_token. Otherwise a non-empty
                    // error_description is shown, and failing that a generic token error is shown.
                    if (token.ContainsKey("access_token")
                    && !string.IsNullOrEmpty(token["access_token"]))
                    {
                        Glob.IsAut = true;
                        Glob.AccessToken = token["access_token"];

                        try
                        {
                            // expire_date records the local time of this login. If SecureStorage
                            // throws, both values go to Preferences instead.
                            await SecureStorage.SetAsync("expire_date", DateTime.Now.ToString());
                            await SecureStorage.SetAsync("access_token", token["access_token"]);
                        }
                        catch
                        {
                            Preferences.Set("expire_date", DateTime.Now.ToString());
                            Preferences.Set("access_token", token["access_token"]);
                        }
                        Core.Helper.CheckPM();

                        try
                        {
                            await SecureStorage.SetAsync("AdLogin", user);
                            await SecureStorage.SetAsync("AdPass", pass);
                        }
                        catch
                        {
                            // The password is never kept in plain Preferences; an old copy there
                            // is dropped.
                            Xamarin.Essentials.Preferences.Set("AdLogin", user);
                            Xamarin.Essentials.Preferences.Remove("AdPass");
                        }

                        // Subscribers registered for "UserLoggedIn" with Application.Current as
                        // sender react to the completed login.
                        MessagingCenter.Send(Xamarin.Forms.Application.Current, "UserLoggedIn");

                        var FinUser = await SecureStorage.GetAsync("FinAuthUser");
                        // The FinAuth flag is kept only when the same user, compared
                        // case-insensitively, logs in again. A missing FinAuthUser (null) goes to
                        // the else branch, which resets the flag and empties the stored Pass.
                        if (user.ToLower() == FinUser?.ToLower())
                        {
                            var finAuth = await SecureStorage.GetAsync("FinAuth");
                            if (finAuth == "true")
                            {
                                Glob.FinAuth = true;
                            }
                            else
                            {
                                Glob.FinAuth = false;
                            }
                        }
                        else
                        {
                            try
                            {
                                await SecureStorage.SetAsync("FinAuthUser", user);
                                await SecureStorage.SetAsync("FinAuth", "false");  //если вошел другой пользователь, сбрасываем ссылки и очищаем пин-код
                                await SecureStorage.SetAsync("Pass", "");
                            }
                            catch { }

                            Glob.FinAuth = false;
                        }

                        Core.Helper.AnalyticsAdd("Авторизация", new Dictionary<string, string>()
                        {
                            { "Status", "Успешная" },
                        });

                        string deviceId = "00000000-0000-0000-0000-000000000000";

                        OneSignal.Current.IdsAvailable((playerID, pushToken) =>
                        {
                            // deviceId is overwritten whenever OneSignal reports its ids. The
                            // value it holds when AddIndividualId is sent, after the 2.5 s delay
                            // below, is what the server receives.
                            deviceId = playerID;
                        });

                        // Clearing these first keeps the previous user's chief data from showing
                        // before the background query refills them.
                        Glob.FIO = "";
                        Glob.ChiefStatus = "";
                        Glob.chiefCabModelsOriginalResp = "";

                        // Not awaited, so the animation and navigation go ahead while this runs.
                        // ChiefStatus becomes "True" or "False" from bool.ToString, and any
                        // failure resets it to "".
                        Task.Run(async () =>
                        {
                            try
                            {
                                Glob.ChiefStatus = JsonConvert.DeserializeObject<bool>(await HttpHelper.Get(Glob.APP_PATH + "/api/Content/CheckChief?NewVersion=True")).ToString();
                                if (Glob.ChiefStatus == "True")
                                {
                                    // Chief data is fetched only for chiefs, for today's date
                                    // formatted as yyyy-MM-dd.
                                    Glob.chiefCabModelsOriginalResp = await HttpHelper.Get(Glob.APP_PATH + "/api/Content/GetInfoForChief?date=" + DateTime.Today.ToString("yyyy-MM-dd"), 2);
                                }
                            }
                            catch
                            {
                                Glob.ChiefStatus = "";
                            }
                        });


                        // The form is hidden and the animation shown before the page is removed,
                        // so the transition stays visible for at least the 2.5 s delay.
                        mainst.IsVisible = false;
                        animationView.PlayAnimation();
                        animationView.IsVisible = true;
                        await GetMainPage();
                        await Task.Delay(2500);
                        await HttpHelper.Get(Glob.APP_PATH + "/api/Personal/AddIndividualId" + "?deviceId=" + deviceId + "&platform=" + Device.RuntimePlatform + "&senderType=onesignal");
                        Navigation.RemovePage(this);
                    }
                    else if (token.ContainsKey("error_description")
                        && !string.IsNullOrEmpty(token["error_description"]))
                    {
                        await DisplayAlert("Ошибка", token["error_description"], "ОK");
                    }
                    else
                    {
                        await DisplayAlert("Ошибка", "Ошибка получения токена", "ОK");
                        Core.Helper.AnalyticsAdd("Авторизация", new Dictionary<string, string>()
                        {
                            { "Status", "Ошибка получения токена" },
                        });
                    }
                }
                else
                {
                    // Known failure texts are matched in order. Anything unmatched is shown with
                    // the raw response appended, and the same text is logged to analytics.
                    string result;
                    if (resp.Contains("An error occurred while sending the request"))
                    {
                        result = "Отсутствует подключение к сети Интернет. Проверьте Интернет соединение.";
                    }
                    else if (resp.Contains("A task was canceled"))
                    {
                        result = "Отсутствует связь с сервером. Попробуйте позднее.";
                    }
                    else if (resp.Contains("error|Authorization"))
                    {
                        result = "Неверный Логин/Пароль";
                    }
                    else
                    {
                        result = "Ошибка на стороне сервера попробуйте позднее :" + resp;
                    }
                    Core.Helper.AnalyticsAdd("Авторизация", new Dictionary<string, string>()
                    {
                        { "Status", result },
                    });
                    await DisplayAlert("Ошибка", result, "ОK");
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from parsing the response, is logged and shown as
                // an alert; the finally block then restores the button.
                Core.Helper.AnalyticsAdd("Авторизация", new Dictionary<string, string>()
                {
                    { "Status", ex.Message },
                });
                await DisplayAlert("Ошибка", ex.Message, "ОK");
            }
            finally
            {
                // Runs after every path, including the early returns that already unblocked the
                // sender, so the color, IsBusy and blocking state always end reset.
                OnSignUpButton.TextColor = Color.White;
                viewModel.IsBusy = false;
                Core.Helper.Blocking(sender, true);
            }
        }

        /// <summary>
        /// Creates a NewMainPageViewModel and discards it, swallowing any exception. With no await
        /// inside, it completes synchronously.
        /// </summary>
        async Task GetMainPage()
        {
            try
            {
                new NewMainPageViewModel();
            }
            catch { }
        }

        private async void HelpBtn_Clicked(object sender, EventArgs e)
        {
            string text = "Не знаете, что вводить?\r\n" +
                "\r\n" +
                "1.В поле «ИМЯ ПОЛЬЗОВАТЕЛЯ» введите свой сетевой логин (имя пользователя, которое Вы вводите в персональный компьютер)\r\n" +
                "2.В поле «ПАРОЛЬ» введите свой сетевой пароль \r\n" +
                "\r\n" +
                "Если у Вас нет:\r\n" +
                "1.адреса корпоративной почты,\r\n" +
                "2.либо адрес корпоративной почты обезличен (эл.почты секретарей, помощников руководителей и т.д.)\r\n" +
                "обратитесь в КОНТАКТ-ЦЕНТР т. 8-800-555-01-23 для получения персонального ЛОГИНА и ПАРОЛЯ для авторизации";
            // Returns true when the first button, the call option, is chosen.
            bool answer = await DisplayAlert("", text, "ПОЗВОНИТЬ", "OK");
            string num = "+78005550123";

            if (answer)
            {
                try
                {
                    // PhoneDialer.Open throws when dialing is not supported. The fallback then
                    // tries a tel: URI on iOS and shows an error alert on other platforms or if
                    // that also fails.
                    PhoneDialer.Open(num);
                }
                catch
                {
                    try
                    {
                        if (Device.RuntimePlatform == "iOS")
                        {
                            await Launcher.OpenAsync(new Uri("tel:" + num));
                        }
                        else
                        {
                            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Ошибка", "Не удалось набрать номер" + num, "ОK");
                        }
                    }
                    catch (Exception)
                    {
                        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Ошибка", "Не удалось набрать номер" + num, "ОK");
                    }
                }
            }
        }

        /// <summary>
        /// Each value is read from SecureStorage first. If it is empty there but present in
        /// Preferences, it is moved into SecureStorage and removed from Preferences. If
        /// SecureStorage itself throws, the Preferences value is used without moving it.
        /// </summary>
        async Task SetLoginPassAsync()
        {
            try
            {
                string userName;

                try
                {
                    userName = await SecureStorage.GetAsync("AdLogin");

                    if (string.IsNullOrEmpty(userName))
                    {
                        userName = Preferences.Get("AdLogin", "");
                        if (!string.IsNullOrEmpty(userName))
                        {
                            Preferences.Remove("AdLogin");
                            await SecureStorage.SetAsync("AdLogin", userName);
                        }
                    }
                }
                catch
                {
                    userName = Preferences.Get("AdLogin", "");
                }

                string pass;

                try
                {
                    pass = await SecureStorage.GetAsync("AdPass");

                    if (string.IsNullOrEmpty(pass))
                    {
                        pass = Preferences.Get("AdPass", "");
                        if (!string.IsNullOrEmpty(pass))
                        {
                            Preferences.Remove("AdPass");
                            await SecureStorage.SetAsync("AdPass", pass);
                        }
                    }
                }
                catch
                {
                    pass = Preferences.Get("AdPass", "");
                }

                // The username is filled whenever it is present, and the password only when both
                // values are present.
                if (!String.IsNullOrEmpty(userName))
                {
                    UsernameEntry.Text = userName;
                };

                if (!String.IsNullOrEmpty(pass) & !String.IsNullOrEmpty(userName))
                {
                    PasswordEntry.Text = pass;
                };
            }
            catch { }
        }
    }
}
