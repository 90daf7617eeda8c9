using System;
using System.Collections.Generic;
using Services.GameSparks;

[Serializable]
public struct GeoInfo
{
	public float    lat;
    public float    lon;
    public float    zoomOn;         // Range [0..1] normalized from miniQuestMap:zoomOn
    public float    zoomOff;        // Range [0..1] normalized from miniQuestMap:zoomOff
    public GeoInfoType type;        // If type is POINT then zoom parameter will interpret from miniQuestMap:zoomOn. 
                                    // If type is LINE then zoom parameter will interpret from miniQuestMap:zoomOff.
    public string   name;           // Name of this coordinate data
    
    public GeoInfo( float _lat, float _lon, float _zoomOn, float _zoomOff, GeoInfoType _type, string _name )
    {
    	lat = _lat;
        lon = _lon;
        zoomOn = _zoomOn;
        zoomOff = _zoomOff;
        type = _type;
        name = _name;
    }
    
    public override string ToString()
    {
    	string output = string.Format( "Coord: {0:0.00}, {1:0.00}", lat, lon );
        output += string.Format("\n Zoom: On {0}, Off {1}", zoomOn, zoomOff );
        output += string.Format("\n Name: {0}, Type {1}", name, type.ToString() );
        return output;
    }
}

[Serializable]
public class GeoInfoContainer
{
    public List<GeoInfo> data;
    public long         timestamp; // Cache's timestamp.
    
    public GeoInfoContainer()
    {
        data = new List<GeoInfo>();
    }
}
