/*
 * Draws the planned route on the map: one pooled waypoint object per coordinate in
 * WaypointsControlManager, a dotted great-circle line from the player through each waypoint, and
 * labelled dots at time points from the prediction manager. Refresh is the central step. Start
 * calls it with an ETA refresh, LateUpdate calls it while the map grid moves, and late wind data
 * calls it again through _OnWindData. Waypoint and hour-dot objects are created from Resources
 * prefabs on demand and then hidden rather than destroyed. Refresh fills m_allCoords and
 * m_wpCoords, which RefreshETAs and GetWaypointCoords read later.
 */
using GameSparks.Core;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

#region WaypointsDisplay CLASS DEFINITION
public class WaypointsDisplay : MonoBehaviour
{
    [SerializeField]
    private MapDisplayGrid m_grid;

    /// <summary>
    /// Written by PredictionManager.CalculateWaypointsETAs through ref. Each entry becomes one
    /// labelled dot.
    /// </summary>
    private WaypointsETAsHelper.HourPoints[] m_hoursPoints = null;

    [SerializeField]
    private WaypointsControlManager wpControlManager;
    [SerializeField]
    private OverlayPopupBase wpPopup;
    [SerializeField]
    private WaypointsControlListManager wpControlListManager;

    /// <summary>
    /// list of waypoints
    /// </summary>
    private List<GameObject> m_waypoints = new List<GameObject>();

    /// <summary>
    /// The dot line doing the dash fade effect like in stravelers.
    /// </summary>
    private SimpleDotLine m_dotLine = new SimpleDotLine();

    /// <summary>
    /// Stays -1 until SetSelected is called. Refresh uses it to pick the leg it reports to the list
    /// manager.
    /// </summary>
    private int m_currentWaypointIndex = -1;

    /// <summary>
    /// Holds one list of great-circle coordinates per leg, with leg 0 starting at the player.
    /// m_wpCoords holds each leg's end, which is the waypoint coordinate in order.
    /// </summary>
    private List<List<Vector2>> m_allCoords = new List<List<Vector2>>();
    private List<Vector2> m_wpCoords = new List<Vector2>();

    private List<GameObject> m_hourDotsGos = new List<GameObject>();

    /// <summary>
    /// Counts legs from the last Refresh that passed the player-distance check, which is not
    /// necessarily the control manager's count.
    /// </summary>
    public int Count { get { if(m_wpCoords != null) return m_wpCoords.Count; return 0;} }
    public bool IsControlEnabled
    {
        set
        {
            foreach (GameObject wp in m_waypoints)
            {
                if (wp != null)
                    wp.GetComponentInChildren<WaypointMoverController>().IsControlEnabled = value;
            }
        }
    }
    /// <summary>
    /// attention, peut être NaN
    /// </summary>
    public Vector2 GetWaypointCoords(int index)
    {
        // An out-of-range index, including -1, returns (0, 0).
        if(index >= 0 && index < m_wpCoords.Count)
        {
            return m_wpCoords[index];
        }

        return Vector2.zero;
    }

