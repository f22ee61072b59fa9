/*
 * Tests of the manager's cabinet run against the shared AppFixture. Each test gets to the cabinet
 * as ivanov, plays phone commands and checks the text dump of the screen. Some tests change the
 * server Store's JSON under its Lock for a single step, such as removing absences, clearing the
 * chief flag, moving a manager link or moving a payslip month. They put the old value back right
 * after that step, because the collection shares one server and later tests expect the seed. Every
 * test that picks a date finishes with Today().
 */
using System;
using System.Globalization;
using System.Linq;
using lk.Core;
using lk.Pages;
using lk.Pages.Personal;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xunit;

namespace lk.Tests
{
    /// <summary>The manager's cabinet and vacation limits, as ivanov (manager of petrova and sidorov).</summary>
    [Collection("App")]
    public class ChiefCabTests
    {
        /// <summary>
        /// Russian culture for the long dates ("D") and month names ("MMMM yyyy") that the cabinet
        /// and payslip screens show.
        /// </summary>
        private static readonly CultureInfo Ru = new CultureInfo("ru-RU");
        private readonly AppFixture app;
        public ChiefCabTests(AppFixture app) { this.app = app; }

        private string Do(string command) => app.Phone.Do(command);

        /// <summary>On the main screen, signed in as the manager (through AutPage when not yet).</summary>
        private string Home()
        {
            app.Home();
            // Signs in again both as a guest and as another user, for example after an
            // EmployerTests case left petrova signed in. ChiefStatus holds the text "True", not a
            // bool.
            if (!Glob.IsAut || Glob.ChiefStatus != "True")
            {
                // Pushes AutPage straight onto the stack on the UI thread, without going through
                // the Вход tap. Invoke needs a function with a result, so the lambda returns a
                // dummy 0.
                app.Phone.Main.Invoke(() => { Application.Current.MainPage.Navigation.PushAsync(new AutPage(), false); return 0; });
                Do("type UsernameEntry ivanov");
                Do("type PasswordEntry Passw0rd");
            }
            // The Персонал card appears only once the main screen is back after sign-in, so this
            // wait also covers the sign-in round trip.
            return app.Phone.WaitFor("Персонал");
        }

        /// <summary>The cabinet opened from its card on the "Персонал" screen.</summary>
        private string Cabinet()
        {
            Home();
            Do("tap Персонал");
            Do("tap Кабинет руководителя");
            // Подчиненные is the header that shows the cabinet has loaded its list.
            return app.Phone.WaitFor("Подчиненные");
        }

        /// <summary>Picks today again, so the cache the next opening reads is today's.</summary>
        private void Today() => Do("pick datep " + DateTime.Today.ToString("yyyy-MM-dd"));

        /// <summary>
        /// The server-side cabinet record for one tab number (for example "00002" is petrova), read
        /// straight from the Store. A test can change it, and the next request then returns the
        /// changed data.
        /// </summary>
        private JObject Employee(string tab) => (JObject)app.Store.Data["chiefCab"][tab];

        [Fact]
        public void CabinetShowsTheManagerTodayAndHisStaffByDepartment()
        {
            var screen = Cabinet();
            Assert.Contains("Иванов Иван Иванович", screen);
            Assert.Contains(DateTime.Today.ToString("D", Ru), screen);
            // Each department is one "- name" line followed by its staff lines: name | position |
            // phone | tab number.
            Assert.Contains("- Отдел продаж\n- Петрова Анна Сергеевна | Менеджер по продажам | +79990000002 | 00002\n- Склад\n- Сидоров Пётр Николаевич | Кладовщик | +79990000003 | 00003", screen);
        }

        [Fact]
        public void PickedDateAndRefreshShowThatDaysAttendance()
        {
            Cabinet();
            Do("tap Явки");
            var screen = Do("pick datep 2026-12-15");
            // On 2026-12-15 both subordinates are absent in the seed, so ССЧ 2 splits into Явок 0
            // and Неявок 2. Petrova's row shows code Б, 0 of 8 hours, Больничный.
            Assert.Contains("ССЧ\n2\nЯвок\n0\nНеявок\n2", screen);
            Assert.Contains("- Петрова Анна Сергеевна | Менеджер по продажам | Б | 0 | 8 | Больничный", screen);
            var absences = Employee("00002")["absences"];
            // Petrova's absences are emptied only for the refresh and restored before any assert,
            // so a failing assert cannot leave her record changed.
            lock (app.Store.Lock) Employee("00002")["absences"] = new JArray();
            screen = Do("tap Обновить");
            lock (app.Store.Lock) Employee("00002")["absences"] = absences;
            // With her absence gone the counters become Явок 1 and Неявок 1 (still 2 in total),
            // and her row becomes Я | 8 | 8 | Явка.
            Assert.Contains("Явок\n1\nНеявок\n1", screen);
            Assert.Contains("- Петрова Анна Сергеевна | Менеджер по продажам | Я | 8 | 8 | Явка", screen);
            Today();
        }

