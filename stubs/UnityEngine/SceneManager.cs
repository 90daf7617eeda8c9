// Stand-in for UnityEngine.SceneManagement (Unity cannot run here): loads the scenes that the host
// registers with Engine.RegisterScene; a single load replaces the scene (objects kept by
// DontDestroyOnLoad stay), an additive one adds to it. Loading finishes on a later frame, as in Unity.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public partial struct Scene
    {
        internal int m_handle;
        internal string m_name;
        public string name { get { return m_name; } }
        public string path { get { return m_name; } }
        public int handle { get { return m_handle; } }
        public int buildIndex { get { return SceneManager.IndexOf(m_name); } }
        public bool isLoaded { get { int h = m_handle; return h != 0 && SceneManager.s_loaded.Any(s => s.m_handle == h); } }
        public bool IsValid() { return m_handle != 0; }
        public GameObject[] GetRootGameObjects() { int h = m_handle; return Engine.Roots().Where(g => g.m_sceneHandle == h).ToArray(); }
        public override string ToString() { return m_name; }
        public static bool operator ==(Scene a, Scene b) { return a.m_handle == b.m_handle; }
        public static bool operator !=(Scene a, Scene b) { return a.m_handle != b.m_handle; }
        public override bool Equals(object o) { return o is Scene s && s.m_handle == m_handle; }
        public override int GetHashCode() { return m_handle; }
    }

    public static partial class SceneManager
    {
        internal static readonly List<Scene> s_loaded = new List<Scene>();
        static readonly List<(string name, LoadSceneMode mode, AsyncOperation op)> s_pending = new List<(string, LoadSceneMode, AsyncOperation)>();
        static int s_nextHandle = 2;
        static Scene s_active;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        public static int sceneCount { get { return s_loaded.Count; } }
        public static int sceneCountInBuildSettings { get { return Engine.s_scenes.Count; } }

        internal static int IndexOf(string name) { return Engine.s_scenes.Keys.ToList().FindIndex(k => string.Equals(k, name, StringComparison.OrdinalIgnoreCase)); }
        internal static Scene SceneOf(int handle) { return s_loaded.FirstOrDefault(s => s.m_handle == handle); }
        static string NameOf(int index) { return index >= 0 && index < Engine.s_scenes.Count ? Engine.s_scenes.Keys.ElementAt(index) : null; }

        public static Scene GetActiveScene() { return s_active; }
        public static bool SetActiveScene(Scene scene) { if (!scene.isLoaded) { return false; } Scene old = s_active; s_active = scene; Engine.CurrentSceneHandle = scene.m_handle; activeSceneChanged?.Invoke(old, scene); return true; }
        public static Scene GetSceneAt(int index) { return s_loaded[index]; }
        public static Scene GetSceneByName(string name) { return s_loaded.FirstOrDefault(s => string.Equals(s.m_name, name, StringComparison.OrdinalIgnoreCase)); }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
        public static void LoadScene(int sceneBuildIndex) { LoadScene(NameOf(sceneBuildIndex), LoadSceneMode.Single); }
        public static void LoadScene(string sceneName, LoadSceneMode mode) { Queue(sceneName, mode); }
        public static AsyncOperation LoadSceneAsync(string sceneName) { return Queue(sceneName, LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) { return Queue(NameOf(sceneBuildIndex), LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) { return Queue(sceneName, mode); }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) { return Queue(NameOf(sceneBuildIndex), mode); }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            Scene s = GetSceneByName(sceneName);
            var op = new AsyncOperation();
            if (s.IsValid()) { Unload(s); }
            op.Complete();
            return op;
        }
        public static AsyncOperation UnloadSceneAsync(Scene scene) { return UnloadSceneAsync(scene.name); }

        static AsyncOperation Queue(string name, LoadSceneMode mode)
        {
            if (name == null || !Engine.HasScene(name))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return null;
            }
            var op = new AsyncOperation { m_progress = 0.9f };
            s_pending.Add((name, mode, op));
            return op;
        }

        static void Unload(Scene s)
        {
            Engine.UnloadScene(s.m_handle);
            s_loaded.RemoveAll(x => x.m_handle == s.m_handle);
            sceneUnloaded?.Invoke(s);
        }

        /// <summary>Called by the Engine loop at the end of a frame: finishes the loads asked for.</summary>
        internal static void ProcessPending()
        {
            foreach (var p in s_pending.ToList())
            {
                if (!p.op.allowSceneActivation) { continue; }
                s_pending.Remove(p);
                // named as registered, however the load spelt it (Unity's names match without case)
                var scene = new Scene { m_handle = s_nextHandle++, m_name = Engine.s_scenes.Keys.First(k => string.Equals(k, p.name, StringComparison.OrdinalIgnoreCase)) };
                if (p.mode == LoadSceneMode.Single)
                {
                    foreach (Scene old in s_loaded.ToList()) { Unload(old); }
                    Engine.UnloadScene(-1);
                }
                s_loaded.Add(scene);
                if (p.mode == LoadSceneMode.Single || !s_active.IsValid()) { s_active = scene; }
                Engine.BuildScene(p.name, scene.m_handle);
                Engine.CurrentSceneHandle = s_active.m_handle;
                p.op.Complete();
                sceneLoaded?.Invoke(scene, p.mode);
            }
        }

        internal static void ResetState()
        {
            s_pending.Clear();
            s_loaded.Clear();
            s_active = default(Scene);
            sceneLoaded = null;
            sceneUnloaded = null;
            activeSceneChanged = null;
        }

        /// <summary>Stand-in only: makes the first scene the current one, as the player starts it.</summary>
        public static void StartFirstScene(string name)
        {
            Queue(name, LoadSceneMode.Single);
            ProcessPending();
        }
    }
}
