// Stand-in for Unity's engine API (headless, for building and running the game without Unity).
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Kept in memory; the first read loads the host's file and Save writes them all back to it.
    /// Without a file path they live only in memory.
    /// </summary>
    public static class PlayerPrefs
    {
        sealed class Store
        {
            public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
            public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
        }

        internal static string path;
        static Store store;

        static Store Data
        {
            get
            {
                if (store != null) return store;
                store = new Store();
                if (path != null && File.Exists(path))
                {
                    try { store = JsonSerializer.Deserialize<Store>(File.ReadAllText(path)) ?? new Store(); }
                    catch (JsonException) { store = new Store(); }
                }
                return store;
            }
        }

        /// <summary>Drops what is in memory, so the next read loads the file again.</summary>
        internal static void Forget() => store = null;

        public static float GetFloat(string key, float defaultValue = 0f) => Data.floats.TryGetValue(key, out var v) ? v : defaultValue;
        public static int GetInt(string key, int defaultValue = 0) => Data.ints.TryGetValue(key, out var v) ? v : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Data.strings.TryGetValue(key, out var v) ? v : defaultValue;

        public static void SetFloat(string key, float value) { DeleteKey(key); Data.floats[key] = value; }
        public static void SetInt(string key, int value) { DeleteKey(key); Data.ints[key] = value; }
        public static void SetString(string key, string value) { DeleteKey(key); Data.strings[key] = value ?? ""; }

        static void DeleteKey(string key)
        {
            Data.floats.Remove(key);
            Data.ints.Remove(key);
            Data.strings.Remove(key);
        }

        public static void Save()
        {
            if (path == null) return;
            var dir = Path.GetDirectoryName(Path.GetFullPath(path));
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            File.WriteAllText(path, JsonSerializer.Serialize(Data, new JsonSerializerOptions { WriteIndented = true, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }));
        }
    }
}
