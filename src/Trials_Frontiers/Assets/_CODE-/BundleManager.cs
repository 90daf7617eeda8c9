/*
 * Downloads and serves content from Unity asset bundles hosted at a server URL that the game's
 * server settings supply. Each new URL clears the in-memory prefab cache and Unity's bundle cache
 * if the URL's hash differs from the stored one. It then restarts AssetBundleManager
 * initialization as a coroutine. Loads of prefabs and scenes succeed only after that coroutine has
 * finished. Before then they log a warning and report failure through their callbacks. Loaded
 * prefabs are kept in a dictionary keyed by bundle name plus asset name, so repeat requests skip
 * the bundle lookup.
 */
using System.Collections;
using System.Collections.Generic;
using AssetBundles;
using UnityEngine;
using System;

public class BundleManager : MonoBehaviour
{
	#region Variables

	/// <summary>
	/// Set false at the start of every Reinit and true only when Initialize's coroutine has
	/// completed; every load method checks it.
	/// </summary>
	private bool isInitialized = false;

	private string remoteServerUrl;

	private const string LAST_DOWNLOADED_VERSION_PREF_NAME = "LastDownloadedBundleVersion";

	[SerializeField]
	private bool useRemoteInEditor = true;

	//cached loaded prefabs
	private Dictionary<string, GameObject> prefabCache = new Dictionary<string, GameObject>();

	#endregion


	/// <summary>
	/// The bundle "version" is just the hash of the current URL, so a different URL will usually
	/// give a different number.
	/// </summary>
	int GetCurrentVersion
	{
		get
		{
			Debug.LogFormat("[remoteServerUrl] {0}".ColorTo("4466ffff"), remoteServerUrl);
			return remoteServerUrl.GetHashCode();
		}
	}

	bool IsLastVersion
	{
		get
		{
			// A missing stored value reads as 0, so the first run compares 0 against the URL hash
			// and normally counts as a new version.
			var isVersionEqual = ZPlayerPrefs.GetInt(LAST_DOWNLOADED_VERSION_PREF_NAME, 0) == GetCurrentVersion;

			Debug.LogFormat("Last version downloaded: {0}".ColorTo("4466ffff"), ZPlayerPrefs.GetInt(LAST_DOWNLOADED_VERSION_PREF_NAME, 0));
			Debug.LogFormat("Version required: {0}".ColorTo("4466ffff"), GetCurrentVersion);

			return isVersionEqual;
		}
	}

	public void UnloadAllAssetBundles()
	{
		AssetBundleManager.UnloadAllAssetBundles();
	}

	public void UnloadAssetBundle(string name)
	{
		AssetBundleManager.UnloadAssetBundle(name);
	}

	/// <summary>
	/// Check the current remoteServerUrl against the last known 
	/// If the hash is different, we update it and clear the cache memory and for unity if keeped
	/// </summary>
	void CheckCurrentVersion()
	{
		// Clearing both caches here ensures that prefabs and bundles fetched from the previous URL
		// are not reused under the new one. The new hash is then saved so the next start with the
		// same URL keeps the cache.
		if (!IsLastVersion)
		{
			prefabCache.Clear();
			Caching.ClearCache();
			Debug.Log("Asset bundle cache cleaned");
			ZPlayerPrefs.SetInt(LAST_DOWNLOADED_VERSION_PREF_NAME, GetCurrentVersion);
			ZPlayerPrefs.Save();
		}
	}

	void Awake()
	{
		// Every server settings update reinitializes the manager with the URL it carries.
		Game.OnServerSettingsUpdated += OnServerSettingsUpdated;
	}

	void OnServerSettingsUpdated(DataServerSettings serverSettings)
	{
		Reinit(serverSettings.currentAssetBundleUrl);
	}
	
	public void Reinit(string forcedUrl)
	{
		// The flag drops even when forcedUrl is null. In that case no Initialize is started, so
		// loads keep failing until a later Reinit with a non-null URL.
		isInitialized = false;
		
		if (forcedUrl != null)
		{
			remoteServerUrl = forcedUrl;
			// The version check runs before Initialize so stale cached bundles are gone before the
			// manager starts fetching from the new URL.
			CheckCurrentVersion();
			StartCoroutine(Initialize());
		}
	}

	protected IEnumerator Initialize()
	{
		AssetBundleManager.SetSourceAssetBundleURL(remoteServerUrl);

		var request = AssetBundleManager.Initialize();

		if (request != null)
		{
			// A null request means there is nothing to wait for, and the manager is marked ready
			// at once.
			yield return StartCoroutine(request);
		}

		isInitialized = true;
	}

	/// <summary>
	/// Loads a game object from the AssetBundle.
	/// </summary>
	/// <param name="assetBundleName">The name of the Asset Bundle.</param>
	/// <param name="assetName">The name of the Asset from the Asset Bundle.</param>
	/// <param name="callback">Called after the game object has been loaded.</param>

	public void LoadGameObject(string assetBundleName, string assetName, Action<GameObject> callback = null)
	{
		if (isInitialized)
		{
			StartCoroutine(InstantiateGameObjectAsync(assetBundleName, assetName, callback));
		}
		else
		{
			Debug.LogWarning("Cant load the gameObject " + assetName + ", the manager isn't initialized");
			if (callback != null)
				callback(null);
		}
	}
    
