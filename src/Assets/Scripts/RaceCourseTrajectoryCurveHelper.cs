using UnityEngine;

/// <summary>
/// One Bezier piece of the race course: from AnchorStart to AnchorStop, bent by Control (coords, x : lon, y : lat)
/// </summary>
public struct RaceCourseTrajectoryCurveHelper
{
    public Vector2 AnchorStart;
    public Vector2 AnchorStop;
    public Vector2 Control;

    public RaceCourseTrajectoryCurveHelper(Vector2 anchorStart, Vector2 anchorStop, Vector2 control)
    {
        AnchorStart = anchorStart;
        AnchorStop = anchorStop;
        Control = control;
    }
}
