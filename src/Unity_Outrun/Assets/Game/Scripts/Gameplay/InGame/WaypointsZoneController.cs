/*
 * Draws range zones on the 3D map as pairs of Vectrosity curves around up to two waypoints and the
 * player's boat. Start builds six lines: left and right halves for a min zone and for two max
 * zones. SetIndexes stores the waypoint indexes and redraws, and Update redraws again while the
 * grid reports the map is moving. DrawZones picks each zone's centre from WaypointsDisplay
 * coordinates or the player's position. DrawZone turns a centre and a radius in nautical miles
 * into an oval of two bezier halves, and an unused zone is hidden by painting it transparent.
 */
using UnityEngine;
using TMPro;
using Services.GameSparks;
using GameSparks.Core;
using Vectrosity;

public class WaypointsZoneController : MonoBehaviour
{
    #region content
    [SerializeField]
    private MapDisplayGrid m_grid;
    [SerializeField]
    private Color lineColor = new Color(1f, 1f, 1f, 0.5f);
    [SerializeField]
    private float lineWidth = 3f;

    [SerializeField] private WaypointsDisplay wpDisplay;

    private VectorLine m_wpMax1LeftPart;
    private VectorLine m_wpMax1RightPart;
    private VectorLine m_wpMax2LeftPart;
    private VectorLine m_wpMax2RightPart;
    private VectorLine m_wpMinLeftPart;
    private VectorLine m_wpMinRightPart;

    /// <summary>
    /// -1 means no waypoint; DrawZones returns early while both indexes are -1.
    /// </summary>
    int m_currentWpIndex1 = -1;
    int m_currentWpIndex2 = -1;

    private void Start()
    {
        m_wpMax1LeftPart = SetVectrosityGO("max1");
        m_wpMax1RightPart = SetVectrosityGO("max1");
        m_wpMax2LeftPart = SetVectrosityGO("max2");
        m_wpMax2RightPart = SetVectrosityGO("max2");
        m_wpMinLeftPart = SetVectrosityGO("min");
        m_wpMinRightPart = SetVectrosityGO("min");
    }

    private VectorLine SetVectrosityGO(string name)
    {
        // Each line starts with an empty point list that has a capacity of 60 and uses the
        // serialized width.
        VectorLine line = new VectorLine(name, new System.Collections.Generic.List<Vector3>(60), lineWidth);
        line.Draw3D();
        line.SetColor(lineColor);
        line.rectTransform.SetParent(transform, false);
        line.rectTransform.gameObject.layer = 8;
        return line;
    }

	private void Update()
	{
        if (m_grid.IsMapMoving)
        {
            DrawZones();
        }
	}

	public void SetIndexes(int wpIndex1 = -1, int wpIndex2 = -1)
	{
        m_currentWpIndex1 = wpIndex1;
        m_currentWpIndex2 = wpIndex2;

        DrawZones();
	}

    public void DrawZones()
    {
        // Guards calls that arrive before Start has created the lines.
        if(m_wpMax1LeftPart == null)
        {
            return;
        }

        int wp1 = m_currentWpIndex1;
        int wp2 = m_currentWpIndex2;
        if(wp1 == -1 && wp2 == -1)
        {
            return;
        }

        PlayerMe raceMe = Game.Instance.PlayersManager.Me;
        if(raceMe == null)
        {
            return;
        }

        float lat = 0f;
        float lon = 0f;
        Vector2 mark;

        // The min zone is drawn only when the first index is -1 and the second is exactly 1. Its
        // radius is a quarter of the boat's speed, clamped to 2..10 nm, so 20 knots gives 5 and 60
        // knots gives 10.
        if(wp1 == -1 && wp2 == 1)
        {
            lat = raceMe.Latitude;
            lon = raceMe.Longitude;

            float distance = raceMe.SpeedKnots * 0.25f;
            distance = Mathf.Clamp(distance, 2f, 10f);

            DrawZone(m_wpMinLeftPart, m_wpMinRightPart, lat, lon, distance);
        }
        else
        {
            SetDrawZoneInactive(m_wpMinLeftPart, m_wpMinRightPart);
        }

        if (wp1 >= 0)
        {

            mark = wpDisplay.GetWaypointCoords(wp1);

            // A zero result is treated as having no coordinates. The first max zone then falls
            // back to the player's position, while the second max zone is hidden.
            if (mark != Vector2.zero)
            {
                lat = mark.y;
                lon = mark.x;

                DrawZone(m_wpMax1LeftPart, m_wpMax1RightPart, lat, lon, 500f);
            }
            else
            {
                lat = raceMe.Latitude;
                lon = raceMe.Longitude;
                DrawZone(m_wpMax1LeftPart, m_wpMax1RightPart, lat, lon, 500f);
            }
        }
        else
        {
            // With no first waypoint, the first max zone is still drawn, centred on the boat.
            lat = raceMe.Latitude;
            lon = raceMe.Longitude;
            DrawZone(m_wpMax1LeftPart, m_wpMax1RightPart, lat, lon, 500f);
        }

        if (wp2 >= 0)
        {
            mark = wpDisplay.GetWaypointCoords(wp2);

            if (mark != Vector2.zero)
            {
                lat = mark.y;
                lon = mark.x;

                DrawZone(m_wpMax2LeftPart, m_wpMax2RightPart, lat, lon, 500f);
            }
            else
            {
                SetDrawZoneInactive(m_wpMax2LeftPart, m_wpMax2RightPart);
            }
        }
        else
        {
            SetDrawZoneInactive(m_wpMax2LeftPart, m_wpMax2RightPart);
        }
    }

