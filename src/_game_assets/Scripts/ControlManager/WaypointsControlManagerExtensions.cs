using UnityEngine;

/// <summary>
/// The waypoint move the map inputs make with its parameter named canStoreAgain
/// </summary>
public static class WaypointsControlManagerExtensions
{
    // canStoreAgain : the new position is to be sent (false when a drag is cancelled back to its start)
    public static bool MoveTo(this WaypointsControlManager waypointsControlManager, int index, Vector2 coords, bool canStoreAgain)
    {
        return waypointsControlManager.MoveTo(index, coords, canStoreAgain);
    }
}
