// Stand-in for Unity's UnityEngine.PlayerPrefs: a key/value store kept as JSON in
// persistentDataPath/PlayerPrefs.json, loaded on first use and written on every change.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, object> s_Values;
        static string s_File;

        static Dictionary<string, object> Values
        {
            get
            {
                string file = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
                if (s_Values == null || s_File != file)
                {
                    s_File = file;
                    s_Values = new Dictionary<string, object>();
                    if (File.Exists(file))
                    {
                        foreach (KeyValuePair<string, JToken> pair in JObject.Parse(File.ReadAllText(file)))
                        {
                            s_Values[pair.Key] = pair.Value.Type == JTokenType.Integer ? pair.Value.Value<int>()
                                : pair.Value.Type == JTokenType.Float ? pair.Value.Value<float>() : (object)pair.Value.ToString();
                        }
                    }
                }
                return s_Values;
            }
        }

        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value);

        public static void Save()
        {
            string json = JsonConvert.SerializeObject(Values, Formatting.Indented);
            Directory.CreateDirectory(Path.GetDirectoryName(s_File));
            File.WriteAllText(s_File, json);
        }

        static void Set(string key, object value)
        {
            Values[key] = value;
            // Each set writes the file at once, unlike Unity, which keeps changes in memory until
            // Save or quit.
            Save();
        }

        internal static void Reset() => s_Values = null;
    }
}
