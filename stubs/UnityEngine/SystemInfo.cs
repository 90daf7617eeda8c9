// Stand-in for UnityEngine.SystemInfo and Handheld (Unity cannot run here): a generic device that
// vibrates by counting.
namespace UnityEngine
{
    public static partial class SystemInfo
    {
        public static string deviceModel { get { return "Stand-in device"; } }
        public static string graphicsDeviceName { get { return "Stand-in GPU"; } }
        public static int graphicsShaderLevel { get { return 50; } }
    }

    public static partial class Handheld
    {
        /// <summary>Stand-in only: how many times the game made the device vibrate.</summary>
        public static int VibrateCount { get; private set; }
        public static void Vibrate() { VibrateCount++; }
    }
}