    #region MONOBEHAVIOUR METHODS
    void Awake()
    {
        int count = m_waypoints.Count;
        for (int i = 0; i < count; i++)
        {
            GameObject go = Instantiate(Resources.Load("Prefabs/Waypoints/Waypoint")) as GameObject;
            go.transform.SetParent(this.transform, false);
            m_waypoints.Add(go);

            go.GetComponentInChildren<WaypointMoverController>().Index = i;

            go.SetActive(false);
        }
    }
    void Start()
    {
        Refresh(true);
    }
    void LateUpdate()
    {
        // The route is redrawn every frame while the map moves and left alone once it is still.
        if (!m_grid.IsMapStill)
            Refresh();
    }
    #endregion
    /// <param name="shouldRefreshETAInfos">should we refresh the ETA after this refresh?</param>
    /// <param name="ignoreChanges">a waypoint added by this refresh does not ask for the ETA refresh (only shouldRefreshETAInfos does)</param>
    public void Refresh(bool shouldRefreshETAInfos = false, bool ignoreChanges = false)
    {
        int coordsCount = this.wpControlManager.Count;
        int waypointsCount = m_waypoints.Count;

        // With no coordinates, the loop below hides every pooled waypoint. Together with the line
        // and the hour dots, this clears the route before the prediction display is touched.
        if (coordsCount == 0)
        {
            m_dotLine.SetEnabled(false);

            //if there are waypoints we have to hide them and their dot
            if (coordsCount < waypointsCount)
                for (int index = coordsCount; index < waypointsCount; index++)
                    m_waypoints[index].SetActive(false);

            _ClearHourPoints();
            return;
        }

        // The prediction display is hidden whenever a route is drawn.
        Game.Instance.PredictionManager.Hide(true);
        GameObject waypoint;
        WaypointMoverController wpController = null;

        float lat, lon;
        // Slot 0 is reserved for the player's position, which is filled later. Waypoint i goes in
        // slot i + 1.
        Vector2[] coords = new Vector2[coordsCount + 1];
        for (int index = 0; index < coordsCount; index++)
        {
            //if there's not swf waypoint, we have to instantiate one
            if (index >= waypointsCount)
            {
                waypoint = Instantiate(Resources.Load("Prefabs/Waypoints/Waypoint")) as GameObject;
                waypoint.transform.SetParent(this.transform, false);
                m_waypoints.Add(waypoint);
                wpController = waypoint.GetComponentInChildren<WaypointMoverController>();
                // New waypoints are draggable only while the popup is open, matching the
                // IsControlEnabled setter.
                wpController.IsControlEnabled = this.wpPopup.IsOpen;
                wpController.Index = index;
				// This keeps waypointsCount equal to m_waypoints.Count, so the hide loop after the
				// main loop touches only surplus objects.
				waypointsCount++;

                if (!ignoreChanges)
                    shouldRefreshETAInfos = true;
            }
            else
            {
                waypoint = m_waypoints[index];
                waypoint.SetActive(true);
            }

            Vector2 wpCoord = this.wpControlManager.Values[index].ToCoords();
            if(!float.IsNaN(wpCoord.y) && !float.IsNaN(wpCoord.x))
            {
                lat = wpCoord.y;
                lon = wpCoord.x;
            }
            else
            {
                lat = wpCoord.y;
                lon = wpCoord.x;
            }
            coords[index + 1] = new Vector2(lon, lat);
            // The scale is reset and then multiplied by the grid's resolution ratio, so waypoint
            // size follows the map zoom.
            waypoint.transform.position = m_grid.GetWorldPos3DFromCoord(lat, lon) + m_grid.WorldOffset;
            waypoint.transform.localScale = Vector3.one;
            waypoint.transform.localScale = Vector3.one * m_grid.ResolutionRatioMultiplier;

            wpController = waypoint.GetComponentInChildren<WaypointMoverController>();

            if (wpController != null)
            {
                // _OnWindData is the callback, and it runs Refresh again when called. A NaN wind
                // angle falls back to 0.
                WindData windData = Game.Instance.WindsManager.GetWindDataNoNull(lat, lon, Game.Instance.WindsManager.StartDeltaHours, _OnWindData);
                wpController.windAngle = float.IsNaN(windData.AngleDegree) ? 0 : windData.AngleDegree;
            }
        }
        //we need to remove useless waypoints if we removed one
        if (coordsCount < waypointsCount)
            for (int index = coordsCount; index < waypointsCount; index++)
                m_waypoints[index].gameObject.SetActive(false);

        PlayerMe me = Game.Instance.PlayersManager.Me;
        // With no player, or with the view centre more than 6000 great-circle miles from the
        // player, only the line and hour dots are hidden. The waypoints stay placed, and
        // m_allCoords and m_wpCoords keep their previous values.
        if(me == null || SphericalTrigo.GetDistOrthoMiles(m_grid.GetViewCenterCoord(), me.Coords) > 6000f)
        {
            m_dotLine.SetEnabled(false);
            _ClearHourPoints();
            return;
        }

        coords[0] = me.Coords;
        Vector3[] wpPoints = new Vector3[0];

        int len = coords.Length;
        m_allCoords.Clear();
        m_wpCoords.Clear();
        // One leg is built per pair of slots. For example, two waypoints give a coords array of
        // length 3 and two legs: player to waypoint 1, then waypoint 1 to waypoint 2.
        for (int i = 0; i < len - 1; i++)
        {
            Vector2 tmpCoord = coords[i];
            Vector2 wpCoords = coords[i + 1];
            List<Vector2> allCoords = SailUtils.GetOrthoLineCoords(tmpCoord, wpCoords);
            int allCoordsLen = allCoords.Count;

            if (allCoordsLen > 0)
            {
                // The leg's computed end points are written back into coords, so the next leg
                // starts where this one ended. m_wpCoords still gets the value read into wpCoords
                // before this overwrite.
                coords[i] = allCoords[0];
                coords[i + 1] = allCoords[allCoordsLen - 1];
            }
            m_allCoords.Add(allCoords);
            m_wpCoords.Add(wpCoords);

            // The last flag is false only for the first leg.
            wpPoints = ArrayTools.Concat(wpPoints, m_grid.GetOrthoLineWorldPointsFromCoords(allCoords,
                                                                                wpCoords,
                                                                                0,
                                                                                i > 0));
        }

        // The dotted line is rebuilt from all legs' world points on each refresh.
        m_dotLine.EnableAndReset(wpPoints, "Prefabs/Misc/Dot", "Prefabs/Misc/Dot", 0.6f, m_grid.ResolutionRatioMultiplier, true, transform, 0.1f);

        // While the popup is open, this sends the selected waypoint and the point before it (the
        // player when the index is 0 or less) to the list. With index -1 the current coordinate is
        // (0, 0).
        if(this.wpPopup.IsOpen && this.wpControlManager.Count > 0)
        {
            PlayerMe me2 = Game.Instance.PlayersManager.Me;
            Vector2 prevCoords = me2.Coords;
            if(m_currentWaypointIndex > 0)
            {
                prevCoords = GetWaypointCoords(m_currentWaypointIndex - 1);
            }

            Vector2 currentCoords = GetWaypointCoords(m_currentWaypointIndex);

            this.wpControlListManager.RefreshBasicInfo(currentCoords, prevCoords);
        }

        // Without a requested ETA refresh, only the dots are updated, over a 24-hour horizon.
        // Otherwise a 7-day run also refreshes the list.
        RefreshETAs(!shouldRefreshETAInfos);
    }
	
