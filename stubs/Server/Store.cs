// Stand-in for the company backend: the seed data held in memory while the server runs.
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace lk.Server
{
    public class Store
    {
        /// <summary>The whole seed; take Lock while reading or changing it.</summary>
        public JObject Data { get; }
        public object Lock { get; } = new object();
        private readonly Dictionary<string, string> tokens = new Dictionary<string, string>();

        public Store(string dataFile)
        {
            Data = JObject.Parse(File.ReadAllText(dataFile));
        }

        public JArray Users => (JArray)Data["users"];

        public JObject FindUser(string login)
        {
            lock (Lock)
                return Users.OfType<JObject>().FirstOrDefault(u => string.Equals((string)u["login"], login, StringComparison.OrdinalIgnoreCase));
        }

        public JObject FindByTab(string tabNumber)
        {
            lock (Lock)
                return Users.OfType<JObject>().FirstOrDefault(u => (string)u["tabNumber"] == tabNumber);
        }

        public string IssueToken(JObject user)
        {
            var token = Guid.NewGuid().ToString("N");
            lock (Lock)
                tokens[token] = (string)user["login"];
            return token;
        }

        /// <summary>The signed-in user of a request, by its Bearer token; null without one.</summary>
        public JObject UserOf(HttpContext ctx)
        {
            string header = ctx.Request.Headers.Authorization;
            if (header == null || !header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
                return null;
            string login;
            lock (Lock)
                if (!tokens.TryGetValue(header.Substring(7).Trim(), out login))
                    return null;
            return FindUser(login);
        }

        /// <summary>The seed's array under the name, created empty if the seed has none.</summary>
        public JArray List(string name)
        {
            lock (Lock)
            {
                if (!(Data[name] is JArray list))
                    Data[name] = list = new JArray();
                return list;
            }
        }
    }
}
