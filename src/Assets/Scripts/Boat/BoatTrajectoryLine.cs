/*
 * Draws a boat's past track on the map and places day beacons along it. Reset stores the player's
 * own point list rather than a copy, so the cleanup and beacon insertion it runs change the
 * player's list in place. Reset also finds the container to parent everything to, builds either
 * one textured dotted line for ghosts or three plain lines, and positions pooled beacon objects.
 * After that, _Update rebuilds all world positions from the grid's current offset whenever the map
 * moves. Clear tears everything down and disables the component, so a new Reset is needed before
 * anything draws again.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using MyCommons;
using Vectrosity;
using Random = UnityEngine.Random;

public class BoatTrajectoryLine : MonoBehaviour
{
    /// <summary>
    /// One line per horizontal copy of the track (left, centre, right), used only for non-ghost
    /// players.
    /// </summary>
    private VectorLine[] m_lines = new VectorLine[3];
    /// <summary>
    /// Single textured line drawn instead of m_lines for ghost players; m_isDotLine selects which
    /// one _Update fills.
    /// </summary>
    private VectorLine m_dotLine;
    private bool m_isDotLine;

    /// <summary>
    /// Shared by every instance: maps a container tag to the Transform found for it, so each tag is
    /// searched for once until ClearCache empties the map.
    /// </summary>
    private static Dictionary<string, Transform> CacheContainers = new Dictionary<string, Transform>();
    private Vector3 m_currentWorldOffset = Vector3.zero;

    /// <summary>
    /// Per-line cap; a longer point list keeps only its last 10000 entries.
    /// </summary>
    private const int maxPointsToRender = 10000;
    /// <summary>
    /// Pooled beacon objects reused across Reset calls; only the first m_beaconCoords.Length of
    /// them are active and get positioned.
    /// </summary>
    private List<GameObject> m_beacons = new List<GameObject>();
    /// <summary>
    /// Coordinates of the beacon points, index-aligned with m_beacons.
    /// </summary>
    private Vector2[] m_beaconCoords;
    /// <summary>
    /// Set only when Reset succeeds; Update and OnEnable do nothing until then.
    /// </summary>
    private bool m_isReady;
    private Color m_color;
    [SerializeField] private MapDisplayGrid m_grid;

    [SerializeField] private Transform m_trajectoriesContainer;

    public static void ClearCache()
    {
        CacheContainers.Clear();
    }

    public bool IsReady
    {
        get { return m_isReady; }
    }

    public List<TrajectoryPoint> TrajectoryPoints { get; private set; }

    public Color Color
    {
        get { return m_color; }
    }

    public Transform TrajectoryContainer
    {
        get { return m_trajectoriesContainer; }
    }

    private void Update()
    {
        if (!m_isReady)
        {
            return;
        }

        _Update();
    }

    /// <summary>
    /// Passes true so the track is redrawn on re-enable even while the map is still.
    /// </summary>
    private void OnEnable()
    {
        if (!m_isReady)
        {
            return;
        }

        _Update(true);
    }

    /// <summary>
    /// Destroys all lines and beacon objects and drops the point list; disabling the component and
    /// clearing m_isReady stops all drawing until the next successful Reset.
    /// </summary>
    public void Clear()
    {
        m_isReady = false;
        enabled = false;
        for (int ii = 0; ii < 3; ii++)
        {
            if (m_lines[ii] != null)
            {
                m_lines[ii].active = false;
                VectorLine.Destroy(ref m_lines[ii]);
                m_lines[ii] = null;
            }
        }

        // A fresh array, so the next Reset creates all three lines again.
        m_lines = new VectorLine[3];
        TrajectoryPoints = null;
        if (m_dotLine != null)
        {
            m_dotLine.active = false;
            VectorLine.Destroy(ref m_dotLine);
            m_dotLine = null;
        }

        m_beaconCoords = null;
        for (int ii = m_beacons.Count, ctr = 0; ctr < ii; ctr++)
        {
            Destroy(m_beacons[ctr]);
        }

        m_beacons.Clear();
        m_currentWorldOffset = Vector3.zero;
    }

    /// <summary>
    /// Rebuilds the track from player.trajectoryPoints, clearing and returning early when the list
    /// is null, empty, or left with fewer than two points after cleanup.
    /// </summary>
    public void Reset(PlayerBase player, string id, Color color, string containerTag)
    {
        m_isReady = false;
        enabled = false;
        m_color = color;
        // Line and beacon colour is kept fully opaque, whatever alpha the caller passed.
        m_color.a = 1f;
        if (m_grid == null)
        {
            m_grid = GameObject.FindGameObjectWithTag("MapDisplay").GetComponent<MapDisplayGrid>();
        }
        if (player.trajectoryPoints == null)
        {
            Clear();
            return;
        }

        // The container is searched for only when none is held or its tag differs from the
        // requested one.
        if (m_trajectoriesContainer == null || m_trajectoriesContainer.tag != containerTag)
        {
            // A cached Transform that Unity has destroyed compares equal to null, so it is
            // searched for again.
            if (!CacheContainers.ContainsKey(containerTag) || CacheContainers[containerTag] == null)
            {
                GameObject go = GameObject.FindGameObjectWithTag(containerTag);
                if (go == null)
                {
                    // Fallback search: it looks only at the first object under the Boats-tagged
                    // parent that has children of its own, the last of its children with the
                    // matching tag wins, and the scan stops after that object whether or not a
                    // match was found.
                    GameObject boatParent = GameObject.FindGameObjectWithTag("Boats");
                    int boatCount =  boatParent != null ? boatParent.transform.childCount : 0, ctrx;
                    {
                        for (int ctr=0; ctr < boatCount; ctr++)
                        {
                            Transform t = boatParent.transform.GetChild(ctr);
                            Transform bgcArrowTransf = t;
                            int ibcount;
                            if ((ibcount = t.childCount) > 0)
                            {
                                for (ctrx = 0; ctrx < ibcount; ctrx++)
                                {
                                    Transform it = bgcArrowTransf.GetChild(ctrx);
                                    if (it.tag == containerTag)
                                    {
                                        go = it.gameObject;
                                    }
                                }
                                break;
                            }
                        }
                    }
                }
                // Only a found container is cached; after a failed search m_trajectoriesContainer
                // keeps its old value and the search repeats on the next Reset.
                if (go != null)
                {
                    m_trajectoriesContainer = go.transform;
                    CacheContainers[containerTag] = m_trajectoriesContainer;
                }
            }
            else
            {
                m_trajectoriesContainer = CacheContainers[containerTag];
            }
        }

        if (player.trajectoryPoints.Count > 0)
        {
            RefreshManager rm = Singleton<RefreshManager>.Instance;
            // Only the local, non-ghost player with a running refresh clock has its list repaired
            // and extended to the live boat position.
            if (player.PlayerType != PlayerType.Ghost && player.IsMe && rm != null && rm.CurrentTimestampS>0)
            {
                // Walks backwards and drops the earlier of any two points whose timestamps do not
                // increase; for example, timestamps 10, 20, 20 lose the point at index 1 and keep
                // the later duplicate.
                for (int ctr = player.trajectoryPoints.Count-1; ctr > 0; ctr--)
                {
                    if (player.trajectoryPoints[ctr].timeStamp <= player.trajectoryPoints[ctr - 1].timeStamp)
                    {
                        player.trajectoryPoints.RemoveAt(ctr - 1);
                    }
                }

                // Appends the current position when it lies more than 0.001 from the last point;
                // the clock is in seconds and is multiplied by 1000 to match the millisecond point
                // timestamps.
                if (Vector2.Distance(player.trajectoryPoints[player.trajectoryPoints.Count - 1].Coords, player.Coords) > 0.001f)
                {
                    player.trajectoryPoints.Add(new TrajectoryPoint(player.Coords.y, player.Coords.x, rm.CurrentTimestampS * 1000,false,0));
                }
            }
        }
        else
        {
            Clear();
            return;
        }

        // The list itself is stored, so the cleanup and beacon steps below modify the player's
        // data.
        TrajectoryPoints = player.trajectoryPoints;
        CleanUselessTrajectoryPoints();
        ComputeTrajectoryBeacon(player.IsMe);
        // Checked after cleanup, because a line needs at least two points.
        int count = TrajectoryPoints.Count, pointCount = count;
        if (pointCount < 2)
        {
            Clear();
            return;
        }

        // Ghosts get one textured line of discrete segments; other players get three continuous
        // lines, which are created once and kept across Resets.
        if (player.PlayerType == PlayerType.Ghost)
        {
            if(m_dotLine == null)
            {
                m_dotLine = new VectorLine(
                    "VectorLine", 
                    new List<Vector3>(0), 
                    Resources.Load<Texture>("Images/trajectory"), 
                    14.0f, 
                    LineType.Discrete, 
                    Joins.Weld
                );
            }

            m_dotLine.rectTransform.gameObject.layer=8;
            m_dotLine.textureScale = 1f;
            m_dotLine.color = m_color;
            m_isDotLine = true;
        }
        else
        {
            for (int ii = 0; ii < 3; ii++)
            {
                if (m_lines[ii] == null)
                {
                    m_lines[ii] = new VectorLine(
                        "Line_" + id + "_" + ii, 
                        new List<Vector3>(count), 
                        2.5f, 
                        LineType.Continuous, 
                        Joins.Fill
                    );
                    if (m_trajectoriesContainer != null && m_lines[ii].rectTransform!=null && m_lines[ii].rectTransform.parent != m_trajectoriesContainer)
                    {
                        m_lines[ii].rectTransform.SetParent(m_trajectoriesContainer, false);
                    }
                    m_lines[ii].rectTransform.gameObject.layer=8;
                }
            }
            m_isDotLine = false;
        }

        TrajectoryPoint tp;
        int beaconCounter = 0;
        GameObject beaconGO, track;
        int beaconGOCount = m_beacons.Count;
        List<Vector2> beaconsList = new List<Vector2>();

        TrajectoryBeacon beaconScript;
        Color beaconColor = m_color;
        // Walks the beacon points in order, reusing pooled objects and instantiating the prefab
        // only when the pool runs out; for example, with 5 pooled objects and 3 beacons, objects 3
        // and 4 are deactivated below.
        for (int ii = 0; ii < count; ii++)
        {
            tp = TrajectoryPoints[ii];

            if (!tp.IsBeacon)
            {
                continue;
            }

            beaconsList.Add(tp.Coords);
            if (beaconCounter >= beaconGOCount)
            {
                beaconGO = Instantiate(Resources.Load("Prefabs/Misc/TrajectoryBeacon")) as GameObject;
                // Initial placement only; _Update repositions every beacon with the current
                // offset.
                beaconGO.transform.position = m_grid.GetWorldPos3DFromCoord(tp.Coords.y, tp.Coords.x, 0.1f, true) + m_grid.WorldOffset;
                m_beacons.Add(beaconGO);
                beaconGOCount++;
            }
            else
            {
                beaconGO = m_beacons[beaconCounter];
                beaconGO.SetActive(true);
            }

            if (m_trajectoriesContainer != null && beaconGO.transform.parent != m_trajectoriesContainer)
            {
                beaconGO.transform.SetParent(m_trajectoriesContainer, false);
            }
            beaconGO.name = "TrajectoryBeacon_" + beaconCounter;
            beaconScript = beaconGO.GetComponent<TrajectoryBeacon>();
            beaconScript.Set(tp, beaconColor, m_grid);
            ++beaconCounter;
        }

        for (int ii = beaconCounter; ii < beaconGOCount; ii++)
        {
            beaconGO = m_beacons[ii];
            beaconGO.SetActive(false);
        }
        // Must stay in the same order as the active beacon objects, because _Update pairs the two
        // by index.
        m_beaconCoords = beaconsList.ToArray();
        m_isReady = true;
        enabled = true;
        // Draws immediately instead of waiting for the map to move.
        _Update(true);
    }

    /// <summary>
    /// Recomputes world positions from the stored points; without shouldReset it returns while the
    /// map is still, so a static view does no work per frame.
    /// </summary>
    private void _Update(bool shouldReset = false)
    {
        if (TrajectoryPoints == null)
        {
            return;
        }

        if (!shouldReset && m_grid.IsMapStill)
        {
            return;
        }

        // Offset added to every world position below, so the lines and beacons follow the map's
        // current scroll.
        m_currentWorldOffset = m_grid.WorldOffset;
        int count = TrajectoryPoints.Count, beaconCount = m_beaconCoords.Length;
        // Starting reference for the per-point adjustment below when there are no beacons;
        // otherwise the beacon loop leaves it holding the last beacon's coordinate.
        Vector2 beaconCoords = new Vector2(m_grid.BotLeftLon, m_grid.BotLeftLat);

        List<Vector3>[] drawCoords = new List<Vector3>[3];
        for (int ii = 0; ii < 3; ii++)
        {
            drawCoords[ii] = new List<Vector3>();
        }

        Transform tr;
        // Beacons are scaled by the grid's resolution ratio.
        Vector3 scale = Vector3.one * m_grid.ResolutionRatioMultiplier;
        for (int ii = 0; ii < beaconCount; ii++)
        {
            beaconCoords = m_beaconCoords[ii];
            tr = m_beacons[ii].transform;
            tr.position = m_grid.GetWorldPos3DFromCoord(beaconCoords.y, beaconCoords.x, 0.1f, true) + m_currentWorldOffset;
            tr.localScale = scale;
        }

        // For the dot line, the grid turns each pair of consecutive points into an array of world
        // positions, and all the arrays are joined into one discrete line.
        if (m_isDotLine)
        {
            for (int ii = 0; ii < count - 1; ii++)
            {
                var start = TrajectoryPoints[ii].Coords;
                var finish = TrajectoryPoints[ii+1].Coords;
                Vector3[] circularCoords = m_grid.GetWorldPos3DPairFromCoord(start.y, start.x, finish.y, finish.x);
                for (int coordCtr = -1, circularCoordsCount = circularCoords.Length; ++coordCtr < circularCoordsCount;)
                {
                    drawCoords[0].Add(circularCoords[coordCtr] + m_currentWorldOffset);
                }
            }

            m_dotLine.points3 = drawCoords[0];
            if (m_trajectoriesContainer != null && m_dotLine != null && m_dotLine.rectTransform!=null &&
                m_dotLine.rectTransform.parent != m_trajectoriesContainer)
            {
                m_dotLine.rectTransform.SetParent(m_trajectoriesContainer, false);
            }
            if (m_dotLine != null)
            {
                m_dotLine.Draw3D();
            }
        }
        else
        {
            Vector3 workPos, prevWorkPos, v;
            // moveWidth is 360 times the grid resolution; for example, a Resolution of 2 puts the
            // three copies 720 units apart on x.
            float gridResHalf = m_grid.Resolution, moveWidth = gridResHalf * 360;
            for (int ii = 0; ii < count; ii++)
            {
                // Each point is adjusted against the x of the previous result, so beaconCoords
                // carries the prior point's coordinate from one iteration to the next.
                beaconCoords = SailUtils.GetProperlyOffsetCoord(TrajectoryPoints[ii].Coords.y, TrajectoryPoints[ii].Coords.x, beaconCoords.x);
                // Every point is added three times, at x - moveWidth, x and x + moveWidth, one
                // entry per copy in drawCoords.
                if (ii < count - 1)
                {
                    v = m_grid.GetWorldPos3DFromCoord(beaconCoords.y, beaconCoords.x, 0, false) + m_currentWorldOffset;
                    v.x -= moveWidth;
                    for (int ctr = 0; ctr < 3; ctr++)
                    {
                        drawCoords[ctr].Add(v);
                        v.x += moveWidth;
                    }
                }
                else
                {
                    workPos = m_grid.GetWorldPos3DFromCoord(beaconCoords.y, beaconCoords.x, 0, false) + m_currentWorldOffset;
                    workPos.x -= moveWidth;
                    for (int ctr = 0; ctr < 3; ctr++)
                    {
                        prevWorkPos = drawCoords[ctr][drawCoords[ctr].Count - 1];
                        v = prevWorkPos + (workPos - prevWorkPos);
                        drawCoords[ctr].Add(v);
                        workPos.x += moveWidth;
                    }
                }
            }

            VectorLine m_line;
            bool isInvisibleOnScreen = false, hasVisibleTrajectory=false;
            int smallestDistanceTrajectoryIndex = -1;
            float smallestDistanceTrajectory=int.MaxValue, distanceTrajectory;
            Vector3 viewCenterPosition = m_grid.GetViewCenterWorldPosition() + m_currentWorldOffset;
            // A copy counts as off-screen only if every one of its points is off-screen; a single
            // visible point keeps it drawn.
            for (int ctr = 0; ctr < 3; ctr++)
            {
                isInvisibleOnScreen = true;
                for (int ii = 0; ii < count; ii++)
                {
                    v = drawCoords[ctr][ii];
                    if (!m_grid.CheckIfInvisibleOnScreenFromWorldPos(v))
                    {
                        isInvisibleOnScreen = false;
                        continue;
                    }
                }

                m_line = m_lines[ctr];
                if (m_line != null)
                {
                    if (!isInvisibleOnScreen)
                    {
                        m_line.active = true;
                        // Over the cap, only the last maxPointsToRender points are drawn.
                        if (drawCoords[ctr].Count > maxPointsToRender)
                        {
                            Debug.LogWarning("Line points over the limit for " +gameObject.name +": "+ drawCoords[ctr].Count);
                            m_line.points3 = drawCoords[ctr].GetRange(drawCoords[ctr].Count - maxPointsToRender, maxPointsToRender);
                        }
                        else
                        {
                            m_line.points3 = drawCoords[ctr];
                        }
                        hasVisibleTrajectory=true;
                        if(m_line.rectTransform != null)
                        {
                            // Colour is reapplied only on a reset or when the line's colour no
                            // longer matches m_color.
                            if (shouldReset || m_line.color != m_color) 
                            {
                                m_line.SetColor(m_color);
                            }
                        }
                        m_line.Draw3D();
                    }
                    else
                    {
                        m_line.active = false;
                        // While no earlier copy has been visible, off-screen copies are ranked by
                        // the summed distance of their first and last points to the view centre;
                        // for example, sums of 500, 300 and 900 pick copy 1.
                        if (!hasVisibleTrajectory)
                        {
                            //Check closest distance
                            distanceTrajectory = Vector3.Distance(drawCoords[ctr][0], viewCenterPosition) + Vector3.Distance(drawCoords[ctr][drawCoords[ctr].Count - 1], viewCenterPosition);
                            if (distanceTrajectory < smallestDistanceTrajectory)
                            {
                                smallestDistanceTrajectory = distanceTrajectory;
                                smallestDistanceTrajectoryIndex = ctr;
                            }
                        }
                    }
                    if (m_trajectoriesContainer != null && m_line.rectTransform != null &&
                        m_line.rectTransform.parent != m_trajectoriesContainer)
                    {
                        m_line.rectTransform.SetParent(m_trajectoriesContainer, false);
                    }
                }
            }

            // One visible copy is enough; otherwise the closest off-screen copy is drawn, so a
            // copy is still shown when none is on screen.
            if (hasVisibleTrajectory)
            {
                return;
            }

            m_line = m_lines[smallestDistanceTrajectoryIndex];
            if (m_line != null)
            {
                m_line.active = true;
                // This fallback sets the full point list, without the maxPointsToRender cap.
                m_line.points3 = drawCoords[smallestDistanceTrajectoryIndex];
                hasVisibleTrajectory=true;
                if (m_line.rectTransform != null)
                {
                    if (shouldReset || m_line.color != m_color) 
                    {
                        m_line.SetColor(m_color);
                    }
                    if (m_trajectoriesContainer != null && m_line.rectTransform.parent != m_trajectoriesContainer)
                    {
                        m_line.rectTransform.SetParent(m_trajectoriesContainer, false);
                    }
                }
                m_line.Draw3D();
            }
        }
    }

    /// <summary>
    /// Removes points lying within 0.001 of their predecessor; when the later point of such a pair
    /// is a beacon, the earlier one is removed instead. The last point is never compared, so the
    /// live position appended by Reset stays. For example, A, A', B with A' next to A becomes A, B.
    /// </summary>
    private void CleanUselessTrajectoryPoints()
    {
        if (TrajectoryPoints == null || TrajectoryPoints.Count <= 0)
        {
            return;
        }

        for (int ctr = -1; ++ctr < TrajectoryPoints.Count-1;)
        {
            if (ctr > 0)
            {
                if(Vector2.Distance(TrajectoryPoints[ctr - 1].Coords, TrajectoryPoints[ctr].Coords) < 0.001f)
                {
                    TrajectoryPoints.RemoveAt(TrajectoryPoints[ctr].IsBeacon ? ctr - 1 : ctr);
                    // Steps back so the same index is checked again against its new neighbour.
                    ctr--;
                }
            }
        }
    }

    /// <summary>
    /// Inserts an interpolated beacon point at each whole-day mark after the first point; it does
    /// nothing if the list already holds a beacon or the current state is not StateInGame.
    /// </summary>
    private void ComputeTrajectoryBeacon(bool isMe)
    {
        if(TrajectoryPoints == null || TrajectoryPoints.Count <= 1)
        {
            return;
        }

        for (int ii = -1; ++ii < TrajectoryPoints.Count;)
        {
            if(TrajectoryPoints[ii].IsBeacon)
            {
                return; //Beacons already existing
            }
        }

        StateInGame state = Game.Instance.FSM.CurrState as StateInGame;
        if (state == null)
        {
            return;
        }
        // Day marks count from the leg start, or from the first point for record races.
        long currTimestampMS = state.EnterRaceData.LegInfos.start.date;
        if(state.RaceInfos.raceType == RaceType.record)
        {
            currTimestampMS = TrajectoryPoints[0].timeStamp;
        }
        // Advances by whole days, at least once, until the mark is strictly after the first point;
        // for example, a start of T and a first point at T+30h stop at T+48h with dayCtr at 2.
        int dayCtr=0;
        while(currTimestampMS <= TrajectoryPoints[0].timeStamp || dayCtr==0)
        {
            currTimestampMS +=  TimeUtils.DaysToSeconds(1)*1000;
            ++dayCtr;
        }

        for (int ii = -1; ++ii < TrajectoryPoints.Count;)
        {
            // Each point past the current mark gets a beacon inserted before it, and then the mark
            // moves one day on. After Insert, the loop's increment lands on the same original
            // point again, so a segment spanning several days gets one beacon per day.
            if(TrajectoryPoints[ii].timeStamp > currTimestampMS){
                if (!TrajectoryPoints[ii].IsBeacon && ii>0)
                {
                    // Fraction of the way from the previous point to this one; for example, a
                    // previous point at 0h, this point at 10h and a mark at 4h give 1 - 6/10 =
                    // 0.4.
                    float timeRatio = 1f-(float)(TrajectoryPoints[ii].timeStamp-currTimestampMS)/(TrajectoryPoints[ii].timeStamp-TrajectoryPoints[ii-1].timeStamp);
                    Vector2 interTrajCoords = SailUtils.LerpCoords(TrajectoryPoints[ii-1].Coords, TrajectoryPoints[ii].Coords, timeRatio, true);

                    // Other players in record races get day number -1, which TrajectoryBeacon
                    // leaves without a day label because it shows one only for 1 and above.
                    TrajectoryPoint interTraj = new TrajectoryPoint(
                    interTrajCoords.y, 
                    interTrajCoords.x, 
                    currTimestampMS, 
                    true,
                    state.RaceInfos.raceType==RaceType.record && !isMe ? -1 : dayCtr
                );
                
                TrajectoryPoints.Insert(ii, interTraj);
                }
                ++dayCtr;
                currTimestampMS += TimeUtils.DaysToSeconds(1)*1000;
            }
        }
    }
}
