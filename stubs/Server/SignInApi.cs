// Stand-in for the company backend: what the app asks about the signed-in employee (tab number,
// name, profile, push device ids) and the individual password ("indPass" on the user: the hash
// the app posts; the AES key of PassCheck, payslips and 2-NDFL is "R" + it).
using lk.Core;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace lk.Server
{
    public static class SignInApi
    {
        public static void Map(WebApplication app, Store store)
        {
            app.MapGet("/api/Personal/GetTabnum", (HttpContext ctx) => Json((string)store.UserOf(ctx)["tabNumber"]));
            app.MapGet("/api/Card/GetUserNameInfo", (HttpContext ctx) => Json((string)store.UserOf(ctx)["name"]));
            // Unread private messages ("privateMessages": IdUser is the tab number), counted after sign-in.
            app.MapGet("/api/Card/GetUnreadMessagesCountInfo", (HttpContext ctx) =>
            {
                var tab = (string)store.UserOf(ctx)["tabNumber"];
                var messages = store.List("privateMessages");
                lock (store.Lock)
                    return Json(messages.Count(m => (string)m["IdUser"] == tab && (bool?)m["IsRead"] != true));
            });

            // Push device ids, kept per login under "pushDevices".
            app.MapGet("/api/Personal/AddIndividualId", (HttpContext ctx) =>
            {
                var q = ctx.Request.Query;
                string deviceId = q["deviceId"];
                var login = (string)store.UserOf(ctx)["login"];
                var devices = store.List("pushDevices");
                lock (store.Lock)
                {
                    devices.Where(d => (string)d["login"] == login && (string)d["deviceId"] == deviceId).ToList().ForEach(d => d.Remove());
                    devices.Add(new JObject { ["login"] = login, ["deviceId"] = deviceId, ["platform"] = (string)q["platform"], ["senderType"] = (string)q["senderType"] });
                }
                return Json(true);
            });
            app.MapGet("/api/Personal/RemoveIndividualId", (HttpContext ctx) =>
            {
                var login = (string)store.UserOf(ctx)["login"];
                var devices = store.List("pushDevices");
                lock (store.Lock)
                    devices.Where(d => (string)d["login"] == login).ToList().ForEach(d => d.Remove());
                return Json(true);
            });

            // The profile as the JSON string of Base64 AES under the key the cabinet decrypts with.
            app.MapGet("/api/Personal/GetPersonInfo", (HttpContext ctx) =>
            {
                var user = store.UserOf(ctx);
                JObject extra, boss;
                lock (store.Lock)
                    extra = (JObject)store.Data["persons"]?[(string)user["login"]] ?? new JObject();
                boss = store.FindUser((string)user["chiefLogin"]);
                var person = new JObject
                {
                    ["PerNR"] = user["tabNumber"], ["EMail"] = user["email"], ["FIO"] = user["name"],
                    ["DivName"] = user["department"], ["FioBoss"] = boss?["name"] ?? "",
                };
                person.Merge(extra);
                var cipher = CryptoHelper.EncryptAes(person.ToString(Formatting.None), CryptoHelper.GetHash("<ENCRYPTION_KEY>"), Convert.FromBase64String(CryptoHelper.sao));
                return Json(Convert.ToBase64String(cipher));
            });

            // The individual password: whether one exists, setting it, and the check the app
            // decrypts with the key it derives from what the user typed.
            app.MapGet("/api/Personal/Check", (HttpContext ctx) => Json(!string.IsNullOrEmpty((string)store.UserOf(ctx)["indPass"])));
            app.MapPost("/api/Personal/iPassPost", async (HttpContext ctx) =>
            {
                var body = JObject.Parse(await new StreamReader(ctx.Request.Body).ReadToEndAsync());
                var pass = (string)body["pass"];
                if (string.IsNullOrEmpty(pass))
                    return Json(false);
                lock (store.Lock)
                    store.UserOf(ctx)["indPass"] = pass;
                return Json(true);
            });
            app.MapGet("/api/Personal/PassCheck", (HttpContext ctx) =>
            {
                var indPass = (string)store.UserOf(ctx)["indPass"];
                if (string.IsNullOrEmpty(indPass))
                    return Json("NoPass");
                return Json(Convert.ToBase64String(CryptoHelper.EncryptAes("true", "R" + indPass, Convert.FromBase64String(CryptoHelper.sao))));
            });
        }

        static IResult Json(object value) => Results.Content(JsonConvert.SerializeObject(value), "application/json; charset=utf-8");
    }
}
