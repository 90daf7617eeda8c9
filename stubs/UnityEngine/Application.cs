// Stand-in for UnityEngine.Application (Unity cannot run here): the log event that Debug raises.
namespace UnityEngine
{
    public static partial class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        internal static void RaiseLog(string condition, string stackTrace, LogType type) { logMessageReceived?.Invoke(condition, stackTrace, type); }
    }
}
