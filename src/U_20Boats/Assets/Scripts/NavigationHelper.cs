/*
 * Carries one navigation suggestion, with the chosen sail, heading, regulator flag, target and
 * route flags plus point lists and hour-tagged points, and formats its main values as text.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public struct NavigationHelperSuggestion
{
    public int SailId;
    public float Heading;
    public bool ShouldActivateRegulator;
    public NavigationHelperData Target;
    public bool LeadToGrounded;
    public bool RightBeforeLand;
    public bool IsVMGInvalid;
    public int TargetCheckpointGroup;
    public float TWA;
    public List<Vector2> ValidPoints;
    public List<HourData> ValidHoursPoints;
    public List<Vector2> ExtraPoints;
    public List<HourData> ExtraHoursPoints;
    public float NumHoursToTarget;
    public bool DoIntersect;

    public override string ToString()
    {
        // The sail id is cast to Constants.SailsId so the enum name prints; latitude comes from
        // Coord.y and longitude from Coord.x.
        return "sail : " + (Constants.SailsId)SailId
                + "\nheading : " + Heading + "°"
                + "\nshould active regulator : " + ShouldActivateRegulator // typo but keep it as it, for compatibility purpose
                + "\ntarget's coord : {lat : " + Target.Coord.y + ", lon : " + Target.Coord.x + "}"
                + "\ntarget's distance (ortho) : " + Target.DistanceOrthoMiles + " miles, TWA : " + TWA;
    }

    /// <summary>
    /// Pairs a coordinate with an integer hour, the element type of both hour-point lists above.
    /// </summary>
    public struct HourData
    {
        public Vector2 Coord;
        public int hour;

        public HourData(Vector2 coord, int hour)
        {
            this.Coord = coord;
            this.hour = hour;
        }
    }
}
