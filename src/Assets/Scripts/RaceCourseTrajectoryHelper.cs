/*
 * Draws a race course on the map as a chain of segments, each built from two endpoints and one
 * control point. The constructor splits the coordinate list into segments that share endpoints and
 * creates three Vectrosity lines per segment, one per horizontal copy. Update is called with the
 * current MapDisplayGrid: it converts each segment to world space, draws its on-screen copies (or,
 * if none is on screen, the copy nearest the view centre), and on its first run measures the
 * course and spawns arrows. GetCurveIndex turns a 0–1 fraction of the whole course into a segment
 * and a fraction within it, using the Ratios filled by that first Update. Because this is a
 * struct, copies share its arrays but not later reassignments of its fields.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Vectrosity;

public struct RaceCourseTrajectoryHelper
{

    /// <summary>
    /// One entry per segment; segment i uses coordinates 2i, 2i+1 and 2i+2, so each segment starts
    /// where the previous one stops.
    /// </summary>
    public RaceCourseTrajectoryCurveHelper[] CurvesData;

    /// <summary>
    /// Indexed [copy, segment]; in Update, copies 0, 1 and 2 are drawn shifted along x by -1, 0 and
    /// +1 times 360 * grid.Resolution.
    /// </summary>
    public VectorLine[,]    Curves;
    public Vector3[,]       CurvesOriginalPositions;

    /// <summary>
    /// Null until the first Update; then Ratios[i] is the length up to and including segment i
    /// divided by the total, so it ends at 1 (e.g. lengths 400 and 600 give 0.4 and 1.0).
    /// </summary>
    public float[]          Ratios; //the cumulative distance to the totalDist

    Transform   m_trajectoriesContainer;
    /// <summary>
    /// Starts at -1 so that, unless the grid reports -1, the first Update treats the resolution as
    /// changed and recolours and reparents every line it draws.
    /// </summary>
    float       m_currentResolutionMultiplier;
    Color       m_color;

    /// <summary>
    /// Indexed [copy, arrow]; created once by the first Update that measures a nonzero course
    /// length, and null before that and after Destroy.
    /// </summary>
    RaceTrajectoryArrow[,]  m_arrows;

    public RaceCourseTrajectoryHelper(MapDisplayGrid grid, List<Vector2> coords, Transform trajectoriesContainer, Color color, Texture lineTexture = null, float thickness = 3f)
    {

        m_trajectoriesContainer = trajectoriesContainer;
        m_color = color;

        // Trailing points are dropped until the count is odd, so the last segment ends exactly on
        // the last used coordinate: 6 coordinates become 5 and give 2 segments, and an empty list
        // ends at -1 with 0 segments.
        int totalSize = coords.Count;
        while ((totalSize / 2) == (totalSize / 2f))
        {
            totalSize --;
        }

        //Compile the curves data
        int numCurves = (int)(totalSize / 2f);
        CurvesData = new RaceCourseTrajectoryCurveHelper[numCurves];
        CurvesOriginalPositions = new Vector3[3, numCurves];

        //Setup the curves
        Curves = new VectorLine[3, numCurves];
        m_currentResolutionMultiplier = -1f;

        int i,j,k,l;
        // Initial point capacity for every line: at least 50 scaled by the resolution multiplier,
        // and at least three per coordinate used.
        int numPointsMax = Mathf.Max((int)(50f * grid.ResolutionRatioMultiplier), totalSize*3);

        for (i=0; i<numCurves; i++)
        {

            // Example: segment 1 runs from coordinate 2 to coordinate 4, with coordinate 3 as its
            // control point.
            j = i * 2;
            l = j+2;
            k = j+1;

            if (l >= totalSize)
            {
                break;
            }

            CurvesData[i] = new RaceCourseTrajectoryCurveHelper(coords[j], coords[l], coords[k]);

            // One line per horizontal copy; SetParent with false does not keep the line's world
            // position under the container.
            for (int loop=0; loop<3; loop++)
            {

                Curves[loop, i]  = lineTexture != null ? new VectorLine("RaceLine_" + loop + "_"+ i, new List<Vector3>( numPointsMax ), lineTexture, thickness, LineType.Discrete, Joins.Weld)
                                    : new VectorLine("RaceLine_" + loop + "_"+ i, new List<Vector3>( numPointsMax ), thickness, LineType.Discrete, Joins.Weld);

                Curves[loop, i].rectTransform.SetParent(m_trajectoriesContainer, false);
                Curves[loop, i].name    = "RaceLine_" + loop + "_" + i;
                Curves[loop, i].rectTransform.gameObject.layer = 8;
                CurvesOriginalPositions[loop, i] = Curves[loop, i].rectTransform.position;

            }

        }
        // Left null so that Update measures the course on its first run, and so that GetCurveIndex
        // returns -1 until then.
        Ratios = null;

        m_arrows = null;

    }

    public int NumCurves
    {
        get
        {
            // Zero for a default struct whose arrays were never created.
            return CurvesData != null ? CurvesData.Length : 0;
        }
    }

    /// <summary>
    /// Destroys each arrow's GameObject and then each line, skipping empty slots; only m_arrows is
    /// reset here, so CurvesData and Ratios keep their values and NumCurves still reports the old
    /// count.
    /// </summary>
    public void Destroy()
    {

        int numArrows = (m_arrows != null ? m_arrows.GetLength(1) : 0);
        RaceTrajectoryArrow arrow;
        for (int i=0; i<numArrows; i++)
        {
            for (int l=0; l<3; l++)
            {
                if ((arrow = m_arrows[l, i]) != null)
                {
                    MonoBehaviour.Destroy(arrow.gameObject);
                }
            }
        }

        m_arrows = null;

        int numCurveLines = (Curves != null ? Curves.GetLength(1) : 0);
        for (int i=0; i<numCurveLines; i++)
        {
            for (int l=0; l<3; l++)
            {
                if (Curves[l, i] != null)
                {
                    VectorLine.Destroy(ref Curves[l, i]);
                }
            }
        }
    }

    /// <summary>
    /// Finds the segment that contains a position along the whole course and how far into that
    /// segment it lies; returns -1 with curvePartRatio 0 when Ratios has not been filled yet or is
    /// empty.
    /// </summary>
    public int GetCurveIndex(float allCurvesDistanceRatio, out float curvePartRatio)
    {

        if (Ratios == null)
        {
            curvePartRatio = 0f;
            return -1;
        }

        // Shifts the input by whole units into 0..1, e.g. 1.25 becomes 0.25 and -0.25 becomes
        // 0.75; exactly 1 is kept.
        while (allCurvesDistanceRatio > 1f)
        {
            allCurvesDistanceRatio--;
        }
        while (allCurvesDistanceRatio < 0f)
        {
            allCurvesDistanceRatio++;
        }

        int size = Ratios.Length;
        if (size == 0)
        {
            curvePartRatio = 0f;
            return -1;
        }

        //Check that is under one of our cumulative distance
        float ratio = 0f;
        float prevRatio = 0f;
        // Picks the first cumulative ratio at or above the input; e.g. with Ratios 0.4 and 1.0 and
        // input 0.7, segment 1 is chosen and (0.7-0.4)/(1.0-0.4) gives 0.5 into it.
        for (int i = 0; i < size; i ++)
        {
            ratio = Ratios[i];

            if (ratio >= allCurvesDistanceRatio)
            {
                prevRatio = (i > 0 ? Ratios[i-1] : 0f); //the previous cumulative distance
                curvePartRatio = (allCurvesDistanceRatio-prevRatio)/(ratio - prevRatio);
                
                return i;
            }
        }

        // Reached when the input is above every stored ratio; that position counts as the end of
        // the last segment.
        curvePartRatio = 1f;
        return size-1;
    }

    /// <summary>
    /// Redraws every segment for the grid's current view. On the first call it also measures the
    /// course, fills Ratios and creates the arrows, so it must run once before GetCurveIndex can
    /// return a segment.
    /// </summary>
    public void Update(MapDisplayGrid grid, float targetDistanceBetweenArrows = 1800f, int numArrowsMin = 3, int numArrowsMax = 20)
    {

        bool hasResolutionChanged = m_currentResolutionMultiplier != grid.ResolutionRatioMultiplier;

        int size = CurvesData.Length;

        Vector3 anchorStart;
        Vector3 anchorStop;
        Vector3 control;
        Vector3 curveAnchorStart;
        Vector3 curveAnchorStop;

        RaceCourseTrajectoryCurveHelper curveHelper;
        VectorLine currCurve;

        // Distance along x between neighbouring copies.
        float halfWidth = 360f * grid.Resolution;
        Vector2 viewCenterCoord = grid.GetViewCenterCoord();
        Vector3 viewCenterWorldPos = grid.GetViewCenterWorldPosition() + grid.WorldOffset;

        CurveDrawingHelper closestCurveHelper = new CurveDrawingHelper();
        bool isVisible = false;
        bool closestIsDefined = false;
        
        int i,j;

        float[] distances = new float[size];
        float totalDist = 0f;
        bool isFirstTimeSetup = Ratios == null;
        int numArrows = 1;

        if (isFirstTimeSetup)
        {
            Ratios = new float[size];
        }

        int loop;
        for (i=0; i<size; i++)
        {

            curveHelper = CurvesData[i];

            // Each conversion uses the previous result's x as its reference, so the start is
            // offset from the view centre, the control from the start, and the stop from the
            // control.
            viewCenterCoord = SailUtils.GetProperlyOffsetCoord(curveHelper.AnchorStart.y, curveHelper.AnchorStart.x, viewCenterCoord.x);  
        
            anchorStart = grid.GetWorldPos3DFromCoord(viewCenterCoord.y, viewCenterCoord.x, 0f, false) + grid.WorldOffset;
            viewCenterCoord = SailUtils.GetProperlyOffsetCoord(curveHelper.Control.y, curveHelper.Control.x, viewCenterCoord.x);
            control = grid.GetWorldPos3DFromCoord(viewCenterCoord.y, viewCenterCoord.x, 0f, false) + grid.WorldOffset;
            viewCenterCoord = SailUtils.GetProperlyOffsetCoord(curveHelper.AnchorStop.y, curveHelper.AnchorStop.x, viewCenterCoord.x);
            anchorStop = grid.GetWorldPos3DFromCoord(viewCenterCoord.y, viewCenterCoord.x, 0f, false) + grid.WorldOffset;

            anchorStart.x -= halfWidth;
            control.x -= halfWidth;
            anchorStop.x -= halfWidth;

            isVisible = false;

            // int.MaxValue is the starting value for this segment's nearest-copy search.
            closestCurveHelper.Dist = int.MaxValue;
            closestIsDefined = false;

            // The handles sit 75% of the way from start to control and 25% of the way from control
            // to stop; e.g. start (0,0,0), control (100,0,0) and stop (100,100,0) give handles
            // (75,0,0) and (100,25,0).
            curveAnchorStart = anchorStart + (control - anchorStart) * 0.75f; //0.75
            curveAnchorStop = control + (anchorStop - control) * 0.25f; //0.25

            // After each copy the increments move all five points one offset to the right, so
            // loops 0, 1 and 2 draw at offsets -1, 0 and +1.
            for (loop=0; loop<3; loop++, anchorStart.x+=halfWidth, control.x+=halfWidth, curveAnchorStart.x+=halfWidth, curveAnchorStop.x+=halfWidth, anchorStop.x+=halfWidth)
            {

                currCurve = Curves[loop,i];

                // A copy whose control lies within 0.1 world units of either endpoint is never
                // drawn or chosen as nearest; it is only deactivated.
                bool isVisibleClosestCurveTest = Vector3.Distance(anchorStart, control) > 0.1f
                                && Vector3.Distance(control, anchorStop) > 0.1f;


                currCurve.MakeCurve(anchorStart, curveAnchorStart, anchorStop, curveAnchorStop);

                // SetDistances runs on every copy after its points change; on first setup only
                // copy 0's length is summed, because the copies differ only by a translation.
                currCurve.SetDistances();

                if (isFirstTimeSetup && loop == 0)
                {
                    totalDist += currCurve.GetLength();
                    distances[i] = totalDist;
                }

                if (isVisibleClosestCurveTest)
                {
                   // A copy counts as on screen if the grid does not report at least one of its
                   // three points as invisible; such a copy is drawn, and the continue skips
                   // deactivating it.
                   if (!grid.CheckIfInvisibleOnScreenFromWorldPos(anchorStart) || !grid.CheckIfInvisibleOnScreenFromWorldPos(control) || !grid.CheckIfInvisibleOnScreenFromWorldPos(anchorStop))
                   {

                        isVisible = true;

                        currCurve.active = true;
                        currCurve.Draw3D();

                        // Colour and parent are reapplied only after a resolution change or when
                        // the colour differs, not on every call.
                        if (hasResolutionChanged || currCurve.color != m_color)
                        {
                            currCurve.color = m_color;
                            currCurve.rectTransform.SetParent(m_trajectoriesContainer, false);
                        }
                        

                        continue;
                    }
                }

                
                //Off-screen curve
                currCurve.active = false; 

                // Until a copy of this segment is found on screen, the off-screen copy whose start
                // is nearest the view centre is remembered.
                if (isVisibleClosestCurveTest && !isVisible)
                {

                    float dist = Vector3.Distance(anchorStart, viewCenterWorldPos);
                    if (dist < closestCurveHelper.Dist)
                    {
                        closestCurveHelper.Dist = dist;
                        closestCurveHelper.AnchorStart = anchorStart;
                        closestCurveHelper.AnchorStop = anchorStop;
                        closestCurveHelper.Control = control;
                        closestCurveHelper.Curve = currCurve;
                        closestIsDefined = true;
                    }

                }
                

            }

            // Although this is updated per segment, hasResolutionChanged was read before the loop,
            // so every segment in this call sees the same flag.
            m_currentResolutionMultiplier = grid.ResolutionRatioMultiplier;

            // The fallback runs only when no copy is visible and at least one copy passed the 0.1
            // test; that nearest copy is then drawn, so one copy of an off-screen segment stays
            // active.
            if (!closestIsDefined || isVisible)
            {
                continue;
            }

            // The handles are recomputed because the loop variables have already been shifted past
            // this copy's offset.
            anchorStart = closestCurveHelper.AnchorStart;
            anchorStop = closestCurveHelper.AnchorStop;
            control = closestCurveHelper.Control;
            curveAnchorStart = anchorStart + (control - anchorStart) * 0.75f; //0.75
            curveAnchorStop = control + (anchorStop - control) * 0.25f; //0.25

            closestCurveHelper.Curve.active = true;
            closestCurveHelper.Curve.MakeCurve(anchorStart, curveAnchorStart, anchorStop, curveAnchorStop);
            closestCurveHelper.Curve.Draw3D();
            if (hasResolutionChanged || (closestCurveHelper.Curve.color != m_color))
            {
                closestCurveHelper.Curve.color = m_color;
                closestCurveHelper.Curve.rectTransform.SetParent(m_trajectoriesContainer, false);
            }

        }

        // If the first total is zero, Ratios stays all zeros, and later calls no longer count as
        // first setup, so no arrows are ever created.
        if (isFirstTimeSetup && totalDist > 0f)
        {
            
            if (targetDistanceBetweenArrows <= 0f)
            {
                numArrows = numArrowsMax;
            }
            else
            {
                // Example: at the default 1800, zoom 1 and multiplier 1, the spacing stays 1800
                // and a 9000-long course gets 5 arrows; at zoom 0 the factor is 0.1, giving 50
                // arrows, which is clamped to 20.
                targetDistanceBetweenArrows *= ((grid.Zoom * 0.9f + 0.1f) * grid.ResolutionRatioMultiplier); //the more we're zoomed out, the more we want to see the arrows, the resolution should not impact either (distance will be shorter but ResRatioMult>1==>more precise)
                numArrows = Mathf.Max( Mathf.Min((int)(totalDist/targetDistanceBetweenArrows), numArrowsMax), numArrowsMin);
            }

            m_arrows = new RaceTrajectoryArrow[3, numArrows];

            // Ratios is filled before any arrow is set up with this struct.
            for (i=0; i<size; i++)
            {
                Ratios[i] = distances[i]/totalDist;
            }

            // Arrow i gets i/numArrows as its last Setup argument (with 5 arrows: 0, 0.2, 0.4,
            // 0.6, 0.8), and each value is used once per copy index j.
            float step = 1f / numArrows;
            float alp = 0f;

            for (i=0; i<numArrows; i++)
            {

                for (j=0; j<3; j++)
                {

                    m_arrows[j, i] = (UnityEngine.Object.Instantiate( Resources.Load("Prefabs/Race/RaceTrajectoryArrow") ) as GameObject).GetComponent<RaceTrajectoryArrow>();

                    m_arrows[j, i].Setup(this, j, grid, alp);
                    m_arrows[j, i].transform.SetParent(m_trajectoriesContainer, false);
                    m_arrows[j, i].transform.SetAsLastSibling();

                }

                alp += step;
            }

        }

    }

}
