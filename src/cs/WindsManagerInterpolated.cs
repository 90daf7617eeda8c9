/*
 * Loads wind forecasts for a time offset in hours and answers wind queries from per-slice loader
 * components, queuing callers until the data they need arrives. A coroutine first downloads,
 * decodes and parses a references set, kept in the static LastValidReferences, which maps a target
 * timestamp to a clamped delta-hours slice. A query then either reads from that slice's loaded
 * WindLoaderInterpolated or creates one, registers it as pending and queues the caller's callback.
 * When a loader finishes, _OnWindDataLoaded moves it to the loaded map and answers every queued
 * request that maps to its slice. Clear and Reset tear down all loaders and flags; nothing is
 * served until IsStarted is set and references are loaded.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class WindsManagerInterpolated : MonoBehaviour, IWindManager
{
    [SerializeField] private GameObject m_windsLoaderContainer;
    /// <summary>
    /// Recycles WindDataGetCallback entries: entries are pulled when a request is queued and pushed
    /// back once answered or found empty.
    /// </summary>
    private WindDataGetCallbackPool m_windDataCallbackPool = new WindDataGetCallbackPool();
    /// <summary>
    /// Multicast delegate built up by Reset; invoked once by _OnWindReferenceLoad on success or
    /// failure, then set to null.
    /// </summary>
    private System.Action m_referenceLoadedCallback;
    private bool m_areReferencesLoaded;
    /// <summary>
    /// True while a reference download is in flight, so concurrent queries queue their callback
    /// instead of starting a second download.
    /// </summary>
    private bool m_areReferencesLoading;
    private bool m_isStarted;
    /// <summary>
    /// The current reference request; disposed and nulled before any new download and on cancelling
    /// clears.
    /// </summary>
    private WWW m_referenceLoader;
    private WindsDisplay m_windDisplay;
    private WindStreamDisplay m_windStreamDisplay;
    /// <summary>
    /// Counts loaded-data queries in debug builds; when it reaches m_maxCpt a diagnostic dump is
    /// logged and it resets to 0.
    /// </summary>
    private int m_cpt = 0;
    /// <summary>
    /// Requests still waiting for data, each holding a position, a delta in hours and the callbacks
    /// to fire.
    /// </summary>
    private List<WindDataGetCallback> m_windsDataCallbacks = new List<WindDataGetCallback>();
    /// <summary>
    /// Loaders created but not yet reported back, keyed by clamped delta hours; a key here makes
    /// later requests for that slice wait instead of creating another loader.
    /// </summary>
    private Dictionary<int, WindLoaderInterpolated> m_windsDataToLoad = new Dictionary<int, WindLoaderInterpolated>();
    /// <summary>
    /// Loaders whose data arrived and is valid, keyed by clamped delta hours; queries for these
    /// slices are answered at once.
    /// </summary>
    private Dictionary<int, WindLoaderInterpolated> m_windsDataLoaded = new Dictionary<int, WindLoaderInterpolated>();
    /// <summary>
    /// Hours between the references' start_ts and CurrentTimeStampS, or -1 when there are no
    /// references or the current time is not past that start.
    /// </summary>
    private float m_startDeltaHours = -1f;

    /// <summary>
    /// With the default 10000, the counter goes 0..10000 before logging, so one dump per 10001
    /// loaded queries.
    /// </summary>
    [SerializeField] private int m_maxCpt = 10000;

    /// <summary>
    /// Static, so it outlives Clear and is shared by every instance; a failed parse leaves the
    /// previous value in place.
    /// </summary>
    public static WindsReferences LastValidReferences = null;

    //------------------------------------------
    //              PROPERTIES
    //------------------------------------------

    public bool AreReferencesLoaded
    {
        get { return m_areReferencesLoaded; }
    }

    public bool HasDataToLoad
    {
        get
        {
            return m_windsDataToLoad.Count > 0;
        }
    }

    public bool IsStarted
    {
        // Reports started only once references are loaded as well, so it turns false during every
        // reload even though m_isStarted stays set.
        get { return (m_isStarted && m_areReferencesLoaded); }
        set
        {
            // Setting the same value does nothing; only a change to false tears content down
            // through Clear().
            if (m_isStarted == value)
                return;

            m_isStarted = value;

            if (!value)
            {
                Clear();
            }
        }
    }

    public WindsDisplay WindsDisplay
    {
        get
        {
            // Looked up by tag on first use and cached; while no tagged object exists the search
            // repeats on every access and null is returned.
            if (m_windDisplay == null)
            {
                var windDisplay = GameObject.FindGameObjectWithTag("WindsDisplay");
                m_windDisplay = windDisplay != null ? windDisplay.GetComponent<WindsDisplay>() : null;
            }

            return m_windDisplay;
        }
    }

    public WindStreamDisplay WindStreamDisplay
    {
        get
        {
            if (m_windStreamDisplay == null)
            {
                var windStreamDisplay = GameObject.FindGameObjectWithTag("WindStreamDisplay");
                m_windStreamDisplay = windStreamDisplay != null ? windStreamDisplay.GetComponent<WindStreamDisplay>() : null;
            }

            return m_windStreamDisplay;
        }
    }

    public long CurrentTimeStampS { get; private set; }

    public float StartDeltaHours
    {
        get { return m_startDeltaHours; }
        private set { m_startDeltaHours = value; }
    }

    //------------------------------------------
    //            INTERFACE METHODS
    //------------------------------------------

    public int GetClampedDeltaHours(long previsionTimeStamp)
    {
        // Finds the references group in effect at a timestamp: the last group whose first entry's
        // valid_ts is not after it, the first group if the timestamp is earlier, or the last group
        // if it is later. Example with first-entry valid_ts 1000, 2000, 3000 and deltas 0, 3, 6:
        // timestamp 2500 stops at index 2 and returns 3, timestamp 500 returns 0, timestamp 5000
        // falls through and returns 6.
        var references = LastValidReferences;

        if (references == null || references.references == null)
        {
            return 0;
        }

        var count = references.references.Count;

        for (int i = 0; i < count; i++)
        {
            // An empty group cannot be read, so the lookup gives up with slice 0.
            if (references.references[i].Count == 0)
            {
                return 0;
            }

            if (references.references[i][0].valid_ts > previsionTimeStamp)
            {
                if (i == 0)
                {
                    return references.references[0][0].delta;
                }
                else
                {
                    return references.references[i - 1][0].delta;
                }
            }
        }

        return references.references[count - 1][0].delta;
    }

    /// <summary>
    /// Same search as the overload above, but also reports the first valid_ts of the chosen group,
    /// which loaders use as their start time.
    /// </summary>
    public int GetClampedDeltaHours(long previsionTimeStamp, ref long startTimeStamp)
    {
        var references = LastValidReferences;

        if (references == null || references.references == null)
        {
            return 0;
        }

        var count = references.references.Count;

        for (int i = 0; i < count; i++)
        {
            if (references.references[i].Count == 0)
            {
                return 0;
            }

            if (references.references[i][0].valid_ts > previsionTimeStamp)
            {
                if (i == 0)
                {
                    startTimeStamp = references.references[0][0].valid_ts;
                    return references.references[0][0].delta;
                }
                else
                {
                    startTimeStamp = references.references[i - 1][0].valid_ts;
                    return references.references[i - 1][0].delta;
                }
            }
        }

        startTimeStamp = references.references[count - 1][0].valid_ts;
        return references.references[count - 1][0].delta;
    }

    /// <summary>
    /// Reset references, delete content and load references before start
    /// </summary>
    /// <param name="callback">optionnal when referenced loaded callback and clear finished</param>
    public void Reset(System.Action callback = null, bool fullClear = false)
    {
        // Callbacks accumulate with +=, so several Reset calls before the references arrive are
        // all notified together.
        m_referenceLoadedCallback += callback;

        if (fullClear)
            WindLoaderInterpolated.FullClear();

        // Clears without cancelling; _ResetReferences then stops coroutines and disposes the
        // request itself before starting a fresh reference download.
        Clear(false);
        _ResetReferences();
    }

    private void _ResetReferences()
    {
        // Stopping coroutines first prevents an older reference download from finishing after the
        // new one starts and overwriting its flags.
        StopAllCoroutines();

        if (m_referenceLoader != null)
        {
            m_referenceLoader.Dispose();
            m_referenceLoader = null;
        }

        m_areReferencesLoading = false;
        m_areReferencesLoaded = false;

        StartCoroutine(_LoadWindReferences(_OnWindReferenceLoad));
    }

    /// <summary>
    /// Clear content and cancel pending loads.
    /// </summary>
    public void Clear()
    {
        Clear(true);
    }

    /// <summary>
    /// Clear content, optionally cancelling pending loads.
    /// </summary>
    public void Clear(bool shouldCancelLoad)
    {
        // The static busy flag is held while loaders are torn down; queries that see it queue
        // their callback instead of reading from or creating loaders.
        WindLoaderInterpolated.IsBusy = true;

        if (shouldCancelLoad)
        {
            StopAllCoroutines();

            if (m_referenceLoader != null)
            {
                m_referenceLoader.Dispose();
                m_referenceLoader = null;
            }

            m_areReferencesLoading = false;
        }

        m_areReferencesLoaded = false;
        // Static loader state is cleared as well, so the instance dictionaries and the shared
        // loader data are emptied together.
        WindLoaderInterpolated.Clear();
        WindLoaderInterpolated.CleanWndData();

        foreach (var windLoader in m_windsDataLoaded.Values)
        {
            if (windLoader != null && windLoader.gameObject != null)
            {
                Destroy(windLoader.gameObject);
            }
        }

        m_windsDataLoaded.Clear();

        foreach (var windLoader in m_windsDataToLoad.Values)
        {
            if (windLoader != null && windLoader.gameObject != null)
            {
                Destroy(windLoader.gameObject);
            }
        }

        m_windsDataToLoad.Clear();

        // Also destroys loader objects found by name for every multiple of 3 from 0 to 183,
        // matching the "WindLoader_" + clamped delta naming used when loaders are created,
        // including any left out of both dictionaries.
        for (int i = 0; i <= 183; i += 3)
        {
            var obj = GameObject.Find("WindLoader_" + i);
            
            if (obj != null)
            {
                Destroy(obj);
            }
        }

        WindLoaderInterpolated.IsBusy = false;
    }

    public void RefreshTime()
    {
        // StartDeltaHours depends on the current time, so it is recomputed every time the clock is
        // refreshed.
        CurrentTimeStampS = TimeUtils.UnixTimeStampNow10MinuteCeil;
        _RefreshStartDeltaHours();
    }

    /// <summary>
    /// Retrieve wind data
    /// </summary>
    /// <param name="deltaTimeHours">Delta time en heures</param>
    /// <param name="callback">optionnal, if no loaded data launch a load and callback when it's done</param>
    public WindData? GetWindData(float latitude, float longitude, float deltaTimeHours = 0f, System.Action<WindData, float, float> callback = null, float timeHoursOffset = 0)
    {
        // The offset is added to the delta before lookup; a null result means the data is not
        // ready and, if a callback was given, it is queued.
        return _LoadWinds(latitude, longitude, deltaTimeHours + timeHoursOffset, callback);
    }

    public WindData GetWindDataNoNull(float latitude, float longitude, float deltaTimeHours, System.Action<WindData, float, float> callback = null, float timeHoursOffset = 0)
    {
        var wd = _LoadWinds(latitude, longitude, deltaTimeHours + timeHoursOffset, callback);

        // A null result becomes a default WindData, so a missing value cannot be told apart from a
        // zero wind here.
        return wd ?? default(WindData);
    }

    /// <summary>
    /// Mirrors _LoadWinds step by step but returns the loader's whole grid; queued callbacks use
    /// position 0,0, so they are later answered with the wind at that point.
    /// </summary>
    WindData?[,] IWindManager.GetRawWindData(float deltaHours, float timeHoursOffset, System.Action<WindData, float, float> callback)
    {
        if (!m_isStarted)
        {
            return null;
        }

        if (!m_areReferencesLoaded)
        {
            _AddCallback(0, 0, deltaHours, callback);

            if (m_areReferencesLoading)
            {
                return null;
            }

            StartCoroutine(_LoadWindReferences(_OnWindReferenceLoad));

            return null;
        }

        long startTimeStamp = 0;

        // The target timestamp is now plus (deltaHours - StartDeltaHours) scaled by
        // Constants.kHour and rounded, and startTimeStamp receives the chosen group's valid_ts.
        int clampedDeltaHours = GetClampedDeltaHours(CurrentTimeStampS + Mathf.RoundToInt((deltaHours - StartDeltaHours) * Constants.kHour), ref startTimeStamp);

        // Slices above 171 return null without queuing the callback, so such callers are never
        // called back.
        if (clampedDeltaHours > 171)
        {
            return null;
        }

        if (WindLoaderInterpolated.IsBusy)
        {
            _AddCallback(0, 0, deltaHours, callback);
            return null;
        }

        if (m_windsDataToLoad.ContainsKey(clampedDeltaHours))
        {
            _AddCallback(0, 0, deltaHours, callback);
            return null;
        }

        WindLoaderInterpolated windLoader;

        if (!m_windsDataLoaded.TryGetValue(clampedDeltaHours, out windLoader))
        {
            _AddCallback(0, 0, deltaHours, callback);
            var obj = new GameObject("WindLoader_" + clampedDeltaHours);
            DontDestroyOnLoad(obj);
            windLoader = obj.AddComponent<WindLoaderInterpolated>();
            obj.transform.parent = m_windsLoaderContainer.transform;

            // Registered as pending before Init so that requests for the same slice arriving
            // before completion are queued rather than creating a second loader.
            m_windsDataToLoad[clampedDeltaHours] = windLoader;
            windLoader.Init(clampedDeltaHours, startTimeStamp, LastValidReferences, true, _OnWindDataLoaded);

            return null;
        }
        else
        {
            // Offset inside the loaded slice: deltaHours 7.5 with clamped slice 6 asks the loader
            // for 1.5 hours past its start.
            float computedDeltaTime = deltaHours - clampedDeltaHours;

            return windLoader.GetRawWindData(computedDeltaTime);
        }
    }

    //------------------------------------------
    //             CORE METHODS
    //------------------------------------------

    /// <summary>
    /// Get winds for specific location and specific time
    /// </summary>
    /// <param name="deltaTimeHours">Delta time en heures</param>
    private WindData? _LoadWinds(float latitude, float longitude, float deltaTimeHours, System.Action<WindData, float, float> callback)
    {
        // Queries before IsStarted return null and drop the callback.
        if (!m_isStarted)
        {
            return null;
        }

        // Without references no slice can be chosen, so the request is queued; a download starts
        // only if none is in flight, and _OnWindReferenceLoad replays the queue afterwards.
        if (!m_areReferencesLoaded)
        {
            _AddCallback(latitude, longitude, deltaTimeHours, callback);

            if (m_areReferencesLoading)
            {
                return null;
            }

            StartCoroutine(_LoadWindReferences(_OnWindReferenceLoad));

            return null;
        }

        long startTimeStamp = 0;

        // Example: StartDeltaHours 2 and deltaTimeHours 5 aim 3 hours past CurrentTimeStampS; the
        // matching references group gives the clamped slice and its start timestamp.
        int clampedDeltaHours = GetClampedDeltaHours(CurrentTimeStampS + Mathf.RoundToInt((deltaTimeHours - StartDeltaHours) * Constants.kHour), ref startTimeStamp);

        if (clampedDeltaHours > 171)
        {
            return null;
        }

        // While Clear runs, loaders are being destroyed, so the request waits in the queue.
        if (WindLoaderInterpolated.IsBusy)
        {
            _AddCallback(latitude, longitude, deltaTimeHours, callback);
            return null;
        }

        // The slice is already loading; the callback is answered by _OnWindDataLoaded when that
        // loader reports back.
        if (m_windsDataToLoad.ContainsKey(clampedDeltaHours))
        {
            _AddCallback(latitude, longitude, deltaTimeHours, callback);
            return null;
        }

        WindLoaderInterpolated windLoader;

        // First request for this slice: a loader object named after the slice is created under the
        // container, kept across scene loads, marked pending and told to load, and null is
        // returned for now.
        if (!m_windsDataLoaded.TryGetValue(clampedDeltaHours, out windLoader))
        {
            _AddCallback(latitude, longitude, deltaTimeHours, callback);
            var obj = new GameObject("WindLoader_" + clampedDeltaHours);
            DontDestroyOnLoad(obj);
            windLoader = obj.AddComponent<WindLoaderInterpolated>();
            obj.transform.parent = m_windsLoaderContainer.transform;

            m_windsDataToLoad[clampedDeltaHours] = windLoader;
            windLoader.Init(clampedDeltaHours, startTimeStamp, LastValidReferences, true, _OnWindDataLoaded);

            return null;
        }
        else
        {
            // Position inside the slice in hours; the loader interpolates from its own start
            // timestamp by this amount.
            float computedDeltaTime = deltaTimeHours - clampedDeltaHours;

            if (Constants.IS_DEBUG)
            {
                // Debug dump of the loader's timestamps, current and next reference data and
                // sample winds; speeds are divided by 1.852 to print km/h as knots.
                if (m_cpt == m_maxCpt)
                {
                    Debug.Log("-----------------------------");
                    Debug.Log("[DELTA OFFSET HOURS (RAW)]\n" + computedDeltaTime);
                    Debug.Log("[DELTA HOURS (RAW)]\n" + deltaTimeHours);
                    Debug.Log("[DELTA HOURS (CLAMPED)]\n" + clampedDeltaHours);
                    Debug.Log("[WIND LOADER START TS]\n" + windLoader.StartTimeStamp);
                    Debug.Log("[WIND LOADER TARGET TS]\n" + (windLoader.StartTimeStamp + Mathf.RoundToInt(computedDeltaTime * Constants.kHour)));

                    var currentData = windLoader.CurrentReferenceData;
                    
                    if (currentData == null || currentData.Count == 0)
                    {
                        Debug.Log("[CURRENT WIND REFERENCE DATA]\nNone");
                    }
                    else
                    {
                        var count = currentData.Count;

                        for (int i = 0; i < count; i++)
                        {
                            var data = currentData[i];
                            Debug.Log("[CURRENT WIND REFERENCE DATA " + i + "]" + data.ToString());
                        }
                    }

                    var nextData = windLoader.NextReferenceData;

                    if (nextData == null || nextData.Count == 0)
                    {
                        Debug.Log("[NEXT WIND REFERENCE DATA]\nNone");
                    }
                    else
                    {
                        var count = nextData.Count;

                        for (int i = 0; i < count; i++)
                        {
                            var data = nextData[i];
                            Debug.Log("[NEXT WIND REFERENCE DATA " + i + "]" + data.ToString());
                        }
                    }

                    m_cpt = 0;

                    var windData = windLoader.GetWindData(0, 0, computedDeltaTime);

                    if (windData.HasValue)
                    {
                        var debugWind = windData.Value;
                        Debug.Log("[WIND FOR {LAT : 0, LON : 0} => DIR : " + debugWind.AngleDegree + "°, SPEED : " + debugWind.SpeedKmh / 1.852f + " Knots, U : " + debugWind.U + ", V : " + debugWind.V);
                    }

                    var myBoat = Game.Instance.PlayersManager != null ? Game.Instance.PlayersManager.Me : null;

                    if (myBoat != null)
                    {
                        windData = windLoader.GetWindData(myBoat.Latitude, myBoat.Longitude, computedDeltaTime);

                        if (windData.HasValue)
                        {
                            var debugWind = windData.Value;
                            Debug.Log("[WIND FOR PLAYER BOAT {LAT : " + myBoat.Latitude + ", LON : " + myBoat.Longitude + "} => DIR : " + debugWind.AngleDegree + "°, SPEED : " + debugWind.SpeedKmh / 1.852f + " Knots, U : " + debugWind.U + ", V : " + debugWind.V);
                        }
                    }

                    Debug.Log("-----------------------------");
                }
                else
                {
                    m_cpt++;
                }
            }

            return windLoader.GetWindData(latitude, longitude, computedDeltaTime);
        }
    }

    /// <summary>
    /// Called by each loader when its load ends; the loader leaves the pending map whatever the
    /// outcome, so a failed slice can be requested again.
    /// </summary>
    private void _OnWindDataLoaded(WindLoaderInterpolated windLoader)
    {
        if (windLoader == null)
        {
            return;
        }

        if (m_windsDataToLoad.ContainsKey(windLoader.ClampedDeltaHours))
        {
            m_windsDataToLoad.Remove(windLoader.ClampedDeltaHours);
        }

        // Invalid loaders are destroyed and not stored, and queued requests for that slice remain
        // waiting.
        if (!windLoader.IsValid)
        {
            if (windLoader.gameObject != null)
            {
                Destroy(windLoader.gameObject);
            }
            return;
        }

        // Stored before the queue is walked so later lookups for this slice read from it directly.
        m_windsDataLoaded[windLoader.ClampedDeltaHours] = windLoader;

        // Update waitings winds callback
        var count = m_windsDataCallbacks.Count;

        for (int i = 0; i < count; i++)
        {
            var windDataCallback = m_windsDataCallbacks[i];

            var actions = windDataCallback.Funcs;
            var nbFuncs = windDataCallback.Funcs.Count;

            // Removing an entry while iterating: decrementing both i and count revisits the
            // shifted element and keeps the bound in step with the shrinking list.
            if (nbFuncs == 0)
            {
                m_windDataCallbackPool.Push(windDataCallback);
                m_windsDataCallbacks.RemoveAt(i);
                --i;
                --count;
                continue;
            }

            // Each queued request is re-mapped with the current clock; only those landing on this
            // loader's slice are answered, the rest stay queued for their own loader.
            float deltaHours = GetClampedDeltaHours(CurrentTimeStampS + Mathf.RoundToInt((windDataCallback.Delta - StartDeltaHours) * Constants.kHour));

            if (deltaHours != windLoader.ClampedDeltaHours)
            {
                continue;
            }

            // A null result is passed to callbacks as default WindData together with the queued
            // position.
            var windData = windLoader.GetWindData(windDataCallback.Latitude, windDataCallback.Longitude, windDataCallback.Delta - deltaHours);

            for (int j = 0; j < nbFuncs; ++j)
            {
                var func = actions[j];
                if (func != null)
                {
                    func(windData ?? default(WindData), windDataCallback.Latitude, windDataCallback.Longitude);
                }
            }

            // Answered entries go back to the pool and leave the list, so each queued request
            // fires at most once.
            m_windDataCallbackPool.Push(windDataCallback);
            m_windsDataCallbacks.RemoveAt(i);
            --i;
            --count;
        }

        // After new slice data arrives, predictions, the wind display and the waypoint list infos
        // are refreshed so they pick up the newly available data.
        Game.Instance.PredictionManager.Refresh(true);

        if (WindsDisplay != null)
        {
            WindsDisplay.Refresh();
        }

        WaypointsControlListManager travelList = Singleton<WaypointsControlListManager>.Instance;

        if (travelList != null)
        {
            travelList.RefreshInfos();
        }
    }

    private void _AddCallback(float latitude, float longitude, float delta, System.Action<WindData, float, float> callback)
    {
        if (callback == null)
        {
            return;
        }

        // The pool supplies an entry filled with this request; IndexOf then relies on the entry's
        // equality to find an existing queued request to merge into.
        WindDataGetCallback windDataCallback = m_windDataCallbackPool.Pull(latitude, longitude, delta, callback);

        var index = m_windsDataCallbacks.IndexOf(windDataCallback);

        // A new request is added; an existing one gains the callback only if not already present,
        // so the same delegate is not fired twice for one request.
        if (index < 0)
        {
            m_windsDataCallbacks.Add(windDataCallback);
        }
        else if (!m_windsDataCallbacks[index].Funcs.Contains(callback))
        {
            m_windsDataCallbacks[index].Funcs.Add(callback);
        }
    }

    //------------------------------------------
    //             LOAD METHODS
    //------------------------------------------

    private IEnumerator _LoadWindReferences(System.Action<bool> callback = null, int numMaxAttempts = 1)
    {
        // Does nothing and never invokes the callback when not started, so reference-loaded
        // callbacks wait for a later load.
        if (!m_isStarted)
        {
            yield break;
        }

        m_areReferencesLoaded = false;
        m_areReferencesLoading = true;

        // The request URL ends with the current timestamp from
        // TimeUtils.UnixTimeStampNow10MinuteCeil.
        string url = Constants.WIND_REFERENCES_URL + TimeUtils.UnixTimeStampNow10MinuteCeil;

        if (m_referenceLoader != null)
        {
            m_referenceLoader.Dispose();
            m_referenceLoader = null;
        }

        string response = null;
        int numAttempts = 0;

        // Repeats the request until text is obtained or numMaxAttempts is reached; with the
        // default of 1 there is a single try.
        while (response == null && numAttempts < numMaxAttempts)
        {
            yield return m_referenceLoader = new WWW(url);

            response = m_referenceLoader.text;
            numAttempts++;
        }

        if (response == null)
        {
            Debug.LogErrorFormat("Couldn't load references{0}".ColorTo("ff4000ff"), (m_referenceLoader.error != null ? " : " + m_referenceLoader.error : string.Empty) + ", after " + numMaxAttempts + " attempts");

            if (callback != null)
            {
                callback(false);
            }

            yield break;
        }

        byte[] decryptedResponse = null;

        try
        {
            // The body is Base64-decoded, decrypted with Constants.DecryptResponseToByteArray and
            // decompressed to a string; any exception in these steps is logged and treated as no
            // response.
            decryptedResponse = System.Convert.FromBase64String(response);
            decryptedResponse = Constants.DecryptResponseToByteArray(decryptedResponse, Constants.IMG_STR(3), Constants.IMG_STR(4));
            response = Constants.DecompressResponseToString(decryptedResponse);
        }
        catch (System.Exception ex)
        {
            Debug.LogError("Couldn't decode references: " + ex.Message);
            response = null;
        }

        decryptedResponse = null;

        if (response == null)
        {
            m_areReferencesLoading = false;

            if (callback != null)
            {
                callback(false);
            }

            yield break;
        }

        WindsReferences references = null;

        try
        {
            // Only a non-null parse replaces LastValidReferences; the loaded flag and callback
            // result then reflect whether any references exist, including older ones kept from an
            // earlier load.
            references = WindsReferences.FromJson(response);

            if (references != null)
            {
                LastValidReferences = references;
            }

            bool validReferences = LastValidReferences != null;

            if (validReferences)
            {
                _RefreshStartDeltaHours();
            }
            else
            {
                m_startDeltaHours = -1;
            }

            m_areReferencesLoading = false;
            m_areReferencesLoaded = validReferences;

            if (callback != null)
            {
                callback(validReferences);
            }
        }
        catch (System.Exception ex)
        {
            // A parse exception falls back the same way: older references still count as loaded
            // and StartDeltaHours is recomputed from them.
            bool validReferences = LastValidReferences != null;

            if (validReferences)
            {
                _RefreshStartDeltaHours();
            }
            else
            {
                m_startDeltaHours = -1;
            }

            Debug.LogError("Exception on JSON object deserialization: " + ex.Message);
            m_areReferencesLoading = false;
            m_areReferencesLoaded = validReferences;

            if (callback != null)
            {
                callback(validReferences);
            }
        }
    }

    //------------------------------------------
    //          INTERNAL CALLBACK METHODS
    //------------------------------------------

    private void _OnWindReferenceLoad(bool success)
    {
        // Refreshing the clock first makes StartDeltaHours and slice lookups use the time at
        // completion rather than when the download began.
        RefreshTime();

        if (!success)
        {
            Debug.LogError("[_OnWindReferenceLoad] Error loading wind reference".ColorTo("ff4000ff"), this);

            // Waiters registered through Reset are notified on failure too, once, and the delegate
            // is then cleared.
            if (m_referenceLoadedCallback != null)
            {
                m_referenceLoadedCallback();
                m_referenceLoadedCallback = null;
            }

            return;
        }

        if (m_referenceLoadedCallback != null)
        {
            m_referenceLoadedCallback();
            m_referenceLoadedCallback = null;
        }

        Debug.Log("[_OnWindReferenceLoad] Wind reference set, loading winds for current callbacks".ColorTo("addb00ff"), this);

        // Update waitings winds callback
        var count = m_windsDataCallbacks.Count;

        // Each queued request is replayed through _LoadWinds with no callback; entries stay in the
        // list and are answered when their slice loader reports back, while empty entries return
        // to the pool.
        for (int i = 0; i < count; i++)
        {
            var windDataCallback = m_windsDataCallbacks[i];
            
            if (windDataCallback.Funcs.Count == 0)
            {
                m_windDataCallbackPool.Push(windDataCallback);
                m_windsDataCallbacks.RemoveAt(i);
                --i;
                --count;
                continue;
            }

            _LoadWinds(windDataCallback.Latitude, windDataCallback.Longitude, windDataCallback.Delta, null);
        }
    }

    //------------------------------------------
    //             INTERNAL METHODS
    //------------------------------------------

    private void _RefreshStartDeltaHours()
    {
        // Reset to -1 first, so every early return leaves the "no offset" value.
        StartDeltaHours = -1;

        var references = LastValidReferences;

        if (references == null)
        {
            return;
        }

        long currentTimeStamp = CurrentTimeStampS;
        long referencesStartTimeStamp = references.start_ts;

        // When the current time is not after start_ts the value stays -1.
        if (currentTimeStamp <= referencesStartTimeStamp)
        {
            return;
        }

        long timeOffset = currentTimeStamp - referencesStartTimeStamp;

        // Example: start_ts 1000 and current time 8200 give 7200 seconds, so StartDeltaHours
        // becomes 2.0.
        StartDeltaHours = timeOffset / 3600f;
    }
}
