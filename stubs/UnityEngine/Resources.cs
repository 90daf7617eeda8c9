// Stand-in for UnityEngine.Resources (Unity cannot run here): Load serves the prefabs and assets
// that the host registers with Engine.RegisterPrefab; an unknown path gives null, as in Unity.
using System;
using System.Linq;

namespace UnityEngine
{
    public static partial class Resources
    {
        public static Object Load(string path) { return Engine.LoadPrefab(path); }
        public static Object Load(string path, Type systemTypeInstance) { return Pick(Engine.LoadPrefab(path), systemTypeInstance); }
        public static T Load<T>(string path) where T : Object { return (T)Pick(Engine.LoadPrefab(path), typeof(T)); }
        public static ResourceRequest LoadAsync(string path) { return LoadAsync(path, typeof(Object)); }
        public static ResourceRequest LoadAsync<T>(string path) where T : Object { return LoadAsync(path, typeof(T)); }
        public static ResourceRequest LoadAsync(string path, Type type)
        {
            var r = new ResourceRequest { m_asset = Pick(Engine.LoadPrefab(path), type) };
            r.Complete();
            return r;
        }
        public static T[] LoadAll<T>(string path) where T : Object { T one = Load<T>(path); return one == null ? new T[0] : new[] { one }; }
        public static Object[] FindObjectsOfTypeAll(Type type) { return Engine.FindObjectsOfType(type, true).ToArray(); }
        public static T[] FindObjectsOfTypeAll<T>() where T : Object { return Engine.FindObjectsOfType(typeof(T), true).Cast<T>().ToArray(); }
        public static AsyncOperation UnloadUnusedAssets() { var op = new AsyncOperation(); op.Complete(); return op; }
        public static void UnloadAsset(Object assetToUnload) { }

        static Object Pick(Object asset, Type type)
        {
            if (asset == null || type == null || type.IsInstanceOfType(asset)) { return asset; }
            if (asset is GameObject go && typeof(Component).IsAssignableFrom(type)) { return go.GetComponent(type); }
            return null;
        }
    }

    public class ResourceRequest : AsyncOperation
    {
        internal Object m_asset;
        public Object asset { get { return m_asset; } }
    }
}
