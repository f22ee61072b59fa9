// Stand-in for the company backend: sign-in (the AD check and the OAuth password grant).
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
        }
    }
}
