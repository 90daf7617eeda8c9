/*
 * Turns a script-data response dictionary into a list of points of interest, plus two shared
 * settings: the default zoom trigger and the image folder URL. FromJsonDict passes the root
 * dictionary to _DeserializePois. That method reads both settings first, then builds each POI and
 * passes it through AddPoi. AddPoi reads those settings, so they must be parsed before any POI is
 * added.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Services.GameSparks
{
    /// <summary>
    /// Response Get List of POI
    /// </summary>
    public class ResponseGetPOIs : ResponseBase<ResponseGetPOIs>
    {
        //POIs
        public List<POI> pois = null;

        /// <summary>
        /// Prefix that replaces the folder part of each POI banner URL; it is concatenated
        /// directly, so it needs its own trailing separator.
        /// </summary>
        public string imageFolderURL = null;

        public float defaultZoomTrigger = 0;

        public ResponseGetPOIs() : base("scriptData", true) { }

        public override ResponseGetPOIs FromDefault()
        {
            return this;
        }

        public override ResponseGetPOIs FromJsonDict(Dictionary<string, object> dictRoot)
        {
            if (!CheckRC(dictRoot))
                return FromDefault();

            _DeserializePois(dictRoot, "pois", ref pois);

            IsValid = true;
            return this;
        }

        private void _DeserializePois(Dictionary<string, object> dictRoot, string propertyName, ref List<POI> collection)
        {
            object tmp;
            POI p;
            List<object> objList;
            // A missing, null or unparsable value falls back to 0.5 rather than the 0 that a
            // failed float.TryParse leaves behind.
            if (!dictRoot.TryGetValue("defaultZoomTrigger", out tmp) || tmp == null || !float.TryParse(tmp.ToString(), out defaultZoomTrigger))
                defaultZoomTrigger = 0.5f;

            if (dictRoot.TryGetValue("imageFolderURL", out tmp) && tmp != null)
            {
                imageFolderURL = tmp.ToString();
            }
            

            // Rebuilt on each call, so POIs from an earlier response are not kept; null entries
            // and entries whose FromJsonDict fails are skipped.
            pois = new List<POI>();
            if (dictRoot.TryGetValue(propertyName, out tmp) && (objList = tmp as List<object>) != null && objList.Count > 0)
            {
                int cnt = objList.Count;
                for (int i = 0; i < cnt; i++)
                {
                    if ((tmp = objList[i]) == null)
                        continue;
                    p = new POI();
                    if (!p.FromJsonDict(tmp as Dictionary<string, object>))
                        continue;

                    // Add the deserialized POI to our collection
                    AddPoi(p);
                }

            }
            
            tmp = null;
        }

        private void AddPoi(POI poi)
        {
            // Only POIs with a zero or negative zoom trigger take the default, and only when the
            // default itself is positive.
            if (defaultZoomTrigger > 0 && poi.zoomTrigger <= 0)
                poi.zoomTrigger = defaultZoomTrigger;

            if (!string.IsNullOrEmpty(imageFolderURL) && !string.IsNullOrEmpty(poi.bannerUrl))
            {
                // Keeps just the last path segment: bannerUrl "a/b/pin.png" with folder "img/"
                // becomes "img/pin.png".
                string[] array = poi.bannerUrl.Split('/');
                poi.bannerUrl = imageFolderURL + array[array.Length - 1];
            }

            pois.Add(poi);



        }

    }
}
