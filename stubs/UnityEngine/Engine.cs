// The engine stand-in's loop (Unity cannot run here). Not a Unity API: the host and the tests drive
// it. It keeps the scene's objects, runs the life cycle in Unity's order (Awake and OnEnable on
// activation, Start before the first Update, FixedUpdate, Update, coroutines, Invoke, LateUpdate, end of frame,
// deferred Destroy), applies Unity's serialisation defaults, copies objects for Instantiate and
// serves the scenes and prefabs that the host registers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static partial class Engine
    {
        /// <summary>Simulated seconds per frame (Time.deltaTime at a time scale of 1).</summary>
        public static float FrameTime = 1f / 30f;
        /// <summary>How deep serialised GameObject/Component fields get blank child objects.</summary>
        public static int SerializationDepth = 3;
        /// <summary>Called once a frame after Update (the GameSparks stand-in answers from here).</summary>
        public static event Action FrameUpdate;

        internal static bool CreatingAssets;
        internal static int CurrentSceneHandle = 1;
        static int s_suspend;
        static float s_fixedTime;
        static readonly List<Transform> s_roots = new List<Transform>();
        static readonly List<Transform> s_assetRoots = new List<Transform>();
        static readonly List<(Object obj, float at)> s_toDestroy = new List<(Object, float)>();
        static readonly List<(Action action, int frame)> s_later = new List<(Action, int)>();
        static readonly Dictionary<string, Func<Object>> s_prefabFactories = new Dictionary<string, Func<Object>>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<string, Object> s_prefabs = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        internal static readonly Dictionary<string, Action> s_scenes = new Dictionary<string, Action>(StringComparer.OrdinalIgnoreCase);
        static readonly Assembly s_stubs = typeof(Object).Assembly;

        // ---- registrations (the host's part) ----

        /// <summary>Registers what Resources.Load(path) gives: built once, on first load, outside the scene.</summary>
        public static void RegisterPrefab(string path, Func<Object> factory) { s_prefabFactories[path] = factory; s_prefabs.Remove(path); }
        /// <summary>Registers a scene: the action builds its root objects, woken once the whole scene stands.</summary>
        public static void RegisterScene(string name, Action build) { s_scenes[name] = build; }
        public static bool HasScene(string name) { return s_scenes.ContainsKey(name); }

        internal static Object LoadPrefab(string path)
        {
            if (path == null) { return null; }
            path = path.Replace('\\', '/').Trim('/');
            if (s_prefabs.TryGetValue(path, out Object cached) && cached) { return cached; }
            if (!s_prefabFactories.TryGetValue(path, out Func<Object> factory)) { return null; }
            bool was = CreatingAssets;
            CreatingAssets = true;
            s_suspend++;
            try { cached = factory(); }
            finally { s_suspend--; CreatingAssets = was; }
            s_prefabs[path] = cached;
            return cached;
        }

        /// <summary>Builds objects as one block: nothing wakes until the block ends (as a scene loads).</summary>
        public static T Build<T>(Func<T> build) where T : Object
        {
            s_suspend++;
            T result;
            try { result = build(); }
            finally { s_suspend--; }
            if (s_suspend == 0) { WakeAll(); }
            return result;
        }

        /// <summary>Runs an action on a later frame of the loop.</summary>
        public static void RunLater(Action action, int frames = 1) { s_later.Add((action, Time.s_frameCount + Math.Max(1, frames))); }

        // ---- the loop ----

        public static void Step()
        {
            Time.s_frameCount++;
            Time.s_time += Time.deltaTime;
            Time.s_unscaledTime += FrameTime;
            int frame = Time.s_frameCount;

            List<MonoBehaviour> live = LiveBehaviours();
            foreach (MonoBehaviour b in live)
            {
                if (!b.m_started && b.isActiveAndEnabled)
                {
                    b.m_started = true;
                    object r = CallMethod(b, "Start", null);
                    if (r is IEnumerator e) { StartCoroutine(b, e, "Start"); }
                }
            }
            // the fixed steps that the frame's time covers (Time.fixedDeltaTime each), before the frame's Update
            while (s_fixedTime + Time.fixedDeltaTime <= Time.s_time + 1e-5f)
            {
                s_fixedTime += Time.fixedDeltaTime;
                foreach (MonoBehaviour b in live) { if (b.m_started && b.isActiveAndEnabled) { CallMethod(b, "FixedUpdate", null); } }
            }
            foreach (MonoBehaviour b in live) { if (b.m_started && b.isActiveAndEnabled) { CallMethod(b, "Update", null); } }
            foreach ((Action action, int at) in s_later.Where(l => l.frame <= frame).ToList())
            {
                s_later.Remove((action, at));
                Guard(action);
            }
            Action frameUpdate = FrameUpdate;
            if (frameUpdate != null) { Guard(frameUpdate); }
            foreach (MonoBehaviour b in LiveObjectsBehaviours())
            {
                foreach (Coroutine c in b.m_coroutines.ToArray()) { if (!c.m_done && Ready(c, false)) { Advance(c); } }
                b.m_coroutines.RemoveAll(c => c.m_done);
                foreach (Invocation inv in b.m_invokes.ToArray())
                {
                    if (inv.m_at > Time.s_time || !b.m_invokes.Contains(inv)) { continue; }
                    if (inv.m_repeat >= 0f) { inv.m_at += Math.Max(inv.m_repeat, 0.0001f); } else { b.m_invokes.Remove(inv); }
                    CallMethod(b, inv.m_method, null);
                }
            }
            foreach (MonoBehaviour b in LiveBehaviours()) { if (b.m_started && b.isActiveAndEnabled) { CallMethod(b, "LateUpdate", null); } }
            foreach (MonoBehaviour b in LiveObjectsBehaviours())
            {
                foreach (Coroutine c in b.m_coroutines.ToArray()) { if (!c.m_done && Ready(c, true)) { Advance(c); } }
                b.m_coroutines.RemoveAll(c => c.m_done);
            }
            foreach ((Object obj, float at) in s_toDestroy.Where(d => d.at <= Time.s_time).ToList())
            {
                s_toDestroy.Remove((obj, at));
                DestroyNow(obj);
            }
            UnityEngine.SceneManagement.SceneManager.ProcessPending();
        }

        /// <summary>Runs the loop for a span of simulated seconds.</summary>
        public static void Run(float seconds)
        {
            float end = Time.s_time + seconds;
            do { Step(); } while (Time.s_time < end - 1e-5f);
        }

        /// <summary>Runs frames until the condition holds or the simulated time is up; tells which.</summary>
        public static bool RunUntil(Func<bool> condition, float maxSeconds = 30f)
        {
            float end = Time.s_time + maxSeconds;
            while (!condition())
            {
                if (Time.s_time >= end) { return false; }
                Step();
            }
            return true;
        }

        /// <summary>Destroys every object and forgets the registrations' copies: a fresh start.</summary>
        public static void Reset()
        {
            foreach (Transform t in s_roots.ToList()) { DestroyNow(t.gameObject); }
            s_roots.Clear();
            s_toDestroy.Clear();
            s_later.Clear();
            s_prefabs.Clear();
            FrameUpdate = null;
            Time.timeScale = 1f;
            s_fixedTime = Time.s_time;
            UnityEngine.SceneManagement.SceneManager.ResetState();
        }

        static void Guard(Action a)
        {
            try { a(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        // ---- objects ----

        internal static void Register(GameObject go) { (go.m_isAsset ? s_assetRoots : s_roots).Add(go.transform); }
        internal static void RemoveRoot(GameObject go) { s_roots.Remove(go.transform); s_assetRoots.Remove(go.transform); }
        internal static void AddRoot(GameObject go) { List<Transform> l = go.m_isAsset ? s_assetRoots : s_roots; if (!l.Contains(go.transform)) { l.Add(go.transform); } }
        internal static List<Transform> RootsOf(GameObject go) { return go.m_isAsset ? s_assetRoots : s_roots; }
        public static IEnumerable<GameObject> Roots() { return s_roots.Select(t => t.gameObject).ToList(); }

        static void Walk(Transform t, List<GameObject> into, bool activeOnly)
        {
            if (activeOnly && !t.gameObject.m_activeSelf) { return; }
            into.Add(t.gameObject);
            foreach (Transform c in t.m_children.ToArray()) { Walk(c, into, activeOnly); }
        }
        internal static List<GameObject> AllObjects(bool includeAssets = false)
        {
            var all = new List<GameObject>();
            foreach (Transform t in s_roots.ToArray()) { Walk(t, all, false); }
            if (includeAssets) { foreach (Transform t in s_assetRoots.ToArray()) { Walk(t, all, false); } }
            return all;
        }
        static List<GameObject> ActiveObjects()
        {
            var all = new List<GameObject>();
            foreach (Transform t in s_roots.ToArray()) { Walk(t, all, true); }
            return all;
        }
        static List<MonoBehaviour> LiveBehaviours() { return ActiveObjects().SelectMany(g => g.m_components.OfType<MonoBehaviour>().ToArray()).Where(b => !b.m_destroyed).ToList(); }
        static List<MonoBehaviour> LiveObjectsBehaviours() { return LiveBehaviours(); }

        internal static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) { return null; }
            if (name.Contains("/"))
            {
                string[] parts = name.Trim('/').Split(new[] { '/' }, 2);
                foreach (Transform r in s_roots.ToArray())
                {
                    if (r.name != parts[0] || !r.gameObject.activeInHierarchy) { continue; }
                    Transform t = parts.Length == 1 ? r : r.Find(parts[1]);
                    if (t != null && t.gameObject.activeInHierarchy) { return t.gameObject; }
                }
                return null;
            }
            return ActiveObjects().FirstOrDefault(g => g.name == name);
        }

        internal static IEnumerable<Object> FindObjectsOfType(Type type, bool includeInactive)
        {
            if (typeof(GameObject).IsAssignableFrom(type)) { return (includeInactive ? AllObjects() : ActiveObjects()).Where(g => includeInactive || g.activeInHierarchy).Cast<Object>(); }
            var found = new List<Object>();
            foreach (GameObject g in includeInactive ? AllObjects(true) : ActiveObjects())
            {
                if (!includeInactive && !g.activeInHierarchy) { continue; }
                foreach (Component c in g.m_components)
                {
                    if (c.m_destroyed || !type.IsInstanceOfType(c)) { continue; }
                    if (!includeInactive && c is Behaviour b && !b.m_enabled) { continue; }
                    found.Add(c);
                }
            }
            return found;
        }

        internal static IEnumerable<Component> ComponentsInChildren(GameObject go, Type type, bool includeInactive)
        {
            var list = new List<Component>();
            CollectChildren(go.transform, type, includeInactive, list);
            return list;
        }
        static void CollectChildren(Transform t, Type type, bool includeInactive, List<Component> into)
        {
            if (!includeInactive && !t.gameObject.m_activeSelf) { return; }
            into.AddRange(t.gameObject.m_components.Where(c => !c.m_destroyed && type.IsInstanceOfType(c)));
            foreach (Transform c in t.m_children.ToArray()) { CollectChildren(c, type, includeInactive, into); }
        }
        internal static IEnumerable<Component> ComponentsInParent(GameObject go, Type type, bool includeInactive)
        {
            var list = new List<Component>();
            for (Transform t = go.transform; t != null; t = t.m_parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) { continue; }
                list.AddRange(t.gameObject.m_components.Where(c => !c.m_destroyed && type.IsInstanceOfType(c)));
            }
            return list;
        }

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (type == null || type.IsAbstract || !typeof(Component).IsAssignableFrom(type)) { Debug.LogError("AddComponent: cannot add " + type); return null; }
            if (typeof(Transform).IsAssignableFrom(type)) { return go.transform; }
            s_suspend++;
            Component c;
            try
            {
                foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                {
                    foreach (Type t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    {
                        if (t != null && !t.IsAbstract && go.GetComponent(t) == null) { AddComponent(go, t); }
                    }
                }
                c = (Component)Activator.CreateInstance(type, true);
                c.Attach(go);
                go.m_components.Add(c);
                ApplyDefaults(c, go, Depth(go));
            }
            finally { s_suspend--; }
            if (s_suspend == 0) { WakeTree(go.transform); }
            return c;
        }

        static int Depth(GameObject go) { int d = 0; for (Transform t = go.transform.m_parent; t != null; t = t.m_parent) { if (t.gameObject.m_defaultChild) { d++; } } return go.m_defaultChild ? d + 1 : d; }

        // ---- life cycle ----

        static void WakeAll() { foreach (Transform t in s_roots.ToArray()) { WakeTree(t); } }

        static void WakeTree(Transform t)
        {
            if (!t.gameObject.activeInHierarchy) { return; }
            foreach (Component c in t.gameObject.m_components.ToArray())
            {
                if (c.m_destroyed || !t.gameObject.activeInHierarchy) { continue; }
                if (!c.m_awoken)
                {
                    c.m_awoken = true;
                    if (c is MonoBehaviour) { CallMethod(c, "Awake", null); }
                }
                if (c is Behaviour b && b.m_enabled && !b.m_live && !b.m_destroyed && t.gameObject.activeInHierarchy)
                {
                    b.m_live = true;
                    if (b is MonoBehaviour) { CallMethod(b, "OnEnable", null); }
                }
            }
            foreach (Transform child in t.m_children.ToArray()) { WakeTree(child); }
        }

        static void SleepTree(Transform t)
        {
            foreach (Component c in t.gameObject.m_components.ToArray())
            {
                if (c is Behaviour b && b.m_live)
                {
                    b.m_live = false;
                    if (b is MonoBehaviour m)
                    {
                        CallMethod(m, "OnDisable", null);
                        StopCoroutines(m, x => true);
                    }
                }
            }
            foreach (Transform child in t.m_children.ToArray()) { SleepTree(child); }
        }

        internal static void ActivationChanged(GameObject go, bool wasActive)
        {
            bool now = go.activeInHierarchy;
            if (now && !wasActive && s_suspend == 0) { WakeTree(go.transform); }
            else if (!now && wasActive) { SleepTree(go.transform); }
        }

        internal static void EnabledChanged(Behaviour b, bool was)
        {
            bool now = b.isActiveAndEnabled;
            if (now && !was && s_suspend == 0) { WakeTree(b.transform); }
            else if (!now && was && b.m_live)
            {
                b.m_live = false;
                if (b is MonoBehaviour) { CallMethod(b, "OnDisable", null); }
            }
        }

        internal static void Destroy(Object obj, float delay)
        {
            if (!obj) { return; }
            s_toDestroy.Add((obj, Time.s_time + delay));
        }

        internal static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.m_destroyed) { return; }
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy) { SleepTree(go.transform); }
                DestroyTree(go.transform);
                Transform p = go.transform.m_parent;
                if (p != null) { p.m_children.Remove(go.transform); } else { RemoveRoot(go); }
            }
            else if (obj is Transform) { DestroyNow(((Transform)obj).gameObject); }
            else if (obj is Component c)
            {
                if (c is Behaviour b && b.m_live)
                {
                    b.m_live = false;
                    if (b is MonoBehaviour) { CallMethod(b, "OnDisable", null); }
                }
                if (c.m_awoken && c is MonoBehaviour) { CallMethod(c, "OnDestroy", null); }
                if (c is MonoBehaviour mb) { StopCoroutines(mb, x => true); mb.m_invokes.Clear(); }
                c.m_destroyed = true;
                c.m_gameObject?.m_components.Remove(c);
            }
            else { obj.m_destroyed = true; }
        }

        static void DestroyTree(Transform t)
        {
            foreach (Transform child in t.m_children.ToArray()) { DestroyTree(child); }
            foreach (Component c in t.gameObject.m_components.ToArray())
            {
                if (c.m_awoken && c is MonoBehaviour mb)
                {
                    CallMethod(mb, "OnDestroy", null);
                    StopCoroutines(mb, x => true);
                    mb.m_invokes.Clear();
                }
                c.m_destroyed = true;
            }
            t.gameObject.m_destroyed = true;
        }

        internal static void DontDestroyOnLoad(Object obj)
        {
            GameObject go = obj as GameObject ?? (obj as Component)?.gameObject;
            if (go != null) { go.transform.root.gameObject.m_dontDestroy = true; }
        }

        /// <summary>Destroys the roots of the scene being replaced (not those kept by DontDestroyOnLoad).</summary>
        internal static void UnloadScene(int handle)
        {
            foreach (Transform t in s_roots.ToArray())
            {
                if (!t.gameObject.m_dontDestroy && (handle < 0 || t.gameObject.m_sceneHandle == handle)) { DestroyNow(t.gameObject); }
            }
        }

        /// <summary>Builds a registered scene's objects, then wakes them.</summary>
        internal static void BuildScene(string name, int handle)
        {
            int was = CurrentSceneHandle;
            CurrentSceneHandle = handle;
            Time.s_sinceLevelLoad = Time.s_time;
            s_suspend++;
            try { s_scenes[name](); }
            catch (Exception e) { Debug.LogException(e); }
            finally { s_suspend--; }
            if (s_suspend == 0) { WakeAll(); }
        }

        // ---- messages ----

        static readonly Dictionary<(Type, string, int), MethodInfo> s_methods = new Dictionary<(Type, string, int), MethodInfo>();

        static MethodInfo FindMethod(Type type, string name, int args)
        {
            if (s_methods.TryGetValue((type, name, args), out MethodInfo m)) { return m; }
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && m == null; t = t.BaseType)
            {
                m = t.GetMethods(flags).FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args && !x.IsGenericMethodDefinition);
            }
            s_methods[(type, name, args)] = m;
            return m;
        }

        /// <summary>Calls a message method (Awake, Update, an Invoke target...) as Unity does: any access, errors logged.</summary>
        internal static object CallMethod(object target, string name, object arg)
        {
            MethodInfo m = arg == null ? FindMethod(target.GetType(), name, 0) : null;
            if (m == null) { m = FindMethod(target.GetType(), name, 1); }
            if (m == null) { return null; }
            object[] args = m.GetParameters().Length == 0 ? null : new[] { arg };
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (ArgumentException e) { Debug.LogException(e); }
            return null;
        }

        /// <summary>Sends an application message (OnApplicationFocus, OnApplicationPause, OnApplicationQuit) to every live script.</summary>
        public static void SendApplicationMessage(string name, object arg = null)
        {
            foreach (MonoBehaviour b in LiveBehaviours()) { CallMethod(b, name, arg); }
        }

        // ---- coroutines and Invoke ----

        internal sealed class Invocation
        {
            internal readonly string m_method;
            internal float m_at;
            internal readonly float m_repeat;
            internal Invocation(string method, float at, float repeat) { m_method = method; m_at = at; m_repeat = repeat; }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null) { return null; }
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { m_owner = owner, m_root = routine, m_methodName = methodName };
            c.m_stack.Push(routine);
            owner.m_coroutines.Add(c);
            Advance(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (Coroutine c in owner.m_coroutines.ToArray()) { if (which(c)) { c.m_done = true; owner.m_coroutines.Remove(c); } }
        }

        static bool Ready(Coroutine c, bool endOfFrame)
        {
            object w = c.m_wait;
            if (w is WaitForEndOfFrame) { return endOfFrame; }
            if (endOfFrame) { return false; }
            if (c.m_waitFrame >= Time.s_frameCount) { return false; }
            switch (w)
            {
                case WaitForSeconds _: return Time.s_time >= c.m_resumeAt - 1e-5f;
                case Coroutine other: return other.m_done;
                case AsyncOperation op: return op.isDone;
                case IEnumerator custom: return !custom.MoveNext();
                default: return true;
            }
        }

        static void Advance(Coroutine c)
        {
            while (!c.m_done)
            {
                IEnumerator top = c.m_stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    c.m_done = true;
                    return;
                }
                if (c.m_done) { return; }
                if (!more)
                {
                    c.m_stack.Pop();
                    if (c.m_stack.Count == 0) { c.m_done = true; return; }
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested && !(current is CustomYieldInstruction))
                {
                    c.m_stack.Push(nested);
                    continue;
                }
                c.m_wait = current;
                c.m_waitFrame = Time.s_frameCount;
                if (current is WaitForSeconds ws) { c.m_resumeAt = Time.s_time + ws.m_seconds; c.m_waitFrame = -1; }
                return;
            }
        }
    }
}
