// Stand-in for the company backend: the taxi order form. The user's phone comes from the profile
// ("persons", by login), address suggestions from "taxiAddresses", and the orders placed are kept
// in "taxiOrders".
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace lk.Server
{
    public static class TaxiApi
    {
        public static void Map(WebApplication app, Store store)
        {
            // The signed-in user's phone as a JSON string ("" when none is known).
            app.MapGet("/api/Personal/GetPhone", (HttpContext ctx) =>
            {
                var login = (string)store.UserOf(ctx)["login"];
                lock (store.Lock)
                    return Json((string)store.Data["persons"]?[login]?["Phone"] ?? "");
            });

            // [{Id, Address}] whose address holds the text, at most ten.
            app.MapGet("/api/Content/SearchAddress", (string text) =>
            {
                lock (store.Lock)
                    return Json(store.List("taxiAddresses").Where(a => ((string)a["Address"]).Contains(text ?? "", StringComparison.OrdinalIgnoreCase)).Take(10).ToList());
            });

            // Stores the order under the signed-in user and answers a JSON string; "принята" means taken.
            app.MapPost("/api/Taxi/Add", async (HttpContext ctx) =>
            {
                var order = JObject.Parse(await new StreamReader(ctx.Request.Body).ReadToEndAsync());
                var user = store.UserOf(ctx);
                if (string.IsNullOrWhiteSpace((string)order["FROM"]) || string.IsNullOrWhiteSpace((string)order["TO"]) || ((string)order["PHONE"])?.Length != 12)
                    return Json("Заявка отклонена: укажите адреса и телефон");
                order["FIO"] = user["name"];
                order["Login"] = user["login"];
                lock (store.Lock)
                {
                    var orders = store.List("taxiOrders");
                    order["Id"] = orders.Count + 1;
                    orders.Add(order);
                }
                return Json($"Заявка №{order["Id"]} принята, ожидайте звонка диспетчера");
            });
        }

        static IResult Json(object value) => Results.Content(JsonConvert.SerializeObject(value), "application/json; charset=utf-8");
    }
}
