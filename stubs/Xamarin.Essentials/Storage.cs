// Stand-in for Xamarin.Essentials' platform part (the served package throws off the phone):
// Preferences and SecureStorage kept in JSON files under the data folder (LK_HOME, default ~/.lk).
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    /// <summary>The data folder of the stand-in phone.</summary>
    public static class DataFolder
    {
        public static string Path
        {
            get
            {
                var home = Environment.GetEnvironmentVariable("LK_HOME");
                if (string.IsNullOrEmpty(home))
                    home = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".lk");
                Directory.CreateDirectory(home);
                return home;
            }
        }
    }

    internal class FileStore
    {
        private readonly string name;
        private readonly object sync = new object();

        public FileStore(string name) { this.name = name; }

        private string FilePath => System.IO.Path.Combine(DataFolder.Path, name);

        private Dictionary<string, string> Load() =>
            File.Exists(FilePath) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new Dictionary<string, string>();

        public string Get(string key) { lock (sync) return Load().TryGetValue(key, out var v) ? v : null; }
        public bool Contains(string key) { lock (sync) return Load().ContainsKey(key); }

        public void Set(string key, string value)
        {
            lock (sync)
            {
                var all = Load();
                all[key] = value;
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(all));
            }
        }

        public void Remove(string key)
        {
            lock (sync)
            {
                var all = Load();
                if (all.Remove(key))
                    File.WriteAllText(FilePath, JsonConvert.SerializeObject(all));
            }
        }

        public void Clear() { lock (sync) if (File.Exists(FilePath)) File.Delete(FilePath); }
    }

    public static class Preferences
    {
        private static readonly FileStore store = new FileStore("preferences.json");
        /// <summary>
        /// Xamarin.Essentials keeps each sharedName in a separate preferences container. This stub
        /// instead prefixes the key with "sharedName/" inside the one preferences.json, and no Set
        /// here writes such prefixed keys.
        /// </summary>
        private static string Key(string key, string sharedName) => string.IsNullOrEmpty(sharedName) ? key : sharedName + "/" + key;

        public static string Get(string key, string defaultValue) => store.Contains(key) ? store.Get(key) : defaultValue;
        public static bool Get(string key, bool defaultValue) => store.Contains(key) ? bool.Parse(store.Get(key)) : defaultValue;
        public static void Set(string key, string value) => store.Set(key, value);
        public static void Set(string key, bool value) => store.Set(key, value.ToString());
        public static bool ContainsKey(string key) => store.Contains(key);
        public static void Remove(string key) => store.Remove(key);
        /// <summary>An empty sharedName is the default store.</summary>
        public static void Remove(string key, string sharedName) => store.Remove(Key(key, sharedName));
    }

    public static class SecureStorage
    {
        /// <summary>
        /// Values are kept as plain JSON text in securestorage.json, unlike Xamarin.Essentials,
        /// which encrypts them with the platform's key store.
        /// </summary>
        private static readonly FileStore store = new FileStore("securestorage.json");

        /// <summary>Completes at once (a caller reads .Result); null when the key is absent.</summary>
        public static Task<string> GetAsync(string key) => Task.FromResult(store.Get(key));
        /// <summary>
        /// Xamarin.Essentials throws ArgumentNullException for an empty or whitespace key or a null
        /// value; this stub stores whatever it is given.
        /// </summary>
        public static Task SetAsync(string key, string value)
        {
            store.Set(key, value);
            return Task.CompletedTask;
        }
        public static void RemoveAll() => store.Clear();
    }
}
