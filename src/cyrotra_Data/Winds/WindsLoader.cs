using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Legacy winds loader (prefab Prefabs/Winds/WindsLoader): loads one forecast file (.wnd, see WindLoaderInterpolated)
/// </summary>
public class WindsLoader : MonoBehaviour
{
    private Vector2[] m_data;

    public string Url { get; private set; }
    public bool IsValid { get { return m_data != null; } }

    public void Load(string url, Action<WindsLoader> callback)
    {
        Url = url;
        StartCoroutine(_Load(callback));
    }

    public WindData? GetWindData(float latitude, float longitude)
    {
        return WindLoaderInterpolated.InterpolateGrid(m_data, latitude, longitude);
    }

    public WindData?[,] GetRawWindData()
    {
        return IsValid ? WindLoaderInterpolated.RawGrid(m_data, null, 0f) : null;
    }

    private IEnumerator _Load(Action<WindsLoader> callback)
    {
        WWW loader = new WWW(Url);
        yield return loader;
        m_data = WindLoaderInterpolated.DecodeWnd(string.IsNullOrEmpty(loader.error) ? loader.bytes : null);
        if (m_data == null)
            Debug.LogErrorFormat(this, "[WindsLoader] Could not load winds {0}{1}".ColorTo("ff4000ff"), Url, loader.error != null ? " : " + loader.error : string.Empty);
        if (callback != null)
            callback(this);
    }
}
