/*
 * Backs the personal account page. The constructor fills a placeholder Person, wires the commands,
 * subscribes to the QR popup messages and starts Load, which fetches the person record,
 * Base64-decodes and AES-decrypts it, and swaps it in. Views bind to person and IsBusy, and both
 * raise PropertyChanged only when the value really changes. The shared active flag makes logout,
 * copy and dial ignore a tap that comes while one of them is still running. Logout clears stored
 * credentials and global auth state, broadcasts UserLoggedOut and pops the page.
 */
using lk.Models;
using System;
using Xamarin.Forms;
using System.Threading.Tasks;
using lk.Core;
using System.ComponentModel;
using lk.Pages.ChiefCabs;
using System.Windows.Input;
using Rg.Plugins.Popup.Services;
using lk.View.Popup;
using Xamarin.Essentials;
using System.Collections.Generic;
using lk.DependencyServices;
using System.Linq;
using Newtonsoft.Json;
using Application = Xamarin.Forms.Application;
using System.Security.Cryptography;




namespace lk.Pages
{
    public class PersCPageViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Set by Load and by the QR popup open/close messages, so the page shows one busy state
        /// for both.
        /// </summary>
        bool isBusy;

        public ICommand GetPersonalQRCommand { get; set; }

        Person _person { get; set; }
        public Person person
        {
            get { return _person; }
            set
            {
                if (_person != value)
                {
                    _person = value;
                    OnPropertyChanged("person");
                }
            }
        }


        public string BarcodeValue { get; set; }

        public Command OpenVacationPage { get; }
        public Command Logout { get; }
        public Command ClipBoardSave { get; }
        public Command PhoneDial { get; }
        /// <summary>
        /// Shared by LogoutCommand, ClipBoardSaveCommand and OnPhoneDial. Each sets it to false
        /// before its work and back to true afterwards, so a second tap in that window is dropped
        /// rather than queued.
        /// </summary>
        private bool active = true;
		
        public PersCPageViewModel()
        {
            try
            {                
                OpenVacationPage = new Command(OpenVacationCommand);
                Logout = new Command(LogoutCommand);
                ClipBoardSave = new Command<string>(ClipBoardSaveCommand);
                PhoneDial = new Command<string>(OnPhoneDial);

                // These placeholder labels stay on screen until Load replaces person, or for good
                // if Load fails.
                person = new Models.Person
                {
                    Link = "avatar.jpg",
                    FIO = "ФИО",
                    PostName = "Должность",
                    DivName = "Место работы",
                    DivId = "Код подразделения",
                    Phone = "Телефон",
                    FioBoss = "Руководитель",
                    INN = "ИНН",
                    SNILS = "Снилс",
                    PerNR = "Табельный номер",
                    Bdate = "Bdate",
                    EMail = "EMail"
                };

                active = true;

                // The lambda reads person when the command runs, not when it is built, so the QR
                // code uses the loaded data once Load has finished.
                GetPersonalQRCommand = new Command(async () => await GeneratePersonalQR(person.FIO, person.Phone, person.EMail));


                MessagingCenter.Subscribe<App>(this, "OnQRCodePopupOpened", (sender) =>
                {
                    IsBusy = true;
                });

                MessagingCenter.Subscribe<App>(this, "OnQRCodePopupClosed", (sender) =>
                {
                    IsBusy = false;
                });

                // Load is not awaited: the constructor returns while the request is still in
                // flight, and IsBusy shows the wait.
                Load();
            }
            catch (Exception)
            {
            }

        }

        // Для генерации qr-кода сотрудника и запуска popup с этим кодом
        async Task GeneratePersonalQR(string username, string phone, string email)
        {
            try
            {
                TranslitHelper translitHelper = new TranslitHelper();
                // With phone "123" and email "a@b", this gives "MECARD:N:" plus the transliterated
                // name, then ";ORG:;TEL:123;EMAIL:a@b;ADR:;;".
                BarcodeValue = "MECARD:N:" + translitHelper.Translit(username) + ";ORG:;TEL:" + phone + ";EMAIL:" + email + ";ADR:;;";
                Preferences.Set("BarcodeValue", BarcodeValue);

                // The flag is set before the await, so a second tap during the push cannot open a
                // second popup.
                if (!Glob.IsQROpened)
                {
                    Glob.IsQROpened = true;
                    // Переход к popup
                    await PopupNavigation.Instance.PushAsync(new QRCodePopupView(BarcodeValue), true);
                }
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Ошибка", "Не удалось получить данные, попробуйте позднее.", "ОK");
            }
        }

