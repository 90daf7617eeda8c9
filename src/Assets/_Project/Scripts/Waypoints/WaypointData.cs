/*
 * Holds a waypoint's committed coordinate, a separate temporary coordinate and an optional server
 * id, and converts waypoints to and from a ';'-terminated text format. Coord is a Vector2 with x
 * as longitude and y as latitude. The Latitude, Longitude and Coord setters keep the three
 * committed fields in step and turn NaN into 0. The Tmp setters keep NaN, which the constructors
 * use as the "no temporary value" mark. One item reads "longitude!latitude" or
 * "longitude!latitude!serverId" followed by ';'. Arrays are written by concatenation, and parsing
 * reads only the first item.
 */
using System;
using UnityEngine;

/// <summary>
/// The goal of this class is to allows users to update waypoints data as much as
/// they want, without necessarily doing a server call at each update / drag.
/// * They have to call the serverId getter to know if they currently have a lat,lon
/// that should be used or if they should latitude / longitude instead.
/// </summary>
public class WaypointData
{
	/// <summary>
	/// These are the committed values. m_coord mirrors them as (longitude, latitude).
	/// </summary>
	private float m_latitude, m_longitude;
	private Vector2 m_coord;
	
	private float m_tmpLatitude, m_tmpLongitude;
	private Vector2 m_tmpCoord;
	
	/// <summary>
	/// Null means no id, and the formatted string then has only two fields.
	/// </summary>
	private string m_serverId = null;

    #region CONSTRUCTORS
	public WaypointData()
	{
        Coord = Vector2.zero;
		TmpCoord = new Vector2(float.NaN, float.NaN);
	}
	public WaypointData(Vector2 coord, string serverId = null)
    {
        Coord = coord;
		TmpCoord = new Vector2(float.NaN, float.NaN);
        m_serverId = serverId;
    }
	/// <summary>
	/// Latitude comes first here, but Coord is stored as (longitude, latitude). For example, (45,
	/// -3) gives Coord (-3, 45).
	/// </summary>
	public WaypointData(float latitude = 0, float longitude = 0, string serverId = null)
    {
        Coord = new Vector2(longitude, latitude);
		TmpCoord = new Vector2(float.NaN, float.NaN);
        m_serverId = serverId;
    }
	#endregion
	
	#region FORMATTER
	public static WaypointData FromServiceFormattedSingle(string serviceFormattedStr)
	{
		if(serviceFormattedStr == null || serviceFormattedStr.Length == 0)
			return null;
		
		// Any string containing ';' splits into at least two items, including a trailing empty
		// one, so it logs the warning and keeps only the text before the first ';'.
		string[] multipleWaypointsData = serviceFormattedStr.Split(';');
		if(multipleWaypointsData.Length > 1)
		{
			Debug.LogWarning("passed service formatted waypoint string (" + serviceFormattedStr + ") contains more than one waypoint data, treating the first one ONLY (did you want to use WaypointData.FromServiceFormattedMultiple?)");
			serviceFormattedStr = multipleWaypointsData[0];
		}
			
		// Field 0 is longitude, field 1 latitude and optional field 2 the server id. For example,
		// "-3.5!47.2!abc" gives longitude -3.5, latitude 47.2 and id "abc".
		string[] serviceFormattedArray = serviceFormattedStr.Split('!');
		if(serviceFormattedArray.Length < 2)
		{
			Debug.LogError("Couldn't retreive proper latitude for service formatted waypoint string " + serviceFormattedStr);
			return null;
		}
		
		float latitude;
		// float.TryParse uses the current culture, as does the float-to-string concatenation in
		// ToServiceFormatted.
		if( ! float.TryParse(serviceFormattedArray[1], out latitude))
		{
			Debug.LogError("Couldn't retreive proper latitude for service formatted waypoint string " + serviceFormattedStr);
			return null;
		}
		
		float longitude;
		if( ! float.TryParse(serviceFormattedArray[0], out longitude))
		{
			Debug.LogError("Couldn't retreive proper longitude for service formatted waypoint string " + serviceFormattedStr);
			return null;
		}
		
		// Any fields after the third are ignored.
		string serverId = (serviceFormattedArray.Length > 2 ? serviceFormattedArray[2] : null);
        return new WaypointData(latitude, longitude, serverId);
	}
	
