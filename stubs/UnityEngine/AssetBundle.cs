// Stand-in for UnityEngine.AssetBundle and Caching (Unity cannot run here): Unity's bundle format
// cannot be read here, so loading one from bytes fails (null, with Unity's error), as bad data does.
namespace UnityEngine
{
    public partial class AssetBundle : Object
    {
        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            Debug.LogError("AssetBundle.LoadFromMemory: the data is not an asset bundle that can be read here");
            return null;
        }
        /// <summary>A bundle holds no assets here: the request ends at once with none.</summary>
        public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object
        {
            var request = new AssetBundleRequest();
            request.Complete();
            return request;
        }
    }

    public partial class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public static partial class Caching
    {
        /// <summary>No bundle is ever cached here: clearing always succeeds.</summary>
        public static bool ClearCache() { return true; }
    }
}
