// Stand-in for the Unity engine: PlayerPrefs, kept in the file PlayerPrefs.json in the data folder, written on each change.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        class Store
        {
            public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
        }

        static Store store;
        static string storePath;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        static Store Values
        {
            get
            {
                if (store == null || storePath != FilePath)
                {
                    storePath = FilePath;
                    store = File.Exists(storePath) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(storePath)) : new Store();
                }
                return store;
            }
        }

        internal static void Reset() { store = null; }

        public static void SetInt(string key, int value)
        {
            Values.strings.Remove(key);
            Values.ints[key] = value;
            // Unity keeps PlayerPrefs changes in memory until Save is called or the player quits,
            // while here every SetInt and SetString rewrites the whole file at once.
            Save();
        }

        public static int GetInt(string key) { return GetInt(key, 0); }

        public static int GetInt(string key, int defaultValue) { return Values.ints.TryGetValue(key, out int v) ? v : defaultValue; }

        public static void SetString(string key, string value)
        {
            Values.ints.Remove(key);
            Values.strings[key] = value;
            Save();
        }

        public static string GetString(string key) { return GetString(key, ""); }

        public static string GetString(string key, string defaultValue) { return Values.strings.TryGetValue(key, out string v) ? v : defaultValue; }

        public static void Save() { File.WriteAllText(FilePath, JsonSerializer.Serialize(Values)); }
    }
}
