/*
 * Tests of business trips and expense reports. Trips() gets an access token from HttpHelper for
 * the login, or none for a guest. On the UI thread it sets Glob's token and sign-in flag, closes
 * popups and returns to the root page. It then taps Командировки and plays the given commands,
 * where "wait X" waits for X to appear instead of running a command. Record() takes a deep copy of
 * a Store record by its Number under the Lock, so asserts read a fixed snapshot. The tests compare
 * screens, WebView content and downloaded bytes against those records.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using lk.Core;
using Newtonsoft.Json.Linq;
using Rg.Plugins.Popup.Services;
using Xam.Plugin.WebView.Abstractions;
using Xamarin.Forms;
using Xunit;

namespace lk.Tests
{
    /// <summary>Business trips and expense reports, each job from the main screen's trips card.</summary>
    [Collection("App")]
    public class MissionTests
    {
        private readonly AppFixture app;
        public MissionTests(AppFixture app) { this.app = app; }

        /// <summary>Signs in (or out, with no login), goes back to the main screen and opens the trips card, then plays the commands.</summary>
        private string Trips(string login, string password, params string[] commands)
        {
            // A null login means a guest with an empty token; otherwise the call blocks until the
            // token dictionary arrives and takes its access_token.
            var token = login == null ? "" : HttpHelper.GetTokenDictionary(login, password, 0).GetAwaiter().GetResult()["access_token"];
            app.Phone.Main.Invoke(() =>
            {
                // Setting Glob directly leaves AutPage out of the trip tests.
                Glob.AccessToken = token;
                Glob.IsAut = login != null;
                while (PopupNavigation.Instance.PopupStack.Count > 0)
                    PopupNavigation.Instance.PopAsync();
                return Application.Current.MainPage.Navigation.PopToRootAsync(false);
            });
            var screen = app.Phone.Do("tap Командировки");
            foreach (var command in commands)
                screen = command.StartsWith("wait ") ? app.Phone.WaitFor(command.Substring(5)) : app.Phone.Do(command);
            return screen;
        }

        private JObject Record(string list, string number)
        {
            lock (app.Store.Lock)
                return (JObject)app.Store.List(list).First(x => (string)x["Number"] == number).DeepClone();
        }

        private FormsWebView WebView() =>
            app.Phone.Main.Invoke(() => Application.Current.MainPage.Navigation.NavigationStack.Last().FindByName<FormsWebView>("WebContent"));

        [Fact]
        public void TripsHubRefusesGuestsAndOpensItsCards()
        {
            Assert.Contains("Вам нужно авторизоваться", Trips(null, null));
            Assert.Contains("(MissMainPage)", Trips("petrova", "Secret12"));
            // Each hub card opens its own page, and back returns to the hub.
            foreach (var (card, page) in new[] { ("Подача заявки", "(AddMissPage)"), ("Ваши заявки", "(ActOrdPage)"), ("Согласование заявок", "(MissListPage)"), ("Согласование авансовых отчетов", "(ERMainPage)") })
            {
                Assert.Contains(page, app.Phone.Do("tap " + card));
                Assert.Contains("(MissMainPage)", app.Phone.Do("back"));
            }
        }

        [Fact]
        public void TripFormIsServedToTheSignedInTravellerAndBackAsksFirst()
        {
            Assert.Contains("(AddMissPage)", Trips("petrova", "Secret12", "tap Подача заявки", "wait Командировка"));
            Assert.Contains("Новая командировка", WebView().Content);
            using (var http = new HttpClient())
                Assert.Equal(401, (int)http.GetAsync(WebView().Source).GetAwaiter().GetResult().StatusCode);
            // Leaving the form asks for confirmation first.
            Assert.Contains("Вы действительно хотите выйти?", app.Phone.Do("back"));

            Trips("petrova", "Secret12", "tap Ваши заявки", "tap КМ-000106", "tap Продлить");
            // Продлить opens the form for this trip, with its UID in the Source.
            Assert.Contains("UID=6f1c2a10-0106", WebView().Source);
            Assert.Contains("Командировка № КМ-000106", app.Phone.WaitFor("(КМ-000106)") + WebView().Content);
        }

        [Fact]
        public void MyTripsShowCancelAndRecall()
        {
            var screen = Trips("petrova", "Secret12", "tap Ваши заявки", "tap КМ-000106");
            Assert.Contains("Командировка № КМ-000106", screen);
            // КМ-000106 already has an expense report, so cancelling it is refused.
            Assert.Contains("авансовый отчет, отмена невозможна", app.Phone.Do("tap Отменить"));
            app.Phone.Do("back");
            app.Phone.Do("tap КМ-000101");
            Assert.Contains("Успешно", app.Phone.Do("tap Отменить"));
            // After a cancel the list reloads without КМ-000101, and the server marks the trip
            // Отменена.
            Assert.DoesNotContain("КМ-000101", app.Phone.WaitFor("КМ-000102"));
            Assert.Equal("Отменена", (string)Record("missions", "КМ-000101")["Status"]);

            app.Phone.Do("tap •");
            // The recall turns КМ-000102 back to На доработке on the server.
            Assert.Contains("Командировка успешно отозвана", app.Phone.Do("tap Отозвать"));
            Assert.Equal("На доработке", (string)Record("missions", "КМ-000102")["Status"]);
        }

        [Fact]
        public void ApproverDecidesTripsOneByOneAndAll()
        {
            var screen = Trips("ivanov", "Passw0rd", "tap Согласование заявок", "wait КМ-000107");
            // The approval list shows subordinates' trips, with names in capitals, and never the
            // approver's own.
            Assert.Contains("СИДОРОВ", screen);
            Assert.DoesNotContain("ИВАНОВ", screen);

            app.Phone.Do("tap КМ-000103");
            Assert.DoesNotContain("КМ-000103", app.Phone.Do("tap СОГЛАСОВАТЬ"));
            // An approved trip leaves the list and becomes Закрыт.
            Assert.Equal("Закрыт", (string)Record("missions", "КМ-000103")["Status"]);

            // A rejection needs a comment and a Да confirmation. Both the status and the comment
            // are stored.
            Trips("ivanov", "Passw0rd", "tap Согласование заявок", "tap КМ-000105", "tap ОТКЛОНИТЬ", "type ComEntry Нет бюджета", "tap ПОДТВЕРДИТЬ", "tap Да");
            Assert.DoesNotContain("КМ-000105", app.Phone.WaitFor("КМ-000107"));
            Assert.Equal(("Отклонена", "Нет бюджета"), ((string)Record("missions", "КМ-000105")["Status"], (string)Record("missions", "КМ-000105")["Comment"]));

            // Ещё, Выбрать все and СОГЛАСОВАТЬ ВСЕ approve every remaining trip, leaving the list
            // empty.
            Assert.Contains("нет активных заявок", Trips("ivanov", "Passw0rd", "tap Согласование заявок", "wait КМ-000107", "tap Ещё", "tap Выбрать все", "tap СОГЛАСОВАТЬ ВСЕ", "wait нет активных заявок"));
            Assert.Equal("Закрыт", (string)Record("missions", "КМ-000107")["Status"]);
        }

        [Fact]
        public void TripDocumentsDownloadAddRenameAndSend()
        {
            var screen = Trips("petrova", "Secret12", "tap Ваши заявки", "tap КМ-000106", "tap Документы", "wait Приказ_КМ-000106");
            // Tapping a document saves it under LK_HOME/Downloads and opens it. The saved bytes
            // must equal the record's base64 Content.
            screen = app.Phone.Do("tap Приказ_КМ-000106") + app.Phone.WaitFor("Файл загружен");
            Assert.Contains("> open file", screen);
            var saved = Path.Combine(Environment.GetEnvironmentVariable("LK_HOME"), "Downloads", "Приказ_КМ-000106.pdf");
            Assert.Equal(Convert.FromBase64String((string)Record("missions", "КМ-000106")["Files"][0]["Content"]), File.ReadAllBytes(saved));

            var picked = Path.Combine(Path.GetTempPath(), "Чек такси.pdf");
            File.WriteAllText(picked, "%PDF-1.4 чек");
            app.Phone.Do("file " + picked);
            app.Phone.Do("tap Добавить");
            app.Phone.Do("tap Документ");
            app.Phone.WaitFor("Чек такси");
            app.Phone.Do("tap Чек такси");
            app.Phone.Do("type NameFile Чек такси до вокзала");
            // The file appears under its name without the extension. After renaming, it is
            // uploaded with spaces turned into underscores and the extension kept, so "Чек такси
            // до вокзала" becomes Чек_такси_до_вокзала.pdf.
            app.Phone.Do("tap Подтвердить");
            Assert.Contains("Отправлено 1 из 1", app.Phone.Do("tap Отправить") + app.Phone.WaitFor("Отправлено"));
            Assert.Contains("Чек_такси_до_вокзала", app.Phone.WaitFor("Чек_такси_до_вокзала"));
            Assert.Contains(Record("missions", "КМ-000106")["Files"], f => (string)f["FileName"] == "Чек_такси_до_вокзала.pdf");

            // A file with no extension is queued under its whole name; deleting it while its upload runs ends the send normally.
            var bare = Path.Combine(Path.GetTempPath(), "Квитанция");
            File.WriteAllText(bare, "квитанция");
            app.Phone.Do("file " + bare);
            app.Phone.Do("tap Добавить");
            screen = app.Phone.Do("tap Документ") + app.Phone.WaitFor("Квитанция");
            Assert.DoesNotContain("! error", screen);
            // Reaches into the document page's view model on the UI thread to run the send and the
            // delete directly.
            var docs = app.Phone.Main.Invoke(() => ((lk.Pages.Mission.AddDocumetPage2)Application.Current.MainPage.Navigation.NavigationStack.Last()).addDocumetVM2);
            // The Store's Lock is held across the send, the three-second pause and the delete, so
            // the file is removed while its upload is still in progress.
            lock (app.Store.Lock)
            {
                app.Phone.Main.Invoke(() => { docs.SendFileCommand.Execute(null); return 0; });
                System.Threading.Thread.Sleep(3000);
                app.Phone.Main.Invoke(() => { docs.TapDelete.Execute(docs.NewFile[0]); return 0; });
            }
            // The send must still end with "Отправка завершена" and no error line.
            Assert.DoesNotContain("! error", app.Phone.WaitFor("Отправка завершена"));
        }

        [Fact]
        public void ExpenseReportHubOpensBothLists()
        {
            Assert.Contains("(ERMainPage)", Trips("petrova", "Secret12", "tap Согласование авансовых отчетов"));
            Assert.Contains("(EROrdPage)", app.Phone.Do("tap Ваши заявки"));
            app.Phone.Do("back");
            Assert.Contains("(ERListPage)", app.Phone.Do("tap Согласование заявок"));
        }

        [Fact]
        public void MyExpenseReportsShowTheirHtml()
        {
            Trips("petrova", "Secret12", "tap Согласование авансовых отчетов", "tap Ваши заявки", "wait АО-000202");
            // Waiting for Сумма makes sure the report's HTML has loaded.
            Assert.Contains("Авансовый отчет № АО-000202", app.Phone.Do("tap АО-000202") + app.Phone.WaitFor("Сумма"));
        }

        [Fact]
        public void ExpenseReportsAreApprovedWithTheReportAndRejected()
        {
            Trips("sidorov", "Qwerty34", "tap Согласование авансовых отчетов", "tap Согласование заявок", "wait АО-000201", "tap АО-000201",
                "tap СОГЛАСОВАТЬ", "type ComEntry Поездка прошла по плану", "tap ПОДТВЕРДИТЬ", "tap Да");
            Assert.DoesNotContain("АО-000201", app.Phone.WaitFor("нет активных заявок"));
            // Sidorov's approval comment is stored as the report's Report field.
            Assert.Equal("Поездка прошла по плану", (string)Record("expenseReports", "АО-000201")["Report"]);

            Trips("ivanov", "Passw0rd", "tap Согласование авансовых отчетов", "tap Согласование заявок", "wait АО-000203", "tap АО-000203",
                "tap ОТКЛОНИТЬ", "type ComEntry Нет чеков", "tap ПОДТВЕРДИТЬ", "tap Да");
            Assert.DoesNotContain("АО-000203", app.Phone.WaitFor("АО-000202"));
            // A rejected report becomes Отклонен and leaves the approver's list.
            Assert.Equal("Отклонен", (string)Record("expenseReports", "АО-000203")["Status"]);
        }

        [Fact]
        public void ExpenseReportDocumentsDownloadWithTheirNumber()
        {
            var screen = Trips("ivanov", "Passw0rd", "tap Согласование авансовых отчетов", "tap Согласование заявок", "wait АО-000202", "tap •", "tap Документы");
            // The report number is read from the page header; for example Документы(АО-000202)
            // gives АО-000202. This way the test follows whichever report the "•" tap opened.
            var number = Regex.Match(screen, @"Документы\((АО-\d+)\)").Groups[1].Value;
            var file = Record("expenseReports", number)["Files"][0];
            app.Phone.WaitFor((string)file["FileDisplayName"]);
            Assert.Contains("> open file", app.Phone.Do("tap " + file["FileDisplayName"]) + app.Phone.WaitFor("Файл загружен"));
            // The download is saved as number_FileName, for example АО-000202_ followed by the
            // file's stored name.
            var saved = Path.Combine(Environment.GetEnvironmentVariable("LK_HOME"), "Downloads", number + "_" + file["FileName"]);
            Assert.Equal(Convert.FromBase64String((string)file["Content"]), File.ReadAllBytes(saved));
        }
    }
}
