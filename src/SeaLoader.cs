/*
 * Downloads a deflate-compressed sea map, by default from streaming assets, and unpacks it into
 * GlobalSeaMap, a 10800 × 5400 grid at 30 cells per degree, to answer depth queries. Load resets
 * IsValid and starts the coroutine, which inflates the bytes, spreads each byte's two 4-bit values
 * into neighbouring cells and sets IsValid. It then calls the callback once through _onDone. On a
 * download error _onDone still runs but IsValid stays false, so GetSeaDepth should wait for
 * IsValid.
 */
using UnityEngine;
using System;
using System.Collections;
using Unity.IO.Compression;
using System.IO;

public class SeaLoader : MonoBehaviour
{
    public byte[,] GlobalSeaMap;

    private Action<SeaLoader> m_callback;
    private bool m_isValid = false;

    public bool IsValid { get { return m_isValid; } }

    public float GetSeaDepth(float lat, float lon)
    {
        // At 30 cells per degree, lat 0 and lon 0 map to cell (5400, 2700); indices are capped at
        // the last column and row, so lat 90 and lon 180 stay inside.
        int y = Mathf.Min((int)((lat + 90f) * 30f), GlobalSeaMap.GetLength(1) - 1);
        int x = Mathf.Min((int)((lon + 180f) * 30f), GlobalSeaMap.GetLength(0) - 1);
        float sValue = GlobalSeaMap[x, y];

        // Values of 0 or 1 read as no depth; larger values are scaled by -1.2, so 10 gives -12.
        if (sValue <= 1)
        {
            return 0.0f;
        }
        else
        {
            return sValue * -1.2f;
        }
    }

    public void Load(string url = null, Action<SeaLoader> callback = null)
    {
        m_isValid = false;
        m_callback = callback;

        if (url == null || url.Length == 0)
            url = Application.streamingAssetsPath + "/Sea/Sea.map";

        StartCoroutine(_LoadSeaMapUrl(url));
    }

    public IEnumerator _LoadSeaMapUrl(string url)
    {
        Debug.Log("Loading sea data");
        var www = new WWW(url);
        yield return www;
        byte[] compressedBytes = www.bytes;
        if (www.error != null || compressedBytes == null || compressedBytes.Length == 0)
        {
            Debug.LogError("Error loading sea map (" + url + ") : " + www.error);
            _onDone();
            yield break;
        }

        Debug.Log("Uncompressing sea data");

        int numX = 10800;
        int numY = 5400;
        GlobalSeaMap = new byte[numX, numY];

        int expectedNumBytes = (int)(numX * numY / 2f);
        byte[] bytes = new byte[expectedNumBytes];
        using (MemoryStream memStream = new MemoryStream(compressedBytes))
        {
            using (DeflateStream deflStream = new DeflateStream(memStream, CompressionMode.Decompress))
            {
                int offset = 0;
                while (true)
                {
                    // Reads until the stream ends or the half-size buffer is full, then stops on a
                    // zero-byte read.
                    int numRead = deflStream.Read(bytes, offset, expectedNumBytes - offset);
                    if (numRead == 0)
                        break;
                    offset += numRead;
                }
            }
        }

        yield return null;
        Debug.Log("Reading sea data");
        for (int i = 0; i < expectedNumBytes; ++i)
        {
            byte hs = bytes[i];
            byte h1 = (byte)((hs & 0xF0) >> 4);
            byte h2 = (byte)((hs & 0x0F));

            // Byte i fills cells 2i and 2i + 1 in row order with x fastest, high nibble first;
            // byte 5400 starts row 1 at x = 0.
            int doublei = i * 2;
            int y = doublei / numX;
            int x = doublei - (int)Math.Floor((double)doublei / numX) * numX;
            if (x < 0)
                x = numX + x;

            if (x >= numX || y >= numY)
                continue;

            GlobalSeaMap[x, y] = h1;
            if (x + 1 >= numX)
                continue;

            GlobalSeaMap[x + 1, y] = h2;
        }

        m_isValid = true;

        bytes = null;
        compressedBytes = null;
        // Drops both byte buffers and forces a collection before the callback runs.
        GC.Collect();

        yield return null;
        _onDone();
    }

    private void _onDone()
    {
        Debug.Log("Sea data loaded");

        if (m_callback != null)
        {
            m_callback(this);
            // Cleared so each Load fires its callback at most once.
            m_callback = null;
        }
    }
}
