using System;
using UnityEngine;

/// <summary>
/// One point of a boat's track; a beacon marks a race day (DayNumber) on the track
/// </summary>
public class TrajectoryPoint
{
    public long timeStamp;      // ms
    public bool IsBeacon;
    public float DayNumber;

    // x : longitude, y : latitude
    public Vector2 Coords;

    public DateTime Date
    {
        get { return DateTimeOffset.FromUnixTimeMilliseconds(timeStamp).LocalDateTime; }
    }

    public TrajectoryPoint(float lat, float lon, long timeStampMS, bool isBeacon, float dayNumber = 0f)
    {
        Coords = new Vector2(lon, lat);
        timeStamp = timeStampMS;
        IsBeacon = isBeacon;
        DayNumber = dayNumber;
    }
}
