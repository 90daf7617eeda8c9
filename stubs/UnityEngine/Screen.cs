// Stand-in for UnityEngine.Screen (Unity cannot run here): the window of a 1920x1080 landscape display;
// SetResolution stores the size asked for, which width and height then report.
namespace UnityEngine
{
    public static partial class Screen
    {
        static int s_width = 1920, s_height = 1080;

        public static int width { get { return s_width; } }
        public static int height { get { return s_height; } }
        /// <summary>The display's own resolution (SetResolution does not change it).</summary>
        public static Resolution currentResolution { get { return new Resolution { width = 1920, height = 1080 }; } }
        public static bool fullScreen { get; set; } = true;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            s_width = width;
            s_height = height;
            fullScreen = fullscreen;
        }
    }

    public partial struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public override string ToString() { return width + " x " + height; }
    }

    public enum ScreenOrientation { Portrait = 1, LandscapeLeft = 3, LandscapeRight = 4 }

    public static partial class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }
}
