// Stand-in for Unity's PlayerPrefs: kept in a JSON file in the data folder.
using System.IO;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static JsonObject prefs;
        static string loadedFrom;

        static string File { get { return Path.Combine(Application.persistentDataPath, "playerprefs.json"); } }

        static JsonObject Prefs
        {
            get
            {
                if (prefs == null || loadedFrom != File)
                {
                    loadedFrom = File;
                    prefs = System.IO.File.Exists(File) ? (JsonObject)JsonNode.Parse(System.IO.File.ReadAllText(File)) : new JsonObject();
                }
                return prefs;
            }
        }

        static void Set(string key, JsonNode value)
        {
            Prefs[key] = value;
            // Every set rewrites the file, while Unity holds changes until Save or quit.
            System.IO.File.WriteAllText(File, prefs.ToJsonString());
        }

        public static bool HasKey(string key) { return Prefs.ContainsKey(key); }
        public static int GetInt(string key, int defaultValue = 0) { return Prefs[key] is JsonValue v && v.TryGetValue(out int i) ? i : defaultValue; }
        public static string GetString(string key, string defaultValue = "") { return Prefs[key] is JsonValue v && v.TryGetValue(out string s) ? s : defaultValue; }
        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value); }
    }
}
