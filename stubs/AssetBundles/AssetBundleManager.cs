// Stand-in for AssetBundles.AssetBundleManager (Unity's asset-bundle manager script, which cannot
// run here): nothing is downloaded; bundle NAME is the set of prefabs that the host registers as
// "NAME/asset", and a bundled level is the scene registered under its name. Each load ends on a
// later frame; the first use of a bundle reports its "download" as complete (OnProgressUpdate).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace AssetBundles
{
    public abstract class AssetBundleLoadOperation : IEnumerator
    {
        internal string m_bundle;
        internal bool m_ended;

        public object Current { get { return null; } }
        public bool MoveNext() { return !m_ended; }
        public void Reset() { }
        public abstract bool IsDone();
    }

    public class AssetBundleLoadAssetOperation : AssetBundleLoadOperation
    {
        internal Object m_asset;
        public override bool IsDone() { return m_ended; }
        public T GetAsset<T>() where T : Object { return m_asset as T; }
    }

    public class AssetBundleLoadLevelOperation : AssetBundleLoadOperation
    {
        internal AsyncOperation m_load;
        public override bool IsDone() { return m_load != null && m_load.isDone; }
    }

    public class AssetBundleManager
    {
        static readonly Dictionary<string, AssetBundle> s_loaded = new Dictionary<string, AssetBundle>();
        static readonly List<AssetBundleLoadOperation> s_pending = new List<AssetBundleLoadOperation>();

        /// <summary>A bundle's name and how much of it is downloaded (0..1).</summary>
        public static event Action<string, float> OnProgressUpdate;

        /// <summary>The bundles come from the host's registrations, so the server's address is not used.</summary>
        public static void SetSourceAssetBundleURL(string absolutePath) { }

        /// <summary>The manifest: the host's registrations, ready on a later frame.</summary>
        public static AssetBundleLoadAssetOperation Initialize()
        {
            var op = new AssetBundleLoadAssetOperation();
            Engine.RunLater(() => op.m_ended = true);
            return op;
        }

        public static bool HasBundle(string assetBundleName) { return Engine.HasPrefabsUnder(assetBundleName); }

        public static AssetBundleLoadAssetOperation LoadAssetAsync(string assetBundleName, string assetName, Type type)
        {
            var op = new AssetBundleLoadAssetOperation { m_bundle = assetBundleName };
            Fetch(op, bundle =>
            {
                AssetBundleRequest request = bundle.LoadAssetAsync(assetName, type);
                request.completed += r => { op.m_asset = request.asset; op.m_ended = true; };
            });
            return op;
        }

        public static AssetBundleLoadOperation LoadLevelAsync(string assetBundleName, string levelName, bool isAdditive)
        {
            var op = new AssetBundleLoadLevelOperation { m_bundle = assetBundleName };
            Fetch(op, bundle =>
            {
                op.m_load = SceneManager.LoadSceneAsync(levelName, isAdditive ? LoadSceneMode.Additive : LoadSceneMode.Single);
                if (op.m_load == null) { op.m_ended = true; } else { op.m_load.completed += r => op.m_ended = true; }
            });
            return op;
        }

        /// <summary>Drops the loads of this bundle that have not started: they end with nothing.</summary>
        public static void CancelBundleLoading(string assetBundleName)
        {
            foreach (AssetBundleLoadOperation op in s_pending.FindAll(o => o.m_bundle == assetBundleName))
            {
                s_pending.Remove(op);
                op.m_ended = true;
            }
        }

        public static void UnloadAssetBundle(string assetBundleName) { s_loaded.Remove(assetBundleName); }
        public static void UnloadAllAssetBundles() { s_loaded.Clear(); }

        static void Fetch(AssetBundleLoadOperation op, Action<AssetBundle> load)
        {
            s_pending.Add(op);
            Engine.RunLater(() =>
            {
                if (!s_pending.Remove(op)) { return; }
                if (!s_loaded.TryGetValue(op.m_bundle, out AssetBundle bundle))
                {
                    s_loaded[op.m_bundle] = bundle = new AssetBundle(op.m_bundle);
                    OnProgressUpdate?.Invoke(op.m_bundle, 1f);
                }
                load(bundle);
            });
        }
    }
}