        [Fact]
        public void PickedDateAndRefreshWithoutFiguresKeepTheFiguresShown()
        {
            Cabinet();
            Do("tap Явки");
            Do("pick datep 2026-12-15");
            var ivanov = app.Store.FindUser("ivanov");
            string screen, refreshed;
            // Without the chief flag the server refuses cabinet data, so both the new pick and the
            // refresh fail. The finally block restores the flag even if a command throws.
            lock (app.Store.Lock) ivanov["chief"] = false;
            try
            {
                screen = Do("pick datep 2026-12-10");
                refreshed = Do("tap Обновить");
            }
            finally
            {
                lock (app.Store.Lock) ivanov["chief"] = true;
            }
            foreach (var s in new[] { screen, refreshed })
            {
                // The error appears as the app's own message, never as a raw "! error" line. The
                // picker still reads 15 December and the list keeps that day's rows, so the failed
                // pick of the 10th changed nothing on screen.
                Assert.Contains("! Ошибка: Не удалось получить данные попробуйте позднее.", s);
                Assert.DoesNotContain("! error", s);
                Assert.Contains("datep: " + new DateTime(2026, 12, 15).ToString("D", Ru), s);
                Assert.Contains("- Петрова Анна Сергеевна | Менеджер по продажам | Б | 0 | 8 | Больничный", s);
            }
            Today();
        }

        [Fact]
        public void TabsSwitchTheList()
        {
            Cabinet();
            var screen = Do("tap Явки");
            // Each tab shows only its own list: the ОФВ column for attendance, "Общий лимит" for
            // limits and "Табельный номер" for salary.
            Assert.Contains("ОФВ", screen);
            Assert.DoesNotContain("Общий лимит", screen);
            screen = Do("tap Лимиты отпусков");
            Assert.Contains("Общий лимит", screen);
            Assert.DoesNotContain("ОФВ", screen);
            screen = Do("tap Справки по зарплате");
            Assert.Contains("Табельный номер", screen);
            Assert.DoesNotContain("Общий лимит", screen);
        }

        [Fact]
        public void AttendanceFilterKeepsPresentOrAbsentStaff()
        {
            Cabinet();
            Do("tap Явки");
            // On 2026-12-10 petrova is present and sidorov is on leave (ОТ), so each filter keeps
            // exactly one of them.
            Do("pick datep 2026-12-10");
            var screen = Do("tap Явок");
            Assert.Contains("Петрова Анна Сергеевна | Менеджер по продажам | Я", screen);
            Assert.DoesNotContain("Сидоров", screen);
            screen = Do("tap Неявок");
            Assert.Contains("Сидоров Пётр Николаевич | Кладовщик | ОТ | 0 | 8 | Отпуск", screen);
            Assert.DoesNotContain("Петрова", screen);
            // ССЧ clears the filter and shows both again.
            screen = Do("tap ССЧ");
            Assert.Contains("Петрова", screen);
            Assert.Contains("Сидоров", screen);
            Today();
        }

        [Fact]
        public void DepartmentFoldsAndTopPanelHides()
        {
            Cabinet();
            // The first tap on Склад folds the department and hides Sidorov; the second tap
            // unfolds it.
            Assert.DoesNotContain("Сидоров", Do("tap Склад"));
            Assert.Contains("- Склад\n- Сидоров", Do("tap Склад"));
            // arrowup.png hides the top panel with the manager's name and turns into
            // arrowdown.png, which shows the panel again.
            var screen = Do("tap arrowup.png");
            Assert.DoesNotContain("Иванов Иван Иванович", screen);
            Assert.Contains("arrowdown.png", screen);
            Assert.Contains("Иванов Иван Иванович", Do("tap arrowdown.png"));
        }

