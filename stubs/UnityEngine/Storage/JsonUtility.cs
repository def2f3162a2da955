// Stand-in for Unity's engine API (headless, for building and running the game without Unity).
using System;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    /// <summary>Public fields only; properties are left out.</summary>
    public static class JsonUtility
    {
        static readonly JsonSerializerOptions Options = new JsonSerializerOptions
        {
            NumberHandling = System.Text.Json.Serialization.JsonNumberHandling.AllowNamedFloatingPointLiterals,
            TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { Fields } },
        };

        static void Fields(JsonTypeInfo info)
        {
            if (info.Kind != JsonTypeInfoKind.Object) return;
            info.Properties.Clear();
            for (var t = info.Type; t != null && t != typeof(object); t = t.BaseType)
            {
                // Only public fields are collected here, so a private field marked
                // [SerializeField] is left out, unlike Unity's JsonUtility, which writes and reads
                // such fields.
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsInitOnly) continue;
                    var p = info.CreateJsonPropertyInfo(f.FieldType, f.Name);
                    var field = f;
                    p.Get = o => field.GetValue(o);
                    p.Set = (o, v) => field.SetValue(o, v);
                    info.Properties.Add(p);
                }
            }
        }

        public static string ToJson(object obj) => obj == null ? "" : JsonSerializer.Serialize(obj, obj.GetType(), Options);

        /// <summary>Throws ArgumentException on text that is not JSON, as Unity does.</summary>
        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json)) return default;
            try { return JsonSerializer.Deserialize<T>(json, Options); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
        }
    }
}
