// Stand-in for UnityEngine.Time (Unity cannot run here): simulated time, advanced by the Engine
// loop in fixed steps so that runs are repeatable.
namespace UnityEngine
{
    public static partial class Time
    {
        internal static float s_time, s_unscaledTime, s_sinceLevelLoad;
        internal static int s_frameCount;

        public static float timeScale { get; set; } = 1f;
        public static float deltaTime { get { return Engine.FrameTime * timeScale; } }
        public static float unscaledDeltaTime { get { return Engine.FrameTime; } }
        public static float smoothDeltaTime { get { return deltaTime; } }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedUnscaledDeltaTime { get { return fixedDeltaTime; } }
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static float time { get { return s_time; } }
        public static float unscaledTime { get { return s_unscaledTime; } }
        public static float fixedTime { get { return s_time; } }
        public static float realtimeSinceStartup { get { return s_unscaledTime; } }
        public static float timeSinceLevelLoad { get { return s_time - s_sinceLevelLoad; } }
        public static int frameCount { get { return s_frameCount; } }
        public static int captureFramerate { get; set; }
    }
}
