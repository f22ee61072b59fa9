// Stand-in for the company backend: the manager's cabinet and vacation limits. A manager is a user
// marked "chief"; his subordinates are the users whose "chiefLogin" is his login. "chiefCab" holds
// by tab number each employee's post, contacts, birthday, avatar, absences and vacation kinds
// (periods with their days and the spans used). A day's attendance follows from them: an absence
// or a vacation span is "Неявка" with its code, a weekend "Неявка" "В", any other day "Явка" "Я".
using System.Globalization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace lk.Server
{
    public static class ChiefApi
    {
        static readonly string[] Slots = { "First", "Second", "Third" };

        public static void Map(WebApplication app, Store store)
        {
            app.MapGet("/api/Content/CheckChief", (HttpContext ctx) => Json(IsChief(store.UserOf(ctx))));

            // One model: the counters of the day and the subordinates under a header row per department.
            app.MapGet("/api/Content/GetInfoForChief", (HttpContext ctx, string date) =>
            {
                var chief = store.UserOf(ctx);
                if (!IsChief(chief))
                    return Json(new JArray());
                var day = Day(date);
                lock (store.Lock)
                {
                    var staff = store.Users.OfType<JObject>().Where(u => (string)u["chiefLogin"] == (string)chief["login"]).ToList();
                    var rows = new JArray();
                    foreach (var department in staff.GroupBy(u => (string)u["department"]))
                    {
                        rows.Add(new JObject { ["FIO"] = null, ["Post"] = department.Key, ["IsAppearance"] = "Всего" });
                        foreach (var user in department)
                            rows.Add(Row(store, user, day));
                    }
                    int present = rows.Count(r => (string)r["IsAppearance"] == "Явка");
                    return Json(new JArray(new JObject
                    {
                        ["ssch"] = staff.Count.ToString(), ["appearances"] = present.ToString(),
                        ["notAppearances"] = (staff.Count - present).ToString(), ["sschOrAll"] = "ССЧ",
                        ["departmentName"] = chief["department"], ["Employees"] = rows,
                    }));
                }
            });

            // A subordinate's birthday and avatar link; blank for anyone else.
            app.MapGet("/api/Content/GetBDate", (HttpContext ctx, string tabNumber) =>
            {
                lock (store.Lock)
                {
                    var entry = Entry(store, Subordinate(store, ctx, tabNumber));
                    return Json(new JObject { ["BirthDay"] = entry?["birthDay"] ?? "", ["LinkAvatar"] = entry?["avatar"] ?? "" });
                }
            });

            // The signed-in user's own limits, or a subordinate's by TabNum; Fio "NOTALLOWED" for others.
            app.MapGet("/api/Content/GetInfoLimits", (HttpContext ctx, string date, string TabNum) =>
            {
                lock (store.Lock)
                {
                    var me = store.UserOf(ctx);
                    var user = string.IsNullOrEmpty(TabNum) || TabNum == (string)me["tabNumber"] ? me : Subordinate(store, ctx, TabNum);
                    return Json(user == null ? new JObject { ["Fio"] = "NOTALLOWED" } : Limits(store, user, Day(date)));
                }
            });
        }

        static bool IsChief(JObject user) => user != null && (bool?)user["chief"] == true;

        static JObject Subordinate(Store store, HttpContext ctx, string tabNumber)
        {
            var chief = store.UserOf(ctx);
            var user = store.FindByTab(tabNumber);
            return IsChief(chief) && user != null && (string)user["chiefLogin"] == (string)chief["login"] ? user : null;
        }

        static JObject Entry(Store store, JObject user) =>
            user == null ? null : store.Data["chiefCab"]?[(string)user["tabNumber"]] as JObject ?? new JObject();

        static DateTime Day(string date) =>
            DateTime.TryParseExact(date, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var day) ? day : DateTime.Today;

        static DateTime D(JToken date) => DateTime.ParseExact((string)date, "yyyy-MM-dd", CultureInfo.InvariantCulture);

        static string Text(DateTime date) => date.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture);

        /// <summary>Every span the employee is away: absences, then vacations with their kind's code.</summary>
        static IEnumerable<(DateTime From, DateTime To, string Code, string Status)> Away(JObject entry) =>
            (entry["absences"] ?? new JArray()).Select(a => (D(a["from"]), D(a["to"]), (string)a["code"], (string)a["status"]))
            .Concat(from kind in entry["vacations"] ?? new JArray()
                    from period in kind["periods"]
                    from used in period["used"]
                    select (D(used[0]), D(used[1]), (string)kind["code"], "Отпуск"));

        /// <summary>A subordinate's row: contacts, the day's attendance and the vacation figures.</summary>
        static JObject Row(Store store, JObject user, DateTime day)
        {
            var entry = Entry(store, user);
            bool weekend = day.DayOfWeek == DayOfWeek.Saturday || day.DayOfWeek == DayOfWeek.Sunday;
            var away = Away(entry).Where(a => a.From <= day && day <= a.To).Select(a => (a.Code, a.Status)).FirstOrDefault();
            var (code, status) = away.Code != null ? away : weekend ? ("В", "Выходной") : ("Я", "Явка");
            var limits = Limits(store, user, day);
            return new JObject
            {
                ["FIO"] = user["name"], ["Post"] = entry["post"], ["Contacts"] = entry["contacts"], ["TabNumber"] = user["tabNumber"],
                ["Code"] = code, ["Time"] = code == "Я" ? "8" : "0", ["CommTimeFond"] = weekend ? "0" : "8", ["Status"] = status,
                ["VacationPeriod"] = limits["VacationPeriod"], ["AllLimits"] = limits["RemainsCounts"],
                ["IsAppearance"] = code == "Я" ? "Явка" : "Неявка",
            };
        }

        /// <summary>
        /// The limits on a day: the periods begun by then, each with a row per span used (the days
        /// left after it) or one row when none is used; up to three kinds in the slots. UsedCounts
        /// counts the planned spans too, VacationRemain only the days up to the day.
        /// </summary>
        static JObject Limits(Store store, JObject user, DateTime day)
        {
            var entry = Entry(store, user);
            var result = new JObject { ["Fio"] = user["name"], ["TabNum"] = user["tabNumber"], ["Post"] = entry["post"], ["Office"] = user["department"] };
            var types = new JArray();
            int all = 0, used = 0, usedToDay = 0;
            foreach (var kind in entry["vacations"] ?? new JArray())
            {
                int count = 0, spent = 0;
                var list = new JArray();
                foreach (var period in kind["periods"].Where(p => D(p["from"]) <= day))
                {
                    int limit = (int)period["days"], left = limit;
                    count += limit;
                    string color = D(period["to"]) >= day ? "#E6EEF5" : "White";
                    JObject Line(string start, string end, int days) => new JObject
                    {
                        ["CanBeUsedFromDate"] = Text(D(period["from"])), ["CanBeUsedForDate"] = Text(D(period["to"])),
                        ["StartUsing"] = start, ["EndUsing"] = end, ["LimitsCount"] = limit.ToString(),
                        ["Using"] = days.ToString(), ["LimitsRemain"] = left.ToString(), ["Color"] = color,
                    };
                    if (!period["used"].Any())
                        list.Add(Line("", "", 0));
                    foreach (var span in period["used"])
                    {
                        DateTime from = D(span[0]), to = D(span[1]);
                        int days = (to - from).Days + 1;
                        left -= days;
                        spent += days;
                        usedToDay += Math.Clamp((day - from).Days + 1, 0, days);
                        list.Add(Line(Text(from), Text(to), days));
                    }
                }
                all += count;
                used += spent;
                types.Add(new JObject { ["Code"] = kind["code"], ["Name"] = kind["name"], ["Count"] = count.ToString(), ["Used"] = spent.ToString(), ["Remain"] = (count - spent).ToString() });
                if (types.Count <= Slots.Length)
                {
                    string slot = Slots[types.Count - 1];
                    result[$"Has{slot}Vacation"] = true;
                    result[$"CodeOf{slot}Vacation"] = kind["code"];
                    result[$"NameOf{slot}Vacation"] = kind["name"];
                    result[$"{slot}VacationList"] = list;
                }
            }
            // The vacation under way on the day, else the next one planned.
            var next = Away(entry).Where(a => a.Status == "Отпуск" && a.To >= day).OrderBy(a => a.From).FirstOrDefault();
            result["VacationPeriod"] = next.Code == null ? "" : $"{Text(next.From)} - {Text(next.To)}";
            result["VacationRemain"] = (all - usedToDay).ToString();
            result["VacationTypesList"] = types;
            result["AllCounts"] = all.ToString();
            result["UsedCounts"] = used.ToString();
            result["RemainsCounts"] = (all - used).ToString();
            return result;
        }

        static IResult Json(object value) => Results.Content(JsonConvert.SerializeObject(value), "application/json; charset=utf-8");
    }
}
