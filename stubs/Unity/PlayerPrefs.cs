// Stand-in for the Unity engine (UnityEngine): PlayerPrefs, kept in a JSON file (PlayerLoopHost.PlayerPrefsPath).
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        internal static string s_path;
        static Dictionary<string, object> s_values = new Dictionary<string, object>();

        internal static void Load(string path)
        {
            s_path = path;
            s_values = new Dictionary<string, object>();
            if (path == null || !File.Exists(path)) return;
            using var doc = JsonDocument.Parse(File.ReadAllText(path));
            foreach (var p in doc.RootElement.EnumerateObject())
                s_values[p.Name] = p.Value.ValueKind == JsonValueKind.Number && p.Value.TryGetInt32(out var i) ? i
                    : p.Value.ValueKind == JsonValueKind.String ? p.Value.GetString() : (object)p.Value.GetRawText();
        }

        public static int GetInt(string key, int defaultValue = 0) { return s_values.TryGetValue(key, out var v) && v is int i ? i : defaultValue; }
        public static string GetString(string key, string defaultValue = "") { return s_values.TryGetValue(key, out var v) && v is string s ? s : defaultValue; }
        public static bool HasKey(string key) { return s_values.ContainsKey(key); }
        /// <summary>
        /// Unlike Unity, which keeps changes in memory until Save or quit, each SetInt, SetString
        /// and DeleteKey here rewrites the whole file at once whenever a path is set.
        /// </summary>
        public static void SetInt(string key, int value) { s_values[key] = value; Save(); }
        public static void SetString(string key, string value) { s_values[key] = value ?? ""; Save(); }
        public static void DeleteKey(string key) { s_values.Remove(key); Save(); }

        public static void Save()
        {
            if (s_path == null) return;
            var dir = Path.GetDirectoryName(Path.GetFullPath(s_path));
            Directory.CreateDirectory(dir);
            var tmp = s_path + ".tmp";
            File.WriteAllText(tmp, JsonSerializer.Serialize(s_values));
            File.Move(tmp, s_path, true);
        }
    }
}
