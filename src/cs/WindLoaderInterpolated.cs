using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Loads the two forecast files around one forecast hour (the reference's valid time and the next one) and answers
/// the wind at a place and time, interpolated in space (WindUtils) and in time between the two.
/// A file (.wnd) is a 1° grid, latitude 90 to -90 (181 rows), longitude 0 to 359, two signed bytes a point (U then V),
/// each worth sign(b) * (b / 8)² m/s.
/// </summary>
public class WindLoaderInterpolated : MonoBehaviour
{
    private const int NUM_LAT = 181;
    private const int NUM_LON = 360;
    private const float MS_TO_KMH = 3.6f;

    // Decoded files (U, V in km/h) by relative path, shared by the loaders
    private static Dictionary<string, Vector2[]> s_wndData = new Dictionary<string, Vector2[]>();
    private static HashSet<string> s_loadingPaths = new HashSet<string>();

    public static bool IsBusy { get; set; }

    private System.Action<WindLoaderInterpolated> m_callback;
    private Vector2[] m_currentData;
    private Vector2[] m_nextData;
    private float m_nextDeltaHours;

    public int ClampedDeltaHours { get; private set; }
    public long StartTimeStamp { get; private set; }
    public bool IsValid { get; private set; }
    public List<WindsReferences.ReferenceData> CurrentReferenceData { get; private set; }
    public List<WindsReferences.ReferenceData> NextReferenceData { get; private set; }

    /// <summary>
    /// Forgets the loads in progress
    /// </summary>
    public static void Clear()
    {
        s_loadingPaths.Clear();
    }

    /// <summary>
    /// Drops the decoded files that the last references no longer name
    /// </summary>
    public static void CleanWndData()
    {
        WindsReferences references = WindsManagerInterpolated.LastValidReferences;
        List<string> paths = references != null ? references.AllPaths : new List<string>();
        List<string> keys = new List<string>(s_wndData.Keys);
        for (int i = 0; i < keys.Count; i++)
        {
            if (!paths.Contains(keys[i]))
                s_wndData.Remove(keys[i]);
        }
    }

    /// <summary>
    /// Drops every decoded file
    /// </summary>
    public static void FullClear()
    {
        Clear();
        s_wndData.Clear();
    }

    public void Init(int clampedDeltaHours, long startTimeStamp, WindsReferences references, bool shouldUseCache, System.Action<WindLoaderInterpolated> callback)
    {
        ClampedDeltaHours = clampedDeltaHours;
        StartTimeStamp = startTimeStamp;
        m_callback = callback;
        IsValid = false;

        int count = references != null && references.references != null ? references.references.Count : 0;
        int index = -1;
        for (int i = 0; i < count; i++)
        {
            if (references.references[i].Count > 0 && references.references[i][0].delta == clampedDeltaHours)
            {
                index = i;
                break;
            }
        }
        if (index < 0)
        {
            Debug.LogErrorFormat(this, "[WindLoaderInterpolated] No wind reference for +{0}h".ColorTo("ff4000ff"), clampedDeltaHours);
            _End();
            return;
        }

        CurrentReferenceData = references.references[index];
        NextReferenceData = index + 1 < count && references.references[index + 1].Count > 0 ? references.references[index + 1] : null;
        m_nextDeltaHours = NextReferenceData != null ? NextReferenceData[0].delta : clampedDeltaHours;

        if (!shouldUseCache)
        {
            s_wndData.Remove(CurrentReferenceData[0].rel_path);
            if (NextReferenceData != null)
                s_wndData.Remove(NextReferenceData[0].rel_path);
        }
        StartCoroutine(_Load());
    }

    /// <summary>
    /// Wind at a place, deltaHours after this loader's forecast time
    /// </summary>
    public WindData? GetWindData(float latitude, float longitude, float deltaHours)
    {
        if (!IsValid || float.IsNaN(latitude) || float.IsNaN(longitude))
            return null;

        WindData? current = InterpolateGrid(m_currentData, latitude, longitude);
        if (!current.HasValue || m_nextData == null || m_nextDeltaHours <= ClampedDeltaHours)
            return current;
        WindData? next = InterpolateGrid(m_nextData, latitude, longitude);
        if (!next.HasValue)
            return current;

        float t = Mathf.Clamp01(deltaHours / (m_nextDeltaHours - ClampedDeltaHours));
        return _Lerp(current.Value, next.Value, t);
    }

    /// <summary>
    /// The whole grid (180 latitudes from -90, 360 longitudes from 0) deltaHours after this loader's forecast time
    /// </summary>
    public WindData?[,] GetRawWindData(float deltaHours)
    {
        if (!IsValid)
            return null;
        float t = m_nextData != null && m_nextDeltaHours > ClampedDeltaHours ? Mathf.Clamp01(deltaHours / (m_nextDeltaHours - ClampedDeltaHours)) : 0f;
        return RawGrid(m_currentData, m_nextData, t);
    }

    /// <summary>
    /// Decodes a .wnd file into U, V (km/h) by point, or null if it is too short
    /// </summary>
    public static Vector2[] DecodeWnd(byte[] bytes)
    {
        if (bytes == null || bytes.Length < NUM_LAT * NUM_LON * 2)
            return null;
        Vector2[] data = new Vector2[NUM_LAT * NUM_LON];
        for (int i = 0; i < data.Length; i++)
            data[i] = new Vector2(_Decode(bytes[2 * i]), _Decode(bytes[2 * i + 1]));
        return data;
    }

    /// <summary>
    /// Wind at a place from a decoded grid, interpolated between its 4 surrounding points
    /// </summary>
    public static WindData? InterpolateGrid(Vector2[] data, float latitude, float longitude)
    {
        if (data == null || float.IsNaN(latitude) || float.IsNaN(longitude))
            return null;
        latitude = Mathf.Clamp(latitude, -90f, 90f);
        float lon360 = Mathf.Repeat(longitude, 360f);
        int lonW = Mathf.FloorToInt(lon360) % NUM_LON;
        int lonE = (lonW + 1) % NUM_LON;
        int latN = Mathf.Min(Mathf.CeilToInt(latitude), 90);
        int latS = latN - 1 < -90 ? latN : latN - 1;
        if (latN == latS)
            latN = latS + 1;

        float lonWest = longitude - (lon360 - Mathf.Floor(lon360));
        Vector2 pt1 = new Vector2(lonWest, latN);
        Vector2 pt2 = new Vector2(lonWest + 1f, latS);
        return WindUtils.InterpolateWind(longitude, latitude, pt1, pt2, _Corners(data, latN, latS, lonW, lonE));
    }

    /// <summary>
    /// The grid points (180 latitudes from -90, 360 longitudes from 0), t of the way from current to next
    /// </summary>
    public static WindData?[,] RawGrid(Vector2[] current, Vector2[] next, float t)
    {
        WindData?[,] raw = new WindData?[NUM_LAT - 1, NUM_LON];
        for (int lat = 0; lat < NUM_LAT - 1; lat++)
        {
            for (int lon = 0; lon < NUM_LON; lon++)
            {
                int index = _Index(lat - 90, lon);
                Vector2 uv = next != null ? Vector2.Lerp(current[index], next[index], t) : current[index];
                raw[lat, lon] = WindUtils.MetersPerHourUV2SpeedAndDirection(uv.x, uv.y);
            }
        }
        return raw;
    }

    private IEnumerator _Load()
    {
        IsBusy = true;
        yield return _LoadFile(CurrentReferenceData[0].rel_path);
        if (NextReferenceData != null)
            yield return _LoadFile(NextReferenceData[0].rel_path);
        IsBusy = false;

        s_wndData.TryGetValue(CurrentReferenceData[0].rel_path, out m_currentData);
        if (NextReferenceData != null)
            s_wndData.TryGetValue(NextReferenceData[0].rel_path, out m_nextData);
        IsValid = m_currentData != null;
        _End();
    }

    private IEnumerator _LoadFile(string relPath)
    {
        if (string.IsNullOrEmpty(relPath) || s_wndData.ContainsKey(relPath))
            yield break;
        while (s_loadingPaths.Contains(relPath))
            yield return null;
        if (s_wndData.ContainsKey(relPath))
            yield break;

        s_loadingPaths.Add(relPath);
        WWW loader = new WWW(_BaseUrl() + relPath);
        yield return loader;
        s_loadingPaths.Remove(relPath);

        Vector2[] data = DecodeWnd(string.IsNullOrEmpty(loader.error) ? loader.bytes : null);
        if (data == null)
        {
            Debug.LogErrorFormat(this, "[WindLoaderInterpolated] Could not load wind file {0}{1}".ColorTo("ff4000ff"), relPath, loader.error != null ? " : " + loader.error : string.Empty);
            yield break;
        }

        s_wndData[relPath] = data;
    }

    // The files stand beside the references file
    private static string _BaseUrl()
    {
        string url = Constants.WIND_REFERENCES_URL;
        int query = url.IndexOf('?');
        if (query >= 0)
            url = url.Substring(0, query);
        return url.Substring(0, url.LastIndexOf('/') + 1);
    }

    private static float _Decode(byte b)
    {
        float value = (sbyte)b / 8f;
        return Mathf.Sign(value) * value * value * MS_TO_KMH;
    }

    private static int _Index(int latitude, int longitude)
    {
        return (90 - latitude) * NUM_LON + longitude;
    }

    // Corners as WindUtils.InterpolateWind orders them : NW, SW, NE, SE
    private static WindData?[] _Corners(Vector2[] data, int latN, int latS, int lonW, int lonE)
    {
        return new WindData?[]
        {
            new WindData(data[_Index(latN, lonW)].x, data[_Index(latN, lonW)].y),
            new WindData(data[_Index(latS, lonW)].x, data[_Index(latS, lonW)].y),
            new WindData(data[_Index(latN, lonE)].x, data[_Index(latN, lonE)].y),
            new WindData(data[_Index(latS, lonE)].x, data[_Index(latS, lonE)].y),
        };
    }

    private static WindData _Lerp(WindData from, WindData to, float t)
    {
        float u = Mathf.Lerp(from.U, to.U, t);
        float v = Mathf.Lerp(from.V, to.V, t);
        WindData wind = WindUtils.MetersPerHourUV2SpeedAndDirection(u, v);
        wind.SpeedKmh = Mathf.Lerp(from.SpeedKmh, to.SpeedKmh, t);
        return wind;
    }

    private void _End()
    {
        if (m_callback != null)
            m_callback(this);
    }
}
