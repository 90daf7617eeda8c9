/*
 * Builds a map point of interest from a JSON-style dictionary, reading each value through its
 * string form. FromJsonDict fills the public fields in place and reports success. The lat, lon and
 * price keys are required, while the other keys fall back to null or zero.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Services.GameSparks;

[Serializable]
public class POI
{
    public string name = null;
    public string bannerUrl = null;
    public float lat = 0.0f;
    public float lon = 0.0f;
    public int nbCataAvailable = 0;
    public int nbBoatAvailable = 0;
    public string link = null;
    public float priceMin = 0.0f;
    public float zoomTrigger = 0.0f;

    /// <summary>
    /// Fields are assigned in order, so returning false on lat, lon or price leaves the earlier
    /// fields already overwritten. An empty name, image_url or redir_url becomes null rather than
    /// an empty string.
    /// </summary>
    public bool FromJsonDict(Dictionary<string, object> dictRoot)
    {
        if (dictRoot == null)
            return false;

        bool retval = true;
        object tmpObj = null; ;
        // name
        if (!dictRoot.TryGetValue("name", out tmpObj) || tmpObj == null || (name = tmpObj.ToString()).Length == 0) name = null;

        // bannerUrl
        if (!dictRoot.TryGetValue("image_url", out tmpObj) || tmpObj == null || (bannerUrl = tmpObj.ToString()).Length == 0) bannerUrl = null;

        // Lat
        if (!dictRoot.TryGetValue("lat", out tmpObj) || tmpObj == null || !Single.TryParse(tmpObj.ToString(), out lat)) return false;

        // Lon
        if (!dictRoot.TryGetValue("lon", out tmpObj) || tmpObj == null || !Single.TryParse(tmpObj.ToString(), out lon)) return false;

        // nbCataAvailable
        if (!dictRoot.TryGetValue("nb_cat", out tmpObj) || tmpObj == null || !Int32.TryParse(tmpObj.ToString(), out nbCataAvailable)) nbCataAvailable = 0;

        // nbBoatAvailable
        if (!dictRoot.TryGetValue("nb_boat", out tmpObj) || tmpObj == null || !Int32.TryParse(tmpObj.ToString(), out nbBoatAvailable)) nbBoatAvailable = 0;

        // link
        if (!dictRoot.TryGetValue("redir_url", out tmpObj) || tmpObj == null || (link = tmpObj.ToString()).Length == 0) link = null;

        // priceMin
        if (!dictRoot.TryGetValue("price", out tmpObj) || tmpObj == null || !Single.TryParse(tmpObj.ToString(), out priceMin)) return false;

        // zoomTrigger
        if (!dictRoot.TryGetValue("zoomTrigger", out tmpObj) || tmpObj == null || !Single.TryParse(tmpObj.ToString(), out zoomTrigger)) zoomTrigger = 0;

        return retval;
    }
}
