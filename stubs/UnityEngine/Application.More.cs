// Stand-in for the rest of UnityEngine.Application (Unity cannot run here): the game runs as on an
// Android phone; its files go to a folder under the temp dir; Quit and OpenURL are recorded.
using System;
using System.IO;

namespace UnityEngine
{
    public static partial class Application
    {
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static string version { get { return "1.0.0"; } }
        public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
        public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }

        /// <summary>A folder under the temp dir, made on first use.</summary>
        public static string persistentDataPath
        {
            get
            {
                string path = Path.Combine(Path.GetTempPath(), "Game", "persistent");
                Directory.CreateDirectory(path);
                return path;
            }
        }
        /// <summary>As on Android, a URL (read by WWW/UnityWebRequest), here of a folder beside the program.</summary>
        public static string streamingAssetsPath { get { return "file://" + Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); } }

        /// <summary>Stand-in only: whether the game asked to quit.</summary>
        public static bool QuitRequested { get; private set; }
        /// <summary>Stand-in only: the last URL the game asked to open.</summary>
        public static string LastOpenedURL { get; private set; }

        public static void Quit()
        {
            QuitRequested = true;
            Debug.Log("Application.Quit");
        }
        public static void OpenURL(string url)
        {
            LastOpenedURL = url;
            Debug.Log("Application.OpenURL: " + url);
        }
    }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, WebGLPlayer = 17 }
    public enum SystemLanguage { English = 10, Unknown = 42 }
    public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }
}
