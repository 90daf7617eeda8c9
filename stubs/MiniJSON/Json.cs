// Stand-in for MiniJSON.Json (the MiniJSON script is not part of this source): hands on to the
// GameSparks stand-in's JSON code (System.Text.Json), which reads and writes MiniJSON's shapes
// (Dictionary<string, object>, List<object>, long, double, bool, string, null).
using GameSparks.Core;

namespace MiniJSON
{
    public static class Json
    {
        /// <summary>The parsed value; null when the text is not JSON.</summary>
        public static object Deserialize(string json) { return GSJson.Parse(json); }

        /// <summary>The JSON text of a value made of dictionaries, lists, strings, numbers, bools and nulls.</summary>
        public static string Serialize(object obj) { return GSJson.Write(obj); }
    }
}
