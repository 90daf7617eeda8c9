// Stand-in for UnityEngine.AssetBundle (Unity cannot run here): a bundle named NAME serves the
// prefabs that the host registers as "NAME/asset" (Engine.RegisterPrefab); loads end on a later frame.
using System;
using System.Linq;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        internal AssetBundle(string name) { this.name = name; }

        /// <summary>No bundle data format is known here: the bytes are refused (null), as Unity refuses bad data.</summary>
        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            Debug.LogError("AssetBundle.LoadFromMemory: the stand-in cannot read bundle data (" + (binary == null ? 0 : binary.Length) + " bytes)");
            return null;
        }

        public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object { return LoadAssetAsync(name, typeof(T)); }

        internal AssetBundleRequest LoadAssetAsync(string assetName, Type type)
        {
            var request = new AssetBundleRequest();
            Engine.RunLater(() =>
            {
                request.m_asset = Resources.Load(name + "/" + assetName, type);
                request.Complete();
            });
            return request;
        }
    }

    public class AssetBundleRequest : ResourceRequest { }

    public static partial class Engine
    {
        /// <summary>Whether the host registered a prefab whose path starts with this folder.</summary>
        internal static bool HasPrefabsUnder(string folder)
        {
            return s_prefabFactories.Keys.Any(k => k.StartsWith(folder + "/", StringComparison.OrdinalIgnoreCase));
        }
    }
}
