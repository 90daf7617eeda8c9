/*
 * Turns a GameSparks script response into a GeoInfoContainer of map coordinates. FromEventResponse
 * checks the response and its result code, then reads each entry of the "mapInfo" list. It keeps
 * only entries that carry lat, lon, zoomOn and zoomOff, scales both zooms into [0..1] and appends
 * them to carto. A failed check or missing script data goes through FromDefault, which leaves
 * carto empty.
 */
using System.Collections.Generic;
using GameSparks.Core;
using Services.GameSparks;

namespace Services.GameSparks
{
    public class ResponseGetMapInfo : ResponseBase<ResponseGetMapInfo>
    {
        public GeoInfoContainer carto;
        
        public ResponseGetMapInfo() : base("scriptData", true)
        {

        }

        public override ResponseGetMapInfo FromDefault()
        {
            // A fresh container replaces any data from an earlier parse; IsValid is not touched
            // here.
            carto = new GeoInfoContainer();
            return this;
        }

        public override ResponseGetMapInfo FromEventResponse(GSTypedResponse eventResponse)
        {
            if (!this.CheckResponse(eventResponse))
            {
                return FromDefault();
            }

            if (!CheckRC(eventResponse))
            {
                return FromDefault();
            }

            if (eventResponse.ScriptData != null)
            {
                carto = new GeoInfoContainer();
                List<GSData> dictListWind = eventResponse.ScriptData.GetGSDataList("mapInfo");
                
                foreach (GSData data in dictListWind)
                {  
                    float? lat = (float?)data.GetFloat("lat");
                    float? lon = (float?)data.GetFloat("lon");
                    
                    float? zoomOn       = (float?)data.GetFloat("zoomOn");
	                float? zoomOff      = (float?)data.GetFloat("zoomOff");
	                string infoTypeStr  = data.GetString("type");
                    // set default value if parse key "type" fail.
	                GeoInfoType type    = GeoInfoType.POINT;
	                
	                if(!string.IsNullOrEmpty(infoTypeStr) )
	                {
		                EnumExtensions.TryParse<GeoInfoType>(type, infoTypeStr, out type);
	                }
                    
	                string name         = data.GetString("name");
                    
                    // Type and name are optional, but an entry lacking any of the four numbers is
                    // dropped without error.
                    if (lat != null && lon != null
                        && zoomOff != null && zoomOn != null)
                    {
                        // Raw zooms are divided by 20 and clamped, so 10 gives 0.5, 30 gives 1 and
                        // a negative value gives 0.
                        float normalizedZoomOn  = UnityEngine.Mathf.Clamp01((float)zoomOn / 20f); // Max zoomIn at x20
                        float normalizedZoomOff = UnityEngine.Mathf.Clamp01((float)zoomOff / 20f); // the maximum Zoom Out at x20

	                    GeoInfo geoInfo = new GeoInfo((float)lat, (float)lon,
		                    normalizedZoomOn,
		                    normalizedZoomOff,
		                    type, name);
	                    carto.data.Add( geoInfo );
                    }
                }

                // Set even when every entry was dropped, so a valid response can still hold an
                // empty list.
                this.IsValid = true;

                return this;
            }

            return FromDefault();
        }

        public override string ToString()
        {
            return string.Empty;
        }
    }
}
