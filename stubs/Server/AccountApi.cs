// Stand-in for the company backend: sign-in (the AD check and the OAuth password grant) and the
// network password change.
using lk.Core;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace lk.Server
{
    public static class AccountApi
    {
        public static void Map(WebApplication app, Store store)
        {
            // OAuth2 password grant: access_token, or error and error_description with 400.
            app.MapPost("/token", async (HttpRequest request) =>
            {
                var form = await request.ReadFormAsync();
                var user = store.FindUser(form["username"]);
                if (form["grant_type"] != "password" || user == null || (string)user["password"] != form["password"])
                    return Results.Content(JsonConvert.SerializeObject(new { error = "invalid_grant", error_description = "Неверное имя пользователя или пароль." }), "application/json", null, 400);
                return Results.Json(new { access_token = store.IssueToken(user), token_type = "bearer", expires_in = 86400 });
            });

            // The AD check: the JSON string "Ok|<display name>", or "error|Authorization".
            app.MapPost("/api/Account/ADAuthorization", async (HttpRequest request) =>
            {
                var body = JObject.Parse(await new StreamReader(request.Body).ReadToEndAsync());
                var user = store.FindUser((string)body["Login"]);
                if (user == null || (string)user["password"] != (string)body["Password"])
                    return Json("error|Authorization");
                return Json("Ok|" + (string)user["name"]);
            }).AllowAnonymous();

            // The body is the JSON string of Base64 AES of {"OldPass","NewPass"} under the key
            // "R" + the user's individual password hash; the reply is shown to the user as it is.
            app.MapPost("/api/Account/ChangePassword", async (HttpContext ctx) =>
            {
                var body = JToken.Parse(await new StreamReader(ctx.Request.Body).ReadToEndAsync());
                var user = store.UserOf(ctx);
                var indPass = (string)user["indPass"];
                if (string.IsNullOrEmpty(indPass))
                    return Results.Text("Сначала создайте индивидуальный пароль");
                JObject change;
                try
                {
                    change = JObject.Parse(CryptoHelper.DecryptAes(Convert.FromBase64String((string)body), "R" + indPass, Convert.FromBase64String(CryptoHelper.sao)));
                }
                catch
                {
                    return Results.Text("Неверный индивидуальный пароль");
                }
                lock (store.Lock)
                {
                    if ((string)user["password"] != (string)change["OldPass"])
                        return Results.Text("Неверный текущий пароль");
                    if (string.IsNullOrEmpty((string)change["NewPass"]))
                        return Results.Text("Новый пароль не может быть пустым");
                    user["password"] = (string)change["NewPass"];
                }
                return Results.Text("Пароль успешно изменен");
            });
        }

        /// <summary>A JSON answer as Json.NET writes it (Cyrillic unescaped, as the app reads it raw).</summary>
        static IResult Json(object value) => Results.Content(JsonConvert.SerializeObject(value), "application/json; charset=utf-8");
    }
}