        async Task Load()
        {
            try
            {
                IsBusy = true;
                Helper.AnalyticsAdd("Просмотр личного кабинета");

                // A null response is taken as no connection and gets its own alert.
                string response = await HttpHelper.Get(Glob.APP_PATH + "/api/Personal/GetPersonInfo", 15);

                if (response != null)
                {
                    // The body is a JSON string whose value is the Base64 ciphertext. It must be
                    // unwrapped before it is decoded.
                    var data = JsonConvert.DeserializeObject<string>(response);
                    var decodedCipherText = Convert.FromBase64String(data);

                    // The hashed key and the decoded salt from CryptoHelper are what DecryptAes
                    // needs to turn the bytes back into Person JSON.
                    var keyHash = CryptoHelper.GetHash("<ENCRYPTION_KEY>");
                    var salt = Convert.FromBase64String(CryptoHelper.sao);

                    var json = CryptoHelper.DecryptAes(decodedCipherText, keyHash, salt);
                    var loadedPerson = JsonConvert.DeserializeObject<Person>(json);

                    if (loadedPerson != null)
                    {
                        // The global name is stored before person is replaced, so other code can
                        // read it without this view model.
                        Glob.FIO = loadedPerson.FIO;
                        person = loadedPerson;

                        // An empty link falls back to the same bundled avatar the placeholder
                        // uses.
                        if (String.IsNullOrEmpty(loadedPerson.Link))
                        {
                            person.Link = "avatar.jpg";
                        }
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert("Ошибка", "Не удалось получить данные попробуйте позднее.", "ОK");
                    }
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("Ошибка", "Не удалось получить данные, проверьте интернет-соединение.", "ОK");
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Runs after any swallowed exception too, so the busy indicator cannot stay on.
                IsBusy = false;
            }
        }
        #region PropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion


        public bool IsBusy
        {
            get { return isBusy; }
            set
            {
                if (isBusy != value)
                {
                    isBusy = value;
                    OnPropertyChanged(nameof(IsBusy));
                }
            }
        }
        protected void OnPropertyChanged(string propName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }

        private async void LogoutCommand()
        {
            if (active)
            {
                try
                {
                    // Cleared before the confirm dialog, so a double tap cannot open two dialogs.
                    active = false;
                    var userResponse = await App.Current.MainPage.DisplayAlert("", "Вы уверены, что хотите выйти?", "Да", "Отмена");

                    if (userResponse)
                    {
                        // This request is sent before the stored token and Glob.AccessToken are
                        // cleared below.
                        await HttpHelper.Get(Glob.APP_PATH + "/api/Personal/RemoveIndividualId", 0);

                        // A SecureStorage failure is caught here on its own, so the Preferences
                        // cleanup still runs.
                        try
                        {
                            SecureStorage.RemoveAll();
                        }
                        catch
                        {
                            // не отработал SecureStorage
                        }

                        Preferences.Remove("userName");
                        Preferences.Remove("expire_date");
                        Preferences.Remove("access_token");
                        Preferences.Remove("AdLogin");
                        Preferences.Remove("AdPass");
                        Preferences.Remove("Login", "");
                        Preferences.Remove("Password", "");
                        Glob.AccessToken = string.Empty;
                        Glob.FinAuth = Glob.SecPass = Glob.IsAut = false;

                        // Cards are reloaded only after the auth flags are reset, so they load in
                        // the logged-out state.
                        await Glob.LoadCards(true);
                        DependencyService.Get<IClearCookiesInterface>().ClearAllCookies();
                        NotifyLoggedOut();
                        // Pops the personal page once all local state is cleared and listeners
                        // have been notified.
                        await Application.Current.MainPage.Navigation.PopAsync();
                    }
                }
                catch
                {
                }
                finally
                {
                    // Restored even when the user cancels or a step throws.
                    active = true;
                }
            }
        }

        async void OpenVacationCommand()
        {
            try
            {
                // Получаем текущую страницу
                var currentPage = ((NavigationPage)Application.Current.MainPage).Navigation.NavigationStack[((NavigationPage)Application.Current.MainPage).Navigation.NavigationStack.Count - 1];

                // Keeps a second VacationLimits page from being stacked on top of an open one.
                if (currentPage.GetType() != typeof(VacationLimits))
                {
                    await Application.Current.MainPage.Navigation.PushAsync(new VacationLimits(null, null));
                }
            }
            catch (Exception)
            {
            }
        }

        async void ClipBoardSaveCommand(string Text)
        {
            if (active)
            {
                active = false;
                // The confirmation alert follows the copy, and active is only reset once the user
                // dismisses it.
                await Clipboard.SetTextAsync(Text);
                await Application.Current.MainPage.DisplayAlert("", "Скопировано в буфер обмена", "ОK");
                active = true;
            }
        }

        void OnPhoneDial(string Text)
        {
            if (active)
            {
                try
                {
                    active = false;
                    // Hands the number to the platform dialer. Any failure is swallowed and active
                    // is reset in finally.
                    PhoneDialer.Open(Text);
                }
                catch (Exception)
                {
                }
                finally
                {
                    active = true;
                }
            }
        }

        void NotifyLoggedOut()
        {
            try
            {
                // The sender type is Application, so subscribers must subscribe with Application
                // to receive this message.
                MessagingCenter.Send<Application>(Application.Current, "UserLoggedOut");
            }
            catch { }

        }


    }
}
