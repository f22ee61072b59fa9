// Stand-in for the company backend: the electronic employer (/api/ER): absence types, catalogs,
// a workflow of stages and decisions per type, requests per owner, their history and files.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace lk.Server
{
    public static class EmployerApi
    {
        const string Base = "/api/ER/";

        public static void Map(WebApplication app, Store store)
        {
            var er = new Er(store);
            void Get(string name, Func<HttpContext, JObject, object> answer) =>
                app.MapGet(Base + name, ctx => er.Answer(ctx, (me, body) => answer(ctx, me)));
            void Post(string name, Func<JObject, JObject, object> answer) =>
                app.MapPost(Base + name, ctx => er.Answer(ctx, answer));

            Get("GetAccessER", (ctx, me) => er.Person(Tab(me)) != null);
            Get("GetTabNumber", (ctx, me) => er.Person(Tab(me)) != null ? Tab(me) : null);
            Get("GetPersonFull", (ctx, me) => er.PersonFull(ctx.Request.Query["tabNum"]));
            Post("GetNotViewRequestCount", (me, body) => er.RequestList(me, body).Count(r => r["TimeClose"].Type == JTokenType.Null && !(bool)r["isView"]));
            Post("RequestList", (me, body) => er.RequestList(me, body));
            Get("GetAbsenceTypeList", (ctx, me) => er.Types.Select(t => new JObject(((JObject)t).Properties().Where(p => p.Name != "Fields" && p.Name != "Stages" && p.Name != "Conditions"))));
            Get("GetAbsenceRequest", (ctx, me) => er.GetRequest(me, long.Parse(ctx.Request.Query["id"]), int.Parse(ctx.Request.Query["typeId"])));
            Post("AddAbsenceRequest", (me, body) => er.AddRequest(me, body));
            app.MapPost(Base + "DeleteAbsenceRequest", ctx => er.Answer(ctx, (me, body) => er.DeleteRequest(me, long.Parse(ctx.Request.Query["id"]))));
            Post("DecideAbsenceRequest", (me, body) => er.Decide(me, body));
            Post("InvolveAbsenceRequest", (me, body) => er.Involve(me, body));
            Get("GetUserAD", (ctx, me) => er.UsersAD(ctx.Request.Query["mask"]));
            Get("GetAbsenceFile", (ctx, me) => er.Files.FirstOrDefault(f => (long)f["Id"] == long.Parse(ctx.Request.Query["id"]))
                ?? throw new ErError("Файл не найден"));
            Post("AddAbsenceFile", (me, body) => er.AddFile(body, (string)me["login"]));
        }

        static string Tab(JObject user) => (string)user["tabNumber"];

        /// <summary>A refusal the caller shows: answered as {error, error_description} with 400.</summary>
        class ErError : Exception { public ErError(string message) : base(message) { } }

        class Er
        {
            readonly Store store;
            public Er(Store store) { this.store = store; }

            public JArray Types => store.List("erTypes");
            JArray Stages => store.List("erStages");
            JArray Statuses => store.List("erStatuses");
            JArray Requests => store.List("erRequests");
            public JArray Files => store.List("erFiles");

            /// <summary>Runs an answer under the store's lock with the signed-in user and the JSON body ({} when empty).</summary>
            public async Task Answer(HttpContext ctx, Func<JObject, JObject, object> answer)
            {
                string json = await new StreamReader(ctx.Request.Body).ReadToEndAsync();
                try
                {
                    var me = store.UserOf(ctx);
                    var body = JObject.Parse(json.Trim() == "" ? "{}" : json);
                    lock (store.Lock)
                        json = JsonConvert.SerializeObject(answer(me, body));
                }
                catch (ErError e)
                {
                    ctx.Response.StatusCode = 400;
                    json = JsonConvert.SerializeObject(new { error = "er", error_description = e.Message });
                }
                ctx.Response.ContentType = "application/json; charset=utf-8";
                await ctx.Response.WriteAsync(json);
            }

            public JObject Person(string tab) => store.Data["erPersons"]?[tab ?? ""] as JObject;

            JObject UserByTab(string tab) => store.Users.OfType<JObject>().FirstOrDefault(u => (string)u["tabNumber"] == tab);

            public JObject PersonFull(string tab)
            {
                var u = UserByTab(tab);
                var p = Person(tab);
                if (u == null || p == null) return null;
                var job = new JObject
                {
                    ["Source"] = "HR", ["PerNR"] = tab, ["FIO"] = u["name"], ["SNILS"] = p["snils"], ["Post"] = p["post"],
                    ["PodrCode"] = p["podr"], ["PodrName"] = u["department"], ["IsBoss"] = (bool?)u["chief"] == true,
                    ["EMailWork"] = u["email"], ["Family"] = p["family"] ?? new JArray()
                };
                return new JObject
                {
                    ["Login"] = u["login"], ["FIO"] = u["name"], ["EMail"] = u["email"], ["TabNumber"] = tab,
                    ["Post"] = p["post"], ["SNILS"] = p["snils"], ["Jobs"] = new JArray(job), ["TabNumInRoles"] = new JArray()
                };
            }

            public IEnumerable<JObject> UsersAD(string mask) =>
                store.Users.OfType<JObject>().Where(u => ((string)u["name"]).Contains(mask ?? "", StringComparison.OrdinalIgnoreCase))
                    .Select(u => new JObject { ["Id"] = u["login"], ["TabNum"] = u["tabNumber"], ["FIO"] = u["name"], ["EMail"] = u["email"], ["Department"] = u["department"], ["Title"] = Person((string)u["tabNumber"])?["post"] });

            JObject Type(int id) => Types.OfType<JObject>().FirstOrDefault(t => (int)t["Id"] == id) ?? throw new ErError("Тип запроса не найден");
            JObject Stage(int id) => Stages.OfType<JObject>().First(s => (int)s["Id"] == id);
            JObject Status(int id) => Statuses.OfType<JObject>().First(s => (int)s["Id"] == id);

            /// <summary>Who decides a stage of a request: the owner's chief for "boss", else whoever holds the role.</summary>
            string Approver(JObject req, int stageId)
            {
                var role = (string)Stage(stageId)["Role"]["Name"];
                var owner = (string)req["OwnerTabNum"];
                string tab = role == "boss"
                    ? (string)store.FindUser((string)UserByTab(owner)?["chiefLogin"])?["tabNumber"]
                    : ((JObject)store.Data["erPersons"]).Properties().FirstOrDefault(p => p.Value["roles"]?.Values<string>().Contains(role) == true)?.Name;
                return tab == owner ? null : tab;
            }

            /// <summary>The type's next stage after the given one that has someone to decide it; 0 when none is left.</summary>
            int NextStage(JObject req, int after)
            {
                var stages = Type((int)req["ProcessTypeId"])["Stages"].Values<int>().ToList();
                return stages.Skip(stages.IndexOf(after) + 1).FirstOrDefault(s => Approver(req, s) != null);
            }

            JObject Request(long id) =>
                Requests.OfType<JObject>().FirstOrDefault(r => (long)r["Id"] == id && r["TimeDelete"].Type == JTokenType.Null) ?? throw new ErError("Запрос не найден");

            bool Acted(JObject req, string tab) => req["History"].Any(h => (string)h["UserTabNum"] == tab);
            bool Involved(JObject req, string tab) => req["Involve"].Any(i => (string)i["InvolveTabNum"] == tab);
            bool Approves(JObject req, string tab) => (int)req["StageId"] != 0 && Approver(req, (int)req["StageId"]) == tab;

            public IEnumerable<JObject> RequestList(JObject me, JObject p)
            {
                var tab = Tab(me); // the signed-in user's own lists, whatever UserTabNum the app last knew
                bool own = (int?)p["isOwn"] == 1, closed = (int?)p["isClose"] == 1;
                var from = (DateTime?)p["DateBegin"];
                var to = ((DateTime?)p["DateEnd"])?.Date.AddDays(1);
                return Requests.OfType<JObject>()
                    .Where(r => r["TimeDelete"].Type == JTokenType.Null && (int?)p["ProcessId"] is null or 1)
                    .Where(r => own ? (string)r["OwnerTabNum"] == tab
                        : (string)r["OwnerTabNum"] != tab && (Approves(r, tab) || Involved(r, tab) || Acted(r, tab)))
                    .Where(r => (r["TimeClose"].Type != JTokenType.Null) == closed)
                    .Where(r => (from == null || (DateTime)r["TimeCreate"] >= from) && (to == null || (DateTime)r["TimeCreate"] < to))
                    .OrderByDescending(r => (DateTime)r["TimeCreate"])
                    .Select(r => new JObject
                    {
                        ["Id"] = r["Id"], ["ProcessId"] = 1, ["ProcessTypeId"] = r["ProcessTypeId"], ["ProcessName"] = Type((int)r["ProcessTypeId"])["Name"],
                        ["OwnerTabNum"] = r["OwnerTabNum"], ["OwnerName"] = r["OwnerName"], ["TimeCreate"] = r["TimeCreate"], ["TimeClose"] = r["TimeClose"],
                        ["StageId"] = r["StageId"], ["StatusId"] = r["StatusId"], ["StatusName"] = Status((int)r["StatusId"])["Name"],
                        ["StageName"] = (int)r["StageId"] == 0 ? null : Stage((int)r["StageId"])["Name"],
                        ["isView"] = r["ViewedBy"].Values<string>().Contains(tab)
                    }).ToList();
            }

            JObject RequestStage(JObject req, int stageId)
            {
                var stage = Stage(stageId);
                var role = (JObject)stage["Role"].DeepClone();
                role["RequestAccess"] = new JArray(new JObject { ["TabNum"] = Approver(req, stageId), ["RoleId"] = role["Id"] });
                return new JObject
                {
                    ["Id"] = stageId, ["RequestId"] = req["Id"], ["AbsenceStageId"] = stageId, ["RoleId"] = role["Id"],
                    ["AbsenceStage"] = new JObject { ["Id"] = stageId, ["Name"] = stage["Name"], ["AbsenceStageDecisions"] = stage["Decisions"] },
                    ["Role"] = role
                };
            }

            JToken Decision(int stageId, int? decisionId) =>
                decisionId == null ? null : Stage(stageId)["Decisions"].FirstOrDefault(d => (int)d["Id"] == decisionId);

            JObject TypeHeader(JObject type) => new JObject
            {
                ["Id"] = type["Id"], ["Name"] = type["Name"], ["FullName"] = type["FullName"], ["IsRequest"] = type["IsRequest"],
                ["AbsenceTypeFieldCondition"] = type["Conditions"] ?? new JArray()
            };

            public JObject GetRequest(JObject me, long id, int typeId)
            {
                var tab = Tab(me);
                if (id == 0)
                {
                    var type = Type(typeId);
                    var family = (Person(tab)?["family"] as JArray ?? new JArray()).OfType<JObject>()
                        .Where(c => DateTime.ParseExact((string)c["BirthDate"], "dd.MM.yyyy", null) > DateTime.Today.AddYears(-16)).ToList();
                    return new JObject
                    {
                        ["Request"] = new JObject
                        {
                            ["Id"] = 0, ["ProcessId"] = 1, ["ProcessTypeId"] = typeId, ["StageId"] = 0, ["StatusId"] = 0, ["OwnerTabNum"] = tab,
                            ["TimeCreate"] = DateTime.Now, ["AbsenceType"] = TypeHeader(type), ["Catalogs"] = store.List("erCatalogs"),
                            ["AbsenceFieldValues"] = type["Fields"] ?? new JArray(), ["AbsenceHistory"] = new JArray(), ["AbsenceInvolve"] = new JArray()
                        },
                        ["ReadAccess"] = true,
                        ["Children"] = new JArray(family),
                        ["Junior"] = family.OrderByDescending(c => DateTime.ParseExact((string)c["BirthDate"], "dd.MM.yyyy", null)).FirstOrDefault()
                    };
                }
                var req = Request(id);
                int stageId = (int)req["StageId"];
                bool read = (string)req["OwnerTabNum"] == tab || Approves(req, tab) || Involved(req, tab) || Acted(req, tab);
                if (read && !req["ViewedBy"].Values<string>().Contains(tab))
                    ((JArray)req["ViewedBy"]).Add(tab);
                var view = new JObject(req.Properties().Where(p => p.Name != "History" && p.Name != "Involve" && p.Name != "ViewedBy"));
                view["AbsenceType"] = TypeHeader(Type((int)req["ProcessTypeId"]));
                view["AbsenceStatus"] = Status((int)req["StatusId"]);
                view["AbsenceStage"] = stageId == 0 ? null : RequestStage(req, stageId);
                view["Catalogs"] = store.List("erCatalogs");
                view["AbsenceHistory"] = new JArray(req["History"].Select(h => new JObject(((JObject)h).Properties())
                {
                    ["AbsenceStatus"] = Status((int)h["StatusId"]),
                    ["AbsenceStage"] = (int)h["StageId"] == 0 ? null : RequestStage(req, (int)h["StageId"]),
                    ["AbsenceDecision"] = (int)h["StageId"] == 0 ? null : Decision((int)h["StageId"], (int?)h["DecisionId"])
                }));
                view["AbsenceInvolve"] = new JArray(req["Involve"].Select(i => new JObject(((JObject)i).Properties())
                {
                    ["AbsenceDecision"] = Decision((int)i["StageId"], (int?)i["DecisionId"])
                }));
                return new JObject
                {
                    ["Request"] = view, ["ReadAccess"] = read,
                    ["DecisionAccess"] = req["TimeClose"].Type == JTokenType.Null && Approves(req, tab),
                    ["InvolveDecisionAccess"] = req["TimeClose"].Type == JTokenType.Null && req["Involve"].Any(i => (string)i["InvolveTabNum"] == tab && (int)i["StageId"] == stageId && i["DecisionId"].Type == JTokenType.Null),
                    ["SubstituteDecisionAccess"] = false,
                    ["Children"] = new JArray()
                };
            }

            public long AddFile(JObject file, string login)
            {
                var id = Files.Select(f => (long)f["Id"]).DefaultIfEmpty(0).Max() + 1;
                Files.Add(new JObject { ["Id"] = id, ["Name"] = file["Name"], ["Ext"] = file["Ext"], ["FileStream"] = file["FileStream"], ["OwnerLogin"] = file["OwnerLogin"] ?? login, ["TimeUpdate"] = DateTime.Now });
                return id;
            }

            /// <summary>Files sent inline are stored and replaced by their Id, in the fields and the table cells.</summary>
            void StoreFiles(JToken fields, string login)
            {
                foreach (var v in fields.Concat(fields.SelectMany(f => f["AbsenceTableItems"]?.SelectMany(i => i["AbsenceTableItemValues"]) ?? new JToken[0])))
                {
                    if (v["File"] is JObject file && file["FileStream"]?.Type == JTokenType.String)
                        v["FileId"] = AddFile(file, login);
                    if (v is JObject o) o["File"] = null;
                }
            }

            void Log(JObject req, JObject me, int stageId, int? decisionId, string comment, bool involve = false, string name = null, string post = null) =>
                ((JArray)req["History"]).Add(new JObject
                {
                    ["Id"] = req["History"].Count() + 1, ["RequestId"] = req["Id"], ["TimeCreate"] = DateTime.Now, ["UserLogin"] = me["login"],
                    ["UserTabNum"] = me["tabNumber"], ["UserName"] = name ?? me["name"], ["UserPost"] = post ?? Person(Tab(me))?["post"],
                    ["StageId"] = stageId, ["StatusId"] = req["StatusId"], ["DecisionId"] = decisionId ?? 0, ["Comment"] = comment,
                    ["IsInvolve"] = involve, ["IsSubstitute"] = false
                });

            /// <summary>Puts the request on the given stage, or closes it as approved when none is left.</summary>
            void MoveTo(JObject req, int stageId)
            {
                req["StageId"] = stageId;
                req["StatusId"] = stageId == 0 ? 2 : 1;
                if (stageId == 0) req["TimeClose"] = DateTime.Now;
            }

            public string AddRequest(JObject me, JObject body)
            {
                var tab = Tab(me);
                long id = (long?)body["Id"] ?? 0;
                JObject req;
                if (id == 0)
                {
                    var u = UserByTab(tab);
                    var p = Person(tab) ?? throw new ErError("Сотрудник не найден");
                    req = new JObject
                    {
                        ["Id"] = Requests.Select(r => (long)r["Id"]).DefaultIfEmpty(0).Max() + 1, ["ProcessId"] = 1,
                        ["ProcessTypeId"] = (int)(body["AbsenceType"]?["Id"] ?? body["ProcessTypeId"]),
                        ["OwnerTabNum"] = tab, ["OwnerLogin"] = u["login"], ["OwnerName"] = u["name"], ["OwnerPodr"] = p["podr"],
                        ["OwnerPodrName"] = u["department"], ["OwnerPost"] = p["post"], ["OwnerSource"] = "HR",
                        ["TimeCreate"] = DateTime.Now, ["TimeUpdate"] = null, ["TimeDelete"] = null, ["TimeClose"] = null,
                        ["StageId"] = 0, ["StatusId"] = 1, ["History"] = new JArray(), ["Involve"] = new JArray(), ["ViewedBy"] = new JArray()
                    };
                    Type((int)req["ProcessTypeId"]);
                    Requests.Add(req);
                }
                else
                {
                    req = Request(id);
                    if ((string)req["OwnerTabNum"] != tab || (int)req["StageId"] != 0 || req["TimeClose"].Type != JTokenType.Null)
                        throw new ErError("Запрос нельзя изменить: он уже на рассмотрении");
                    req["TimeUpdate"] = DateTime.Now;
                }
                var fields = body["AbsenceFieldValues"] ?? new JArray();
                StoreFiles(fields, (string)me["login"]);
                foreach (var f in fields) f["RequestId"] = req["Id"];
                req["AbsenceFieldValues"] = fields;
                req["StatusId"] = 1;
                Log(req, me, 0, null, null);
                MoveTo(req, NextStage(req, 0));
                req["ViewedBy"] = new JArray(tab);
                return "0";
            }

            public string DeleteRequest(JObject me, long id)
            {
                var req = Request(id);
                if ((string)req["OwnerTabNum"] != Tab(me) || req["TimeClose"].Type != JTokenType.Null)
                    throw new ErError("Удалить можно только свой незавершенный запрос");
                req["TimeDelete"] = DateTime.Now;
                return "0";
            }

            /// <summary>
            /// The stage's approver moves the request: code 1 to the next stage (or closes it approved),
            /// 0 closes it rejected, 3 returns it to the owner. An involved colleague's decision is only recorded.
            /// </summary>
            public string Decide(JObject me, JObject body)
            {
                var tab = Tab(me);
                var req = Request((long)body["RequestId"]);
                int stageId = (int)req["StageId"];
                if (req["TimeClose"].Type != JTokenType.Null || stageId == 0 || stageId != (int?)body["StageId"])
                    throw new ErError("Запрос уже обработан");
                var decision = Decision(stageId, (int?)body["DecisionId"]) ?? throw new ErError("Решение недоступно на этом этапе");
                var involve = req["Involve"].FirstOrDefault(i => (string)i["InvolveTabNum"] == tab && (int)i["StageId"] == stageId && i["DecisionId"].Type == JTokenType.Null);
                if (Approves(req, tab))
                {
                    switch ((int)decision["Code"])
                    {
                        case 1: MoveTo(req, NextStage(req, stageId)); break;
                        case 0: req["StatusId"] = 3; req["TimeClose"] = DateTime.Now; break;
                        case 3: req["StageId"] = 0; req["StatusId"] = 4; break;
                    }
                    Log(req, me, stageId, (int)decision["Id"], (string)body["Comment"], false, (string)body["UserName"], (string)body["UserPost"]);
                }
                else if (involve != null)
                {
                    involve["DecisionId"] = decision["Id"];
                    Log(req, me, stageId, (int)decision["Id"], (string)body["Comment"], true, (string)body["UserName"], (string)body["UserPost"]);
                }
                else throw new ErError("Нет права принимать решение по запросу");
                req["ViewedBy"] = new JArray(tab);
                return "0";
            }

            public string Involve(JObject me, JObject body)
            {
                var tab = Tab(me);
                var req = Request((long)body["RequestId"]);
                int stageId = (int)req["StageId"];
                if (!Approves(req, tab) || stageId != (int?)body["StageId"] || (string)Stage(stageId)["Role"]["Name"] != "boss")
                    throw new ErError("Нет права привлекать сотрудников");
                var people = (body["Involves"] ?? new JArray()).ToList();
                if (people.Count == 0 || req["Involve"].Count() + people.Count > 2)
                    throw new ErError("Можно привлечь одного или двух сотрудников");
                foreach (var p in people)
                    ((JArray)req["Involve"]).Add(new JObject
                    {
                        ["Id"] = req["Involve"].Count() + 1, ["RequestId"] = req["Id"], ["InvolveLogin"] = p["InvolveLogin"],
                        ["InvolveName"] = p["InvolveName"], ["InvolveTabNum"] = p["InvolveTabNum"], ["StageId"] = stageId, ["DecisionId"] = null
                    });
                Log(req, me, stageId, (int?)body["DecisionId"], (string)body["Comment"], false, (string)body["UserName"], (string)body["UserPost"]);
                req["ViewedBy"] = new JArray(tab);
                return "0";
            }
        }
    }
}
