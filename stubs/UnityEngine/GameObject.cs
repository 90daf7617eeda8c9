// Stand-in for UnityEngine.GameObject (Unity cannot run here): components, activation with the
// life cycle that Unity runs, tags, layers and the Find family.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed partial class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_activeSelf = true;
        internal bool m_isAsset;
        internal bool m_dontDestroy;
        internal bool m_defaultChild;
        internal int m_sceneHandle;
        Transform m_transform;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, new Type[0]) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            m_isAsset = Engine.CreatingAssets;
            m_sceneHandle = Engine.CurrentSceneHandle;
            m_transform = new RectTransform();
            m_transform.Attach(this);
            m_components.Add(m_transform);
            Engine.Register(this);
            foreach (Type t in components) { AddComponent(t); }
        }

        public Transform transform { get { return m_transform; } }
        public GameObject gameObject { get { return this; } }
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public bool isStatic { get; set; }
        public bool activeSelf { get { return m_activeSelf; } }
        public bool activeInHierarchy
        {
            get
            {
                if (m_destroyed || m_isAsset || !m_activeSelf) { return false; }
                Transform p = m_transform.parent;
                return p == null || p.gameObject.activeInHierarchy;
            }
        }
        public UnityEngine.SceneManagement.Scene scene { get { return UnityEngine.SceneManagement.SceneManager.SceneOf(m_sceneHandle); } }

        public void SetActive(bool value)
        {
            if (m_activeSelf == value) { return; }
            bool wasActive = activeInHierarchy;
            m_activeSelf = value;
            Engine.ActivationChanged(this, wasActive);
        }

        public bool CompareTag(string other) { return tag == other; }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type) { return Engine.AddComponent(this, type); }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type) { return m_components.FirstOrDefault(c => !c.m_destroyed && type.IsInstanceOfType(c)); }
        public Component GetComponent(string type) { return m_components.FirstOrDefault(c => !c.m_destroyed && c.GetType().Name == type); }
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public T[] GetComponents<T>() { return m_components.Where(c => !c.m_destroyed && c is T).Cast<T>().ToArray(); }
        public Component[] GetComponents(Type type) { return m_components.Where(c => !c.m_destroyed && type.IsInstanceOfType(c)).ToArray(); }
        public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }
        public Component GetComponentInChildren(Type type) { return GetComponentInChildren(type, false); }
        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            // as Unity does, the object it is called on is searched whatever its state; its children only when active
            return GetComponent(type) ?? Engine.ComponentsInChildren(this, type, includeInactive).FirstOrDefault();
        }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return Engine.ComponentsInChildren(this, typeof(T), includeInactive).Cast<T>().ToArray(); }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>(includeInactive)); }
        public void GetComponentsInChildren<T>(List<T> results) { GetComponentsInChildren(false, results); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) { return Engine.ComponentsInChildren(this, type, includeInactive).ToArray(); }
        public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T)); }
        public Component GetComponentInParent(Type type) { return Engine.ComponentsInParent(this, type, false).FirstOrDefault(); }
        public T[] GetComponentsInParent<T>() { return GetComponentsInParent<T>(false); }
        public T[] GetComponentsInParent<T>(bool includeInactive) { return Engine.ComponentsInParent(this, typeof(T), includeInactive).Cast<T>().ToArray(); }

        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            foreach (Component c in m_components.ToArray()) { Engine.CallMethod(c, methodName, value); }
        }
        public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            foreach (Component c in Engine.ComponentsInChildren(this, typeof(Component), false)) { Engine.CallMethod(c, methodName, value); }
        }

        public static GameObject Find(string name) { return Engine.Find(name); }
        public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }
        public static GameObject FindGameObjectWithTag(string tag) { return Engine.AllObjects().FirstOrDefault(g => g.tag == tag && g.activeInHierarchy); }
        public static GameObject[] FindGameObjectsWithTag(string tag) { return Engine.AllObjects().Where(g => g.tag == tag && g.activeInHierarchy).ToArray(); }
    }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
}
