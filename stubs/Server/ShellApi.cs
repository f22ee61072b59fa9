// Stand-in for the company backend: the main screen's calls (version check and history, news)
// and feedback. Versions come from "versions" (oldest first), news from "news", and the feedback
// received is kept in "feedback".
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace lk.Server
{
    public static class ShellApi
    {
        public static void Map(WebApplication app, Store store)
        {
            // [status, latest version]: the status says "Устаревшая версия" when a newer one exists.
            app.MapGet("/api/Content/CheckVersion", (string VersionOnPhone) =>
            {
                var latest = Versions(store).Last();
                var outdated = Compare(VersionOnPhone, (string)latest["version"]) < 0;
                return Json(new[] { outdated ? "Устаревшая версия" : "Актуальная версия", (string)latest["version"] });
            }).AllowAnonymous();

            // [[label, notes], ...] oldest first: the whole history up to the phone's version, or
            // that version alone.
            app.MapGet("/api/Content/VersionInfo", (string version, bool history) =>
                Json(Versions(store)
                    .Where(v => history ? Compare((string)v["version"], version) <= 0 : (string)v["version"] == version)
                    .Select(v => new[] { $"Версия {v["version"]} от {v["date"]}", (string)v["notes"] })))
                .AllowAnonymous();

            // The news oldest first (the app shows them newest first).
            app.MapGet("/api/Content/GetInfoNews", () =>
            {
                lock (store.Lock)
                    return Json(store.List("news").OrderBy(n => (DateTime?)n["NewsDate"]));
            }).AllowAnonymous();

            app.MapGet("/api/Personal/Feedback", (HttpContext ctx, string text) =>
            {
                if (string.IsNullOrWhiteSpace(text))
                    return Json(false);
                var feedback = store.List("feedback");
                lock (store.Lock)
                    feedback.Add(new JObject { ["login"] = store.UserOf(ctx)["login"], ["date"] = DateTime.Now, ["text"] = text });
                return Json(true);
            });
        }

        static List<JToken> Versions(Store store)
        {
            lock (store.Lock)
                return store.List("versions").ToList();
        }

        static int Compare(string a, string b) =>
            Version.TryParse(a, out var x) && Version.TryParse(b, out var y) ? x.CompareTo(y) : string.CompareOrdinal(a, b);

        static IResult Json(object value) => Results.Content(JsonConvert.SerializeObject(value), "application/json; charset=utf-8");
    }
}