    private void SetDrawZoneInactive(VectorLine leftPart, VectorLine rightPart)
    {
        // Hiding only clears the colour; the line keeps its points, and the next DrawZone makes it
        // visible again.
        rightPart.SetColor(Color.clear);
        leftPart.SetColor(Color.clear);
    }

    private void DrawZone(VectorLine leftPart, VectorLine rightPart, float lat, float lon, float dist)
    {

        // Example: 500 nm becomes 926 km north and south, and 926 × 4/3 ≈ 1234.7 km east and west,
        // so the oval is 4/3 wider than it is tall.
        var distInKm = dist * 1.852f; // Nautical miles to km
        var newCoordTop = SailUtils.GetNextCoordOrthoFromKm(new Vector2(lon, lat), 0f, distInKm, true); // North
        var newLatTop = newCoordTop.y;
        var delta = (newLatTop - lat);
        // The south edge mirrors the northward change in latitude, and newLonLeft likewise mirrors
        // the eastward change in longitude.
        var newLatBottom = lat - delta;
        var newCoordRight = SailUtils.GetNextCoordOrthoFromKm(new Vector2(lon, lat), 90f, distInKm * 4f/3f, true); // East
        var newLonRight = newCoordRight.x;
        delta = (newLonRight - lon);
        var newLonLeft = (lon - delta);

        Vector3 topLeft = m_grid.GetWorldPos3DFromCoord(newLatTop, newLonLeft, 0, true) + m_grid.WorldOffset;
        // topCenter holds the top-right corner and leftCenter the top-middle point. Each half
        // curve runs from the top-middle to the bottom-middle, with its corners as control points.
        Vector3 topCenter = m_grid.GetWorldPos3DFromCoord(newLatTop, newLonRight, 0, true) + m_grid.WorldOffset;

        Vector3 bottomLeft = m_grid.GetWorldPos3DFromCoord(newLatBottom, newLonLeft, 0, true) + m_grid.WorldOffset;
        Vector3 bottomRight = m_grid.GetWorldPos3DFromCoord(newLatBottom, newLonRight, 0, true) + m_grid.WorldOffset;

        Vector3 leftCenter = m_grid.GetWorldPos3DFromCoord(newLatTop, lon, 0, true) + m_grid.WorldOffset;
        Vector3 bottomCenter = m_grid.GetWorldPos3DFromCoord(newLatBottom, lon, 0, true) + m_grid.WorldOffset;

        // gap is the world width of 360 degrees of longitude. The loops shift corners by whole
        // turns until each sits on its correct side of the centre, so an oval crossing the ±180
        // longitude seam is drawn in one piece.
        float gap = m_grid.Resolution * 360f;
        while (bottomCenter.x < bottomLeft.x)
        {
            bottomLeft.x -= gap;
        }

        while (bottomCenter.x > bottomRight.x)
        {
            bottomRight.x += gap;
        }

        while (leftCenter.x < topLeft.x)
        {
            topLeft.x -= gap;
        }

        while (leftCenter.x > topCenter.x)
        {
            topCenter.x += gap;
        }
        // MakeCurve takes the start anchor, start control, end anchor and end control, so each
        // half bulges toward its own pair of corners.
        leftPart.MakeCurve(leftCenter, topLeft, bottomCenter, bottomLeft);
        rightPart.MakeCurve(leftCenter, topCenter, bottomCenter, bottomRight);
        leftPart.Draw3D();
        rightPart.Draw3D();
        // The colour is reapplied last, which restores lines that SetDrawZoneInactive made
        // transparent.
        rightPart.SetColor(lineColor);
        leftPart.SetColor(lineColor);
    }
    #endregion
}
