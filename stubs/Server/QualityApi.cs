// Stand-in for the company backend: quality (news from "qualityNews", hotline topics from
// "qualityTopics", appeals kept in "qualityAppeals", documents from "qualityDocs"), vacancies
// (groups from "vacancies"), the useful contacts (department groups from "phoneBook") and the
// address book (the users with their "persons" entries).
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace lk.Server
{
    public static class QualityApi
    {
        public static void Map(WebApplication app, Store store)
        {
            // Oldest first: the app shows the last one received first.
            app.MapGet("/api/Quality/GetNews", () => Json(Locked(store, () => store.List("qualityNews").OrderBy(n => (DateTime?)n["NewsDate"]).ToList())));

            // string[][]: the first array is the list of topics.
            app.MapGet("/api/Quality/GetData", () => Json(new[] { Locked(store, () => store.List("qualityTopics").Values<string>().ToArray()) }));

            // Answered as plain text, shown as is; "успешно" means the appeal was taken.
            app.MapPost("/api/Quality/Send", async (HttpContext ctx) =>
            {
                var appeal = JObject.Parse(await new StreamReader(ctx.Request.Body).ReadToEndAsync());
                var user = store.UserOf(ctx);
                var topics = Locked(store, () => store.List("qualityTopics").Values<string>().ToList());
                if (!topics.Contains((string)appeal["Theme"]) || string.IsNullOrWhiteSpace((string)appeal["Text"]))
                    return Results.Text("Обращение не принято: укажите тему и суть обращения");
                if (!(bool)appeal["Accept"] && (string.IsNullOrWhiteSpace((string)appeal["Works"]) || string.IsNullOrWhiteSpace((string)appeal["Department"])))
                    return Results.Text("Обращение не принято: дайте согласие или укажите место работы");
                // Who wrote it is kept only with the consent; otherwise the appeal stays anonymous.
                appeal["Id"] = Locked(store, () => store.List("qualityAppeals").Count + 1);
                appeal["Date"] = DateTime.Now;
                appeal["Login"] = (bool)appeal["Accept"] ? user["login"] : null;
                appeal["FIO"] = (bool)appeal["Accept"] ? user["name"] : null;
                appeal["EMail"] = (bool)appeal["Accept"] ? user["email"] : null;
                Locked(store, () => { store.List("qualityAppeals").Add(appeal); return 0; });
                return Results.Text($"Обращение №{appeal["Id"]} успешно отправлено");
            });

            app.MapGet("/api/Quality/GetDocumentsNames", () => Json(new JObject
            {
                ["status"] = "ok",
                ["fileData"] = Locked(store, () => new JArray(store.List("qualityDocs")))
            }));

            // [{VacHead, VacDic: {title: url}}]; open to guests.
            app.MapGet("/api/Vacancies/GetVacancies", () => Json(Locked(store, () => store.List("vacancies")
                .Select(g => new JObject { ["VacHead"] = g["VacHead"], ["VacDic"] = new JObject(g["Items"].Select(v => new JProperty((string)v["Title"], v["Url"]))) })
                .ToList()))).AllowAnonymous();

            // The vacancy's HTML as a JSON string ("" when unknown).
            app.MapGet("/api/Vacancies/GetInfo", (HttpContext ctx) =>
            {
                var url = (string)ctx.Request.Query["url"] ?? "";
                return Json(Vacancies(store).FirstOrDefault(v => (string)v["Url"] == url)?["Html"]?.ToString() ?? "");
            }).AllowAnonymous();

            // The older page: every vacancy on one HTML page, as a JSON string.
            app.MapGet("/api/Vacancies/GetVac", () => Json(string.Concat(Locked(store, () => store.List("vacancies").Select(g =>
                $"<h3>{g["VacHead"]}</h3>" + string.Concat(g["Items"].Select(v => $"<p><a href=\"{v["Url"]}\">{v["Title"]}</a></p>"))).ToList()))))
                .AllowAnonymous();

            // [{Name, Data: [{Name, Subject, WorkTime, PopupViewModels: [{Name, Phone, Email}]}]}]
            app.MapGet("/api/Content/GetPhones", () => Json(Locked(store, () => new JArray(store.List("phoneBook")))));

            // List<UserAD> of the users whose name contains the text, or the literal null when none does.
            app.MapGet("/api/Personal/GetUserAD", (HttpContext ctx) =>
            {
                var userName = (string)ctx.Request.Query["userName"];
                var found = Locked(store, () => store.Users.OfType<JObject>()
                    .Where(u => !string.IsNullOrWhiteSpace(userName) && ((string)u["name"]).Contains(userName.Trim(), StringComparison.OrdinalIgnoreCase))
                    .Select(u => new JObject
                    {
                        ["FIO"] = u["name"], ["EMail"] = u["email"], ["Department"] = u["department"], ["Company"] = u["company"], ["OfficeName"] = u["office"],
                        ["Phone"] = store.Data["persons"]?[(string)u["login"]]?["Phone"], ["Title"] = store.Data["persons"]?[(string)u["login"]]?["PostName"]
                    }).ToList());
                return Json(found.Count == 0 ? null : found);
            });
        }

        static List<JToken> Vacancies(Store store) => Locked(store, () => store.List("vacancies").SelectMany(g => g["Items"]).ToList());

        static T Locked<T>(Store store, Func<T> read)
        {
            lock (store.Lock)
                return read();
        }

        static IResult Json(object value) => Results.Content(JsonConvert.SerializeObject(value), "application/json; charset=utf-8");
    }
}