	public IEnumerator LoadGameObjectCoroutine(string assetBundleName, string assetName, Action<GameObject> callback = null)
	{
		if (isInitialized)
		{
			yield return InstantiateGameObjectAsync(assetBundleName, assetName, callback);
		}
		else
		{
			Debug.LogWarning("Cant load the gameObject " + assetName + ", the manager isn't initialized");
			if (callback != null)
				callback(null);
		}
	}
    
	/// <summary>
	/// Tries the bundles in list order, skipping null or empty names and bundles AssetBundleManager
	/// does not report as present. It stops at the first one that yields the asset. For example,
	/// with ["", "a", "b"], it skips "", tries "a", and tries "b" only if "a" gave null. The
	/// callback runs once with the found object, or null if none matched or the list was null.
	/// </summary>
	public IEnumerator LoadGameObjectCoroutine(List<string> assetBundleNames, string assetName, Action<GameObject> callback = null)
	{
		GameObject loadedGo = null;
		int numBundleNames = assetBundleNames != null ? assetBundleNames.Count : 0;

		for (int i = 0; i < numBundleNames; i++)
		{
			string assetBundleName = assetBundleNames[i];
			if (string.IsNullOrEmpty(assetBundleName))
			{
				continue;
			}

			if (AssetBundleManager.HasBundle(assetBundleName) == false)
			{
				continue;
			}
            
			yield return StartCoroutine(LoadGameObjectCoroutine(assetBundleName, assetName, (obj) =>
			{
				if (obj != null)
				{
					loadedGo = obj;
				}
			}));

			if (loadedGo != null)
			{
				break;
			}
		}

		if (callback != null)
		{
			callback(loadedGo);
		}
	}

	/// <summary>
	/// Loads a scene from the AssetBundle.
	/// </summary>
	/// <param name="sceneAssetBundle">The name of the Scene Asset Bundle.</param>
	/// <param name="levelName">The name of the Level to load.</param>
	/// <param name="isAdditive">Whether the Scene is loaded as additive or not.</param>
	/// <param name="callback">Called after the Scene has been loaded.</param>
	public void LoadScene(string sceneAssetBundle, string levelName, bool isAdditive, Action<bool> callback = null)
	{
		if (isInitialized)
		{
			StartCoroutine(InitializeLevelAsync(sceneAssetBundle, levelName, isAdditive, callback));
		}
		else
		{
			Debug.LogWarning("Cant load the scene " + levelName + ", the manager isn't initialized");
			if (callback != null)
				callback(false);
		}
	}

	public void CancelBundleLoading(string bundleName)
	{
		if (isInitialized)
			AssetBundleManager.CancelBundleLoading(bundleName);
    }

	public IEnumerator LoadSceneCoroutine(string sceneAssetBundle, string levelName, bool isAdditive, Action<bool> callback = null)
	{
		if (isInitialized)
		{
			yield return InitializeLevelAsync(sceneAssetBundle, levelName, isAdditive, callback);
		}
		else
		{
			Debug.LogWarning("Cant load the scene " + levelName + ", the manager isn't initialized");
			if (callback != null)
				callback(false);
		}
	}

	IEnumerator InstantiateGameObjectAsync(string assetBundleName, string assetName, Action<GameObject> callback = null)
	{
		var startTime = Time.realtimeSinceStartup;

		// The callback receives this cached prefab asset itself, not an instantiated copy.
		var prefabKey = assetBundleName + assetName;
		GameObject prefab = null;

		//check if it's already in memory
		if (prefabCache.ContainsKey(prefabKey))
		{
			prefab = prefabCache[prefabKey];
		}
		else
		{
			// Load asset from assetBundle.
			AssetBundleLoadAssetOperation request = AssetBundleManager.LoadAssetAsync(assetBundleName, assetName, typeof(GameObject));


			if (request == null)
			{
				Debug.LogError("Failed AssetBundleLoadAssetOperation on " + assetName + " from the AssetBundle " + assetBundleName + ".");
				if (callback != null)
					callback(null);
				yield break;
			}

			// Wait for the completion.
			yield return StartCoroutine(request);

			prefab = request.GetAsset<GameObject>();

			// Only successful loads are cached, so a failed lookup is retried on the next request.
			if (prefab != null && !prefabCache.ContainsKey(prefabKey))
			{
				prefabCache.Add(prefabKey, prefab);
			}
		}

        // Cache hits also wait here, so the callback never runs in the same frame as the request.
        yield return new WaitForEndOfFrame();

        if (prefab != null)
        {
	        if (callback != null)
		        callback(prefab);
        }
        else
        {
	        Debug.LogErrorFormat("Failed to GetAsset from request: {0}, {1} ", assetBundleName, assetName);
	        if (callback != null)
		        callback(null);
        }
	}
    
	// Load level.
	IEnumerator InitializeLevelAsync(string sceneAssetBundle, string levelName, bool isAdditive, Action<bool> callback = null)
	{
		var startTime = Time.realtimeSinceStartup;

		// Load level.
		AssetBundleLoadOperation request = AssetBundleManager.LoadLevelAsync(sceneAssetBundle, levelName, isAdditive);
		if (request == null)
		{
			if (callback != null)
				callback(false);
			yield break;
		}


		yield return StartCoroutine(request);

		var elapsedTime = Time.realtimeSinceStartup - startTime;
		Debug.Log("Finished loading scene " + levelName + " in " + elapsedTime + " seconds");

		// The callback gets the operation's IsDone result after waiting on it, not a fixed true.
		if (callback != null)
			callback(request.IsDone());
	}
}
