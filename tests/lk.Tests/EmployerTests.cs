/*
 * Tests of the electronic employer section. Each test signs in through the fixture, opens the
 * section's card and works through the hub, the request lists, the new-request form, the request
 * page and the approver's actions. It then checks both the screen text and the server Store's
 * erRequests and erFiles records. xUnit builds a new instance for each test, and the constructor
 * reloads those two lists from the seed each time. Requests created, resent, approved or deleted
 * in one test therefore never reach another. Changes to other Store data, such as a tab number,
 * are undone in finally blocks.
 */
using System;
using System.IO;
using System.Linq;
using lk.Core;
using Newtonsoft.Json.Linq;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;

namespace lk.Tests
{
    /// <summary>The electronic employer (requests and absences), from its card on the main screen.</summary>
    [Collection("App")]
    public class EmployerTests
    {
        private readonly AppFixture app;

        /// <summary>Each test starts on the seed's requests and files.</summary>
        public EmployerTests(AppFixture app)
        {
            this.app = app;
            // Reads the untouched data.json from the test output folder. This is the same file the
            // fixture copied for the server, whose copy earlier tests may have changed.
            var seed = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")));
            // The swap is made under the Store's Lock, so a server handler never sees one list
            // reloaded and the other not.
            lock (app.Store.Lock)
                foreach (var key in new[] { "erRequests", "erFiles" })
                    app.Store.Data[key] = seed[key].DeepClone();
        }

        private string Do(string command) => app.Phone.Do(command);

        /// <summary>
        /// Gives null when no request has that id; for example Request(4) is null until a test
        /// submits a new request.
        /// </summary>
        private JObject Request(long id) => app.Store.List("erRequests").OfType<JObject>().FirstOrDefault(r => (long)r["Id"] == id);

        /// <summary>Signs in and opens the employer card.</summary>
        private string Open(string login, string password)
        {
            app.SignIn(login, password);
            Do("tap Электронный работодатель");
            // The absence-request tile shows that the hub has loaded its counters.
            return app.Phone.WaitFor("Запрос на отсутствие/неявку");
        }

        [Fact]
        public void HubShowsTheCountersAndTurnsAGuestAway()
        {
            var screen = Open("ivanov", "Passw0rd");
            Assert.Contains("Адресовано мне", screen);
            // In the seed, ivanov has exactly one active request addressed to him (#1).
            Assert.Contains("Необходимо обработать: (1)", screen);
            Assert.Contains("Мои запросы", screen);
            app.SignOut();
            // After sign-out the same card turns the guest away with a message instead of opening.
            Assert.Contains("Сервис доступен только для авторизованных пользователей", Do("tap Электронный работодатель"));
        }

        [Fact]
        public void AnEmptyTabNumberIsRefused()
        {
            var user = app.Store.FindUser("sidorov");
            lock (app.Store.Lock)
                (user["tabNumber"], app.Store.Data["erPersons"][""]) = ("", app.Store.Data["erPersons"]["00003"].DeepClone());
            try
            {
                app.SignIn("sidorov", "Qwerty34");
                Assert.Contains("Табельный номер не найден", Do("tap Электронный работодатель"));
            }
            finally
            {
                lock (app.Store.Lock)
                {
                    // Restores the seed number and removes the extra person, even when an assert
                    // above failed.
                    user["tabNumber"] = "00003";
                    ((JObject)app.Store.Data["erPersons"]).Remove("");
                }
            }
        }

        [Fact]
        public void RequestListsShowActiveAndFinishedAndOpenByTap()
        {
            Open("ivanov", "Passw0rd");
            var active = Do("tap Адресовано мне");
            Assert.Contains("#1 | Отпуск без сохранения заработной платы", active);
            // #2 is finished, so it is only in Завершенные, shown with its date and status
            // Согласован.
            Assert.DoesNotContain("#2", active);
            Assert.Contains("#2 | Ежегодный оплачиваемый отпуск | 02.03.26 | Согласован", Do("tap Завершенные"));
            Assert.Contains("Запрос №2", Do("tap #2"));
        }