    public void SetSelected(int index)
    {
        int coordsCount = this.wpControlManager.Count;
        int waypointsCount = m_waypoints.Count;

        // The loop is bounded by both counts, and only the waypoint at index is marked selected.
        // The index is stored even if it is out of range.
        for (int i = 0; i < coordsCount && i < waypointsCount; i++)
        {
            m_waypoints[i].gameObject.GetComponentInChildren<WaypointMoverController>().IsSelected = (i == index);
        }

        m_currentWaypointIndex = index;
    }

    #region TEST
    public void RefreshETAs(bool forDotsOnly = false)
    {
        // m_allCoords from the last Refresh feeds the prediction. m_hoursPoints is replaced
        // through ref before the dots are drawn.
        WaypointsETAsHelper? helper = Game.Instance.PredictionManager.CalculateWaypointsETAs(m_allCoords, ref m_hoursPoints, forDotsOnly ? Constants.PrevisionTime._24h : Constants.PrevisionTime._7days );
        if(!forDotsOnly)
        {
            this.wpControlListManager.RefreshETAs(helper);
        }
        _DrawHourPoints();
    }

    private void _DrawHourPoints()
    {
        if (this.m_grid == null)
        {
            _ClearHourPoints();
            return;
        }

        int len = m_hoursPoints != null ? m_hoursPoints.Length : 0;
        if(len <= 0)
        {
            _ClearHourPoints();
            return;
        }

        int count = this.m_hourDotsGos.Count;
        GameObject go;
        Vector2 coord;
        // Dots are a quarter of unit size times the resolution ratio.
        Vector3 multiplyVector = Vector3.one * 0.25f * m_grid.ResolutionRatioMultiplier;
        for (int i = 0; i < len; i++)
        {
            // Reuses a pooled dot, or creates one. count tracks the pool size so the hide loop at
            // the end is correct.
            if (i >= count)
            {
                go = Instantiate(Resources.Load("Prefabs/Misc/DotWaypoint")) as GameObject;
                go.transform.SetParent(this.transform, false);
                this.m_hourDotsGos.Add(go);
                count++;
            }
            else
            {
                go = this.m_hourDotsGos[i];
            }

            coord = m_hoursPoints[i].Coord;
            go.transform.position = m_grid.GetWorldPos3DFromCoord(coord.y, coord.x, 0.05f) + m_grid.WorldOffset;
            go.transform.localScale = multiplyVector;

            if (!go.activeSelf)
                go.SetActive(true);
            TextMeshPro tmPro = go.GetComponentInChildren<TextMeshPro>();
            // The label is re-enabled on each pass because the overlap pass below may have hidden
            // it last time. ForceMeshUpdate makes textBounds match the new text before the
            // collider is sized.
            tmPro.enabled = true; // for reset
            tmPro.text = Constants.GetLabelTextFromPrevTime(m_hoursPoints[i].PrevisionTime, false);
            tmPro.ForceMeshUpdate();

            if(!string.IsNullOrEmpty(tmPro.text))
            {
                // The collider gets the text's size so the overlap pass can compare labels. An
                // empty label has its collider disabled instead.
                go.GetComponentInChildren<BoxCollider>().size = new Vector3(tmPro.textBounds.size.x, tmPro.textBounds.size.y, 20);
            }
            else
                go.GetComponentInChildren<BoxCollider>().enabled = false;
        }

        TextMeshPro curText = null;
        BoxCollider curBox = null;
        BoxCollider box;
        TextMeshPro tmp = null;
        // This is the overlap pass, in index order. If dots 0 and 1 overlap, at i = 0 dot 1 is
        // still visible, so label 0 is hidden. At i = 1, dot 0 is already hidden, so label 1
        // stays.
        for (int i = 0; i < len; i++)
        {
            curText = this.m_hourDotsGos[i].GetComponentInChildren<TextMeshPro>();
            if(curText == null || !curText.enabled)
                continue;

            curBox = curText.GetComponent<BoxCollider>();
            for(int j = 0; j < len ; j++)
            {
                if(i == j)
                    continue;

                box = m_hourDotsGos[j].GetComponentInChildren<BoxCollider>();
                tmp = box.GetComponent<TextMeshPro>();
                if(tmp == null || !tmp.enabled)
                    continue;

                if (curBox.bounds.Intersects(box.bounds))
                {
                    curText.enabled = false;
                    break;
                }
            }
        }

        // Pooled dots beyond the current point count are hidden, not destroyed.
        for (int i = len; i < count; i++)
        {
            go = this.m_hourDotsGos[i];
            if(go != null)
                go.SetActive(false);
        }
    }
    private void _ClearHourPoints()
    {
        int count = this.m_hourDotsGos.Count;
        GameObject go;
        for (int i = 0; i < count; i++)
        {
            go = this.m_hourDotsGos[i];
            if (go != null)
                go.SetActive(false);
        }
    }
    #endregion
    #region CALLBACKS
    /// <summary>
    /// Redraws with default arguments once wind data arrives, so no full ETA refresh is forced.
    /// </summary>
    private void _OnWindData(WindData windData, float lat, float lon)
    {
        Debug.Log("Refreshing waypoints display after wind load"); 

        Refresh();
    }
    #endregion
}
#endregion