        [Fact]
        public void SubordinatesPayslipOpensFromTheSalaryTab()
        {
            var month = DateTime.Today.AddMonths(-1);
            lock (app.Store.Lock)
            {
                // Sidorov's payslip (00003) is moved to last month so that the payslip page lists
                // it under that month's name. Ivanov's individual password is stored as the
                // altered hash of 123456 so that PassPage accepts it.
                app.Store.List("payslips").First(p => (string)p["tabNumber"] == "00003")["month"] = month.ToString("yyyy-MM");
                app.Store.FindUser("ivanov")["indPass"] = CryptoHelper.GetHash("123456").Replace("+", " ").TrimEnd();
            }
            Cabinet();
            // The individual password page may or may not come up at this point, so the password
            // is typed only when the tap lands on PassPage.
            if (Do("tap Сидоров").Contains("(PassPage)"))
            {
                app.Phone.WaitFor("Введите индивидуальный пароль");
                Do("type pass 123456");
            }
            // RaschPage must be on the navigation stack, which is read on the UI thread.
            Assert.True(app.Phone.Main.Invoke(() => Application.Current.MainPage.Navigation.NavigationStack.OfType<RaschPage>().Any()));
            app.Phone.WaitFor(month.ToString("MMMM yyyy", Ru));
            Do("tap " + month.ToString("MMMM yyyy", Ru));
            // Waiting for 7800.00 makes sure the payslip body has loaded before both seed amounts
            // are checked.
            var screen = app.Phone.WaitFor("7800.00");
            Assert.Contains("60000.00", screen);
            Assert.Contains("7800.00", screen);
        }

        [Fact]
        public void SubordinatesLimitsOpenFromTheVacationTabAndCloseWhenNotAllowed()
        {
            Cabinet();
            Do("pick datep 2026-12-10");
            Do("tap Лимиты отпусков");
            Do("tap Петрова");
            var screen = app.Phone.WaitFor("Итого");
            Assert.Contains("Дата рождения:\n05.07.1990\nПетрова Анна Сергеевна\nТабельный номер: 00002", screen);
            Assert.Contains("Период отпуска: 11.01.2027 - 17.01.2027", screen);
            // The Итого row has three figures, and the first is the sum of the other two (59 = 49
            // + 10).
            Assert.Contains("Итого\n59\n49\n10", screen);
            Do("back");
            var petrova = app.Store.FindUser("petrova");
            // Once petrova's manager link points to sidorov, ivanov may no longer see her limits.
            // The page reports "Сервис недоступен" and goes back, and the link is restored before
            // the asserts.
            lock (app.Store.Lock) petrova["chiefLogin"] = "sidorov";
            screen = Do("tap Петрова") + app.Phone.WaitFor("(ChiefCabPage)");
            lock (app.Store.Lock) petrova["chiefLogin"] = "ivanov";
            Assert.Contains("Ошибка: Сервис недоступен", screen);
            // The last "==" line of the dump names the page now on top, which must be the cabinet
            // again.
            Assert.Contains("(ChiefCabPage)", screen.Split('\n').Last(l => l.StartsWith("==")));
            Today();
        }

        [Fact]
        public void OwnLimitsOpenFromThePersonalCabinet()
        {
            Home();
            Do("tap userImage");
            Do("tap Лимиты отпусков");
            var screen = app.Phone.WaitFor("Итого");
            Assert.Contains("Иванов Иван Иванович\nТабельный номер: 00001", screen);
            // Own limits show no birth date, unlike a subordinate's.
            Assert.DoesNotContain("Дата рождения", screen);
            Assert.Contains("Итого\n28\n14\n14", screen);
        }

        [Fact]
        public void VacationKindExpandsToItsPeriods()
        {
            Home();
            Do("tap userImage");
            Do("tap Лимиты отпусков");
            Assert.DoesNotContain("Период с", app.Phone.WaitFor("Итого"));
            var screen = Do("tap Ежегодный основной оплачиваемый отпуск");
            Assert.Contains("Период с", screen);
            // The expanded rows give the period bounds, then the vacation dates, then the same
            // three figures as the kind's total (28 = 14 + 14).
            Assert.Contains("01.02.2026\n31.01.2027\n03.08.2026\n16.08.2026\n28\n14\n14", screen);
            // A second tap on the same kind folds its periods again.
            Assert.DoesNotContain("Период с", Do("tap Ежегодный основной оплачиваемый отпуск"));
        }
    }
}