        [Fact]
        public void AbsenceTypesFormATreeWhoseLeavesOpenANewRequest()
        {
            Open("petrova", "Secret12");
            var menu = Do("tap Запрос на отсутствие/неявку");
            // The top level holds leaves and groups. Annual leave sits inside the Отпуска group
            // and shows only after that group is tapped.
            Assert.Contains("Дополнительный выходной день матери", menu);
            Assert.DoesNotContain("Ежегодный оплачиваемый отпуск", menu);
            Assert.Contains("Ежегодный оплачиваемый отпуск", Do("tap Отпуска"));
            var form = Do("tap Ежегодный оплачиваемый отпуск");
            Assert.Contains("Новый запрос", form);
            Assert.Contains("Запрос на ежегодный оплачиваемый отпуск", form);
        }

        [Fact]
        public void NewAbsenceRequestIsValidatedConfirmedAndStored()
        {
            Open("petrova", "Secret12");
            Do("tap Запрос на отсутствие/неявку");
            Do("tap Отпуска");
            Do("tap Отпуск без сохранения заработной платы");
            // Submitting with required fields empty is refused before anything reaches the server.
            Assert.Contains("Необходимо заполнить все обязательные поля", Do("tap Подать запрос"));
            Do("type entry 5");
            // Choosing Другое as the reason makes a reason text required, which goes into the
            // second entry (entry#2).
            Assert.Contains("Укажите причину", Do("pick picker Другое"));
            Do("type entry#2 Переезд");
            var doc = Path.Combine(Path.GetTempPath(), "Справка.pdf");
            File.WriteAllText(doc, "справка");
            // The file command supplies this document as the file that the following Выбрать tap
            // attaches.
            Do("file " + doc);
            Assert.Contains("Справка.pdf", Do("tap Выбрать"));
            Assert.Contains("Запрос успешно передан", Do("tap Подать запрос"));
            // The new request gets Id 4 after the seed's three. It belongs to petrova (00002) and
            // starts at stage 1.
            var req = Request(4);
            Assert.Equal("00002", (string)req["OwnerTabNum"]);
            Assert.Equal(1, (int)req["StageId"]);
            var fields = req["AbsenceFieldValues"];
            Assert.Equal("5", (string)fields.First(f => (string)f["Name"] == "Days")["Value"]);
            // The reason is stored as the option's value "3", not as its text Другое.
            Assert.Equal("3", (string)fields.First(f => (string)f["Name"] == "Reason")["Value"]);
            // The attachment is found through the Doc field's FileId, and its record keeps the
            // name and the extension apart.
            var file = app.Store.List("erFiles").First(f => (long)f["Id"] == (long)fields.First(f => (string)f["Name"] == "Doc")["FileId"]);
            Assert.Equal(("Справка", ".pdf"), ((string)file["Name"], (string)file["Ext"]));
            // Back returns to the hub, where Мои запросы now lists #4.
            Do("back");
            Assert.Contains("#4 | Отпуск без сохранения заработной платы", Do("tap Мои запросы"));
        }

        [Fact]
        public void OwnRequestUnderReviewShowsItsHeaderFormAndHistory()
        {
            Open("petrova", "Secret12");
            Do("tap Мои запросы");
            var screen = Do("tap #1");
            Assert.Contains("Запрос №1", screen);
            Assert.Contains("Согласование руководителем - Руководитель", screen);
            Assert.Contains("Семейные обстоятельства", screen);
            // A history row reads person | stage | action | date | status.
            Assert.Contains("Петрова Анна Сергеевна | Создание / корректировка | Подать запрос | 01.12.26 | На рассмотрении", screen);
            Assert.Contains("Удалить запрос", screen);
            // The owner is offered deletion but not the approver's buttons.
            Assert.DoesNotContain("Согласовать", screen);
        }

        [Fact]
        public void OwnRequestAtTheFirstStageWithoutAFileOffersThePick()
        {
            lock (app.Store.Lock)
            {
                // Moves #1 back to stage 0 and removes its file, so the page offers a pick
                // (Выбрать) instead of showing Отсутствует.
                Request(1)["StageId"] = 0;
                ((JObject)Request(1)["AbsenceFieldValues"].First(f => (string)f["Name"] == "Doc")).Remove("FileId");
            }
            try
            {
                Open("petrova", "Secret12");
                Do("tap Мои запросы");
                var screen = Do("tap #1");
                Assert.Contains("Выбрать", screen);
                Assert.DoesNotContain("Отсутствует", screen);
            }
            finally
            {
                lock (app.Store.Lock)
                    (Request(1)["StageId"], Request(1)["AbsenceFieldValues"].First(f => (string)f["Name"] == "Doc")["FileId"]) = (1, 1);
            }
        }

