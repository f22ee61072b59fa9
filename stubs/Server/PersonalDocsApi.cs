// Stand-in for the company backend: payslips and 2-NDFL (AES under "R" + the user's individual
// password hash "indPass", as the app decrypts them), certificate types, and certificate orders.
using System.Globalization;
using lk.Core;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace lk.Server
{
    public static class PersonalDocsApi
    {
        public static void Map(WebApplication app, Store store)
        {
            // Own payslip (tabNum empty) or, for a manager, an employee's; date is yyyy-MM-dd.
            app.MapGet("/api/Personal/GetRash", (HttpContext ctx) =>
            {
                var user = store.UserOf(ctx);
                string tabNum = ctx.Request.Query["tabNum"], date = ctx.Request.Query["date"];
                var target = string.IsNullOrEmpty(tabNum) ? user : store.FindByTab(tabNum);
                if (target == null || target != user && (string)target["chiefLogin"] != (string)user["login"])
                    return Json("Ошибка: нет доступа к расчетному листу сотрудника");
                if (string.IsNullOrEmpty((string)user["indPass"]))
                    return Json("Ошибка: не задан индивидуальный пароль");
                var slip = Payslip(store, target, date);
                if (slip == null)
                    return Json($"Ошибка: расчетный лист за {Month(date)} не сформирован");
                return Encrypted(slip, (string)user["indPass"]);
            });

            // Sends the own payslip PDF by mail when the hash names that payslip (Fio + Kvd).
            app.MapGet("/api/Personal/GetRashPdf", (HttpContext ctx) =>
            {
                var user = store.UserOf(ctx);
                string date = ctx.Request.Query["date"], hash = ((string)ctx.Request.Query["hash"] ?? "").Replace(' ', '+');
                var slip = Payslip(store, user, date);
                if (slip == null || CryptoHelper.GetHash((string)slip["Fio"] + (string)slip["Kvd"]) != hash)
                    return Json("Ошибка: расчетный лист не найден");
                lock (store.Lock)
                    store.List("payslipMails").Add(new JObject { ["login"] = user["login"], ["email"] = user["email"], ["month"] = Month(date), ["sent"] = DateTime.Now });
                return Json("True");
            });

            // 2-NDFL of the year in date, the taxpayer's name and number from the user.
            app.MapGet("/api/Personal/GetNdfl", (HttpContext ctx) =>
            {
                var user = store.UserOf(ctx);
                string year = ctx.Request.Query["date"];
                JObject seed;
                lock (store.Lock)
                    seed = store.List("ndfl").OfType<JObject>().FirstOrDefault(n => (string)n["tabNumber"] == (string)user["tabNumber"] && (string)n["year"] == year);
                if (string.IsNullOrEmpty((string)user["indPass"]) || seed == null)
                    return Json($"Ошибка: справка 2-НДФЛ за {year} год не найдена");
                var ndfl = (JObject)seed.DeepClone();
                var fio = ((string)user["name"]).Split(' ');
                ndfl["PERNR"] = user["tabNumber"];
                ndfl["FIO"] = user["name"];
                ndfl["NACHN"] = fio[0];
                ndfl["VORNA"] = fio.ElementAtOrDefault(1);
                ndfl["MIDNM"] = fio.ElementAtOrDefault(2);
                ndfl["C_YEAR"] = year;
                return Encrypted(ndfl, (string)user["indPass"]);
            });

            app.MapGet("/api/Personal/GetRefs", () =>
            {
                lock (store.Lock)
                    return Json(new JObject { ["code"] = 0, ["status"] = "success", ["message"] = store.List("refTypes").DeepClone() });
            });

            // A certificate order: the items [{Name, OCount, Dinfo}] become one active order.
            app.MapPost("/api/Content/AddOrders", async (HttpContext ctx) =>
            {
                var user = store.UserOf(ctx);
                var items = JArray.Parse(await new StreamReader(ctx.Request.Body).ReadToEndAsync()).OfType<JObject>().Where(i => (int?)i["OCount"] > 0 && !string.IsNullOrEmpty((string)i["Name"])).ToList();
                if (items.Count == 0)
                    return Json(false);
                lock (store.Lock)
                {
                    var orders = store.List("orders");
                    var lines = store.List("orderItems");
                    var id = orders.Select(o => (int)o["Id"]).DefaultIfEmpty(0).Max() + 1;
                    orders.Add(new JObject { ["Id"] = id, ["IdUser"] = user["tabNumber"], ["ODate"] = DateTime.Now, ["Status"] = "Active" });
                    foreach (var item in items)
                        lines.Add(new JObject { ["Id"] = lines.Select(l => (int)l["Id"]).DefaultIfEmpty(0).Max() + 1, ["IdOrder"] = id, ["Name"] = item["Name"], ["OCount"] = item["OCount"], ["Dinfo"] = item["Dinfo"] });
                }
                return Json(true);
            });

            app.MapGet("/api/Content/GetOrders", (HttpContext ctx) =>
            {
                var tab = (string)store.UserOf(ctx)["tabNumber"];
                lock (store.Lock)
                    return Json(store.List("orders").Where(o => (string)o["IdUser"] == tab).OrderBy(o => (int)o["Id"]));
            });

            app.MapGet("/api/Content/GetOrdersInfo", (HttpContext ctx) =>
            {
                var order = OwnOrder(store, ctx);
                lock (store.Lock)
                    return Json(store.List("orderItems").Where(l => order != null && (int)l["IdOrder"] == (int)order["Id"]));
            });

            // Spelt with a Cyrillic "С", as the app calls it.
            app.MapGet("/api/Content/СancelOrders", (HttpContext ctx) =>
            {
                var order = OwnOrder(store, ctx);
                lock (store.Lock)
                {
                    if (order == null || (string)order["Status"] != "Active")
                        return Json(false);
                    order["Status"] = "Cancelled";
                }
                return Json(true);
            });
        }

        static JObject OwnOrder(Store store, HttpContext ctx)
        {
            var tab = (string)store.UserOf(ctx)["tabNumber"];
            int.TryParse(ctx.Request.Query["orderid"], out var id);
            lock (store.Lock)
                return store.List("orders").OfType<JObject>().FirstOrDefault(o => (int)o["Id"] == id && (string)o["IdUser"] == tab);
        }

        /// <summary>The payslip of the month of date (yyyy-MM...), with the sums of its rows.</summary>
        static JObject Payslip(Store store, JObject user, string date)
        {
            JObject slip;
            lock (store.Lock)
                slip = (JObject)store.List("payslips").OfType<JObject>().FirstOrDefault(p => (string)p["tabNumber"] == (string)user["tabNumber"] && (date ?? "").StartsWith((string)p["month"]))?.DeepClone();
            if (slip == null)
                return null;
            slip["Date"] = Month(date);
            slip["Fio"] = user["name"];
            slip["TabN"] = user["tabNumber"];
            slip["Inash"] = Sum(slip["Nash"]);
            slip["Iyder"] = Sum(slip["Yder"]);
            return slip;
        }

        static string Sum(JToken rows) => rows.Sum(r => decimal.Parse((string)r["Info"], CultureInfo.InvariantCulture)).ToString("F2", CultureInfo.InvariantCulture);

        static string Month(string date) => DateTime.TryParse(date, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d.ToString("MM.yyyy") : date;

        static IResult Encrypted(JObject data, string indPass) =>
            Json(Convert.ToBase64String(CryptoHelper.EncryptAes(data.ToString(Formatting.None), "R" + indPass, Convert.FromBase64String(CryptoHelper.sao))));

        static IResult Json(object value) => Results.Content(JsonConvert.SerializeObject(value), "application/json; charset=utf-8");
    }
}
