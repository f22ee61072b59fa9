/*
 * Drives the app on the simulated phone through the employee's personal services and checks both
 * the screen text and the shared store the test server reads from. Each test first calls Home,
 * which signs in through AutPage when needed, then issues phone commands and polls with Until.
 * Data changed for one test is edited under the store's lock, and temporary edits are undone in
 * finally blocks so later tests in the collection see the seeded lists. SetPin must run before
 * EnterPin so the typed PIN matches the stored hash.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using lk.Core;
using lk.Pages;
using Newtonsoft.Json.Linq;
using Xam.Plugin.WebView.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace lk.Tests
{
    /// <summary>
    /// The employee's own jobs, as petrova: payslips, 2-NDFL, certificates and orders; messages,
    /// chat bot, surveys, loyalty, portal, adaptation and transport card.
    /// </summary>
    [Collection("App")]
    public class PersonalTests
    {
        /// <summary>
        /// Month names on screen are Russian, so every formatted month is built with this culture
        /// to match the labels the app shows.
        /// </summary>
        private static readonly CultureInfo Ru = new CultureInfo("ru-RU");
        private readonly AppFixture app;
        public PersonalTests(AppFixture app) { this.app = app; }

        [Fact]
        public void PayslipOfAMonthShowsItsSumsAndGoesByMail()
        {
            // Last month is always in the list, so the seeded payslip is moved there instead of
            // relying on its fixed month.
            var month = DateTime.Today.AddMonths(-1);
            lock (app.Store.Lock)
                List("payslips").First(p => (string)p["tabNumber"] == "00002" && (string)p["month"] == "2026-11")["month"] = month.ToString("yyyy-MM");
            // The payslip page is guarded by the individual password, so the stored hash is set
            // before the shortcut triggers the prompt.
            SetPin();
            Home();
            EnterPin(app.Phone.Do("shortcut rasch_page"));
            app.Phone.WaitFor(month.ToString("MMMM yyyy", Ru));
            app.Phone.Do("tap " + month.ToString("MMMM yyyy", Ru));
            var screen = app.Phone.WaitFor("Премия");
            Assert.Contains("Петрова Анна Сергеевна", screen);
            Assert.Contains("95000.00", screen);
            Assert.Contains("13118.00", screen);
            Assert.Contains("Отправлено", app.Phone.Do("tap emailsend.png"));
            // The mail request is recorded with the month as MM.yyyy, unlike the yyyy-MM key in
            // the payslips list.
            Assert.Contains(List("payslipMails"), m => (string)m["login"] == "petrova" && (string)m["month"] == month.ToString("MM.yyyy"));
            app.Phone.Do("back");
            // Eleven months back has no seeded payslip, so the app reports it as not formed.
            Assert.Contains("не сформирован", app.Phone.Do("tap " + DateTime.Today.AddMonths(-11).ToString("MMMM yyyy", Ru)));
        }

        [Fact]
        public void NdflOfAYearFillsTheTemplate()
        {
            // The 2-NDFL record is moved to last year, the year the app offers, in the same way as
            // the payslip month.
            var year = (DateTime.Today.Year - 1).ToString();
            lock (app.Store.Lock)
                List("ndfl").First(n => (string)n["tabNumber"] == "00002")["year"] = year;
            SetPin();
            Home();
            app.Phone.Do("tap Персонал");
            app.Phone.Do("tap Просмотр справок");
            EnterPin(app.Phone.Do("tap Справка 2 НДФЛ за год"));
            // List entries contain "- " before the year, which is also the marker EnterPin uses to
            // tell the list from the PIN prompt.
            app.Phone.WaitFor("- " + year);
            app.Phone.Do("tap " + year);
            var screen = app.Phone.WaitFor("Петрова Анна Сергеевна");
            Assert.Contains($"за {year} год", screen);
            Assert.Contains("1020000.00", screen);
            // A leftover brace would mean a placeholder of the template was left unfilled.
            Assert.DoesNotContain("{", screen);
        }

        [Fact]
        public void CertificatesOrderedBecomeAnActiveOrder()
        {
            Home();
            app.Phone.Do("shortcut reference_page");
            app.Phone.Do("tap Заказ справок");
            app.Phone.WaitFor("Справка о заработной плате");
            app.Phone.Do("tap Справка о заработной плате");
            app.Phone.Do("tap Далее");
            app.Phone.WaitFor("Количество");
            // After these two taps the ordered count is asserted to be 2.
            app.Phone.Do("tap +");
            app.Phone.Do("tap +");
            Assert.Contains("Заявка отправлена", app.Phone.Do("tap ok.png"));
            lock (app.Store.Lock)
            {
                // Last takes the newest order of tab number 00002, the one this flow just created;
                // Single fails if the order has no item or more than one.
                var order = List("orders").Last(o => (string)o["IdUser"] == "00002");
                Assert.Equal("Active", (string)order["Status"]);
                var item = List("orderItems").Single(i => (int)i["IdOrder"] == (int)order["Id"]);
                Assert.Equal(("Справка о заработной плате", 2), ((string)item["Name"], (int)item["OCount"]));
            }
        }

        [Fact]
        public void ActiveOrderIsListedAndCancelled()
        {
            Home();
            int id;
            lock (app.Store.Lock)
                id = List("orders").Where(o => (string)o["IdUser"] == "00002").Max(o => (int)o["Id"]);
            app.Phone.Do("tap Персонал");
            app.Phone.Do("tap Ваши заказы");
            var screen = app.Phone.WaitFor("Active");
            Assert.Contains("Номер заказа", screen);
            Assert.Contains("Копия трудовой книжки", app.Phone.WaitFor("Копия трудовой книжки"));
            // The reply is queued before the tap that raises the confirmation dialog.
            app.Phone.Do("answer Да");
            Assert.Contains($"Заявка №{id} отменена", app.Phone.Do("tap Отменить"));
            Assert.Equal("Cancelled", (string)List("orders").First(o => (int)o["Id"] == id)["Status"]);
            app.Phone.Do("back");
            app.Phone.Do("tap Ваши заказы");
            Assert.Contains("Cancelled", app.Phone.WaitFor("Cancelled"));
        }

        [Fact]
        public void MessagesAreCopiedAndDeletedAndPushesListed()
        {
            Home();
            app.Phone.Do("tap navBarMessage");
            var screen = app.Phone.WaitFor("Добро пожаловать");
            // The vacation-schedule message sits above the welcome message, so the list is checked
            // for order, not only content.
            Assert.True(screen.IndexOf("График отпусков") < screen.IndexOf("Добро пожаловать"));
            app.Phone.Do("answer Да");
            app.Phone.Do("tap rubbishbin");
            // Deleting removes message 3 from the store before it leaves the screen, hence the
            // wait that follows.
            Assert.DoesNotContain(List("privateMessages"), m => (int)m["Id"] == 3);
            Until(s => !s.Contains("График отпусков"));
            // Copying puts the remaining message's text on the clipboard, which the phone log
            // shows as a copy command.
            Assert.Contains("> copy Tmp-4821", app.Phone.Do("tap copy"));
            app.Phone.Do("tap Уведомления");
            screen = app.Phone.WaitFor("Пройдите");
            Assert.True(screen.IndexOf("Опрос") < screen.IndexOf("Расчетный лист за ноябрь"));
            Assert.Contains("> open https://company.example/survey", app.Phone.Do("tap Пройдите"));

            // A list the server fails to give stops the spinner with an error.
            var broken = new JObject { ["Id"] = 99, ["IdUser"] = "00002", ["MsText"] = "<div>?</div>", ["MsDate"] = "не дата" };
            lock (app.Store.Lock)
                List("privateMessages").Add(broken);
            try
            {
                Home();
                // The error may already be on the screen returned by the tap or appear later, so
                // both screens are joined before the check.
                Assert.Contains("Произошла ошибка", app.Phone.Do("tap navBarMessage") + app.Phone.WaitFor("Произошла ошибка"));
            }
            finally
            {
                lock (app.Store.Lock)
                    broken.Remove();
            }
        }

        [Fact]
        public void ChatBotConnectsWithATokenAndCallsSupport()
        {
            Home();
            app.Phone.Do("tap navBarAssistant");
            var web = Web<ChatBotPage>();
            // The page injects its connect script asynchronously, so the test polls the injected
            // scripts until one starts with ConnAs(.
            Until(_ => Scripts(web).Any(s => s.StartsWith("ConnAs(")));
            // The token is the text between the first pair of double quotes: for ConnAs("ab12…",
            // …) Split gives "ConnAs(", then "ab12…".
            var token = Scripts(web).First(s => s.StartsWith("ConnAs(")).Split('"')[1];
            Assert.Matches("^[0-9a-f]{32}$", token);
            // Calls the page's registered showPage callback on the main thread as the page script
            // would; the lambda returns 0 only because Invoke needs a result.
            app.Phone.Main.Invoke(() => { web.LocalRegisteredCallbacks["showPage"]("ok"); return 0; });
            Assert.Contains("(web " + Glob.APP_PATH + "/chatbot/)", app.Phone.Screen());
            // Queues yes for the confirmation the support button raises.
            app.Phone.Do("answer Да");
            app.Phone.Do("tap Тех поддержка");
            Assert.Contains("CallSupport();", Scripts(web));
            app.Phone.Do("back");
            // Leaving the page injects StopConn, closing the chat connection.
            Assert.Contains("StopConn();", Scripts(web));
        }

        [Fact]
        public void ActiveSurveysAreListedAndOpenTheirPage()
        {
            Home();
            app.Phone.Do("tap Персонал");
            app.Phone.Do("tap Опросы");
            var screen = app.Phone.WaitFor("Удовлетворенность работой");
            // Only active surveys are listed; the catering survey is expected to be inactive.
            Assert.DoesNotContain("Питание в столовой", screen);
            app.Phone.Do("tap Удовлетворенность работой");
            var web = Web<SurveyPassingPage>();
            // Content is read on the main thread and may be null until the page loads, hence the
            // fallback to an empty string.
            Until(_ => app.Phone.Main.Invoke(() => web.Content ?? "").Contains("Ответьте на 5 вопросов"));
            // The web view stand-in runs no script, so the page never reads as complete here
            // (SaveStatusUser is reached only when its script finds the thank-you text).
            Assert.Contains("/surveys/1", app.Phone.Main.Invoke(() => web.Source));
        }

        [Fact]
        public void LoyaltyOffersByCategorySearchAndMap()
        {
            Home();
            app.Phone.Do("shortcut loyalty_page");
            Assert.Contains("Фитнес-клуб «Атлет»", app.Phone.WaitFor("Фитнес-клуб"));
            Assert.Contains("Клиника «Доктор»", app.Phone.Do("tap Здоровье"));
            Assert.Contains("Скидка 20% на приём", app.Phone.Do("tap Клиника"));
            // Each detail of the offer card maps to a phone action: phone to dial, address to map
            // coordinates, site to open.
            Assert.Contains("> dial +74950000003", app.Phone.Do("tap +74950000003"));
            Assert.Contains("> map 55.7812 37.6336", app.Phone.Do("tap пр. Мира, 5"));
            Assert.Contains("> open http://doctor.example/", app.Phone.Do("tap http://doctor.example"));
            app.Phone.Do("tap ОК");
            // The search text is queued as the answer to the prompt that the search icon opens.
            app.Phone.Do("answer волна");
            app.Phone.Do("tap search.png");
            Assert.Contains("Бассейн «Волна»", app.Phone.WaitFor("Бассейн"));
            // The map lists offers in brackets; the search result is not expected among them here.
            var map = app.Phone.Do("tap Показать на карте");
            Assert.Contains("[Фитнес-клуб «Атлет»]", map);
            Assert.DoesNotContain("Бассейн", map);
            // Choosing a category on the map narrows its markers and shows the reset button.
            map = app.Phone.Do("tap Здоровье");
            Assert.DoesNotContain("Фитнес", map);
            Assert.Contains("Сбросить", map);

            // An offer whose name is blank opens its card over the offers, as any other.
            lock (app.Store.Lock)
                List("loyalty")[1]["Items"][0]["name"] = "\n";
            try
            {
                Home();
                app.Phone.Do("shortcut loyalty_page");
                app.Phone.WaitFor("Фитнес-клуб");
                app.Phone.Do("tap Здоровье");
                // It shows no text to tap by, so its tap runs as the phone's would.
                app.Phone.Main.Invoke(() => { Descendants(Application.Current.MainPage.Navigation.NavigationStack.Last()).OfType<Xamarin.Forms.View>()
                    .SelectMany(v => v.GestureRecognizers.OfType<TapGestureRecognizer>()).Single(t => Equals(t.CommandParameter, 3)).Command.Execute(3); return 0; });
                var card = app.Phone.Screen();
                Assert.Contains("Скидка 20% на приём", card);
                Assert.DoesNotContain("Ошибка", card);
                // Back returns to the offers page, showing the card was pushed over it.
                Assert.Contains("(NewLoyaltyPage)", app.Phone.Do("back"));
            }
            finally
            {
                lock (app.Store.Lock)
                    List("loyalty")[1]["Items"][0]["name"] = "Клиника «Доктор»";
            }
        }

        [Fact]
        public void PortalOpensWithTheServersLogin()
        {
            // Both portal addresses are read from the environment, so they are pointed at the test
            // server before the page opens.
            Environment.SetEnvironmentVariable("LK_LEARNING_PORTAL_URL", app.Server.Urls.First() + "/learning-portal/view_doc.html");
            Environment.SetEnvironmentVariable("LK_PORTAL_URL", app.Server.Urls.First() + "/portal/view_doc.html");
            Home();
            app.Phone.Do("tap Персонал");
            app.Phone.Do("tap Портал РОСТа");
            Assert.Contains("/portal/view_doc.html", app.Phone.WaitFor("(web "));
            // The login is kept in Preferences while the password is kept only in SecureStorage,
            // never in plain Preferences.
            Assert.Equal("a.petrova", Preferences.Get("Login", ""));
            Assert.Equal("", Preferences.Get("Password", ""));
            Assert.Equal("Port4l-22", SecureStorage.GetAsync("Password").Result);
        }

        [Fact]
        public void AdaptationOpensTheSiteWithItsToken()
        {
            // The adaptation site address comes from the environment and is redirected to the test
            // server.
            Environment.SetEnvironmentVariable("LK_ADAPTATION_URL", app.Server.Urls.First() + "/adaptation");
            Home();
            app.Phone.Do("tap Персонал");
            app.Phone.Do("tap Адаптация");
            var web = Web<lk.Pages.Personal.AdaptationPage>();
            Until(_ => app.Phone.Main.Invoke(() => web.IsVisible));
            Assert.Contains("Петрова Анна Сергеевна", app.Phone.Main.Invoke(() => web.Content));
            // The page's source must end with one of the tokens the server issued for adaptation.
            Assert.Contains(List("adaptationTokens"), t => app.Phone.Main.Invoke(() => web.Source).EndsWith("token=" + t["token"]));
        }

        [Fact]
        public void TransportCardAsksForTheLicenceOnceAndKeepsTheCard()
        {
            Environment.SetEnvironmentVariable("LK_TRANSPORT_CARD_URL", app.Server.Urls.First() + "/transport-card/default.aspx");
            // Clearing the licence flag and the card number forces the first visit to show the
            // terms and the missing-card text.
            Preferences.Remove("TransportCardLic");
            Preferences.Set("TransportCard", "");
            Home();
            app.Phone.Do("tap Персонал");
            var screen = app.Phone.Do("tap Транспортная карта");
            Assert.Contains("УСЛОВИЯ ИСПОЛЬЗОВАНИЯ СЕРВИСА", screen + app.Phone.WaitFor("Номер транспортной карты отсутствует"));
            // Opening the page once records acceptance, so the terms are not shown again.
            Assert.True(Preferences.Get("TransportCardLic", false));
            Assert.Contains("cardnum", app.Phone.Main.Invoke(() => Web<lk.Pages.Personal.TransportCardPage>().Content ?? ""));
            app.Phone.Do("back");
            // With a card number saved, the second visit skips the terms and shows the number.
            Preferences.Set("TransportCard", "7001234567");
            screen = app.Phone.Do("tap Транспортная карта");
            Assert.DoesNotContain("УСЛОВИЯ", screen);
            Assert.Contains("Номер транспортной карты: 7001234567", screen);
        }

        /// <summary>Back on the main screen with no popup, signed in as petrova (through AutPage when not yet).</summary>
        private void Home()
        {
            // Returns to the main screen, then signs in only when not authorised or when the
            // stored login differs from the expected one.
            app.Home();
            if (!Glob.IsAut || SecureStorage.GetAsync("AdLogin").Result != "petrova")
            {
                // PushAsync runs on the main thread without animation; its task is not awaited, so
                // the following Until waits for sign-in to finish.
                app.Phone.Main.Invoke(() => Application.Current.MainPage.Navigation.PushAsync(new AutPage(), false));
                app.Phone.Do("type UsernameEntry petrova");
                app.Phone.Do("type PasswordEntry Secret12");
                Until(s => !s.Contains("(AutPage)") && Glob.IsAut);
            }
        }

        /// <summary>Petrova's individual password is "123456" (the hash the app would have posted).</summary>
        private void SetPin()
        {
            lock (app.Store.Lock)
                app.Store.FindUser("petrova")["indPass"] = Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes("123456"))).Replace("+", " ").TrimEnd();
        }

        /// <summary>Types the individual password when PassPage asks for it.</summary>
        private void EnterPin(string screen)
        {
            // Waits from the given screen until either the PIN page or an already shown list
            // appears; only the PIN page needs typing.
            if (Until(s => s.Contains("(PassPage)") || s.Contains("- "), screen).Contains("(PassPage)"))
            {
                app.Phone.WaitFor("Введите индивидуальный пароль");
                app.Phone.Do("type pass 123456");
            }
        }

        private JArray List(string name) => app.Store.List(name);

        /// <summary>Polls the screen until the condition holds (20 s at most); returns the last screen.</summary>
        private string Until(Func<string, bool> done, string screen = null)
        {
            var clock = Stopwatch.StartNew();
            screen ??= app.Phone.Screen();
            while (!done(screen) && clock.ElapsedMilliseconds < 20000)
            {
                Thread.Sleep(100);
                screen = app.Phone.Screen();
            }
            return screen;
        }

        /// <summary>
        /// Polls until the newest page of type T on the navigation stack holds a web view and
        /// returns its first one; if none appears within 20 s the result is null.
        /// </summary>
        private FormsWebView Web<T>() where T : Page
        {
            FormsWebView web = null;
            Until(_ => (web = app.Phone.Main.Invoke(() => Application.Current.MainPage.Navigation.NavigationStack.OfType<T>().LastOrDefault() is T page
                ? Descendants(page).OfType<FormsWebView>().FirstOrDefault() : null)) != null);
            return web;
        }

        /// <summary>
        /// Returns a copy taken while holding the list's lock, so callers can enumerate it while
        /// scripts keep being added.
        /// </summary>
        private List<string> Scripts(FormsWebView web)
        {
            lock (web.InjectedScripts)
                return web.InjectedScripts.ToList();
        }

        /// <summary>
        /// Yields the element itself, then each logical child's subtree in order, depth first.
        /// </summary>
        private static IEnumerable<Element> Descendants(Element e) =>
            new[] { e }.Concat(((IElementController)e).LogicalChildren.SelectMany(Descendants));
    }
}
