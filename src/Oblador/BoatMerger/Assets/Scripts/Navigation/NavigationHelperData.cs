using UnityEngine;

/// <summary>
/// A route-suggestion target: the closest point (Coord) of the next gate (Gate), its great-circle distance, and whether it is the arrival
/// </summary>
public struct NavigationHelperData
{
    public Vector2 Coord;
    public float DistanceOrthoMiles;
    public CoordSegment Gate;
    public bool isArrival;
}
