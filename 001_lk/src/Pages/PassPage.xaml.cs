/*
 * Lets the user either create a personal password or prove they know an existing one, and
 * optionally turns on biometric sign-in. The constructor starts CheckIndPass, which asks the
 * server whether a password exists and shows either the creation panel (stsave) or the entry panel
 * (ston). For creation, the typed text is hashed and posted to the server. For entry, the server
 * returns an AES-encrypted payload that is decrypted with a key derived from the typed text. A
 * successful check ends in SetPassAsync or SetFingerprintAsync, and both share the SecureStorage
 * keys "FinAuth" and "Pass" with OnAppearing and FinAuthButton_Clicked.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using lk.Core;
using Xamarin.Essentials;

using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using lk.Models;
using Xamarin.CommunityToolkit.Effects;

namespace lk.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PassPage : ContentPage
    {
        /// <summary>
        /// The page that pushed this one, which may be null. SetPassAsync and SetFingerprintAsync
        /// test its runtime type to decide which caller to notify after success.
        /// </summary>
        Page callerPage;
        /// <summary>
        /// True when the page was opened to enroll biometrics. A verified password then goes to
        /// SetFingerprintAsync instead of SetPassAsync.
        /// </summary>
        bool isFingerprint = false;
        public PassPage(Page caller = null, bool isFingerprint = false)
        {
            // Every exception during construction is swallowed. A failure partway through leaves
            // the remaining steps undone without any message.
            try
            {
                InitializeComponent();

                // This call is async void and is not awaited. The constructor carries on at once,
                // and the panel becomes visible only after the server replies.
                CheckIndPass();

                this.isFingerprint = isFingerprint;

                // In enrollment mode the password has to be typed, so the shortcut button and its
                // hint are hidden.
                if(isFingerprint)
                {
                    FinHelpLabel.IsVisible = false;
                    FinAuthButton.IsVisible = false;
                }

                if (Device.RuntimePlatform == "iOS")
                {
                    FinHelpLabel.Text = "Или войдите с помощью отпечатка пальца/FaceID, нажав на кнопку ниже.";
                }

                callerPage = caller;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Decides between creation mode and entry mode from the server's answer, then focuses the
        /// matching input.
        /// </summary>
        private async void CheckIndPass()
        {
            try
            {
                var check = await HttpHelper.Get(Glob.APP_PATH + "/api/Personal/Check");
                // Any response containing "false" counts as "no password on the server". The
                // stored biometric flag is cleared so that OnAppearing and FinAuthButton_Clicked
                // stop feeding the stored value to SetPassAsync.
                if (check.Contains("false"))
                {
                    await SecureStorage.SetAsync("FinAuth", "false");
                    Glob.FinAuth = false;

                    IsSave = true;
                }
                else
                    IsSave = false;
            }
            catch { }

            // If the request threw, IsSave keeps its current value (false by default), so the
            // entry panel is shown.
            if(IsSave)
            {
                stsave.IsVisible = true;
                passtext.Focus();
            }
            else
            {
                ston.IsVisible = true;
                this.pass.Focus();
            }
        }

        /// <summary>
        /// Limits the automatic biometric attempt to the first appearance, so returning to the page
        /// later does not prompt again.
        /// </summary>
        bool isFirstTime = true;
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (isFirstTime)
            {
                isFirstTime = false;
                bool finAuth = false;
                try
                {
                    // A SecureStorage failure lands in the catch and counts as biometrics being
                    // off.
                    if (await SecureStorage.GetAsync("FinAuth") == "true")
                        finAuth = true;

                    // The server is checked again here. If no password exists there, the flag is
                    // cleared and no biometric prompt is shown, even when the flag was stored as
                    // "true".
                    var check = await HttpHelper.Get(Glob.APP_PATH + "/api/Personal/Check");
                    if (check.Contains("false"))
                    {
                        await SecureStorage.SetAsync("FinAuth", "false");
                        Glob.FinAuth = false;
                        finAuth = false;
                    }
                }
                catch
                {
                    finAuth = false;
                }

                if (finAuth)
                {
                    if (await AuthenticateAsync())
                    {
                        try
                        {
                            // The stored value is already in the derived form ("R" plus the
                            // transformed hash). It goes straight to SetPassAsync without the
                            // server decryption check that btncheck_Clicked performs.
                            string escPass = await SecureStorage.GetAsync("Pass");
                            await SetPassAsync(escPass);
                        }
                        catch
                        {
                            await DisplayAlert("Ошибка", "Не удалось получить доступ к защищенному хранилищу", "OK");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each AuthenticateAsync call replaces this source. It stays null until the first prompt,
        /// hence the null-conditional Cancel, which aborts a pending prompt when the page leaves
        /// the screen.
        /// </summary>
        CancellationTokenSource _cancel;
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            _cancel?.Cancel();
        }

        /// <summary>
        /// Set by CheckIndPass; true means the server reported no password, so the user is in
        /// creation mode.
        /// </summary>
        public bool IsSave = false;
        async void btnconf_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Paired with Blocking(sender, true) on every exit path: each early return and the
                // final line after the try/catch.
                Helper.Blocking(sender, false);
                // Both null and short text are rejected. For example, "abc12" has length 5 and
                // fails, while "abc123" passes.
                if (String.IsNullOrEmpty(passtext.Text) || passtext.Text.Length < 6)
                {
                    Helper.AnalyticsAdd("Индивидуальный пароль", new Dictionary<string, string>()
                    {
                        {"Создание", "Пароль меньше 6 символов" },
                    });
                    await this.DisplayAlert("Ошибка!", "Пароль должен состоять из 6 и более символов.", "OK");
                    Helper.Blocking(sender, true);
                    return;
                }

                // The hash has '+' replaced by spaces and trailing whitespace trimmed. This posted
                // form has no "R" prefix, unlike the value derived in btncheck_Clicked and stored
                // for biometrics.
                var newPass = CryptoHelper.GetHash(passtext.Text);
                newPass = newPass.Replace("+", " ")
                                 .TrimEnd();

                PostPassModel postPassModel = new PostPassModel()
                {
                    pass = newPass
                };

                var result = await HttpHelper.Post(Glob.APP_PATH + "/api/Personal/iPassPost", JsonConvert.SerializeObject(postPassModel));
                // Success is detected by the substring "true" anywhere in the response body.
                if (result.Contains("true"))
                {
                    Helper.AnalyticsAdd("Индивидуальный пароль", new Dictionary<string, string>()
                    {
                        {"Создание", "Пароль создан" },
                    });
                    bool answer = await this.DisplayAlert("", "Ваш пароль сохранен." + Environment.NewLine + "Хотите авторизироваться по отпечатку пальца?", "Да", "Нет");
                    if (answer)
                    {
                        // The result of GetAvailabilityAsync is discarded, and IsAvailableAsync
                        // alone decides the branch.
                        await CrossFingerprint.Current.GetAvailabilityAsync();
                        if (await CrossFingerprint.Current.IsAvailableAsync())
                        {
                            bool isTryAuth = true;
                            // Prompts repeatedly until a scan succeeds or the user answers "No" to
                            // retrying.
                            while (isTryAuth)
                            {
                                if (await AuthenticateAsync())
                                {
                                    // Built exactly as in btncheck_Clicked ("R", hash, '+' to
                                    // space, Trim). A later biometric login therefore passes
                                    // SetPassAsync the same value a typed entry would.
                                    var escpass = "R" + CryptoHelper.GetHash(passtext.Text);
                                    escpass = escpass.Replace("+", " ").Trim();

                                    await SecureStorage.SetAsync("FinAuth", "true");
                                    await SecureStorage.SetAsync("Pass", escpass);
                                    Glob.FinAuth = true;

                                    await DisplayAlert("", "Опечаток успешно отсканирован." + Environment.NewLine + "Теперь Вы можете использовать отпечаток вместо индивидуального пароля.", "OK");
                                    isTryAuth = false;
                                }
                                else
                                {
                                    isTryAuth = await DisplayAlert("Ошибка", "Не удалось отсканировать отпечаток." + Environment.NewLine + "Попробовать снова?", "Да", "Нет");
                                }
                            }
                        }
                        else
                            await DisplayAlert("Ошибка", "Извините, но ваш телефон не поддерживает отпечаток пальца.", "ОК");
                    }

                    // The page closes after a successful save, whether or not biometrics were
                    // enabled.
                    await Navigation.PopAsync();
                }
                else
                {
                    Helper.AnalyticsAdd("Индивидуальный пароль", new Dictionary<string, string>()
                    {
                        {"Создание", "Ошибка при создании пароля" },
                    });
                    await this.DisplayAlert("Ошибка!", "Не удалось добавить пароль в базу.", "OK");
                }
            }
            catch (Exception err)
            {
                Helper.AnalyticsAdd("Индивидуальный пароль", new Dictionary<string, string>()
                {
                    {"Создание", "Ошибка при создании пароля" },
                    { "Text exception", err.Message }
                });
                await this.DisplayAlert("Ошибка!", err.Message, "OK");
            }

            // Reached after the failure branch and after either catch. The early return above
            // re-enables the button on its own path.
            Helper.Blocking(sender, true);
        }

        async void btncheck_Clicked(object sender, EventArgs e)
        {
            try
            {
                Helper.Blocking(sender, false);
                // The body is compared as raw text before any JSON parsing, because a quota
                // message or an empty body would not deserialize to the expected string.
                var response = await HttpHelper.Get(Glob.APP_PATH + "/api/Personal/PassCheck");
                if (response.Contains("API calls quota exceeded"))
                {
                    Helper.AnalyticsAdd("Индивидуальный пароль", new Dictionary<string, string>()
                    {
                        {"Ввод пароля", "Бан на час" },
                    });
                    await this.DisplayAlert("Внимание!", "Превышен лимит попыток ввода пароля. Совершить повторную попытку входа можно будет через 1 час.", "OK");
                    Helper.Blocking(sender, true);
                    return;
                }
                else if (String.IsNullOrEmpty(response))
                {
                    await this.DisplayAlert("", "Ошибка на стороне сервера, попробуйте еще раз позднее.", "OK");
                    Helper.AnalyticsAdd("Индивидуальный пароль", new Dictionary<string, string>()
                    {
                        {"Ввод пароля", "Ошибка на стороне сервера" },
                    });
                    Helper.Blocking(sender, true);
                    return;
                }

                // The body is a JSON string holding either the literal "NoPass" or a base64
                // ciphertext.
                var result = JsonConvert.DeserializeObject<string>(response);

                if (result == "NoPass")
                {
                    await this.DisplayAlert("", "Перед тем как воспользоваться сервисом создайте индивидуальный пароль в личном кабинете!", "OK");
                    Helper.AnalyticsAdd("Индивидуальный пароль", new Dictionary<string, string>()
                    {
                        {"Ввод пароля", "Попытка просмотра без создания пароля" },
                    });
                    Helper.Blocking(sender, true);
                    return;
                }

                // Invalid base64 throws FormatException, which the general catch reports with its
                // message.
                byte[] InputContent = Convert.FromBase64String(result);

                // The key text is derived the same way as the stored biometric value, so the typed
                // password and the stored "Pass" are interchangeable for SetPassAsync.
                var escPass = "R" + CryptoHelper.GetHash(pass.Text);
                escPass = escPass.Replace("+", " ").Trim();

                byte[] salt = Convert.FromBase64String(CryptoHelper.sao);
                // A CryptographicException thrown from this decryption is reported by the first
                // catch below as a wrong password.
                var DecodeContent = CryptoHelper.DecryptAes(InputContent, escPass, salt);

                // The comparison ignores case. Any other decrypted text ends silently with the
                // button re-enabled.
                if (DecodeContent.ToLower() == "true")
                {
                    if(isFingerprint)
                    {
                        await SetFingerprintAsync();
                    }
                    else
                        await SetPassAsync(escPass);
                }
            }
            catch (System.Security.Cryptography.CryptographicException)
            {
                Helper.AnalyticsAdd("Индивидуальный пароль", new Dictionary<string, string>()
                {
                    {"Ввод пароля", "Ошибка Неверный пароль." },
                });

                await DisplayAlert("Ошибка!", "Неверный пароль.", "OK");
            }
            catch (Exception err)
            {
                Helper.AnalyticsAdd("Индивидуальный пароль", new Dictionary<string, string>()
                {
                    {"Ввод пароля", "Ошибка" },
                    { "Text exception", err.Message }
                });
                await this.DisplayAlert("Ошибка!", err.Message, "OK");
            }

            Helper.Blocking(sender, true);
        }

        /// <summary>
        /// Manual biometric sign-in. It requires device support, the stored "FinAuth" flag, and a
        /// successful scan, in that order, before the stored value is used.
        /// </summary>
        private async void FinAuthButton_Clicked(object sender, EventArgs e)
        {
            await CrossFingerprint.Current.GetAvailabilityAsync();
            if (await CrossFingerprint.Current.IsAvailableAsync())
            {
                bool finAuth = false;
                try
                {
                    if (await SecureStorage.GetAsync("FinAuth") == "true")
                        finAuth = true;
                }
                catch
                {
                    finAuth = false;
                }

                // With support present but the flag off, the user is sent to the settings switch
                // instead of being prompted.
                if (finAuth)
                {
                    if (await AuthenticateAsync())
                    {
                        try
                        {
                            string escPass = await SecureStorage.GetAsync("Pass");
                            await SetPassAsync(escPass);
                        }
                        catch (Exception)
                        {
                            await DisplayAlert("Ошибка", "Не удалось получить доступ к защищенному хранилищу", "OK");
                        }
                    }
                }
                else
                    await DisplayAlert("Внимание", "Включите использование авторизации через отпечаток пальца в настройках на главном экране.", "OK");
            }
            else
                await DisplayAlert("Ошибка", "Извините, но ваш телефон не поддерживает отпечаток пальца.", "ОК");
        }

        /// <summary>
        /// The globals are set before the pop, so the caller's OnPasswordAccepted reads the
        /// accepted value. Only NdflPage and RaschPage callers are notified; for any other caller
        /// the page just closes.
        /// </summary>
        private async Task SetPassAsync(string pass)
        {
            Glob.SecPass = true;
            Glob.Pass = pass;

            Helper.AnalyticsAdd("Индивидуальный пароль", new Dictionary<string, string>()
            {
                {"Ввод пароля", "Успешный ввод" },
            });

            await Navigation.PopAsync();

            if (callerPage is NdflPage)
                await ((NdflPage)callerPage).OnPasswordAccepted();

            if (callerPage is RaschPage)
                await ((RaschPage)callerPage).OnPasswordAccepted();
        }

        /// <summary>
        /// Asks for a fresh scan after the password has been verified. If the scan fails, nothing
        /// is saved and the page stays open.
        /// </summary>
        private async Task SetFingerprintAsync()
        {
            if (await AuthenticateAsync())
            {
                var escpass = "R" + CryptoHelper.GetHash(pass.Text);
                escpass = escpass.Replace("+", " ").Trim();

                try
                {
                    // "Pass" is written before "FinAuth". If the first write throws, the flag is
                    // never set to "true" and the method returns before popping.
                    await SecureStorage.SetAsync("Pass", escpass);
                    await SecureStorage.SetAsync("FinAuth", "true");
                    Glob.FinAuth = true;
                }
                catch
                {
                    await DisplayAlert("Ошибка", "Не удалось получить доступ к защищенному хранилищу", "OK");
                    return;
                }

                // When opened from SettingsPage, its switch is turned on to reflect the stored
                // flag.
                var settingsPage = callerPage as SettingsPage;
                if (settingsPage != null)
                    settingsPage.SwitchToggle(true);

                await Navigation.PopAsync();
            }
        }

        /// <summary>
        /// Shows the platform biometric dialog with a new cancellation source that OnDisappearing
        /// can cancel. It returns only the Authenticated flag, so a cancelled or failed scan both
        /// give false.
        /// </summary>
        private async Task<bool> AuthenticateAsync()
        {
            _cancel = new CancellationTokenSource();
            var dialogConfig = new Plugin.Fingerprint.Abstractions.AuthenticationRequestConfiguration("Приложите палец", "Для получения доступа");
            var authResult = await Plugin.Fingerprint.CrossFingerprint.Current.AuthenticateAsync(dialogConfig, _cancel.Token);

            if (authResult.Authenticated)
                return true;

            return false;
        }

        /// <summary>
        /// Closes the page without animation; the sender is blocked only while the pop runs.
        /// </summary>
        async void Button_Clicked(object sender, EventArgs e)
        {
            Helper.Blocking(sender, false);
            await Navigation.PopAsync(false);
            Helper.Blocking(sender, true);
        }

        async void HelpBtn_Clicked(object sender, EventArgs e)
        {
            // Choosing the call button opens the dialer. If that throws, iOS falls back to a tel:
            // URI through Launcher, and other platforms show an error.
            var answer = await this.DisplayAlert("", "Для восстановления или изменения индивидуального пароля обратитесь в КОНТАКТ-ЦЕНТР т. 8-800-555-01-00.", "ПОЗВОНИТЬ", "OK");
            var num = "+78005550100";
            if (answer)
            {
                try
                {
                    PhoneDialer.Open(num);
                }
                catch
                {
                    try
                    {
                        if (Device.RuntimePlatform == "iOS")
                            await Xamarin.Essentials.Launcher.OpenAsync("tel:" + num);
                        else
                            await Application.Current.MainPage.DisplayAlert("Ошибка", "Не удалось набрать номер" + num, "ОK");
                    }
                    catch (Exception)
                    {
                        await Application.Current.MainPage.DisplayAlert("Ошибка", "Не удалось набрать номер" + num, "ОK");
                    }
                }
            }
        }

        async void PassHelpBtn_Clicked(object sender, EventArgs e)
        {
            // Shows the password rules and advice; the call option follows the same
            // dial-and-fallback sequence as HelpBtn_Clicked.
            string text = "Не знаете, что вводить?\r\n\r\nПридумайте пароль, состоящий из 6 символов и более: это буквы, цифры, знаки препинания и т.д.\r\n\r\nПАМЯТКА\r\n1. Не теряйте индивидуальный пароль подтверждения\r\n2. Не храните пароль в телефоне\r\n3. Не сообщайте и не передавайте  индивидуальный  пароль подтверждения (безопасности) третьим лицам в целях сохранения конфиденциальности персональных данных\r\n4. В случае утери индивидуального пароля безопасности обратитесь в КОНТАКТ-ЦЕНТР т. 8-800-555-01-00";
            var answer = await DisplayAlert("", text, "ПОЗВОНИТЬ", "OK");
            var num = "+78005550100";
            if (answer)
            {
                try
                {
                    PhoneDialer.Open(num);
                }
                catch
                {
                    try
                    {
                        if (Device.RuntimePlatform == "iOS")
                            await Xamarin.Essentials.Launcher.OpenAsync("tel:" + num);
                        else
                            await Application.Current.MainPage.DisplayAlert("Ошибка", "Не удалось набрать номер" + num, "ОK");
                    }
                    catch (Exception)
                    {
                        await Application.Current.MainPage.DisplayAlert("Ошибка", "Не удалось набрать номер" + num, "ОK");
                    }
                }
            }
        }
    }
}
