/*
 * Plays the quality hub, vacancies, contact book, address book and taxi order on the simulated
 * phone and checks the screens and the records the test server stores. Most tests sign in first
 * because these pages refuse guests; the vacancies listing is opened without signing in. Submitted
 * forms are checked through the newest entry of a store list, and the vacancy failure test swaps
 * the server address and restores it in a finally block.
 */
using System.IO;
using System.Linq;
using lk.Core;
using Newtonsoft.Json.Linq;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;

namespace lk.Tests
{
    /// <summary>Quality, vacancies, contacts, the address book and the taxi order, played on the phone.</summary>
    [Collection("App")]
    public class QualityTests
    {
        private readonly AppFixture app;
        public QualityTests(AppFixture app) { this.app = app; }

        private string Do(string command) => app.Phone.Do(command);

        /// <summary>
        /// The newest record of a store list is its last entry, the one the flow just submitted.
        /// </summary>
        private JObject Last(string list) => (JObject)app.Store.List(list).Last();

        [Fact]
        public void QualityHubRefusesAGuestAndShowsItsThreeCards()
        {
            // Signed out, the hub refuses entry; signing in afterwards opens its cards.
            app.SignOut();
            Assert.Contains("Вам нужно авторизоваться", Do("tap Качество"));
            app.SignIn("ivanov", "Passw0rd");
            var hub = Do("tap Качество");
            Assert.Contains("Новости", hub);
            Assert.Contains("Горячая линия", hub);
            Assert.Contains("Полезная документация", hub);
        }

        [Fact]
        public void QualityNewsComeNewestFirstAndATapOpensTheLink()
        {
            app.SignIn("ivanov", "Passw0rd");
            Do("tap Качество");
            Do("tap Новости");
            var news = app.Phone.WaitFor("Неделя качества на заводе");
            // Newest first: the newer news title must appear above the older one.
            Assert.True(news.IndexOf("Новый стандарт приёмки") < news.IndexOf("Неделя качества на заводе"));
            Assert.Contains("> browser https://company.example/quality/news/2", Do("tap Новый стандарт приёмки"));
        }

        [Fact]
        public void HotlineAppealIsCheckedSentWithAPhotoAndKept()
        {
            app.SignIn("ivanov", "Passw0rd");
            Do("tap Качество");
            Do("tap Горячая линия");
            // Validation reports the missing theme first, then the missing consent once text and
            // theme are filled.
            Assert.Contains("выберите тему обращения", Do("tap Отправить"));
            Do("pick ThemePicker Охрана труда");
            Do("type Message Течёт крыша в цехе");
            Assert.Contains("подтвердите согласие", Do("tap Отправить"));
            var photo = Path.Combine(Path.GetTempPath(), "crack.jpg");
            // The three bytes 1, 2, 3 encode in Base64 as AQID, the value checked on the stored
            // appeal.
            File.WriteAllBytes(photo, new byte[] { 1, 2, 3 });
            // The file is queued for the picker before the clip button opens the gallery choice.
            Do("file " + photo);
            Assert.Contains("Галерея", Do("tap clip"));
            Do("toggle AcceptCheckbox");
            Assert.Contains("успешно отправлено", Do("tap Отправить"));
            var appeal = Last("qualityAppeals");
            Assert.Equal(("Охрана труда", "Течёт крыша в цехе", "ivanov"), ((string)appeal["Theme"], (string)appeal["Text"], (string)appeal["Login"]));
            Assert.Equal("AQID", (string)appeal["Image1"]);
        }

        [Fact]
        public void UsefulDocumentsAreListedAndATapOpensTheFile()
        {
            app.SignIn("ivanov", "Passw0rd");
            Do("tap Качество");
            var docs = Do("tap Полезная документация");
            Assert.Contains("Политика в области качества", docs);
            Assert.Contains("> browser https://company.example/quality/docs/manual.pdf", Do("tap Руководство по качеству"));
        }

        [Fact]
        public void VacanciesOpenInGroupsShowTheirPageAndShareTheLink()
        {
            app.Home();
            Do("tap Вакансии");
            app.Phone.WaitFor("Производство");
            Assert.Contains("Контролёр ОТК", Do("tap Производство"));
            Do("tap Контролёр ОТК");
            Assert.Contains("Входной и выходной контроль продукции", app.Phone.WaitFor("Входной и выходной контроль"));
            Assert.Contains("Открыть в браузере", Do("tap triple_point2.png"));
            Assert.Contains("> browser https://company.example/careers/102", Do("tap Открыть в браузере"));
            Assert.Contains("> share https://company.example/careers/102", Do("tap Поделиться ссылкой"));
            Do("back");
        }

