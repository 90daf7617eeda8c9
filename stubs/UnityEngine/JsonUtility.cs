// Stand-in for UnityEngine.JsonUtility (Unity cannot run here): JSON of an object's public fields
// (not its properties, as Unity), read and written with System.Text.Json.
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    public static partial class JsonUtility
    {
        static readonly JsonSerializerOptions s_options = new JsonSerializerOptions
        {
            IncludeFields = true,
            TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { FieldsOnly } },
        };

        static void FieldsOnly(JsonTypeInfo info)
        {
            if (info.Kind != JsonTypeInfoKind.Object) { return; }
            for (int i = info.Properties.Count - 1; i >= 0; i--)
            {
                if (!(info.Properties[i].AttributeProvider is FieldInfo)) { info.Properties.RemoveAt(i); }
            }
        }

        public static string ToJson(object obj) { return obj == null ? "" : JsonSerializer.Serialize(obj, obj.GetType(), s_options); }
        public static T FromJson<T>(string json) { return string.IsNullOrEmpty(json) ? default(T) : JsonSerializer.Deserialize<T>(json, s_options); }
    }
}
