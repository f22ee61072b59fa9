/*
 * Code-behind for the settings screen. It keeps a switch in sync with the global fingerprint-login
 * flag (Glob.FinAuth), opens the card-settings and password-change screens, resets card settings
 * after confirmation, and shows version history fetched from the server. FinAuthSwitch_Toggled
 * drives the login flow: it acts only when the switch differs from the flag, so programmatic
 * switch updates that already match the flag do nothing. Popups open only when no other popup is
 * on the stack.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using lk.Core;
using Newtonsoft.Json;
using lk.View;
using Rg.Plugins.Popup.Services;
using Xamarin.CommunityToolkit.Extensions;

namespace lk.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : ContentPage
    {
        public SettingsPage()
        {
            InitializeComponent();
            if (Device.RuntimePlatform == Device.iOS)
            {
                // Only iOS gets the "/FaceID" suffix on the label text.
                FinAuthLabel.Text += "/FaceID";
            }
            FinAuthSwitch.IsToggled = Glob.FinAuth;
            VerLabel.Text = "Версия " + VersionTracking.CurrentVersion;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Re-applies Glob.FinAuth each time the page shows, so the switch reflects the flag's
            // current value when the user returns from other pages.
            SwitchToggle(Glob.FinAuth);
        }

        // вход в редактирование настроек карточек
        private async void ChangeCardSettings_Clicked(object sender, EventArgs e)
        {
            await Application.Current.MainPage.Navigation.PushAsync(new CardsSettingsPage(typeof(NewMainPage)) { Title = "Настройки" });
        }

        // сброс настроек карточек
        private async void ResetCadSettings_Clicked(object sender, EventArgs e)
        {
            var answer = await Application.Current.MainPage.DisplayAlert("Внимание", "Вы уверены что хотите сбросить настройки карточек?", "Да", "Нет");
            if (answer)
            {
                await Glob.LoadCards(true);
                await Application.Current.MainPage.DisplayAlert("Успешно", "Сброс настроек карточек был выполнен", "Ок");
            }
        }

        public void SwitchToggle(bool Toggle)
        {
            FinAuthSwitch.IsToggled = Toggle;
        }

        private async void ChangePassButton_Clicked(object sender, EventArgs e)
        {
            // Skips the push if any popup is already open, so repeated taps can't stack several
            // copies.
            if (PopupNavigation.Instance.PopupStack.Count == 0)
            {
                await PopupNavigation.Instance.PushAsync(new View.ChangePassView(), true);
            }
        }

        // информация о версии
        private async void VerButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                string url = Glob.APP_PATH + "/api/Content/VersionInfo?device=" + Device.RuntimePlatform + "&version=" + VersionTracking.CurrentVersion + "&history=true";
                string json = await HttpHelper.Get(url, 0);
                // A server error body is treated like an empty reply, and nothing is shown.
                if (!string.IsNullOrEmpty(json) && !json.Contains("{\"Message\":\"An error has occurred.\"}"))
                {
                    // Expects a JSON array of string arrays. A parse failure or network error
                    // falls into the empty catch and is silently ignored.
                    var VersionInfo = JsonConvert.DeserializeObject<List<List<string>>>(json);
                    if (PopupNavigation.Instance.PopupStack.Count == 0)
                    {
                        await PopupNavigation.Instance.PushAsync(new VersionInfoPopupView(VersionInfo), true);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Exceptions are swallowed, and every run ends with a 300 ms delay in finally.
        /// </summary>
        private async void FinAuthSwitch_Toggled(object sender, ToggledEventArgs e)
        {
            try
            {
                if (FinAuthSwitch.IsToggled != Glob.FinAuth)
                {
                    if (Glob.FinAuth)
                    {
                        // отмена входа по отпечатку
                        var answer = await DisplayAlert("Внимание", "Вы действительно хотите отменить доступ к сервисам приложения по отпечатку пальца?", "Да", "Нет");
                        if (answer)
                        {
                            await SecureStorage.SetAsync("FinAuth", "false");
                            // The stored password is cleared along with the flag, so disabling
                            // fingerprint login removes the saved credential.
                            await SecureStorage.SetAsync("Pass", "");
                            Glob.FinAuth = false;
                            SwitchToggle(false);
                        }
                        else
                        {
                            // Declining the prompt puts the switch back on, because fingerprint
                            // login stays enabled.
                            FinAuthSwitch.IsToggled = true;
                        }
                    }
                    else
                    {
                        // включение входа по отпечатку
                        var finAvailable = await Plugin.Fingerprint.CrossFingerprint.Current.IsAvailableAsync(false);
                        if (finAvailable)
                        {
                            // The flag is not changed here. The page is passed to PassPage, and
                            // the switch stays on while Glob.FinAuth is still false.
                            await Navigation.PushAsync(new PassPage(this, true), false);
                        }
                        else
                        {
                            await DisplayAlert("Ошибка", "Извините, но ваш телефон не поддерживает отпечаток пальца.", "ОК");
                            SwitchToggle(false);
                        }
                    }
                }
            }
            catch { }
            finally { await Task.Delay(300); }
        }
    }
}
