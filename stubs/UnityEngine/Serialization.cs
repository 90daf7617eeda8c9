// Part of the engine stand-in (Unity cannot run here): Unity's serialisation as the game relies on it.
// ApplyDefaults gives each null serialised field what a scene or prefab would have given it (a string
// "", an empty array or list, a new [Serializable] object, a blank child object carrying the component
// for a GameObject/Component reference); Instantiate copies an object and its children, pointing the
// copied fields that referred inside the original hierarchy at the copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static partial class Engine
    {
        static readonly Dictionary<Type, FieldInfo[]> s_serialized = new Dictionary<Type, FieldInfo[]>();

        /// <summary>The fields Unity serialises on a type: public or [SerializeField], not static, readonly or [NonSerialized].</summary>
        internal static FieldInfo[] SerializedFields(Type type)
        {
            if (s_serialized.TryGetValue(type, out FieldInfo[] fields)) { return fields; }
            var list = new List<FieldInfo>();
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && t != typeof(object) && t.Assembly != s_stubs; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(flags))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) { continue; }
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) { continue; }
                    if (!IsSerializableType(f.FieldType)) { continue; }
                    list.Add(f);
                }
            }
            fields = list.ToArray();
            s_serialized[type] = fields;
            return fields;
        }

        static bool IsSerializableType(Type t)
        {
            if (t.IsArray) { return t.GetArrayRank() == 1 && IsSerializableElement(t.GetElementType()); }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) { return IsSerializableElement(t.GetGenericArguments()[0]); }
            return IsSerializableElement(t);
        }
        static bool IsSerializableElement(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal)) { return true; }
            if (typeof(Object).IsAssignableFrom(t)) { return true; }
            if (t.IsInterface || typeof(Delegate).IsAssignableFrom(t)) { return false; }
            if (t.IsValueType) { return t.Assembly == s_stubs || t.IsSerializable; }
            return t.IsSerializable && !t.IsAbstract && !(t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>));
        }

        /// <summary>Fills the null serialised fields of a component, or of a [Serializable] object it holds.</summary>
        internal static void ApplyDefaults(object target, GameObject owner, int depth)
        {
            if (depth > SerializationDepth + 2) { return; }
            foreach (FieldInfo f in SerializedFields(target.GetType()))
            {
                object value = f.GetValue(target);
                if (value is Object o && o) { continue; }
                if (!(value is Object) && value != null)
                {
                    if (!f.FieldType.IsValueType && f.FieldType != typeof(string) && !f.FieldType.IsArray && !(value is IList) && f.FieldType.IsSerializable) { ApplyDefaults(value, owner, depth + 1); }
                    // a [Serializable] struct of the game: its fields filled in the boxed copy, which is stored back
                    else if (f.FieldType.IsValueType && !f.FieldType.IsPrimitive && !f.FieldType.IsEnum && f.FieldType.IsSerializable && f.FieldType.Assembly != s_stubs) { ApplyDefaults(value, owner, depth + 1); f.SetValue(target, value); }
                    continue;
                }
                object made = DefaultFor(f.FieldType, f.Name, owner, depth);
                if (made != null) { f.SetValue(target, made); }
            }
        }

        static object DefaultFor(Type t, string fieldName, GameObject owner, int depth)
        {
            if (t == typeof(string)) { return ""; }
            if (t.IsArray) { return Array.CreateInstance(t.GetElementType(), 0); }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) { return Activator.CreateInstance(t); }
            if (t.IsValueType) { return null; }
            if (typeof(Object).IsAssignableFrom(t))
            {
                if (depth >= SerializationDepth || owner == null) { return null; }
                bool isGo = t == typeof(GameObject);
                if (!isGo && (!typeof(Component).IsAssignableFrom(t) || t.IsAbstract || t.IsGenericTypeDefinition)) { return null; }
                var child = new GameObject(fieldName) { m_defaultChild = true };
                child.transform.SetParent(owner.transform, false);
                if (isGo) { return child; }
                if (typeof(Transform).IsAssignableFrom(t)) { return child.transform; }
                return AddComponent(child, t);
            }
            if (t.IsAbstract || t.IsInterface || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null) { return null; }
            object made = Activator.CreateInstance(t, true);
            ApplyDefaults(made, owner, depth + 1);
            return made;
        }

        // ---- Instantiate ----

        internal static Object Instantiate(Object original, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation)
        {
            if (!original) { throw new ArgumentException("The Object you want to instantiate is null."); }
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                Object copy = (Object)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(original, null);
                copy.m_instanceId = Object.NextId();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            GameObject clone;
            bool wasAssets = CreatingAssets;
            if (parent == null) { CreatingAssets = false; }
            s_suspend++;
            try
            {
                clone = CloneObjects(source, map);
                foreach (KeyValuePair<Object, Object> pair in map.ToList())
                {
                    if (pair.Key is Component from && !(from is Transform)) { CopyFields(from, pair.Value, map); }
                }
                clone.name = source.name + "(Clone)";
                if (parent != null) { clone.transform.SetParent(parent, worldStays); }
                if (position.HasValue) { clone.transform.position = position.Value; }
                if (rotation.HasValue) { clone.transform.rotation = rotation.Value; }
            }
            finally { s_suspend--; CreatingAssets = wasAssets; }
            if (s_suspend == 0) { WakeTree(clone.transform); }
            return original is Component ? map[original] : clone;
        }

        static GameObject CloneObjects(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name) { tag = source.tag, layer = source.layer, m_defaultChild = source.m_defaultChild };
            go.m_activeSelf = source.m_activeSelf;
            map[source] = go;
            Transform st = source.transform, gt = go.transform;
            map[st] = gt;
            gt.localPosition = st.localPosition; gt.localRotation = st.localRotation; gt.localScale = st.localScale;
            if (st is RectTransform sr && gt is RectTransform gr)
            {
                gr.anchorMin = sr.anchorMin; gr.anchorMax = sr.anchorMax; gr.pivot = sr.pivot; gr.sizeDelta = sr.sizeDelta;
            }
            foreach (Component c in source.m_components)
            {
                if (c is Transform || c.m_destroyed) { continue; }
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.Attach(go);
                go.m_components.Add(copy);
                if (c is Behaviour b) { ((Behaviour)copy).m_enabled = b.m_enabled; }
                map[c] = copy;
            }
            foreach (Transform child in st.m_children)
            {
                GameObject cc = CloneObjects(child.gameObject, map);
                cc.transform.SetParent(gt, false);
            }
            return go;
        }

        static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in SerializedFields(from.GetType())) { f.SetValue(to, CopyValue(f.GetValue(from), map, 0)); }
            foreach (FieldInfo f in StubStateFields(from.GetType())) { f.SetValue(to, CopyValue(f.GetValue(from), map, 0)); }
        }

        static readonly HashSet<Type> s_core = new HashSet<Type> { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform), typeof(RectTransform), typeof(GameObject), typeof(object) };
        static readonly Dictionary<Type, FieldInfo[]> s_stubState = new Dictionary<Type, FieldInfo[]>();

        /// <summary>The state of a stand-in component (a Text's text, an Image's sprite, a Button's editor-set listeners...), copied by Instantiate as Unity copies it.</summary>
        static FieldInfo[] StubStateFields(Type type)
        {
            if (s_stubState.TryGetValue(type, out FieldInfo[] fields)) { return fields; }
            var list = new List<FieldInfo>();
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && !s_core.Contains(t); t = t.BaseType)
            {
                if (t.Assembly != s_stubs) { continue; }
                foreach (FieldInfo f in t.GetFields(flags))
                {
                    Type ft = f.FieldType;
                    bool isList = ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>);
                    if (f.IsInitOnly || !(ft.IsValueType || ft == typeof(string) || typeof(Object).IsAssignableFrom(ft) || ft.IsArray || isList || typeof(Events.UnityEventBase).IsAssignableFrom(ft))) { continue; }
                    list.Add(f);
                }
            }
            fields = list.ToArray();
            s_stubState[type] = fields;
            return fields;
        }

        static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
        {
            if (v == null) { return null; }
            if (v is Object o) { return map.TryGetValue(o, out Object m) ? m : o; }
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || depth > 8) { return v; }
            if (v is Array a)
            {
                Array copy = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) { copy.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i); }
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)v) { list.Add(CopyValue(item, map, depth + 1)); }
                return list;
            }
            if (t.IsValueType && t.IsSerializable && t.Assembly != s_stubs)
            {
                // a [Serializable] struct of the game: its references pointed at the copies too
                object boxed = Activator.CreateInstance(t);
                CopyFields(v, boxed, map);
                return boxed;
            }
            if (t.IsValueType || !t.IsSerializable || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null) { return v; }
            object made = Activator.CreateInstance(t, true);
            CopyFields(v, made, map);
            return made;
        }
    }

}
