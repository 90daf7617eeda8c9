// Stand-in for UnityEngine.AssetBundle (Unity cannot run here): a bundle named NAME serves the
// prefabs that the host registers as "NAME/asset" (Engine.RegisterPrefab); loads end on a later frame.
using System;
using System.Linq;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        internal AssetBundle(string name) { this.name = name; }

        /// <summary>A stand-in bundle file holds the bundle's name (UTF-8 text): the bundle serves what the host registered
        /// under that name. Other bytes are refused (null), as Unity refuses bad data.</summary>
        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            string bundleName = binary == null ? string.Empty : System.Text.Encoding.UTF8.GetString(binary).Trim();
            if (bundleName.Length > 0 && Engine.HasPrefabsUnder(bundleName))
            {
                return new AssetBundle(bundleName);
            }
            Debug.LogError("AssetBundle.LoadFromMemory: no bundle in these " + (binary == null ? 0 : binary.Length) + " bytes");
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
