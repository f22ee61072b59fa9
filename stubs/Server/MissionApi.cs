// Stand-in for the company backend: business trips (lists per traveller and per approver, answers,
// cancellation, recall, files, the trip web forms) and expense reports with their files.
using System.Net;
using lk.Core;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace lk.Server
{
    public static class MissionApi
    {
        const string Closed = "Закрыт", Pending = "На согласовании", Rework = "На доработке";

        public static void Map(WebApplication app, Store store)
        {
            // operation_code=1: the trips the user must approve, and his own trips sent back for rework
            // (the "Редактировать" cards); any other code: the user's own active trips.
            app.MapGet("/api/Mission/GetKomList", (HttpContext ctx, int operation_code) =>
            {
                var tab = Tab(store, ctx);
                lock (store.Lock)
                    return Json(Trips(store).Where(t => operation_code == 1
                            ? (string)t["Approver"] == tab && (string)t["Status"] == Pending || (string)t["Traveller"] == tab && (string)t["Status"] == Rework
                            : (string)t["Traveller"] == tab && (string)t["Status"] != "Отменена" && (string)t["Status"] != "Отклонена")
                        .Select(t => Order(store, t, tab, (string)t["Approver"], (string)t["Traveller"])).ToList());
            });
            app.MapGet("/api/Mission/KomInfo", (HttpContext ctx, string Guid) =>
            {
                lock (store.Lock)
                {
                    var t = Trip(store, ctx, Guid);
                    return Json(t == null ? "Командировка не найдена" : Html($"Командировка № {t["Number"]}",
                        ("Сотрудник", Name(store, t["Traveller"])), ("Согласующий", Name(store, t["Approver"])), ("Статус", t["Status"]),
                        ("Вид маршрута", t["RouteType"]), ("Организация", t["Organization"]), ("Город", t["City"]), ("Цель", t["Purpose"]),
                        ("Даты", $"{t["DateFrom"]} – {t["DateTo"]}"), ("Комментарий", t["Comment"])));
                }
            });
            // The approver's answer: approving closes the approval, rejecting keeps the comment.
            app.MapGet("/api/Mission/KomAns", (HttpContext ctx, string Guid, bool ans, string comment) =>
            {
                lock (store.Lock)
                {
                    var t = Trip(store, ctx, Guid);
                    if (t == null || (string)t["Approver"] != Tab(store, ctx) || (string)t["Status"] != Pending)
                        return Json(false);
                    t["Status"] = ans ? Closed : "Отклонена";
                    t["Comment"] = comment ?? "";
                    return Json(true);
                }
            });
            // The traveller cancels a closed trip; the reply is "Успешно" or the reason it can't be done.
            app.MapGet("/api/Mission/KomCancellation", (HttpContext ctx, string Guid) =>
            {
                lock (store.Lock)
                {
                    var t = Trip(store, ctx, Guid);
                    if (t == null || (string)t["Traveller"] != Tab(store, ctx))
                        return Json("Командировка не найдена");
                    if ((string)t["Status"] != Closed)
                        return Json("Отменить можно только командировку со статусом \"Закрыт\"");
                    if (store.List("expenseReports").Any(r => (string)r["MissionUID"] == Guid))
                        return Json("По командировке подан авансовый отчет, отмена невозможна");
                    t["Status"] = "Отменена";
                    return Json("Успешно");
                }
            });
            // The traveller recalls a trip awaiting approval; it comes back to him for rework.
            app.MapGet("/api/Mission/ReCallKom", (HttpContext ctx, string Guid) =>
            {
                lock (store.Lock)
                {
                    var t = Trip(store, ctx, Guid);
                    if (t == null || (string)t["Traveller"] != Tab(store, ctx) || (string)t["Status"] != Pending)
                        return Json(false);
                    t["Status"] = Rework;
                    t["ImprovementStage"] = "Доработка инициатором";
                    return Json(true);
                }
            });
            app.MapGet("/api/Mission/GetFiles", (HttpContext ctx, string Guid) =>
            {
                lock (store.Lock)
                {
                    var t = Trip(store, ctx, Guid);
                    return t == null ? Json("null") : Json(Files(t).Select(f => File(f, Guid, false)).ToList());
                }
            });
            app.MapPut("/api/Mission/GetFile", async (HttpContext ctx) =>
            {
                var asked = JObject.Parse(await new StreamReader(ctx.Request.Body).ReadToEndAsync());
                lock (store.Lock)
                {
                    var f = Files(Trip(store, ctx, (string)asked["Guid"])).FirstOrDefault(x => (string)x["FileName"] == (string)asked["FileName"]);
                    return f == null ? Json("null") : Json(File(f, (string)asked["Guid"], true));
                }
            });
            // Stores a sent file when its MD5 matches; the name is the (renamed) display name with the
            // original extension.
            app.MapPut("/api/Mission/LoadForServer", async (HttpContext ctx) =>
            {
                var sent = JObject.Parse(await new StreamReader(ctx.Request.Body).ReadToEndAsync());
                var bytes = sent["ByteArray"]?.Type == JTokenType.String ? Convert.FromBase64String((string)sent["ByteArray"]) : null;
                lock (store.Lock)
                {
                    var t = Trip(store, ctx, (string)sent["Guid"]);
                    if (t == null || bytes == null || (string)sent["Md5"] != CryptoHelper.ComputeMD5Checksum(bytes))
                        return Json("false");
                    var name = (string)sent["FileDisplayName"] + Path.GetExtension((string)sent["FileName"]);
                    var files = (JArray)(t["Files"] ??= new JArray());
                    files.OfType<JObject>().FirstOrDefault(x => (string)x["FileName"] == name)?.Remove();
                    files.Add(new JObject { ["FileName"] = name, ["FileDisplayName"] = sent["FileDisplayName"], ["Content"] = Convert.ToBase64String(bytes) });
                    return Json("true");
                }
            });

            // Expense reports pass their approvers in order; the employee's own step asks for a short report.
            app.MapGet("/api/Mission/GetExpenseReportList", (HttpContext ctx, int operation_code) =>
            {
                var tab = Tab(store, ctx);
                lock (store.Lock)
                    return Json(Reports(store).Where(r => operation_code == 1 ? (string)r["Status"] == Pending && Approver(r) == tab : (string)r["Employee"] == tab)
                        .Select(r => Order(store, r, tab, Approver(r) ?? (string)((JArray)r["Approvers"]).Last(), (string)r["Employee"])).ToList());
            });
            app.MapGet("/api/Mission/ERInfo", (HttpContext ctx, string Guid) =>
            {
                lock (store.Lock)
                {
                    var r = Report(store, ctx, Guid);
                    return Json(r == null ? "Авансовый отчет не найден" : Html($"Авансовый отчет № {r["Number"]}",
                        ("Сотрудник", Name(store, r["Employee"])), ("Статус", r["Status"]), ("Сумма", r["Sum"]),
                        ("Командировка", Trips(store).FirstOrDefault(t => (string)t["UID"] == (string)r["MissionUID"])?["Number"]),
                        ("Отчет о командировке", r["Report"]), ("Комментарий", r["Comment"])));
                }
            });
            app.MapGet("/api/Mission/ERAns", (HttpContext ctx, string Guid, bool ans, string comment) =>
            {
                lock (store.Lock)
                {
                    var r = Report(store, ctx, Guid);
                    if (r == null || (string)r["Status"] != Pending || Approver(r) != Tab(store, ctx))
                        return Json(false);
                    if (ans && Approver(r) == (string)r["Employee"])
                        r["Report"] = comment ?? "";
                    else
                        r["Comment"] = comment ?? "";
                    r["Stage"] = (int)r["Stage"] + 1;
                    r["Status"] = !ans ? "Отклонен" : Approver(r) == null ? "Утвержден" : Pending;
                    return Json(true);
                }
            });
            app.MapGet("/api/Mission/GetFilesExpense", (HttpContext ctx, string Guid) =>
            {
                lock (store.Lock)
                {
                    var r = Report(store, ctx, Guid);
                    return r == null ? Json("null") : Json(Files(r).Select(f => File(f, Guid, true)).ToList());
                }
            });

            // The trip form the app shows in its web view, for a signed-in user only: a new trip
            // (no UID), a closed trip to extend (Mission) or a recalled one to rework (MissionUpd).
            foreach (var form in new[] { "Mission", "MissionUpd" })
            {
                app.MapGet("/WS/" + form, (HttpContext ctx, string UID) =>
                {
                    if (store.UserOf(ctx) == null)
                        return Results.Text("Требуется вход", "text/plain; charset=utf-8", null, 401);
                    lock (store.Lock)
                    {
                        var t = string.IsNullOrEmpty(UID) ? new JObject() : Trip(store, ctx, UID);
                        if (t == null || t["UID"] != null && (string)t["Traveller"] != Tab(store, ctx))
                            return Results.Text("Командировка не найдена", "text/plain; charset=utf-8", null, 404);
                        string Field(string name, string caption) =>
                            $"<p>{caption}: <input name=\"{name}\" value=\"{WebUtility.HtmlEncode((string)t[name])}\"></p>";
                        return Results.Content("<html><body><h3>" + (t["UID"] == null ? "Новая командировка" : $"Командировка № {t["Number"]}") + "</h3>"
                            + $"<form method=\"post\" action=\"/WS/{form}?UID={UID}\">" + Field("Organization", "Организация назначения")
                            + Field("City", "Город назначения") + Field("Purpose", "Цель командировки") + Field("RouteType", "Вид маршрута")
                            + Field("DateFrom", "Дата начала") + Field("DateTo", "Дата окончания") + "<button>Отправить на согласование</button></form></body></html>",
                            "text/html; charset=utf-8");
                    }
                });
                app.MapPost("/WS/" + form, async (HttpContext ctx, string UID) =>
                {
                    var user = store.UserOf(ctx);
                    if (user == null)
                        return Results.Text("Требуется вход", "text/plain; charset=utf-8", null, 401);
                    var fields = await ctx.Request.ReadFormAsync();
                    lock (store.Lock)
                    {
                        var t = string.IsNullOrEmpty(UID) ? null : Trip(store, ctx, UID);
                        if (t == null)
                        {
                            var chief = store.FindUser((string)user["chiefLogin"]) ?? user;
                            store.List("missions").Add(t = new JObject
                            {
                                ["UID"] = System.Guid.NewGuid().ToString(), ["Number"] = $"КМ-{store.List("missions").Count + 101:D6}", ["Date"] = DateTime.Today,
                                ["Traveller"] = user["tabNumber"], ["Approver"] = chief["tabNumber"], ["Files"] = new JArray()
                            });
                        }
                        foreach (var name in new[] { "Organization", "City", "Purpose", "RouteType", "DateFrom", "DateTo" })
                            if (fields.ContainsKey(name))
                                t[name] = (string)fields[name];
                        t["Status"] = Pending;
                        t["ImprovementStage"] = "";
                        return Results.Content($"<html><body>Заявка № {t["Number"]} отправлена на согласование</body></html>", "text/html; charset=utf-8");
                    }
                });
            }
        }

        static IResult Json(object value) => Results.Content(JsonConvert.SerializeObject(value), "application/json; charset=utf-8");

        static string Tab(Store store, HttpContext ctx) => (string)store.UserOf(ctx)?["tabNumber"];

        static string Name(Store store, JToken tab) => (string)store.FindByTab((string)tab)?["name"] ?? "";

        static IEnumerable<JObject> Trips(Store store) => store.List("missions").OfType<JObject>();

        static IEnumerable<JObject> Reports(Store store) => store.List("expenseReports").OfType<JObject>();

        static IEnumerable<JObject> Files(JObject owner) => (owner?["Files"] as JArray)?.OfType<JObject>() ?? Enumerable.Empty<JObject>();

        /// <summary>A trip its traveller or approver may see; null otherwise.</summary>
        static JObject Trip(Store store, HttpContext ctx, string uid)
        {
            var tab = Tab(store, ctx);
            return Trips(store).FirstOrDefault(t => (string)t["UID"] == uid && ((string)t["Traveller"] == tab || (string)t["Approver"] == tab));
        }

        /// <summary>A report its employee or one of its approvers may see; null otherwise.</summary>
        static JObject Report(Store store, HttpContext ctx, string uid)
        {
            var tab = Tab(store, ctx);
            return Reports(store).FirstOrDefault(r => (string)r["UID"] == uid && ((string)r["Employee"] == tab || r["Approvers"].Any(a => (string)a == tab)));
        }

        /// <summary>The approver whose turn it is, null once every step has passed.</summary>
        static string Approver(JObject report) => (string)report["Approvers"].ElementAtOrDefault((int)report["Stage"]);

        /// <summary>A trip or report as the app's MissOrder.</summary>
        static object Order(Store store, JObject o, string tab, string approver, string employee) => new
        {
            Number = (string)o["Number"], Date = (DateTime)o["Date"], Reconciliation_Address = Name(store, approver), Employee = Name(store, employee),
            Status = (string)o["Status"], UID = (string)o["UID"], RouteType = (string)o["RouteType"] ?? "", isReport = approver == employee && approver == tab,
            ImprovementStage = (string)o["ImprovementStage"] ?? "", CanRecall = ((string)o["Status"] == Pending && employee == tab).ToString().ToLowerInvariant()
        };

        static object File(JObject f, string guid, bool withBytes)
        {
            var bytes = Convert.FromBase64String((string)f["Content"]);
            return new
            {
                FileName = (string)f["FileName"], FileDisplayName = (string)f["FileDisplayName"], ByteArray = withBytes ? bytes : null,
                Md5 = CryptoHelper.ComputeMD5Checksum(bytes), Guid = guid
            };
        }

        static string Html(string title, params (string Caption, JToken Value)[] rows) =>
            $"<html><body><h3>{WebUtility.HtmlEncode(title)}</h3><table>"
            + string.Concat(rows.Where(r => !string.IsNullOrEmpty((string)r.Value)).Select(r => $"<tr><td>{r.Caption}</td><td>{WebUtility.HtmlEncode((string)r.Value)}</td></tr>"))
            + "</table></body></html>";
    }
}
