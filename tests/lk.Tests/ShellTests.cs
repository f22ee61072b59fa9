/*
 * Drives the app's shell end to end through a scripted phone. Each test sends text commands such
 * as tap, type, toggle, answer, back, push or shortcut, and asserts on the screen text returned.
 * It then checks side effects in the fixture's in-memory store, in SecureStorage and Preferences,
 * and in the static Glob state. Every test shares one fixture through the xUnit "App" collection,
 * so state carries over between tests: Dispose signs out after each one, and tests that change
 * fingerprint availability or store records put them back afterwards. Private helpers walk the
 * logical element tree to reach controls that the command language cannot address.
 */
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
    public class ShellTests : System.IDisposable
    {
        /// <summary>
        /// Shared fixture injected by xUnit; every test reads and changes the same phone, store and
        /// static state through it.
        /// </summary>
        private readonly AppFixture app;
        public ShellTests(AppFixture app) { this.app = app; }

        /// <summary>
        /// Sends one scripted command and returns the screen text reported after it, so assertions
        /// match substrings of that text.
        /// </summary>
        private string Do(string command) => app.Phone.Do(command);

        /// <summary>
        /// Flattens an element and all its logical descendants depth first, the element itself
        /// first; LogicalChildren exposes only direct children, so the recursion is what reaches
        /// nested grids, web views and buttons.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<Element> All(Element e) =>
            new[] { e }.Concat(((IElementController)e).LogicalChildren.SelectMany(All));

        /// <summary>
        /// xUnit calls this after every test, so each test starts signed out unless it signs in
        /// itself.
        /// </summary>
        public void Dispose() => app.SignOut();

        /// <summary>
        /// Returns the user's record from the store; tests edit it in place, so the change is what
        /// the fixture's server side sees next.
        /// </summary>
        private JObject User(string login) => app.Store.FindUser(login);

        /// <summary>Types the individual password 123456 on the PassPage shown; returns the screen after.</summary>
        private string EnterPin(string screen)
        {
            // Precondition: the screen passed in must already be the PassPage; the wait for the
            // prompt comes before typing the digits.
            Assert.Contains("(PassPage)", screen);
            app.Phone.WaitFor("Введите индивидуальный пароль");
            return Do("type pass 123456");
        }

        [Fact]
        public void SignInChecksTheFieldsThenGreetsByName()
        {
            app.SignOut();
            Do("tap Вход");
            Do("type UsernameEntry ivanov@quaderen.ru");
            // The hint about using the network login appears only once the password is typed, so
            // the assertion reads the screen returned by that step.
            Assert.Contains("сетевой логин, а не почта", Do("type PasswordEntry Passw0rd"));
            Do("type UsernameEntry ivanov");
            Assert.Contains("Неверный Логин/Пароль", Do("type PasswordEntry wrong"));
            var screen = app.SignIn("ivanov", "Passw0rd");
            Assert.Contains("Здравствуйте, Иванов Иван Иванович", screen);
            // A successful sign-in persists the login and a non-empty token in SecureStorage and
            // fills the tab number in Glob.
            Assert.Equal("ivanov", SecureStorage.GetAsync("AdLogin").Result);
            Assert.False(string.IsNullOrEmpty(SecureStorage.GetAsync("access_token").Result));
            Assert.Equal("00001", Glob.TabNumber);
        }

        [Fact]
        public void StartAuthSignsInAgainFromTheStoredLogin()
        {
            app.SignIn("petrova", "Secret12");
            // Clearing IsAut and the token while AdLogin stays stored lets StartAuth rebuild the
            // session from the stored login alone.
            Glob.IsAut = false;
            Glob.AccessToken = "";
            Assert.Contains("Вам нужно авторизоваться", Do("tap navBarGeer"));
            Helper.StartAuth();
            // StartAuth finishes in the background, so this polls up to 100 times at 100 ms (about
            // ten seconds) until TryAut clears and IsAut is set; on timeout the next assertion
            // fails.
            for (var i = 0; i < 100 && (Glob.TryAut || !Glob.IsAut); i++) Thread.Sleep(100);
            Assert.True(Glob.IsAut);
            Assert.Contains("Настройки", Do("tap navBarGeer"));
        }

        [Fact]
        public void SignOutReturnsToTheGuestScreen()
        {
            app.SignIn("ivanov", "Passw0rd");
            // Sign-in registers a push device under the login, and sign-out must remove it again.
            Assert.Contains(app.Store.List("pushDevices"), d => (string)d["login"] == "ivanov");
            Do("tap userImage");
            var screen = Do("tap Выход");
            Assert.Contains("Вход", app.Phone.WaitFor("Вход"));
            // The clear cookies line may be reported with the tap or with a later screen, so both
            // texts are joined before checking.
            Assert.Contains("> clear cookies", screen + app.Phone.Screen());
            Assert.False(Glob.IsAut);
            Assert.Null(SecureStorage.GetAsync("AdLogin").Result);
            Assert.DoesNotContain(app.Store.List("pushDevices"), d => (string)d["login"] == "ivanov");
            Assert.Contains("Вам нужно авторизоваться", Do("tap navBarGeer"));
        }

        [Fact]
        public void IndividualPasswordIsCreatedThenChecked()
        {
            app.SignIn("sidorov", "Qwerty34");
            // Removing indPass forces the create-password path; fingerprint availability is
            // static, so the finally block puts back NoSensor, the state the other tests expect.
            User("sidorov").Remove("indPass");
            CrossFingerprint.Availability = FingerprintAvailability.Available;
            try
            {
                Do("tap navBarGeer");
                Do("answer Нет");
                // With no stored individual password, the first toggle asks for a new one on the
                // passtext field; saving it leaves the switch off.
                Assert.Contains("Ваш пароль сохранен", Do("toggle FinAuthSwitch") + Do("type passtext 654321"));
                Assert.False(string.IsNullOrEmpty((string)User("sidorov")["indPass"]));
                Assert.Contains("FinAuthSwitch: off", app.Phone.Screen());
                // The second toggle now asks for the existing password, rejects a wrong one and
                // turns the switch on only after the right one.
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
            app.SignIn("petrova", "Secret12");
            Do("tap navBarGeer");
            // With the default NoSensor state, toggling is refused and FinAuth stays false.
            Assert.Contains("не поддерживает отпечаток", Do("toggle FinAuthSwitch"));
            Assert.False(Glob.FinAuth);
            app.Home();
            Assert.Contains("FinAuthSwitch: off", Do("tap navBarGeer"));
            // Availability changes only after settings were reopened, so the dialog answered next
            // belongs to the sensor now being available.
            CrossFingerprint.Availability = FingerprintAvailability.Available;
            try
            {
                Do("answer Да");
                Do("toggle FinAuthSwitch");
                // Whether the user's record already has an individual password depends on earlier
                // tests, so either the create field or the enter field may appear.
                if (app.Phone.Screen().Contains("passtext"))
                    Do("type passtext 123456");
                else
                    Do("type pass 123456");
                Assert.Contains("FinAuthSwitch: on", app.Phone.WaitFor("FinAuthSwitch: on"));
                // The switch state is persisted as the strings "true" and "false".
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
            app.SignIn("sidorov", "Qwerty34");
            // Writes the individual password in the stored form: the GetHash result with '+'
            // replaced by spaces and trailing whitespace trimmed.
            User("sidorov")["indPass"] = CryptoHelper.GetHash("246810").Replace("+", " ").TrimEnd();
            Do("tap navBarGeer");
            Do("tap Сменить пароль");
            Do("type Oldpass wrong");
            Do("type Newpass Newpass56");
            Do("type Indpass 246810");
            // The wrong current password is rejected before anything changes in the store.
            Assert.Contains("Неверный текущий пароль", Do("tap ОК"));
            Do("type Oldpass Qwerty34");
            Assert.Contains("Пароль успешно изменен", Do("tap ОК"));
            // The store keeps the new password as given, so signing in with it must work.
            Assert.Equal("Newpass56", (string)User("sidorov")["password"]);
            Assert.Contains("Здравствуйте", app.SignIn("sidorov", "Newpass56"));
            // Puts back the original password that other tests sign in with.
            User("sidorov")["password"] = "Qwerty34";
        }

        [Fact]
        public void MainScreenBottomBarAsksAGuestToSignIn()
        {
            app.SignOut();
            Assert.Contains("Вход", app.Home());
            // All four bottom-bar icons are blocked for a guest with the same sign-in message.
            foreach (var icon in new[] { "navBarMessage", "navBarAssistant", "navBarGeer", "navBarContactBook" })
                Assert.Contains("Вам нужно авторизоваться в Личном кабинете", Do("tap " + icon));
            app.SignIn("ivanov", "Passw0rd");
            foreach (var icon in new[] { "navBarMessage", "navBarAssistant", "navBarContactBook" })
            {
                // Only the first line of the screen is checked; after sign-in each icon must lead
                // away from the main page, and Home returns before the next tap.
                Assert.DoesNotContain("(NewMainPage)", Do("tap " + icon).Split('\n')[0]);
                app.Home();
            }
            Assert.Contains("Настройки", Do("tap navBarGeer"));
        }

        [Fact]
        public void CardsOpenTheirPagesAndThePersonalScreen()
        {
            app.SignOut();
            // Cards are blocked for a guest in the same way as the bottom bar.
            Assert.Contains("Вам нужно авторизоваться в Личном кабинете", Do("tap Командировки"));
            app.SignIn("ivanov", "Passw0rd");
            Assert.Contains("Новости", Do("tap Новости"));
            app.Home();
            var screen = Do("tap Персонал");
            Assert.Contains("(PersonalPage)", screen);
            Assert.Contains("Просмотр справок", screen);
            Assert.Contains("(SeeDocPage)", Do("tap Просмотр справок"));
            app.Home();
            // The taxi card opens an external store link, which the phone reports as an "> open"
            // line.
            Assert.Contains("> open https://apps.apple.com/ru/app/quaderen-taxi", Do("tap Заказ такси"));
        }

        /// <summary>Drags the card titled from onto the card titled to, in the cards settings.</summary>
        private string Drag(string from, string to)
        {
            // Runs on the UI thread through Invoke; the 0 returned only satisfies the delegate's
            // return type.
            app.Phone.Main.Invoke(() =>
            {
                // Card rows are grids bound to a MainViewModel with exactly two gesture
                // recognizers: index 0 is the drag recognizer and index 1 the drop recognizer.
                var rows = All(((NavigationPage)Application.Current.MainPage).CurrentPage).OfType<Grid>().Where(g => g.GestureRecognizers.Count == 2 && g.BindingContext is MainViewModel).ToList();
                var drag = (DragGestureRecognizer)rows.First(g => ((MainViewModel)g.BindingContext).Title == from).GestureRecognizers[0];
                var drop = (DropGestureRecognizer)rows.First(g => ((MainViewModel)g.BindingContext).Title == to).GestureRecognizers[1];
                // Executing the drag-starting command and then the drop command plays the gesture
                // without touch events; First throws if either title is not on screen.
                drag.DragStartingCommand.Execute(drag.DragStartingCommandParameter);
                drop.DropCommand.Execute(drop.DropCommandParameter);
                return 0;
            });
            return app.Phone.Screen();
        }

        /// <summary>
        /// Reads a card list stored as JSON in Preferences, using "[]" when the key is absent, and
        /// returns the titles in stored order.
        /// </summary>
        private static string[] Titles(string key) =>
            JsonConvert.DeserializeObject<MainViewModel[]>(Preferences.Get(key, "[]")).Select(c => c.Title).ToArray();

        [Fact]
        public void CardsAreMovedAndSwappedInSettings()
        {
            app.SignIn("ivanov", "Passw0rd");
            Glob.LoadCards(true);
            Do("tap navBarGeer");
            Do("tap Настроить главный экран");
            // The first exclude tap removes the Персонал card, moving it from the active list to
            // the non-active list.
            Do("tap icon_exclude");
            Assert.DoesNotContain("Персонал", Titles("ActiveMainCards"));
            Assert.Contains("Персонал", Titles("NonActiveMainCards"));
            // Dropping Новости onto Командировки reorders the active list, giving the three titles
            // expected next in that order.
            Drag("Новости", "Командировки");
            Assert.Equal(new[] { "Новости", "Электронный работодатель", "Командировки" }, Titles("ActiveMainCards").Take(3));
            var home = app.Home();
            Assert.DoesNotContain("Персонал", home);
            Assert.True(home.IndexOf("Новости") < home.IndexOf("Командировки"));
            Do("tap navBarGeer");
            Do("tap Настроить главный экран");
            // The titles are read once before the loop, so this taps exclude once for every active
            // card but one, leaving a single card.
            foreach (var title in Titles("ActiveMainCards").Skip(1))
                Do("tap icon_exclude");
            Assert.Single(Titles("ActiveMainCards"));
            // Adding a card back from the non-active list raises the active count from one to two.
            Do("tap icon_add");
            Assert.Equal(2, Titles("ActiveMainCards").Length);
        }

        [Fact]
        public void CardsAreResetFromSettings()
        {
            app.SignIn("ivanov", "Passw0rd");
            // Writes a one-card active list straight into Preferences; going back from settings
            // must show a main screen built from it.
            Preferences.Set("ActiveMainCards", JsonConvert.SerializeObject(new[] { new MainViewModel { Id = 4, Title = "Новости", OpnPage = typeof(Pages.NewsPage) } }));
            Do("tap navBarGeer");
            Assert.DoesNotContain("Персонал", Do("back"));
            Do("tap navBarGeer");
            // The reset restores the default cards, so Персонал and Обратная связь are back on the
            // main screen.
            Assert.Contains("Сброс настроек карточек был выполнен", Do("tap Сброс настроек карточек"));
            Assert.Contains("Персонал", app.Home());
            Assert.Contains("Обратная связь", app.Phone.Screen());
        }

        [Fact]
        public void PersonalCabinetShowsThePersonAndItsActions()
        {
            app.SignIn("petrova", "Secret12");
            // Waits up to 1000 for the signed-in header to show the person's name before opening
            // the cabinet.
            var screen = app.Phone.WaitFor("Петрова Анна Сергеевна", 1000);
            screen = Do("tap userImage");
            screen = app.Phone.WaitFor("Менеджер по продажам");
            Assert.Contains("Петрова Анна Сергеевна", screen);
            Assert.Contains("Иванов Иван Иванович", screen);
            // Tapping the number copies it and tapping the phone dials it; the phone reports each
            // action as a "> copy" or "> dial" line.
            Assert.Contains("> copy 770000000002", Do("tap 770000000002"));
            Assert.Contains("> dial +79990000002", Do("tap +79990000002"));
            Assert.Contains("QRCodePopupView", Do("tap Мой QR-код"));
            // The QR popup stores its payload in Preferences under BarcodeValue as a MECARD
            // string, checked here by its prefix.
            Assert.StartsWith("MECARD:N:Petrova Anna Sergeevna;ORG:;TEL:+79990000002;", Preferences.Get("BarcodeValue", ""));
            Do("back");
            Assert.Contains("(VacationLimits)", Do("tap Лимиты отпусков"));
        }

        [Fact]
        public void NewsAreShownNewestFirstAndFeedbackReachesTheServer()
        {
            app.SignIn("ivanov", "Passw0rd");
            var screen = Do("tap Новости");
            // Index order on the screen shows the newer item listed above the older one.
            Assert.True(screen.IndexOf("Итоги года") < screen.IndexOf("Открыт новый склад"));
            Assert.Contains("> browser https://company.example/news/2", Do("tap Итоги года"));
            app.Home();
            Do("tap Обратная связь");
            // The text includes & and #, so the assertion on the store shows these characters
            // reach the server intact.
            Do("type Textbox Не открывается A&B #1");
            Assert.Contains("Заявка отправлена", Do("tap Отправить"));
            Assert.Contains(app.Store.List("feedback"), f => ((string)f["text"]).Contains("Не открывается A&B #1") && (string)f["login"] == "ivanov");
        }

        [Fact]
        public void VersionHistoryIsShownInSettings()
        {
            app.SignIn("ivanov", "Passw0rd");
            Do("tap navBarGeer");
            var screen = Do("tap Версия 1.0.0");
            Assert.Contains("VersionInfoPopupView", screen);
            // Version history lists newer versions above older ones.
            Assert.True(screen.IndexOf("Версия 1.0.0 от") < screen.IndexOf("Версия 0.9.0 от"));
            Assert.Contains("Настройка карточек главного экрана", screen);
        }

        [Fact]
        public void PushOpensItsPageForASignedInUser()
        {
            app.SignIn("ivanov", "Passw0rd");
            // Waits for the news feed before sending the push, which names the page type to open;
            // afterwards Glob.anotherPage must be cleared.
            Assert.Contains("(NewsPage)", app.Phone.WaitFor("Итоги года", 2000) + Do("push lk.Pages.NewsPage"));
            Assert.Equal("", Glob.anotherPage);
        }

        [Fact]
        public void ShortcutsOpenTheirPagesOrTheSignIn()
        {
            app.SignOut();
            // For a guest, this shortcut leads to sign-in, while the loyalty shortcut opens its
            // page directly.
            Assert.Contains("(AutPage)", Do("shortcut reference_page"));
            Assert.Contains("(NewLoyaltyPage)", app.Home() + Do("shortcut loyalty_page"));
            app.SignIn("ivanov", "Passw0rd");
            Assert.Contains("(ContactPage)", Do("shortcut adress_page"));
            // Store records are edited under Store.Lock here.
            lock (app.Store.Lock) User("ivanov")["indPass"] = CryptoHelper.GetHash("123456").Replace("+", " ").TrimEnd();
            app.Home();
            // This shortcut goes through the individual password before opening its page.
            Assert.Contains("(RaschPage)", EnterPin(Do("shortcut rasch_page")));
        }

        [Fact]
        public void AnOutdatedVersionOffersTheUpdateAtStart()
        {
            // Adds a newer version under the store lock and restarts the app, which must offer the
            // update and open the download page; the finally block removes it from its parent
            // array.
            var versions = app.Store.List("versions");
            var newer = new JObject { ["version"] = "1.1.0", ["date"] = "12.12.2026", ["notes"] = "Исправления" };
            lock (app.Store.Lock) versions.Add(newer);
            try
            {
                var screen = app.Phone.Start() + app.Phone.WaitFor("https://company.example/career/mobile-app/");
                Assert.Contains("Последняя версия - 1.1.0", screen);
                Assert.Contains("> open https://company.example/career/mobile-app/", screen);
            }
            finally { lock (app.Store.Lock) newer.Remove(); }
        }

        [Fact]
        public void DocumentsAndWebPages()
        {
            app.SignIn("ivanov", "Passw0rd");
            Do("tap Персонал");
            Do("tap Просмотр справок");
            // Without an individual password, the first tap asks for one to be created; after
            // saving, the page offers entry, and EnterPin then opens the page.
            lock (app.Store.Lock) User("ivanov").Remove("indPass");
            Assert.Contains("Придумайте индивидуальный пароль", Do("tap Расчетки"));
            Do("answer Нет");
            Assert.Contains("Ввести индивидуальный пароль", Do("type passtext 123456"));
            Assert.Contains("(RaschPage)", EnterPin(Do("tap Ввести индивидуальный пароль")));
            Do("back");
            Assert.Contains("(NdflPage)", Do("tap Справка 2 НДФЛ за год"));
            app.Home();
            // Pushes a WebPage holding a tel: link directly, as a modal page.
            app.Phone.Main.Invoke(() => Application.Current.MainPage.Navigation.PushModalAsync(new Pages.WebPage("<a href=\"tel:+78005550123\">Позвонить</a>")));
            var dial = app.Phone.Main.Invoke(() =>
            {
                var web = All(Application.Current.MainPage.Navigation.ModalStack.Last()).OfType<WebView>().First();
                // Raises Navigating for the tel: URL; the page must cancel the navigation and hand
                // the number to the dialer.
                var args = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, web.Source, "tel:+78005550123");
                web.SendNavigating(args);
                return args.Cancel;
            });
            Assert.True(dial);
            Assert.Contains("> dial +78005550123", app.Phone.Screen());
            // Clicking the first button in the modal page returns to the main page.
            app.Phone.Main.Invoke(() => { All(Application.Current.MainPage.Navigation.ModalStack.Last()).OfType<Button>().First().SendClicked(); return 0; });
            Assert.Contains("(NewMainPage)", app.Phone.Screen());
        }

        [Fact]
        public void FaqSearchFindsQuestionsAndAnswers()
        {
            app.Home();
            Do("tap Обратная связь");
            Do("tap Вопросы и ответы");
            // The upper-case fragment still finds the question, so the search ignores case; the
            // fragment is absent from that question's title, so the match comes from the rest of
            // the entry.
            var screen = Do("type searchbar ОТПЕЧАТК");
            Assert.Contains("Зачем нужен индивидуальный пароль?", screen);
            Assert.DoesNotContain("Как заказать справку?", screen);
            Assert.Contains("Как заказать справку?", Do("type searchbar справк"));
        }
    }
}
