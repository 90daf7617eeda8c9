// Stand-in for UnityEngine.Debug (Unity cannot run here): messages go to the console and to
// Application.logMessageReceived, as in Unity.
using System;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static partial class Debug
    {
        public static bool isDebugBuild { get { return true; } }
        /// <summary>Stand-in only: whether Log and LogWarning lines are printed to the console (errors always are).</summary>
        public static bool Verbose = true;

        static void Write(LogType type, object message, string stack = "")
        {
            string text = message == null ? "Null" : message.ToString();
            if (Verbose || type == LogType.Error || type == LogType.Exception || type == LogType.Assert)
            {
                string prefix = type == LogType.Log ? "" : "[" + type + "] ";
                Console.Out.WriteLine(prefix + text);
            }
            Application.RaiseLog(text, stack, type);
        }

        public static void Log(object message) { Write(LogType.Log, message); }
        public static void Log(object message, Object context) { Write(LogType.Log, message); }
        public static void LogFormat(string format, params object[] args) { Write(LogType.Log, string.Format(format, args)); }
        public static void LogFormat(Object context, string format, params object[] args) { Write(LogType.Log, string.Format(format, args)); }
        public static void LogWarning(object message) { Write(LogType.Warning, message); }
        public static void LogWarning(object message, Object context) { Write(LogType.Warning, message); }
        public static void LogWarningFormat(string format, params object[] args) { Write(LogType.Warning, string.Format(format, args)); }
        public static void LogWarningFormat(Object context, string format, params object[] args) { Write(LogType.Warning, string.Format(format, args)); }
        public static void LogError(object message) { Write(LogType.Error, message); }
        public static void LogError(object message, Object context) { Write(LogType.Error, message); }
        public static void LogErrorFormat(string format, params object[] args) { Write(LogType.Error, string.Format(format, args)); }
        public static void LogErrorFormat(Object context, string format, params object[] args) { Write(LogType.Error, string.Format(format, args)); }
        public static void LogException(Exception exception)
        {
            string stack = exception.StackTrace ?? "";
            // its place: the first frame of the game's own code (not the engine's nor the framework's)
            string where = Array.Find(stack.Split('\n'), l => !l.Contains("UnityEngine.") && !l.TrimStart().StartsWith("at System.")) ?? "";
            where = where.Trim();
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message + (where.Length > 0 ? " (" + where + ")" : ""), stack);
        }
        public static void LogException(Exception exception, Object context) { LogException(exception); }
        public static void LogAssertion(object message) { Write(LogType.Assert, message); }
        public static void Assert(bool condition) { if (!condition) { Write(LogType.Assert, "Assertion failed"); } }
        public static void Assert(bool condition, object message) { if (!condition) { Write(LogType.Assert, message); } }
        public static void Assert(bool condition, string message) { if (!condition) { Write(LogType.Assert, message); } }
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f, bool depthTest = true) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f, bool depthTest = true) { }
        public static void Break() { }
    }
}
