/*
 * A latitude/longitude pair that can be parsed from a dictionary, checked for NaN, copied and
 * turned into a Unity vector.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

[Serializable]
public struct Pos
{
    public float lat;
    public float lon;



    public Pos(float _lat, float _lon)
    {
        lat = _lat;
        lon = _lon;
    }


    // ---------------------------------------------------------------------

    public bool IsValid { get { return float.IsNaN(lat) == false && float.IsNaN(lon) == false; } }


    // ---------------------------------------------------------------------

    public Pos? FromJsonDict(Dictionary<string, object> dictRoot)
    {
        // Writes lat and lon into this instance and returns a copy of it, or null if either key is
        // missing or unparsable. A bad lon leaves the newly parsed lat already stored.
        if (dictRoot == null)
            return null;

        object tmpObj;

        // lat
        if (!dictRoot.ContainsKey("lat") || (tmpObj = dictRoot["lat"]) == null || !Single.TryParse(tmpObj.ToString(), out lat))
        {
            tmpObj = null;
            return null;
        }

        // lon
        if (!dictRoot.ContainsKey("lon") || (tmpObj = dictRoot["lon"]) == null || !Single.TryParse(tmpObj.ToString(), out lon))
        {
            tmpObj = null;
            return null;
        }

        tmpObj = null;
        return this;
    }

    public Pos Copy()
    {
        return new Pos(lat, lon);
    }

    public Vector2 ToVector2()
    {
        // Longitude becomes x and latitude y, so x runs east-west and y north-south.
        return new Vector2(lon, lat);
    }

    public override string ToString()
    {
        return new StringBuilder("{ ").AppendFormat("lat : {0}, lon : {1}", lat, lon).Append(" }").ToString();
    }
}
