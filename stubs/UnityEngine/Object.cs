// Stand-in for UnityEngine.Object (Unity cannot run here): names, Unity's "destroyed equals null",
// Instantiate, Destroy, DontDestroyOnLoad and the FindObjectOfType family.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public partial class Object
    {
        static int s_nextId = 1;
        internal int m_instanceId = s_nextId++;
        internal static int NextId() { return s_nextId++; }
        string m_name = "";
        internal bool m_destroyed;

        public virtual string name { get { return m_name; } set { m_name = value ?? ""; } }
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() { return m_instanceId; }
        public override string ToString() { return name + " (" + GetType().Name + ")"; }
        public override int GetHashCode() { return m_instanceId; }
        public override bool Equals(object other) { return ReferenceEquals(this, other) || (other == null && m_destroyed); }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.m_destroyed; }
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) { return an && bn; }
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !IsNull(o); }

        public static void Destroy(Object obj) { Engine.Destroy(obj, 0f); }
        public static void Destroy(Object obj, float delay) { Engine.Destroy(obj, delay); }
        public static void DestroyImmediate(Object obj) { Engine.DestroyNow(obj); }
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { Engine.DestroyNow(obj); }
        public static void DontDestroyOnLoad(Object obj) { Engine.DontDestroyOnLoad(obj); }

        public static Object Instantiate(Object original) { return Engine.Instantiate(original, null, false, null, null); }
        public static Object Instantiate(Object original, Transform parent) { return Engine.Instantiate(original, parent, false, null, null); }
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) { return Engine.Instantiate(original, parent, instantiateInWorldSpace, null, null); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Engine.Instantiate(original, null, true, position, rotation); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) { return Engine.Instantiate(original, parent, true, position, rotation); }
        public static T Instantiate<T>(T original) where T : Object { return (T)Engine.Instantiate(original, null, false, null, null); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Engine.Instantiate(original, parent, false, null, null); }
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Engine.Instantiate(original, parent, worldPositionStays, null, null); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Engine.Instantiate(original, null, true, position, rotation); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)Engine.Instantiate(original, parent, true, position, rotation); }

        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
        public static Object FindObjectOfType(Type type) { return Engine.FindObjectsOfType(type, false).FirstOrDefault(); }
        public static T[] FindObjectsOfType<T>() where T : Object { return Engine.FindObjectsOfType(typeof(T), false).Cast<T>().ToArray(); }
        public static Object[] FindObjectsOfType(Type type) { return Engine.FindObjectsOfType(type, false).ToArray(); }
    }

    [Flags]
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }
}
