using UnityEngine;
using System.Collections;
using System.IO;
using Unity.IO.Compression;

public class SeaLoader2 : MonoBehaviour
{
    public bool IsValid { get { return _mIsValid; } }

    public byte[,] GlobalSeaMap;

    public float GetSeaDepth(float lat, float lon)
    {
        // Degrees become tenth-degree cells, so lat 0, lon 0 gives x 900, y 1800; Min keeps lat 90
        // or lon 180 on the last cell.
        var x = Mathf.Min((int)((lat + 90)*10f), GlobalSeaMap.GetLength(1) - 1);
        var y = Mathf.Min((int)((lon + 180) * 10f), GlobalSeaMap.GetLength(0) - 1);
        var depthRaw = (float)GlobalSeaMap[y, x];

        // Raw values of 0 or 1 mean no depth; otherwise each unit is 0.05 downward, so raw 200
        // returns -10.
        return (depthRaw <= 1f) ? 0f : (depthRaw * -0.05f);
    }

    public void Load(string url = null, System.Action<SeaLoader2> callback = null)
    {
        // Reset here so IsValid stays false until the coroutine has filled GlobalSeaMap.
        _mIsValid = false;
        _mCallback = callback;

        if(url == null || url.Length == 0)
            url = Application.streamingAssetsPath + "/Sea/Sea.2.map";
        
        StartCoroutine(_LoadSeaMapUrl(url));
    }

    public IEnumerator _LoadSeaMapUrl(string url)
    {
        Debug.Log("Loading sea data");

        var www = new WWW(url);
		yield return www;

        var compressedBytes = www.bytes;

        // A failed load still calls _onDone so the callback runs, and IsValid stays false to show
        // the map is unusable.
        if (www.error != null || compressedBytes == null || compressedBytes.Length == 0)
        {
            Debug.LogError("Error loading sea map (" + url + ") : " + www.error);
            _onDone();
            yield break;
        }

        Debug.Log("Uncompressing sea data");
        var numX = 3600;
        var numY = 1800;
        GlobalSeaMap = new byte[numX, numY];
        var expectedNumBytes = numX * numY;

        var destBytes = new byte[expectedNumBytes];

        using (var inStream = new MemoryStream(compressedBytes))
        {
            using (var decompress = new DeflateStream(inStream, CompressionMode.Decompress))
            {
                var offset = 0;
                // Read can return fewer bytes than asked for, so the loop keeps advancing offset
                // until Read returns 0.
                while(true)
                {
                    var step = decompress.Read(destBytes, offset, expectedNumBytes - offset);
                    if (step == 0)
                        break;
                    offset += step;
                }
            }
        }

        // Yields a frame between the decompress pass and the rearrange pass.
        yield return null;

        Debug.Log("Reading sea data");
        for (int i = 0; i < expectedNumBytes; i++)
        {
            var byteData = destBytes[i];
            // The decompressed bytes are rows of 3600 longitudes per latitude, so i = 3601 gives
            // lat 1, lon 1.
            var lat = (int)((float)i / (float)numX); // truncate
            var lon = i - (int)System.Math.Floor((double)i / (double)numX) * numX;

            if (lon < 0) lon = numX + lon;
            if (lon < numX && lat < numY)
            {
                // Rows are stored flipped, so that example lands in GlobalSeaMap[1, 1798].
                GlobalSeaMap[lon, numY - lat - 1] = byteData;
            }
        }

        _mIsValid = true;

        destBytes = null;
        compressedBytes = null;
        System.GC.Collect();

        yield return null;

        _onDone();
    }

    private System.Action<SeaLoader2> _mCallback;
    private bool _mIsValid;
    private void _onDone()
    {
        Debug.Log("Sea data loaded");

        if(_mCallback != null)
        {
            _mCallback(this);
            // Cleared after the call so each callback fires once per Load.
            _mCallback = null;
        }
    }
}
