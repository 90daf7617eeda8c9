// Stand-in for the DevToDev analytics SDK (it cannot run here): sends nothing, records each custom
// event in memory. The game names it two ways: it imports the namespace DevToDev.Analytics, and its
// scripts call DevToDev.Analytics.CustomEvent(...) as a class. One assembly cannot hold a namespace
// and a class of the same name, so the class form is nested in MonoBehaviour, where a script's
// name lookup finds it before the namespace.
using System.Collections.Generic;

namespace DevToDev.Analytics
{
    internal static class NamespaceMarker { }
}

namespace UnityEngine
{
    public partial class MonoBehaviour
    {
        public static class DevToDev
        {
            public sealed class CustomEventParams
            {
                internal readonly Dictionary<string, object> m_values = new Dictionary<string, object>();
                public void AddParam(string key, int value) { m_values[key] = value; }
            }

            public static class Analytics
            {
                /// <summary>Stand-in only: the custom events recorded, oldest first.</summary>
                public static readonly List<KeyValuePair<string, Dictionary<string, object>>> Events = new List<KeyValuePair<string, Dictionary<string, object>>>();

                public static void CustomEvent(string eventName, CustomEventParams eventParams)
                {
                    var values = eventParams == null ? new Dictionary<string, object>() : new Dictionary<string, object>(eventParams.m_values);
                    Events.Add(new KeyValuePair<string, Dictionary<string, object>>(eventName, values));
                }
            }
        }
    }
}
