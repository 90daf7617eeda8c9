/*
 * Loads wind forecast data on demand and hands it out by latitude, longitude and forecast offset.
 * Each request goes through _LoadWinds: if a finished loader is cached for the URL, it answers at
 * once; otherwise the requested callback is queued under a "lat_lon" key and a WindsLoader prefab
 * is instantiated to fetch the data. When a loader finishes, _onWindsLoaderLoaded moves it from
 * the in-flight map to the loaded map and drains the queued callbacks for that URL. Preloading
 * steps the current prevision forward 12 hours per coroutine hop until it passes 24, then fires a
 * one-shot callback. A small pool recycles WindDataGetCallback structs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class WindsManager : MonoBehaviour, IWindManager
{
	public const float PREVISION_TIME_STEP_HOURS = 3f;

	[SerializeField]
	private GameObject m_windsLoaderContainer;

	[SerializeField]
	private Constants.PrevisionTime m_currentPrevisionTime;

	/// <summary>
	/// Loaders whose load finished and passed IsValid, keyed by Url; only this map can answer a
	/// request synchronously.
	/// </summary>
	private Dictionary<string, WindsLoader> m_windsLoadersLoaded;
	/// <summary>
	/// Loaders still fetching; while a URL sits here, further requests only queue callbacks and
	/// never instantiate a second loader.
	/// </summary>
	private Dictionary<string, WindsLoader> m_windsLoadersToLoad;
	/// <summary>
	/// Pending callbacks per URL, with an inner key of "lat_lon", so repeated requests for the same
	/// spot replace each other instead of firing twice.
	/// </summary>
	private Dictionary<string, WindsDataCallback> m_getWindsCallback;

	private WindsListController m_windListController;
	private WindsDisplay m_windDisplay;

	/// <summary>
	/// One-shot callback for PreloadWinds; it is invoked and nulled when the preload chain passes
	/// 24 hours.
	/// </summary>
	private Action m_preloadCallback;
	/// <summary>
	/// Gate for both load paths; while false they return no data and start no loader.
	/// </summary>
	private bool m_isStarted;

	public bool AreReferencesLoaded
	{
		get
		{
			return true;
		}
	}

	public bool IsStarted
	{
		get { return m_isStarted; }
		// Assigning the current value does nothing; switching to false destroys every loader
		// through Clear.
		set
		{
			if (m_isStarted == value)
				return;

			m_isStarted = value;

			if (!value)
				Clear();
		}
	}

	public long CurrentTimeStampS
	{
		get
		{
			var g = Game.Instance;
			if (g != null)
			{
				var pm = g.PlayersManager;
				if (pm != null)
				{
					var m = pm.Me;
					if (m != null)
					{
					}
				}
			}

			return TimeUtils.UnixTimeStampNowServer;
		}
	}

	public void RefreshTime() { }

	public float StartDeltaHours { get { return 0f; } }
	public Constants.PrevisionTime CurrentPrevision
	{
		get { return m_currentPrevisionTime; }
	}

	public WindsListController WindListController
	{
		get
		{
			// The tag search is repeated on each access until a component is found, and again if
			// the cached one is destroyed, since Unity's null check then succeeds.
			if (m_windListController == null)
			{
				var go = GameObject.FindGameObjectWithTag("WindsListController");
				m_windListController = (go != null) ? go.GetComponent<WindsListController>() : null;
			}

			return m_windListController;
		}
	}

	public WindsDisplay WindsDisplay
	{
		get
		{
			if (m_windDisplay == null)
			{
				var go = GameObject.FindGameObjectWithTag("WindsDisplay");
				m_windDisplay = (go != null) ? go.GetComponent<WindsDisplay>() : null;
			}

			return m_windDisplay;
		}
	}

	/// <summary>
	/// The maps are built here, so Clear or any load called before Awake would hit null
	/// dictionaries.
	/// </summary>
	private void Awake()
	{
		m_windsLoadersLoaded = new Dictionary<string, WindsLoader>();
		m_windsLoadersToLoad = new Dictionary<string, WindsLoader>();
		m_getWindsCallback = new Dictionary<string, WindsDataCallback>();
	}

	/// <summary>
	/// Passing 0,0 rather than NaN means a cached loader is queried at that point, and a "0_0"
	/// callback is queued when loading has to start.
	/// </summary>
	public void Refresh(bool shouldResetPrev = false, bool shouldClear = false)
	{
		if (shouldClear)
			Clear();

		if (shouldResetPrev && WindListController != null)
			WindListController.PrevisionTimeSelection = Constants.PrevisionTime.Min;
		else if (_LoadWinds(m_currentPrevisionTime, _OnWindLoaded, 0f, 0f) != null)
			_OnWindLoaded(default);
	}

	/// <summary>
	/// The default offset is 10/60 of an hour, so deltaHours 2.9 becomes 3.067 before the closest
	/// prevision is picked.
	/// </summary>
	public WindData? GetWindData(float lat, float lon, float deltaHours, Action<WindData, float, float> callback = null, 
								 float timeHoursOffset = 10f / 60f)
	{
		var prevTime = Constants.GetClosestPrevTime(deltaHours + timeHoursOffset);
		return _LoadWinds(prevTime, callback, lat, lon);
	}

	/// <summary>
	/// The enum's integer value is used as hours, so the same offset is added to it before rounding
	/// to a prevision.
	/// </summary>
	public WindData? GetWindData(float lat, float lon, Constants.PrevisionTime prevTime,
								Action<WindData, float, float> callback = null, float timeHoursOffset = 10f / 60f)
	{
		var closestPrevTime = Constants.GetClosestPrevTime(((int)prevTime) + timeHoursOffset);
		return _LoadWinds(closestPrevTime, callback, lat, lon);
	}

	/// <summary>
	/// Returns default WindData where the nullable overload returns null, so callers cannot tell
	/// missing data from a zero value.
	/// </summary>
	public WindData GetWindDataNoNull(float lat, float lon, float deltaHours, 
									Action<WindData, float, float> callback = null, float timeHoursOffset = 10f / 60f)
	{
		var prevTime = Constants.GetClosestPrevTime(deltaHours + timeHoursOffset);
		return _LoadWindsNoNull(prevTime, callback, lat, lon);
	}

	public WindData GetWindDataNoNull(float lat, float lon, Constants.PrevisionTime prevTime,
									 Action<WindData, float, float> callback = null, 
									 float timeHoursOffset = 10f / 60f)
	{
		var closestPrevTime = Constants.GetClosestPrevTime((int)prevTime + timeHoursOffset);
		return _LoadWindsNoNull(closestPrevTime, callback, lat, lon);
	}

	/// <summary>
	/// Clears at once and runs the callback synchronously.
	/// </summary>
	public void Reset(Action callback = null, bool fullClear = false)
	{
		Clear();
		if (callback != null)
			callback();
	}

	/// <summary>
	/// Queued callbacks in m_getWindsCallback survive this, so they still fire when a later loader
	/// for that URL completes.
	/// </summary>
	public void Clear()
	{
		foreach (var windsLoader in m_windsLoadersLoaded.Values)
		{
			if (ReferenceEquals(windsLoader, null) || windsLoader != null)
				Destroy(windsLoader.gameObject);
		}
		foreach (var windsLoader in m_windsLoadersToLoad.Values)
		{
			if (ReferenceEquals(windsLoader, null) || windsLoader != null)
				Destroy(windsLoader.gameObject);
		}

		m_windsLoadersLoaded.Clear();
		m_windsLoadersToLoad.Clear();
	}

	/// <summary>
	/// The current prevision is left at Min when the chain ends.
	/// </summary>
	public void PreloadWinds(Action callback = null)
	{
		m_preloadCallback = callback;
		m_currentPrevisionTime = Constants.PrevisionTime.Min;
		StartCoroutine(_PreloadWinds());
	}

	/// <summary>
	/// The float is truncated, so 7.9 becomes 7 before the cast to the enum.
	/// </summary>
	public void OnPrevisionChange(float prevTimeHours)
	{
		var prevTime = (Constants.PrevisionTime)(int)prevTimeHours;
		OnPrevisionChange(prevTime);
	}

	public void OnPrevisionChange(Constants.PrevisionTime prevTime)
	{
		if (m_currentPrevisionTime == prevTime)
			return;

		m_currentPrevisionTime = prevTime;
		// If data is already cached, the displays refresh here. Otherwise the queued "0_0"
		// callback runs _OnWindLoaded after the load finishes.
		if (_LoadWinds(prevTime, _OnWindLoaded, 0f, 0f) != null)
		{
			if (WindsDisplay != null)
				WindsDisplay.Refresh();

			if (WindStreamDisplay != null)
				WindStreamDisplay.Refresh();
		}
	}

	/// <summary>
	/// The arguments are ignored; every completed load triggers the same full refresh of the
	/// displays and predictions.
	/// </summary>
	private void _OnWindLoaded(WindData data, float lat = 0f, float lon = 0f)
	{
		if (WindsDisplay != null)
			WindsDisplay.Refresh();

		if (WindStreamDisplay != null)
			WindStreamDisplay.Refresh();

		Game.Instance.PredictionManager.Refresh(false);
	}

	/// <summary>
	/// Each step starts a new coroutine rather than looping, and the check reads the enum's integer
	/// value as hours.
	/// </summary>
	private IEnumerator _PreloadWinds()
	{
		if (((int)m_currentPrevisionTime) > 24)
		{
			m_currentPrevisionTime = Constants.PrevisionTime.Min;
			if (m_preloadCallback != null)
			{
				// The final callback is delayed one frame, and only when one was supplied.
				yield return null;
				m_preloadCallback();
				m_preloadCallback = null;
			}

			yield break;
		}

		var data = _LoadWinds(m_currentPrevisionTime, _OnPreloadLoaded, 0f, 0f);
		// When a load is in flight, the chain continues only through _OnPreloadLoaded, which
		// _onWindsLoaderLoaded invokes only if the loader returns data at 0,0.
		if (data != null || m_windsLoadersToLoad.Count == 0) // loaded, or nothing loading to call back
		{
			yield return null;

			m_currentPrevisionTime += 12;
			StartCoroutine(_PreloadWinds());
		}
	}

	private void _OnPreloadLoaded(WindData data, float lat = 0f, float lon = 0f)
	{
		m_currentPrevisionTime += 12;
		StartCoroutine(_PreloadWinds());
	}

	/// <summary>
	/// Steps run in order: check the start flag and local player, answer from the cache, queue the
	/// callback, skip if already loading, then start a loader.
	/// </summary>
	private WindData? _LoadWinds(Constants.PrevisionTime prevTime, Action<WindData, float, float> callback = null, 
		                        float lat = Single.NaN, float lon = Single.NaN)
	{
		if (!m_isStarted)
			return null;

		var player = Game.Instance.PlayersManager.Me;
		if (player == null)
			return null;

		var url = string.Empty;

		WindsLoader windsLoader;
		if (m_windsLoadersLoaded.TryGetValue(url, out windsLoader))
		{
			if (!float.IsNaN(lat) && !float.IsNaN(lon))
				return windsLoader.GetWindData(lat, lon);
			
			return null;
		}

		if (callback != null && !float.IsNaN(lat) && !float.IsNaN(lon))
		{
			WindsDataCallback windsCallback;
			string HashId = lat + "_" + lon; //avoid calling back twice if user checks same location many times.
			if (!m_getWindsCallback.TryGetValue(url, out windsCallback))
			{
				windsCallback = new WindsDataCallback();
				windsCallback.Funcs = new Dictionary<string, Action<WindData, float, float>>();
				m_getWindsCallback[url] = windsCallback;
			}

			// A later request at the same coordinates overwrites the earlier callback, so a
			// preload and a prevision change queued at 0,0 keep only the last one.
			windsCallback.Funcs[HashId] = callback;
		}

		if (m_windsLoadersToLoad.ContainsKey(url))
			return null; //Still loading, wait callback.

		var go = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/Winds/WindsLoader"));
		windsLoader = go.GetComponent<WindsLoader>();
		// Parenting under the container keeps every loader GameObject grouped in the scene
		// hierarchy.
		windsLoader.transform.parent = m_windsLoaderContainer.transform;

		m_windsLoadersToLoad[url] = windsLoader;

		windsLoader.Load(url, _onWindsLoaderLoaded);

		return null;
	}

	/// <summary>
	/// Mirrors _LoadWinds step for step, but every no-data path yields default WindData.
	/// </summary>
	private WindData _LoadWindsNoNull(Constants.PrevisionTime prevTime, Action<WindData, float, float> callback = null,
										float lat = Single.NaN, float lon = Single.NaN)
	{
		if (!m_isStarted)
			return default;

		var player = Game.Instance.PlayersManager.Me;
		if (player == null)
			return default;

		var url = string.Empty;

		WindsLoader windsLoader;
		if (m_windsLoadersLoaded.TryGetValue(url, out windsLoader))
		{
			if (!float.IsNaN(lat) && !float.IsNaN(lon))
			{
				var wd = windsLoader.GetWindData(lat, lon);
				return wd.GetValueOrDefault();
			}
			
			return default;
		}

		if (callback != null && !float.IsNaN(lat) && !float.IsNaN(lon))
		{
			WindsDataCallback windsCallback;
			string HashId = lat + "_" + lon; //avoid calling back twice if user checks same location many times.
			if (!m_getWindsCallback.TryGetValue(url, out windsCallback))
			{
				windsCallback = new WindsDataCallback();
				windsCallback.Funcs = new Dictionary<string, Action<WindData, float, float>>();
				m_getWindsCallback[url] = windsCallback;
			}

			windsCallback.Funcs[HashId] = callback;
		}

		if (m_windsLoadersToLoad.ContainsKey(url))
			return default; //Still loading, wait callback.

		var go = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/Winds/WindsLoader"));
		windsLoader = go.GetComponent<WindsLoader>();
		windsLoader.transform.parent = m_windsLoaderContainer.transform;

		m_windsLoadersToLoad[url] = windsLoader;

		windsLoader.Load(url, _onWindsLoaderLoaded);

		return default;
	}

	/// <summary>
	/// The in-flight entry is removed before the validity check, so a failed load frees its slot
	/// and the next request can start a fresh loader.
	/// </summary>
	private void _onWindsLoaderLoaded(WindsLoader windsLoader)
	{
		if (m_windsLoadersToLoad.ContainsKey(windsLoader.Url))
			m_windsLoadersToLoad.Remove(windsLoader.Url);

		if (windsLoader == null || !windsLoader.IsValid)
			return;

		m_windsLoadersLoaded[windsLoader.Url] = windsLoader;

		WindsDataCallback windsDataCallback;
		if (m_getWindsCallback.TryGetValue(windsLoader.Url, out windsDataCallback))
		{
			//Iterate all callbacks that could arrive before loading the wind data
			foreach (var windCallback in windsDataCallback.Funcs)
			{
				//Unhash
				var datas = windCallback.Key.Split('_');
				float lat = float.Parse(datas[0]);
				float lon = float.Parse(datas[1]);

				WindData? windData = windsLoader.GetWindData(lat, lon);
				if (windData != null)
					windCallback.Value.Invoke(windData.Value, lat, lon);
			}

			// Removal happens after the loop, because changing the dictionary while enumerating it
			// would throw.
			m_getWindsCallback.Remove(windsLoader.Url);
		}
	}

	/// <summary>
	/// Explicit interface members forward to the Unity object's own name and gameObject.
	/// </summary>
	string IWindManager.name
	{
		get
		{
			return name;
		}

		set
		{
			name = value;
		}
	}

	GameObject IWindManager.gameObject
	{
		get
		{
			return gameObject;
		}
	}
}

#region Helper class for WindsManager

/// <summary>
/// Reuses WindDataGetCallback values. Pull takes the first pooled entry if there is one, and
/// creates a new one otherwise.
/// </summary>
public class WindDataGetCallbackPool
{
	private List<WindDataGetCallback> m_pool = new List<WindDataGetCallback>();

	public WindDataGetCallbackPool()
	{
	}

	public WindDataGetCallback Pull(float latitude, float longitude, float delta, 
		                            params Action<WindData, float, float>[] callbackFuncs)
	{
		if (m_pool.Count == 0)
		{
			return new WindDataGetCallback(latitude, longitude, delta, callbackFuncs);
		}

		var calback = m_pool[0];
		m_pool.RemoveAt(0);

		calback.Latitude = latitude;
		calback.Longitude = longitude;
		calback.Delta = delta;
		// A fresh list is built from the params array, so the pooled list is not reused.
		calback.Funcs = new List<Action<WindData, float, float>>(callbackFuncs);

		return calback;
	}

	/// <summary>
	/// The struct arrives as a copy, but Funcs is a shared reference, so Clear also empties the
	/// list the caller still holds.
	/// </summary>
	public void Push(WindDataGetCallback wdCallback)
	{
		wdCallback.Clear();
		m_pool.Add(wdCallback);
	}
}

/// <summary>
/// Equality and hashing use only the three coordinates, not Funcs. A cleared entry holds NaN, which
/// never equals itself, so cleared entries never compare equal.
/// </summary>
public struct WindDataGetCallback
{
	public float Latitude;
	public float Longitude;
	public float Delta;
	public List<Action<WindData, float, float>> Funcs;

	public WindDataGetCallback(float latitude, float longitude, float delta,
							   params Action<WindData, float, float>[] callbackFuncs)
	{
		Latitude = latitude;
		Longitude = longitude;
		Delta = delta;
		Funcs = new List<Action<WindData, float, float>>(callbackFuncs);
	}

	public void Clear()
	{
		Latitude = float.NaN;
		Longitude = float.NaN;
		Delta = float.NaN;
		if (Funcs != null)
			Funcs.Clear();
	}

	public override bool Equals(object obj)
	{
		var wdc = (WindDataGetCallback)obj;

		return Equals(wdc);
	}

	public bool Equals(WindDataGetCallback wdc)
	{
		if (wdc.Latitude != Latitude)
			return false;

		if (wdc.Longitude != Longitude)
			return false;

		if (wdc.Delta != Delta)
			return false;

		return true;
	}

	public override int GetHashCode()
	{
		return Latitude.GetHashCode() ^ Longitude.GetHashCode() ^ Delta.GetHashCode();
	}
}
#endregion
