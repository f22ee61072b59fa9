// Stand-in for Microsoft.AppCenter with Analytics and Crashes: nothing is sent anywhere; what the
// app reports is kept in AppCenter.Log in memory, and no call throws.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        private static readonly List<string> log = new List<string>();

        /// <summary>What was started, tracked and reported, in order.</summary>
        public static IReadOnlyList<string> Log { get { lock (log) return log.ToList(); } }

        public static void Start(string appSecret, params Type[] services) =>
            Add("start " + string.Join(",", (services ?? new Type[0]).Select(s => s?.Name)));

        internal static void Add(string entry, IDictionary<string, string> properties = null)
        {
            if (properties != null && properties.Count > 0)
                entry += " {" + string.Join(", ", properties.Select(p => p.Key + "=" + p.Value)) + "}";
            lock (log) log.Add(entry);
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null) =>
            AppCenter.Add("event " + name, properties);
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null) =>
            AppCenter.Add("error " + exception?.GetType().Name + ": " + exception?.Message, properties);
    }
}
