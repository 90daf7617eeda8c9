using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Loads one relief tile (.deg) of the map: a square of DegreeStep degrees whose north-west corner is Coord.
/// A .deg file: a header (the number of samples a side, little-endian uint16), then Step x Step heights
/// (little-endian int16, metres), row by row from the south edge, each row from the west edge.
/// </summary>
public class ChunkLoader : MonoBehaviour
{
    public struct DegHeader
    {
        public int Step;
    }

    private Coroutine m_loading;

    public string Key { get; private set; }
    public int DegreeStep { get; private set; }
    // x : west longitude, y : north latitude
    public Vector2 Coord { get; private set; }
    public DegHeader Header { get; private set; }
    // [x from the west edge, y from the south edge]
    public float[,] HeightMap { get; private set; }
    public bool IsValid { get; private set; }

    /// <summary>
    /// key is "lat_lon_degStep[?update]"; heights are scaled by heightScale / 1000
    /// </summary>
    public void Load(float heightScale, int degStep, string url, string key, Action<ChunkLoader> callback, string updateParam)
    {
        Clear();
        Key = key;
        DegreeStep = degStep;
        string[] parts = key.Split('?')[0].Split('_');
        Coord = new Vector2(float.Parse(parts[1]), float.Parse(parts[0]));
        gameObject.SetActive(true);
        m_loading = StartCoroutine(_Load(url + updateParam, heightScale, callback));
    }

    public void Clear()
    {
        if (m_loading != null)
            StopCoroutine(m_loading);
        m_loading = null;
        IsValid = false;
        HeightMap = null;
        Key = null;
    }

    private IEnumerator _Load(string url, float heightScale, Action<ChunkLoader> callback)
    {
        WWW loader = new WWW(url);
        yield return loader;
        m_loading = null;

        byte[] bytes = string.IsNullOrEmpty(loader.error) ? loader.bytes : null;
        int step = bytes != null && bytes.Length >= 2 ? BitConverter.ToUInt16(bytes, 0) : 0;
        if (step < 2 || bytes.Length < 2 + step * step * 2)
        {
            Debug.LogWarningFormat(this, "[ChunkLoader] Invalid tile {0}{1}".ColorTo("ffce00ff"), url, loader.error != null ? " : " + loader.error : string.Empty);
        }
        else
        {
            float[,] heights = new float[step, step];
            for (int y = 0; y < step; y++)
            {
                for (int x = 0; x < step; x++)
                    heights[x, y] = BitConverter.ToInt16(bytes, 2 + (y * step + x) * 2) * heightScale * 0.001f;
            }
            Header = new DegHeader { Step = step };
            HeightMap = heights;
            IsValid = true;
        }

        if (callback != null)
            callback(this);
    }
}
