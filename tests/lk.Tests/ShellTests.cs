using System.Linq;
using System.Threading;
using lk.Core;
using lk.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace lk.Tests
{
    /// <summary>Sign-in, the main screen, settings and the personal cabinet, played on the phone.</summary>
    [Collection("App")]
    public class ShellTests
    {
        private readonly AppFixture app;
        public ShellTests(AppFixture app) { this.app = app; }

        private string Do(string command) => app.Phone.Do(command);

        /// <summary>Back to the main screen, popups closed.</summary>
        private string Home()
        {
            app.Phone.Main.Invoke(() =>
            {
                while (PopupNavigation.Instance.PopupStack.Count > 0) PopupNavigation.Instance.PopAsync(false);
                Application.Current.MainPage.Navigation.PopToRootAsync(false);
                return 0;
            });
            return app.Phone.Screen();
        }

        /// <summary>Clicks a button that has no text of its own (the pages lay them over a label).</summary>
        private string Click(string name)
        {
            app.Phone.Main.Invoke(() =>
            {
                var page = ((NavigationPage)Application.Current.MainPage).CurrentPage;
                page.FindByName<Button>(name).SendClicked();
                return 0;
            });
            return app.Phone.Screen();
        }

        private void SignOut()
        {
            Home();
            if (!Glob.IsAut) return;
            Do("tap userImage");
            Do("tap Выход");
            Assert.Contains("Вход", app.Phone.WaitFor("Вход"));
        }

        private string SignIn(string login, string password)
        {
            SignOut();
            Do("tap Вход");
            Do("type UsernameEntry " + login);
            Do("type PasswordEntry " + password);
            return app.Phone.WaitFor("Здравствуйте");
        }

        private JObject User(string login) => app.Store.FindUser(login);

        [Fact]
        public void SignInChecksTheFieldsThenGreetsByName()
        {
            SignOut();
            Do("tap Вход");
            Do("type UsernameEntry ivanov@quaderen.ru");
            Assert.Contains("сетевой логин, а не почта", Do("type PasswordEntry Passw0rd"));
            Do("type UsernameEntry ivanov");
            Assert.Contains("Неверный Логин/Пароль", Do("type PasswordEntry wrong"));
            var screen = SignIn("ivanov", "Passw0rd");
            Assert.Contains("Здравствуйте, Иванов Иван Иванович", screen);
            Assert.Equal("ivanov", SecureStorage.GetAsync("AdLogin").Result);
            Assert.False(string.IsNullOrEmpty(SecureStorage.GetAsync("access_token").Result));
        }

        [Fact]
        public void StartAuthSignsInAgainFromTheStoredLogin()
        {
            SignIn("petrova", "Secret12");
            Glob.IsAut = false;
            Glob.AccessToken = "";
            Assert.Contains("Вам нужно авторизоваться", Do("tap navBarGeer"));
            Helper.StartAuth();
            for (var i = 0; i < 100 && (Glob.TryAut || !Glob.IsAut); i++) Thread.Sleep(100);
            Assert.True(Glob.IsAut);
            Assert.Contains("Настройки", Do("tap navBarGeer"));
        }

        [Fact]
        public void SignOutReturnsToTheGuestScreen()
        {
            SignIn("ivanov", "Passw0rd");
            Assert.Contains(app.Store.List("pushDevices"), d => (string)d["login"] == "ivanov");
            Do("tap userImage");
            var screen = Do("tap Выход");
            Assert.Contains("Вход", app.Phone.WaitFor("Вход"));
            Assert.Contains("> clear cookies", screen + app.Phone.Screen());
            Assert.False(Glob.IsAut);
            Assert.Null(SecureStorage.GetAsync("AdLogin").Result);
            Assert.DoesNotContain(app.Store.List("pushDevices"), d => (string)d["login"] == "ivanov");
            Assert.Contains("Вам нужно авторизоваться", Do("tap navBarGeer"));
        }

        [Fact]
        public void IndividualPasswordIsCreatedThenChecked()
        {
            SignIn("sidorov", "Qwerty34");
            User("sidorov").Remove("indPass");
            CrossFingerprint.Availability = FingerprintAvailability.Available;
            try
            {
                Do("tap navBarGeer");
                Do("answer Нет");
                Assert.Contains("Ваш пароль сохранен", Do("toggle FinAuthSwitch") + Do("type passtext 654321"));
                Assert.False(string.IsNullOrEmpty((string)User("sidorov")["indPass"]));
                Assert.Contains("FinAuthSwitch: off", app.Phone.Screen());
                Assert.Contains("Введите индивидуальный пароль", Do("toggle FinAuthSwitch"));
                Assert.Contains("Неверный пароль", Do("type pass 111111"));
                var screen = Do("type pass 654321");
                Assert.Contains("FinAuthSwitch: on", screen);
                Assert.True(Glob.FinAuth);
            }
            finally { CrossFingerprint.Availability = FingerprintAvailability.NoSensor; }
        }

        [Fact]
        public void FingerprintSwitchWithoutAndWithASensor()
        {
            SignIn("petrova", "Secret12");
            Do("tap navBarGeer");
            Assert.Contains("не поддерживает отпечаток", Do("toggle FinAuthSwitch"));
            Assert.Contains("FinAuthSwitch: off", app.Phone.Screen());
            CrossFingerprint.Availability = FingerprintAvailability.Available;
            try
            {
                Do("answer Да");
                Do("toggle FinAuthSwitch");
                if (app.Phone.Screen().Contains("passtext"))
                    Do("type passtext 123456");
                else
                    Do("type pass 123456");
                Assert.Contains("FinAuthSwitch: on", app.Phone.WaitFor("FinAuthSwitch: on"));
                Assert.Equal("true", SecureStorage.GetAsync("FinAuth").Result);
                Assert.Contains("отменить доступ", Do("toggle FinAuthSwitch"));
                Assert.Contains("FinAuthSwitch: off", app.Phone.Screen());
                Assert.Equal("false", SecureStorage.GetAsync("FinAuth").Result);
            }
            finally { CrossFingerprint.Availability = FingerprintAvailability.NoSensor; }
        }

        [Fact]
        public void NetworkPasswordIsChanged()
        {
            SignIn("sidorov", "Qwerty34");
            User("sidorov")["indPass"] = CryptoHelper.GetHash("246810").Replace("+", " ").TrimEnd();
            Do("tap navBarGeer");
            Click("ChangePassButton");
            Do("type Oldpass wrong");
            Do("type Newpass Newpass56");
            Do("type Indpass 246810");
            Assert.Contains("Неверный текущий пароль", Do("tap ОК"));
            Do("type Oldpass Qwerty34");
            Assert.Contains("Пароль успешно изменен", Do("tap ОК"));
            Assert.Equal("Newpass56", (string)User("sidorov")["password"]);
            Assert.Contains("Здравствуйте", SignIn("sidorov", "Newpass56"));
            User("sidorov")["password"] = "Qwerty34";
        }

        [Fact]
        public void MainScreenBottomBarAsksAGuestToSignIn()
        {
            SignOut();
            Assert.Contains("Вход", Home());
            foreach (var icon in new[] { "navBarMessage", "navBarAssistant", "navBarGeer", "navBarContactBook" })
                Assert.Contains("Вам нужно авторизоваться в Личном кабинете", Do("tap " + icon));
            SignIn("ivanov", "Passw0rd");
            Assert.Contains("Настройки", Do("tap navBarGeer"));
        }

        [Fact]
        public void CardsOpenTheirPagesAndThePersonalScreen()
        {
            SignIn("ivanov", "Passw0rd");
            Assert.Contains("Новости", Do("tap Новости"));
            Home();
            var screen = Do("tap Персонал");
            Assert.Contains("(PersonalPage)", screen);
            Assert.Contains("Просмотр справок", screen);
            Assert.Contains("(SeeDocPage)", Do("tap Просмотр справок"));
            Home();
            Assert.Contains("> launch", Do("tap Заказ такси"));
        }

        [Fact]
        public void CardsAreMovedAndSwappedInSettings()
        {
            SignIn("ivanov", "Passw0rd");
            Glob.LoadCards(true);
            Do("tap navBarGeer");
            Do("tap Настроить главный экран");
            Do("tap icon_exclude");
            var active = JsonConvert.DeserializeObject<MainViewModel[]>(Preferences.Get("ActiveMainCards", "[]"));
            var hidden = JsonConvert.DeserializeObject<MainViewModel[]>(Preferences.Get("NonActiveMainCards", "[]"));
            Assert.DoesNotContain(active, c => c.Title == "Персонал");
            Assert.Contains(hidden, c => c.Title == "Персонал");
            Assert.DoesNotContain("Персонал", Home().Split("Здравствуйте")[1]);
            Glob.LoadCards(true);
            Assert.Contains("Персонал", Home());
        }

        [Fact]
        public void PersonalCabinetShowsThePersonAndItsActions()
        {
            SignIn("petrova", "Secret12");
            var screen = app.Phone.WaitFor("Петрова Анна Сергеевна", 1000);
            screen = Do("tap userImage");
            screen = app.Phone.WaitFor("Менеджер по продажам");
            Assert.Contains("Петрова Анна Сергеевна", screen);
            Assert.Contains("Иванов Иван Иванович", screen);
            Assert.Contains("> copy 770000000002", Do("tap 770000000002"));
            Assert.Contains("> dial +79990000002", Do("tap +79990000002"));
            Assert.Contains("MECARD:N:", Do("tap Мой QR-код") + Clipboard.Text + Preferences.Get("BarcodeValue", ""));
        }

        [Fact]
        public void NewsAreShownNewestFirstAndFeedbackReachesTheServer()
        {
            SignIn("ivanov", "Passw0rd");
            var screen = Do("tap Новости");
            Assert.True(screen.IndexOf("Итоги года") < screen.IndexOf("Открыт новый склад"));
            Assert.Contains("> browser https://company.example/news/2", Do("tap Итоги года"));
            Home();
            Do("tap Обратная связь");
            Do("type Textbox Не открывается A&B #1");
            Assert.Contains("Заявка отправлена", Do("tap Отправить"));
            Assert.Contains(app.Store.List("feedback"), f => ((string)f["text"]).Contains("Не открывается A&B #1") && (string)f["login"] == "ivanov");
        }

        [Fact]
        public void VersionHistoryIsShownInSettings()
        {
            SignIn("ivanov", "Passw0rd");
            Do("tap navBarGeer");
            var screen = Click("VerButton");
            Assert.Contains("VersionInfoPopupView", screen);
        }
    }
}
