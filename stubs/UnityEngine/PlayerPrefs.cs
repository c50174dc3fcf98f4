// Stand-in for UnityEngine.PlayerPrefs: kept in a JSON file (PlayerPrefs.json) under the run's data folder.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static readonly object s_Lock = new object();
        static Dictionary<string, JToken> s_Values;

        static string FilePath => Path.Combine(Application.Root, "PlayerPrefs.json");

        static Dictionary<string, JToken> Values
        {
            get
            {
                if (s_Values == null)
                {
                    s_Values = new Dictionary<string, JToken>();
                    if (File.Exists(FilePath))
                    {
                        try { s_Values = JsonConvert.DeserializeObject<Dictionary<string, JToken>>(File.ReadAllText(FilePath), new JsonSerializerSettings { DateParseHandling = DateParseHandling.None }) ?? s_Values; }
                        catch (JsonException) { }
                    }
                }
                return s_Values;
            }
        }

        /// <summary>
        /// Each change rewrites the whole file at once, while Unity keeps changes in memory until
        /// Save or quit.
        /// </summary>
        static void Set(string key, JToken value) { lock (s_Lock) { Values[key] = value; Save(); } }

        static T Get<T>(string key, T defaultValue, JTokenType type)
        {
            lock (s_Lock)
            {
                if (Values.TryGetValue(key, out var v) && (v.Type == type || (type == JTokenType.Float && v.Type == JTokenType.Integer))) return v.ToObject<T>();
                return defaultValue;
            }
        }

        public static void SetInt(string key, int value) => Set(key, new JValue(value));
        public static void SetFloat(string key, float value) => Set(key, new JValue((double)value));
        public static void SetString(string key, string value) => Set(key, new JValue(value ?? ""));
        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) => Get(key, defaultValue, JTokenType.Integer);
        public static float GetFloat(string key) => GetFloat(key, 0f);
        public static float GetFloat(string key, float defaultValue) => Get(key, defaultValue, JTokenType.Float);
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) => Get(key, defaultValue, JTokenType.String);
        public static bool HasKey(string key) { lock (s_Lock) return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { lock (s_Lock) { Values.Remove(key); Save(); } }
        public static void DeleteAll() { lock (s_Lock) { Values.Clear(); Save(); } }

        public static void Save()
        {
            lock (s_Lock)
            {
                if (s_Values == null) return;
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(s_Values, Formatting.Indented));
            }
        }
    }
}