        [Fact]
        public void VacancyPagesShowTheFallbackWhenTheRequestFails()
        {
            app.SignIn("ivanov", "Passw0rd");
            Do("tap Вакансии");
            app.Phone.WaitFor("Производство");
            Do("tap Производство");
            // The server address is saved so the finally block can restore it for the following
            // tests.
            var server = Glob.APP_PATH;
            try
            {
                // Nothing listens there, so the request fails.
                Glob.APP_PATH = "http://127.0.0.1:1";
                Do("tap Контролёр ОТК");
                Assert.Contains("Сервис временно недоступен", app.Phone.WaitFor("Сервис временно недоступен"));
                app.Home();
                // The vacancies page is pushed directly to show its own fallback, not only the
                // detail page's.
                Do("push lk.Pages.VacmainPage");
                Assert.Contains("Сервис временно недоступен", app.Phone.WaitFor("Сервис временно недоступен"));
            }
            finally
            {
                Glob.APP_PATH = server;
                app.Home();
            }
        }

        [Fact]
        public void AddressBookFindsPeopleCopiesAndDials()
        {
            app.SignIn("ivanov", "Passw0rd");
            Do("shortcut adress_page");
            // An unknown surname shows the empty-result text before a known one is searched.
            Assert.Contains("Ничего не найдено", Do("type searchEntry Зайцев"));
            Assert.Contains("Петрова Анна Сергеевна", Do("type searchEntry Петрова"));
            Assert.Contains("ООО «Компания» | Москва, ул. Ленина, 1, каб. 305", Do("tap Петрова Анна Сергеевна"));
            var copied = Do("tap petrova@company.example");
            Assert.Contains("Скопировано в буфер обмена", copied);
            Assert.Contains("> copy petrova@company.example", copied);
            Assert.Contains("> dial +79990000002", Do("tap +79990000002"));
        }

        [Fact]
        public void UsefulContactsShowTheGroupsAndDialOrMailFromThePopup()
        {
            app.SignIn("ivanov", "Passw0rd");
            Do("tap navBarContactBook");
            app.Phone.WaitFor("Служба качества");
            Do("tap Административные службы");
            var phones = Do("tap phone.png");
            Assert.Contains("Кузнецова Мария", phones);
            Assert.Contains("> dial +74950000101", Do("tap +74950000101"));
            Do("back");
            var mails = Do("tap email2.png");
            // The mail list shows only entries with an address, so the person listed by phone is
            // absent.
            Assert.DoesNotContain("Кузнецова Мария", mails);
            Assert.Contains("> open mailto:reception@company.example", Do("tap reception@company.example"));
            Do("back");
        }

        [Fact]
        public void TaxiOrderFromANotificationIsCheckedPlacedAndItsAddressesRemembered()
        {
            app.SignIn("ivanov", "Passw0rd");
            Do("push lk.Pages.Taxi.TaxiOrderPage");
            // The phone field is filled with the signed-in user's number before any typing.
            app.Phone.WaitFor("+79990000001");
            // Typing part of the street suggests the full address, which the next tap picks.
            Assert.Contains("Москва, Ленинский проспект, 10", Do("type FromEntry Ленин"));
            Do("tap Ленинский проспект");
            Assert.Contains("Заполните обязательные поля", Do("tap Заказать"));
            Do("type ToEntry аэроп");
            Do("tap Шереметьево");
            Do("type PhonedEntry +7999");
            // A number too short is rejected only after both addresses are filled.
            Assert.Contains("Проверьте правильность номера телефона", Do("tap Заказать"));
            Do("type PhonedEntry +79990000001");
            Assert.Contains("принята", Do("tap Заказать"));
            var order = Last("taxiOrders");
            Assert.Equal(("Москва, Ленинский проспект, 10", "Москва, аэропорт Шереметьево", "Иванов Иван Иванович"), ((string)order["FROM"], (string)order["TO"], (string)order["FIO"]));
            Do("push lk.Pages.Taxi.TaxiOrderPage");
            // Reopening the page and focusing the destination field offers the address used in the
            // last order.
            Assert.Contains("Москва, аэропорт Шереметьево", Do("type ToEntry"));
        }
    }
}