	public static string ToServiceFormatted(WaypointData[] waypointsData)
	{
		if(waypointsData == null || waypointsData.Length == 0)
			return null;
		
		// Each item already ends in ';', so plain concatenation gives "a!b;c!d;". Null entries and
		// entries that format to null are skipped, and the result is null if nothing remains.
		string finalStr = string.Empty;
		string strTmp;
		foreach(WaypointData waypointData in waypointsData)
		{
			if(waypointData == null)
				continue;
				
			strTmp = WaypointData.ToServiceFormatted(waypointData);
			if(strTmp == null)
				continue;
				
			finalStr += strTmp;
		}
		
		return (finalStr.Length > 0 ? finalStr : null);
	}
	
    public static string ToServiceFormatted(WaypointData waypointData)
    {
		if(waypointData == null)
			return null;
			
        return waypointData.ToServiceFormatted();
    }

    public string ToServiceFormatted()
    {
        // An infinite coordinate gives null, so the array overload leaves this waypoint out.
        if (float.IsNaN(Latitude) || float.IsInfinity(Latitude) || float.IsNaN(Longitude) || float.IsInfinity(Longitude))
            return null;
		
		if(m_serverId == null)
			return Longitude + "!" + Latitude + ";";
		
        return Longitude + "!" + Latitude + "!" + m_serverId + ";";
    }
	#endregion
	#region OTHERS
	public static WaypointData Copy(WaypointData data)
	{
		if(data == null)
			return null;
			
		// Only Coord is carried over. The server id, temporary coordinate (reset to NaN by the
		// constructor) and MinDist are not.
		return new WaypointData(data.Coord, null);
	}
	#endregion
	
#region ACCESSORS
	public float Latitude
	{
            get { return m_latitude; }
            set
            {
                // NaN becomes 0, but infinities pass through unchanged.
                float newVal = float.IsNaN(value) ? 0 : value;
                m_latitude = newVal;
                m_coord = new Vector2(m_longitude, newVal);
            }
	}
    public float Longitude
    {
            get { return m_longitude; }
            set
            {
                float newVal = float.IsNaN(value) ? 0 : value;
                m_longitude = newVal;
                m_coord = new Vector2(newVal, m_latitude);
            }
    }
	
	public float TmpLongitude
    {
        get { return m_tmpLongitude; }
        set
        {
			// NaN is kept here on purpose, because the constructors use NaN to mark an unset
			// temporary coordinate.
			float newVal = value;
            m_tmpLongitude = newVal;
            m_tmpCoord = new Vector2(newVal, m_tmpLatitude);
        }
    }
	
	public float TmpLatitude
    {
        get { return m_tmpLatitude; }
        set
        {
			float newVal = value;
            m_tmpLatitude = newVal;
            m_tmpCoord = new Vector2(m_tmpLongitude, newVal);
        }
    }

    public Vector2 Coord
    {
        get { return m_coord; }
        set
        {
			// Each NaN component becomes 0 on its own, so (NaN, 12) is stored as longitude 0,
			// latitude 12.
			float latVal = float.IsNaN(value.y) ? 0 : value.y;
			float longVal = float.IsNaN(value.x) ? 0 : value.x;
			
            m_latitude = latVal;
            m_longitude = longVal;
			
            m_coord = new Vector2(longVal, latVal);
        }
    }
	
	public Vector2 TmpCoord
    {
        get { return m_tmpCoord; }
        set
        {
			float latVal = value.y;
			float longVal = value.x;
			
            m_tmpLatitude = latVal;
            m_tmpLongitude = longVal;
			
            m_tmpCoord = new Vector2(longVal, latVal);
        }
    }

    public string ServerId
    {
        get { return m_serverId; }
        set { m_serverId = value; }
    }
    #region PROPERTIES
    private float minDist;

    public float MinDist
    {
        get
        {
            return minDist;
        }

        set
        {
            minDist = value;
        }
    }
	#endregion
#endregion
}
