// Stand-in for UnityEngine.PlayerPrefs (Unity cannot run here): kept in memory; when the setting
// PlayerPrefs.FilePath (or the environment variable GAME_PLAYERPREFS) names a file, loaded from and
// saved to it as JSON.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static partial class PlayerPrefs
    {
        static Dictionary<string, object> s_values;
        static string s_filePath = Environment.GetEnvironmentVariable("GAME_PLAYERPREFS");

        /// <summary>Stand-in setting: the file the preferences live in (null: memory only).</summary>
        public static string FilePath { get { return s_filePath; } set { s_filePath = value; s_values = null; } }

        static Dictionary<string, object> Values
        {
            get
            {
                if (s_values != null) { return s_values; }
                s_values = new Dictionary<string, object>();
                if (!string.IsNullOrEmpty(s_filePath) && File.Exists(s_filePath))
                {
                    foreach (var p in JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(s_filePath)))
                    {
                        JsonElement e = p.Value;
                        s_values[p.Key] = e.ValueKind == JsonValueKind.String ? e.GetString() : e.TryGetInt32(out int i) ? (object)i : (object)e.GetSingle();
                    }
                }
                return s_values;
            }
        }

        public static void SetString(string key, string value) { Values[key] = value ?? ""; }
        public static void SetInt(string key, int value) { Values[key] = value; }
        public static void SetFloat(string key, float value) { Values[key] = value; }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { return Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue; }
        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { return Values.TryGetValue(key, out object v) && v is int i ? i : defaultValue; }
        public static float GetFloat(string key) { return GetFloat(key, 0f); }
        public static float GetFloat(string key, float defaultValue) { return Values.TryGetValue(key, out object v) ? (v is float f ? f : v is int i ? i : defaultValue) : defaultValue; }
        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { Values.Remove(key); }
        public static void DeleteAll() { Values.Clear(); }
        public static void Save()
        {
            if (string.IsNullOrEmpty(s_filePath)) { return; }
            File.WriteAllText(s_filePath, JsonSerializer.Serialize(Values));
        }
    }
}