        [Fact]
        public void ReturnedRequestIsResentAndOwnRequestDeleted()
        {
            Open("sidorov", "Qwerty34");
            Do("tap Мои запросы");
            Assert.Contains("Возвращен", Do("tap #3"));
            Assert.Contains("Запрос успешно передан", Do("tap Подать запрос"));
            // Resending moves #3 to stage 1 with status 1 and adds no request, so the count stays
            // 3.
            Assert.Equal((1, 1, 3), ((int)Request(3)["StageId"], (int)Request(3)["StatusId"], app.Store.List("erRequests").Count));

            lock (app.Store.Lock)
                (Request(1)["StageId"], Request(1)["StatusId"]) = (0, 4);
            Open("petrova", "Secret12");
            Do("tap Мои запросы");
            Assert.Contains("Заменить...", Do("tap #1"));
            Do("type entry 5");
            Assert.Contains("Запрос успешно передан", Do("tap Подать запрос"));
            var fields = Request(1)["AbsenceFieldValues"];
            // Days becomes 5, and FileId stays 1 because no new file was picked.
            Assert.Equal(("5", 1L), ((string)fields.First(f => (string)f["Name"] == "Days")["Value"], (long)fields.First(f => (string)f["Name"] == "Doc")["FileId"]));
            Do("tap #1");
            Assert.Contains("Запрос успешно передан", Do("tap Удалить запрос"));
            // Deletion hides #1 from the list but keeps the record, with TimeDelete set.
            Assert.DoesNotContain("#1 |", app.Phone.Screen());
            Assert.NotEqual(JTokenType.Null, Request(1)["TimeDelete"].Type);
        }

        [Fact]
        public void ApproverDecidesAndTheRequestMovesOn()
        {
            Open("ivanov", "Passw0rd");
            Do("tap Адресовано мне");
            Do("tap #1");
            // Rejecting without a comment is refused. Approving with a comment moves #1 from stage
            // 1 to stage 2.
            Assert.Contains("Для отклонения необходимо указать комментарий", Do("tap Отклонить"));
            Do("type entry#2 Согласовано");
            Assert.Contains("Запрос успешно передан", Do("tap Согласовать"));
            Assert.Equal(2, (int)Request(1)["StageId"]);
            var screen = Do("tap #1");
            Assert.Contains("Проверка кадровой службой - Кадровая служба", screen);
            // The history now records ivanov's decision at the manager stage.
            Assert.Contains("Иванов Иван Иванович | Согласование руководителем - Руководитель | Согласовать", screen);
        }

        [Fact]
        public void BossInvolvesAColleagueFoundInTheDirectory()
        {
            Open("ivanov", "Passw0rd");
            Do("tap Адресовано мне");
            Do("tap #1");
            Do("type textBox Сид");
            // Typing "Сид" searches the directory, and the wait lets the suggestion load before it
            // is tapped.
            Assert.Contains("Сидоров Пётр Николаевич", app.Phone.WaitFor("Сидоров Пётр"));
            Do("tap Сидоров Пётр");
            Assert.Contains("Запрос успешно передан", Do("tap Привлечь к согласованию"));
            // Single also checks that exactly one person was involved, here sidorov (00003).
            Assert.Equal("00003", (string)Request(1)["Involve"].Single()["InvolveTabNum"]);
            Assert.Contains("Сидоров Пётр Николаевич, решение: нет ответа", Do("tap #1"));
        }

        [Fact]
        public void AttachmentIsSavedAndOpened()
        {
            Open("ivanov", "Passw0rd");
            Do("tap Адресовано мне");
            Do("tap #1");
            var screen = Do("tap Просмотр");
            // The "> open file " line gives the path where the attachment was saved, and the file
            // is read back from disk.
            var opened = screen.Split('\n').First(l => l.StartsWith("> open file "));
            Assert.EndsWith("Заявление.txt", opened);
            Assert.StartsWith("Прошу предоставить отпуск", File.ReadAllText(opened.Substring("> open file ".Length)));
            // show renders the current screen again, which must still be the request page after
            // opening the file.
            Assert.Contains("Запрос №1", Do("show"));
        }
    }
}
