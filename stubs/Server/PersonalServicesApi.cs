// Stand-in for the company backend: private messages and pushes, the chat bot page and its token,
// surveys, the loyalty offers, the portal login, the adaptation token and the transport card
// switch; and, for runs here, the least of the outside sites these open (the learning portal and
// the portal, the adaptation site, the transport card site), which the app reaches through the
// settings LK_LEARNING_PORTAL_URL, LK_PORTAL_URL, LK_ADAPTATION_URL and LK_TRANSPORT_CARD_URL.
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace lk.Server
{
    public static class PersonalServicesApi
    {
        public static void Map(WebApplication app, Store store)
        {
            app.MapGet("/api/Content/GetPrivateMessage", (HttpContext ctx) => Json(Own(store, ctx, "privateMessages", "IdUser").OrderBy(m => (DateTime)m["MsDate"])));
            // The app compares the lowercased body with true, so the answer is not a JSON string.
            app.MapGet("/api/Content/DeletePrivateMessage", (HttpContext ctx) =>
            {
                var message = Own(store, ctx, "privateMessages", "IdUser").FirstOrDefault(m => (string)m["Id"] == ctx.Request.Query["id"]);
                lock (store.Lock)
                    message?.Remove();
                return Results.Content(message != null ? "true" : "false", "application/json");
            });
            app.MapGet("/api/Personal/GetPushes", (HttpContext ctx) => Json(Own(store, ctx, "pushes", "IdUser").OrderBy(p => (DateTime)p["Date"])));

            // The chat bot page: ConnAs(token, callback), StopConn() and CallSupport().
            app.MapGet("/chatbot", () => Results.Content(ChatPage, "text/html; charset=utf-8"));
            app.MapPost("/chatbot/auth/mobiletoken", async (HttpRequest request) =>
            {
                var body = JObject.Parse(await new StreamReader(request.Body).ReadToEndAsync());
                var user = store.FindUser((string)body["Item1"]);
                if (user == null || (string)user["password"] != (string)body["Item2"])
                    return Results.Content("", "text/plain", null, 401);
                return Results.Content(store.IssueToken(user), "text/plain");
            });
            app.MapPost("/chatbot/support", (HttpContext ctx) =>
            {
                var user = store.UserOf(ctx);
                if (user == null)
                    return Results.StatusCode(401);
                lock (store.Lock)
                    store.List("supportCalls").Add(new JObject { ["login"] = user["login"], ["date"] = DateTime.Now });
                return Results.Ok();
            });

            app.MapGet("/api/surveys/GetStatus", (HttpContext ctx) => Json(Own(store, ctx, "surveyStatuses", "idUser")));
            app.MapGet("/api/surveys/GetSurveys/GetSurvey", (HttpContext ctx) =>
            {
                var site = $"{ctx.Request.Scheme}://{ctx.Request.Host}";
                lock (store.Lock)
                    return Json(store.List("surveys").Where(s => (string)s["id"] == ctx.Request.Query["id"])
                        .Select(s => new JObject { ["Link"] = ((string)s["Link"]).StartsWith("/") ? site + s["Link"] : s["Link"], ["Name"] = s["Name"], ["DateActive"] = s["DateActive"], ["Description"] = s["Description"] }));
            });
            app.MapGet("/api/SaveStatus/SaveStatusUser", (HttpContext ctx) =>
            {
                var status = Own(store, ctx, "surveyStatuses", "idUser").FirstOrDefault(s => (string)s["idSurvey"] == ctx.Request.Query["idSurvey"]);
                lock (store.Lock)
                    if (status != null)
                        status["status"] = "complete";
                return Json(status != null ? "success" : "error");
            });
            app.MapGet("/surveys/{id}", (string id) =>
            {
                lock (store.Lock)
                {
                    var survey = store.List("surveys").FirstOrDefault(s => (string)s["id"] == id);
                    return survey == null ? Results.NotFound() : Html($"<h1>{survey["Name"]}</h1><p>{survey["Description"]}</p><form><input name=\"answer\" /><button>Отправить</button></form>");
                }
            });

            app.MapGet("/api/Content/GetLoyalty", () =>
            {
                lock (store.Lock)
                    return Json(store.List("loyalty"));
            }).AllowAnonymous();

            // The portal login of the user ({Login, Password}, empty when the user has none), and
            // the portal itself, which knows its users by basic auth.
            app.MapGet("/api/PortalAuth/GetPortalData", (HttpContext ctx) =>
            {
                var account = Own(store, ctx, "portalAccounts", "login").FirstOrDefault();
                return Json(new { Login = (string)account?["portalLogin"] ?? "", Password = (string)account?["portalPassword"] ?? "" });
            });
            app.MapGet("/learning-portal/view_doc.html", (HttpContext ctx) => Portal(store, ctx));
            app.MapGet("/portal/view_doc.html", (HttpContext ctx) => Portal(store, ctx));

            // The adaptation site takes a one-time token issued to the users it knows.
            app.MapGet("/api/PortalAuth/GetAdaptationToken", (HttpContext ctx) =>
            {
                var user = store.UserOf(ctx);
                lock (store.Lock)
                {
                    if (!store.List("adaptationLogins").Any(l => (string)l == (string)user["login"]))
                        return Json("");
                    var token = Guid.NewGuid().ToString("N");
                    store.List("adaptationTokens").Add(new JObject { ["token"] = token, ["login"] = user["login"] });
                    return Json(token);
                }
            });
            app.MapGet("/adaptation", (HttpContext ctx) =>
            {
                JToken entry;
                lock (store.Lock)
                    entry = store.List("adaptationTokens").FirstOrDefault(t => (string)t["token"] == ctx.Request.Query["token"]);
                return entry == null ? Results.StatusCode(403) : Html($"<h1>Адаптация</h1><p>{store.FindUser((string)entry["login"])["name"]}</p>");
            });

            // The app compares the body with true, so it is not a JSON string.
            app.MapGet("/api/Personal/IsTransportCardEnable", (HttpContext ctx) =>
            {
                var login = (string)store.UserOf(ctx)["login"];
                lock (store.Lock)
                    return Results.Content(store.List("transportCardLogins").Any(l => (string)l == login) ? "true" : "false", "application/json");
            });
            app.MapGet("/transport-card/default.aspx", () =>
                Html("<form id=\"form1\"><label>Номер карты</label><input id=\"cardnum\" name=\"cardnum\" /><input type=\"submit\" id=\"Button2\" value=\"Проверить баланс\" /></form>"));
        }

        /// <summary>The entries of the list that belong to the signed-in user (by tab number, or login for "login").</summary>
        static List<JToken> Own(Store store, HttpContext ctx, string list, string key)
        {
            var user = store.UserOf(ctx);
            var id = (string)user[key == "login" ? "login" : "tabNumber"];
            lock (store.Lock)
                return store.List(list).Where(e => (string)e[key] == id).ToList();
        }

        static IResult Portal(Store store, HttpContext ctx)
        {
            string header = ctx.Request.Headers.Authorization;
            var pair = header != null && header.StartsWith("Basic ") ? Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6))).Split(':', 2) : new string[2];
            JToken account;
            lock (store.Lock)
                account = store.List("portalAccounts").FirstOrDefault(a => (string)a["portalLogin"] == pair[0] && (string)a["portalPassword"] == pair.ElementAtOrDefault(1));
            if (account == null)
            {
                ctx.Response.Headers.WWWAuthenticate = "Basic realm=\"portal\"";
                return Results.Content("<html><body>Вход на портал</body></html>", "text/html; charset=utf-8", null, 401);
            }
            return Html($"<a href=\"view_doc.html?mode=my_account\">{store.FindUser((string)account["login"])["name"]}</a><p>Мои курсы</p>");
        }

        static IResult Html(string body) => Results.Content($"<html><body>{body}</body></html>", "text/html; charset=utf-8");

        static IResult Json(object value) => Results.Content(JsonConvert.SerializeObject(value), "application/json; charset=utf-8");

        const string ChatPage = @"<html><head><meta charset=""utf-8"" /></head><body>
<div id=""chat"">Чат-бот</div>
<script>
var chatToken = null;
function ConnAs(token, callback) {
    chatToken = token;
    document.getElementById('chat').innerText = token ? 'Здравствуйте! Чем могу помочь?' : 'Не удалось подключиться к чату';
    if (callback) callback(token ? 'ok' : 'error');
}
function StopConn() { chatToken = null; }
function CallSupport() {
    if (chatToken)
        fetch('/chatbot/support', { method: 'POST', headers: { Authorization: 'Bearer ' + chatToken } })
            .then(function () { document.getElementById('chat').innerText = 'Консультант подключится к чату'; });
}
</script></body></html>";
    }
}
