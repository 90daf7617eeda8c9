/*
 * Finds a heading to suggest to the local player. It fans candidate headings around the bearing to
 * the nearest point of the next gate, simulates each one through forecast wind, and keeps the best
 * outcome. Launch reads the player's state and starts a coroutine that tests one heading per
 * frame. _ComputePrediction projects a track, _CheckSuggestion ranks it against the best so far,
 * and _ComputeETAHours times arrival at a gate crossing. _OnDone hands the result to the stored
 * callback once; when wind data is missing, the wind-loaded callback relaunches the search up to
 * m_maxAttempts times.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NavigationHelper : Singleton<NavigationHelper>
{

    /// <summary>
    /// When true, a player without auto sails is searched as if they had them, provided
    /// CardsManager reports the AS action as affordable.
    /// </summary>
    [SerializeField]
    private bool m_allowAutoSailsPurchase;

    private const float minDistToTargetPointMilles = 5.0f;

    /// <summary>
    /// Number of relaunches _TryRetry allows after a run ended for lack of wind. Every final
    /// outcome in _OnDone resets the counter.
    /// </summary>
    [SerializeField]
    private int m_maxAttempts = 3;
    /// <summary>
    /// Half-width of the heading fan around the reference bearing. With 70 and a step of 1,
    /// headings from ref-70 to ref+70 are tested, 141 in all, at one frame each.
    /// </summary>
    [SerializeField]
    private float m_checkAngleRangeDegrees = 70;
    [SerializeField]
    private float m_checkAngleRangeStep = 1;
    /// <summary>
    /// Together with m_predictionNumIterations this sets the simulation step: 6 h / 36 = 1/6 h (10
    /// minutes) per step.
    /// </summary>
    [SerializeField]
    private float m_predictionRangeHours = 6;
    [SerializeField]
    private int m_predictionNumIterations = 36;

    [SerializeField]
    private float m_gatesMarginsMiles = 0.05f;

    /// <summary>
    /// Land mask queried after every projected step in _ComputePrediction.
    /// </summary>
    [SerializeField]
    private MapDisplayGrid m_grid = null;

    /// <summary>
    /// Relaunches done in the current run.
    /// </summary>
    private int m_currentAttempt;

    public bool isRunning { get; private set; }
    /// <summary>
    /// True only after a successful run has stored a Suggestion and stopped. A failed run clears
    /// Suggestion, so IsDone goes false.
    /// </summary>
    public bool IsDone { get { return !isRunning && Suggestion != null; } }
    public NavigationHelperSuggestion? Suggestion { get; private set; }

    /// <summary>
    /// Called once when a run finishes, then cleared. A relaunch keeps it, because _TryRetry calls
    /// Launch without a callback.
    /// </summary>
    private Action<NavigationHelperSuggestion?> m_callback;

    public void Launch(System.Action<NavigationHelperSuggestion?> callback = null)
    {

        // The callback is stored before the running check, so a second Launch during a run swaps
        // in the newer callback, and the running search reports to it.
        if (callback != null)
        {
            m_callback = callback;
        }

        if (isRunning)
        {
            Debug.LogWarningFormat("Navigation helper is already running".ColorTo("ffce00ff"));
            return;
        }

        Game game = Game.Instance;
        PlayersManager playerManager = (game != null) ? game.PlayersManager : null;
        PlayerMe player = (playerManager != null) ? playerManager.Me : null;
        // Without a local player the run ends at once with a null result and no retry.
        if (player == null)
        {
            Debug.LogWarningFormat("Could not find current player".ColorTo("ffce00ff"));
            _OnDone(false, false);
            return;
        }

        // Keeps a single calculation coroutine on this component; a relaunch replaces any earlier
        // one.
        StopAllCoroutines();
        isRunning = true;

        int currSailId = (int)player.SailIdNoAuto;
        bool activatedAutoSails = player.IsAutoSailActivated;
        if (!activatedAutoSails && m_allowAutoSailsPurchase)
        {
            CardsManager cardManager = CardsManager.Instance;
            if (cardManager != null && cardManager.CanAffordAction(BoatCardType.AS))
            {
                activatedAutoSails = true;
            }
        }

        // Passes NextCheckpointGroup - 1, and _GetClosestGatePoint adds 1 back. If
        // NextCheckpointGroup is 3, the gates of group 3 are targeted.
        StartCoroutine(_CalculateAllTargetPoints(  player.Coords, 
                                                    currSailId, 
                                                    player.NextCheckpointGroup - 1, 
                                                    activatedAutoSails,
                                                    m_checkAngleRangeDegrees,
                                                    m_checkAngleRangeStep,
                                                    m_gatesMarginsMiles
                                                ));
    }

    /// <summary>
    /// Gathers every checkpoint of group currentCheckpointGroup + 1 and takes each one's closest
    /// great-circle point to coordOrig. It returns the first entry after sorting with
    /// NavigationHelperDataSorter. With no gates in that group, it builds a synthetic arrival gate
    /// instead.
    /// </summary>
    private NavigationHelperData _GetClosestGatePoint(Vector2 coordOrig, int currentCheckpointGroup, float gatesMarginsMiles = 0.05f)
    {
        StateInGame stateIG = Game.Instance.FSM.CurrState as StateInGame;
        LegInfos legInfos = (stateIG != null && stateIG.EnterRaceData != null) ? stateIG.EnterRaceData.LegInfos : null;
        if (legInfos == null)
        {
            // A distance of -1 marks missing leg data; _CalculateAllTargetPoints treats a negative
            // distance as failure.
            return new NavigationHelperData() { Coord = coordOrig, DistanceOrthoMiles = -1f };
        }

        List<CheckpointInfos> checkpoints = legInfos.checkpoints;
        int checkpointNum = (checkpoints != null) ? checkpoints.Count : 0;

        int checkpointGroup = currentCheckpointGroup + 1;

        NavigationHelperData data;
        CheckpointInfos checkpointInfos;
        Vector2 from;
        Vector2 to;
        CoordSegment gate;

        List<NavigationHelperData> listData = new List<NavigationHelperData>();
        int i = 0;
        for (; i < checkpointNum; i++)
        {
            checkpointInfos = checkpoints[i];
            if (checkpointInfos.group != checkpointGroup)
            {
                continue;
            }

            from = checkpointInfos.start.ToVector2();
            to = checkpointInfos.end.ToVector2();
            gate = new CoordSegment(from, to);

            data = new NavigationHelperData();
            data.Gate = gate;
            // The segment helper fills DistanceOrthoMiles through the ref argument while returning
            // the closest point.
            data.Coord = SphericalTrigo.GetClosestPointOnGreatCircleSegment(coordOrig, gate, ref data.DistanceOrthoMiles);
            data.isArrival = false;
            
            listData.Add(data);
        }

        // When the target group holds exactly one gate and the leg end has no positive radius,
        // that gate is flagged as the arrival, so arrival candidates are ranked by ETA.
        if (i == checkpointNum && listData.Count == 1 && legInfos.end.radius <= 0f)
        {
            data = listData[0];
            data.isArrival = true;
            return data;
        }

        // No gate in the target group: the arrival is the circle around legInfos.end.Coords, and a
        // segment through its centre stands in for the gate.
        if (listData.Count == 0)
        {
            float rhumbToNorthPoleDegrees = 90f;
            float distFromMidPointMilesToGateEdge = legInfos.end.radius;
            bool specialCaseLessDistPoint = false;

            // Converts the end radius from miles into a coordinate-space length: it projects
            // radius miles at 90 degrees from the boat and keeps the change in x.
            float northPointX = SailUtils.GetNextCoordOrthoFromMiles(coordOrig, rhumbToNorthPoleDegrees, distFromMidPointMilesToGateEdge, specialCaseLessDistPoint).x;
            float distToCoordX = Vector2.Distance(coordOrig, new Vector2(northPointX, coordOrig.y));

            Vector2 midPointArrival = legInfos.end.Coords;

            // (-vy, vx) is perpendicular to the boat-to-centre direction. If the boat lies due
            // west, vec is (1,0), the offset is (0,d), and the gate runs from (cx,cy-d) to
            // (cx,cy+d), across the boat's approach.
            Vector2 vec = (midPointArrival - coordOrig).normalized;
            float offX = -vec.y * distToCoordX;
            float offY = vec.x * distToCoordX;

            from = new Vector2(midPointArrival.x - offX, midPointArrival.y - offY);
            to = new Vector2(midPointArrival.x + offX, midPointArrival.y + offY);

            data = new NavigationHelperData();
            gate = new CoordSegment(from, to);
            data.Gate = gate;
            // This synthetic gate uses the rhumb-line closest point, whereas real gates use the
            // great-circle one.
            data.Coord = SphericalTrigo.GetClosestPointOnRhumbSegment(coordOrig, gate, ref data.DistanceOrthoMiles);
            data.isArrival = true;

            return data;
        }

        NavigationHelperDataSorter comparer = new NavigationHelperDataSorter();
        listData.Sort(comparer);

        return listData[0];
    }

    /// <summary>
    /// Checks whether the given heading is within the optimal VMG according to windspeed VMG polar.
    /// </summary>
    /// <returns>Is current heading within the optimal VMG</returns>
    private bool _isHeadingVMGValid(Vector2 coord, float currTwa, int currSailId,
        Constants.PrevisionTime prevTime = Constants.PrevisionTime.Min, 
        float minUpTwa = 10.0f,
        float maxUpTwa = 70,
        float minDownTwa = 110.0f,
        float maxDownTwa = 170.0f)
    {
        WindData? windDataNullable = Game.Instance.WindsManager.GetWindData(coord.y, coord.x, Game.Instance.WindsManager.StartDeltaHours + (int)prevTime);
        if (windDataNullable == null)
        {
            return false;
        }

        WindData windData = (WindData)windDataNullable;

        float maxVMGUp = 0f;
        float baseVMGUp;
        float vmgUp;
        float optiUpTWA = float.NaN;

        for(float currTestAngle = minUpTwa; currTestAngle <= maxUpTwa; currTestAngle++)
        {
            baseVMGUp = Game.Instance.VPPDataManager.GetVPPSpeedKnots(currSailId, windData.SpeedKmh, currTestAngle, false, false, false);
            vmgUp = Mathf.Abs(Mathf.Cos(currTestAngle * Mathf.Deg2Rad) * baseVMGUp);
            if (vmgUp > maxVMGUp)
            {
                maxVMGUp = vmgUp;
                optiUpTWA = currTestAngle;
            }
        }

        if (float.IsNaN(optiUpTWA))
        {
            return false;
        }

        float maxVMGDown = 0f;
        float baseVMGDown;
        float vmgDown;
        float optiDownTWA = float.NaN;

        for (float currTestAngle = minDownTwa; currTestAngle <= maxDownTwa; currTestAngle++)
        {
            baseVMGDown = Game.Instance.VPPDataManager.GetVPPSpeedKnots(currSailId, windData.SpeedKmh, currTestAngle, false, false, false);
            vmgDown = Mathf.Abs(Mathf.Cos(currTestAngle * Mathf.Deg2Rad) * baseVMGDown);
            if (vmgDown > maxVMGDown)
            {
                maxVMGDown = vmgDown;
                optiDownTWA = currTestAngle;
            }
        }

        if (float.IsNaN(optiDownTWA))
        {
            return false;
        }

        return (currTwa >= optiUpTWA && currTwa <= optiDownTWA);
    }

    private IEnumerator _CalculateAllTargetPoints(Vector2 coordBoat, int currentSailId, int currentCheckpointGroup, bool hasOptionAutoSails, float angleRange = 70, float angleStepDegrees = 2, float gatesMarginsMiles = 0.05f)
    {
        // A zero range ends the run with a null result and no retry.
        if (angleRange == 0.0f)
        {
            Debug.LogErrorFormat(this, "Could not calculate target points as angleRange is 0f".ColorTo("ff4000ff"));
            _OnDone(false, false);
            yield break;
        }

        Game game = Game.Instance;
        FSM fsm = (game != null) ? game.FSM : null;
        StateInGame stateInGame = (fsm != null) ? fsm.CurrState as StateInGame : null;
        if (stateInGame == null)
        {
            Debug.LogErrorFormat(this, "Current state should be the in-game one".ColorTo("ff4000ff"));
            _OnDone(false, false);
            yield break;
        }

        NavigationHelperData startClosestPoint = _GetClosestGatePoint(coordBoat, currentCheckpointGroup, gatesMarginsMiles);

        // Fails without retry if there is no leg data (negative distance) or if the target equals
        // the boat position, since no bearing can be taken to it.
        if (startClosestPoint.DistanceOrthoMiles < 0f || (startClosestPoint.Coord.x == coordBoat.x && startClosestPoint.Coord.y == coordBoat.y))
        {
            Debug.LogErrorFormat(this, "Could not calculate target points (startClosestPoint.DistanceOrthoMiles : {0}, startClosestPoint.Coord : {1}, coordBoat : {2}, currentCheckpointId : {3}".ColorTo("ff4000ff"), startClosestPoint.DistanceOrthoMiles, startClosestPoint.Coord, coordBoat, currentCheckpointGroup);
            _OnDone(false, false);
            yield break;
        }
        
        // Bearing from the boat to the gate point is the centre of the fan. For a ref of 350 and a
        // range of 70, headings run from 280 to 420, each normalized by ClampAngle360 before use.
        float angleRefDegrees = SailUtils.GetAngleOrthoDegrees(coordBoat, startClosestPoint.Coord);
        float minAngleDegrees = angleRefDegrees - angleRange;
        float maxAngleDegrees = angleRefDegrees + angleRange;

        // Seed values act as worse than any real candidate: a huge distance and ETA, and
        // RightBeforeLand true. The first usable candidate therefore replaces the seed in
        // _CheckSuggestion.
        NavigationHelperSuggestion suggestion = new NavigationHelperSuggestion();
        suggestion.Target = new NavigationHelperData();
        suggestion.Target.DistanceOrthoMiles = 1e9f;
        suggestion.RightBeforeLand = true;
        suggestion.TargetCheckpointGroup = 0;
        suggestion.NumHoursToTarget = 1e9f;
        suggestion.DoIntersect = false;

        bool success = false;
        bool shouldRetry = false;

        // Scratch distance shared with _CheckSuggestion by ref; the gate-intersection test
        // overwrites it on every check.
        float distTmp = 1e9f;

        bool isArrival = startClosestPoint.isArrival;

        // The step is quartered for the ETA calculation: 1/6 h becomes about 0.042 h per step.
        float timeStepHours = m_predictionRangeHours / m_predictionNumIterations;

        // Each heading is simulated twice, once on a fixed heading and once with the regulator
        // holding the first TWA. With auto sails the sail is re-chosen at each step; otherwise the
        // best sail for this heading at the start is used throughout.
        for (float angleDegrees = minAngleDegrees; angleDegrees <= maxAngleDegrees; angleDegrees += angleStepDegrees)
        {
            float clampedAngle = MathsUtils.ClampAngle360(angleDegrees);

            NavigationHelperSuggestion? suggestionTmpNullable;
            if (hasOptionAutoSails)
            {
                suggestionTmpNullable = _ComputePrediction(currentSailId, coordBoat, clampedAngle, true, false, m_predictionRangeHours, m_predictionNumIterations);
                if (!_CheckSuggestion(suggestionTmpNullable, ref suggestion, ref success, ref shouldRetry, ref distTmp, isArrival,
                                        coordBoat, startClosestPoint, currentCheckpointGroup, currentSailId, clampedAngle, true, false, timeStepHours, m_predictionRangeHours))
                {
                    // A false return means the prediction had no wind. The scan stops, success is
                    // set false (dropping any earlier best), and shouldRetry is set so the
                    // wind-loaded callback can relaunch.
                    break;
                }

                suggestionTmpNullable = _ComputePrediction(currentSailId, coordBoat, clampedAngle, true, true, m_predictionRangeHours, m_predictionNumIterations);
                if (!_CheckSuggestion(suggestionTmpNullable, ref suggestion, ref success, ref shouldRetry, ref distTmp, isArrival,
                                        coordBoat, startClosestPoint, currentCheckpointGroup, currentSailId, clampedAngle, true, true, timeStepHours, m_predictionRangeHours))
                {
                    break;
                }
            }
            else
            {
                // Best sail at hour offset 0 for the boat's position and this heading.
                int bestSailId = (int)Singleton<SailControlManager>.Instance.GetBestSail(true, 0, coordBoat.y, coordBoat.x, clampedAngle);

                suggestionTmpNullable = _ComputePrediction(bestSailId, coordBoat, clampedAngle, false, false, m_predictionRangeHours, m_predictionNumIterations);
                if (!_CheckSuggestion(suggestionTmpNullable, ref suggestion, ref success, ref shouldRetry, ref distTmp, isArrival,
                                        coordBoat, startClosestPoint, currentCheckpointGroup, bestSailId, clampedAngle, false, false, timeStepHours, m_predictionRangeHours))
                {
                    break;
                }

                suggestionTmpNullable = _ComputePrediction(bestSailId, coordBoat, clampedAngle, false, true, m_predictionRangeHours, m_predictionNumIterations);
                if (!_CheckSuggestion(suggestionTmpNullable, ref suggestion, ref success, ref shouldRetry, ref distTmp, isArrival,
                                        coordBoat, startClosestPoint, currentCheckpointGroup, bestSailId, clampedAngle, false, true, timeStepHours, m_predictionRangeHours))
                {
                    break;
                }
            }

            // One heading per frame spreads the cost of four projections over many frames.
            yield return null;
        }

        // Only a successful scan publishes a Suggestion, with heading and TWA normalized.
        if (success)
        {
            suggestion.Heading = MathsUtils.ClampAngle360(suggestion.Heading);
            suggestion.TWA = MathsUtils.ClampAngle180(suggestion.TWA);
            Suggestion = suggestion;
        }

        _OnDone(success, shouldRetry);
    }

    /// <summary>
    /// Returns false only for a null prediction, which signals missing wind and requests a retry.
    /// Otherwise it returns true and may replace the best suggestion. Tracks that cross the gate
    /// are ranked first. Once a crossing track is kept, tracks that stop short can no longer
    /// replace it.
    /// </summary>
    private bool _CheckSuggestion(NavigationHelperSuggestion? suggestionTmpNullable, ref NavigationHelperSuggestion suggestion, ref bool success, ref bool shouldRetry, ref float distTmp, bool isArrival,
                                Vector2 coordBoat, NavigationHelperData startClosestPoint, int currentCheckpointGroup, int sailId, float heading, bool withAutoSails, bool withRegulator, float timeStepHours, float maxHours = 6f)
    {
        if (!suggestionTmpNullable.HasValue)
        {
            success = false;
            shouldRetry = true;
            return false;
        }

        if (!suggestionTmpNullable.Value.IsVMGInvalid)
        {
            Vector2? intersectPoint;
            // Tests the straight segment from the boat to the track end against the gate. On a
            // hit, distTmp and the crossing point are set.
            if (SphericalTrigo.DoIntersect(coordBoat, suggestionTmpNullable.Value.Target.Coord, startClosestPoint.Gate.From, startClosestPoint.Gate.To, out distTmp, out intersectPoint))
            {
                if (isArrival)
                {
                    // At the arrival, candidates compete on time to the crossing point, computed
                    // with a finer step. A NaN result (no wind) skips the candidate without
                    // retrying.
                    float hoursToTarget = _ComputeETAHours(sailId, coordBoat, intersectPoint.Value, heading, withAutoSails, withRegulator, timeStepHours * 0.25f, maxHours);
                    if (!float.IsNaN(hoursToTarget))
                    {
                        // The first crossing always wins. After that, fewer hours win, and equal
                        // hours are settled by the smaller crossing distance.
                        if (!suggestion.DoIntersect || suggestion.NumHoursToTarget > hoursToTarget || (suggestion.NumHoursToTarget == hoursToTarget && distTmp < suggestion.Target.DistanceOrthoMiles))
                        {
                            suggestion = suggestionTmpNullable.Value;
                            suggestion.Target.Coord = intersectPoint.Value;
                            suggestion.Target.DistanceOrthoMiles = distTmp;
                            suggestion.NumHoursToTarget = hoursToTarget;
                            suggestion.RightBeforeLand = suggestionTmpNullable.Value.RightBeforeLand;
                            suggestion.TargetCheckpointGroup = currentCheckpointGroup + 1;
                            suggestion.DoIntersect = true;
                            success = true;
                        }
                    }
                }
                else
                {
                    // An intermediate gate is ranked by the distance still to sail from the
                    // crossing point via the group after the gate, hence + 2.
                    distTmp = SailUtils.GetRemainingDistanceToArrival(intersectPoint.Value, currentCheckpointGroup + 2);
                    // While the kept best is still flagged RightBeforeLand, including the seed,
                    // any crossing track replaces it.
                    if (suggestion.RightBeforeLand || distTmp < suggestion.Target.DistanceOrthoMiles)
                    {
                        suggestion = suggestionTmpNullable.Value;
                        suggestion.Target.Coord = intersectPoint.Value;
                        suggestion.Target.DistanceOrthoMiles = distTmp;
                        suggestion.RightBeforeLand = suggestionTmpNullable.Value.RightBeforeLand;
                        suggestion.TargetCheckpointGroup = currentCheckpointGroup + 2;
                        suggestion.DoIntersect = true;
                        success = true;
                    }
                }
            }
            else if (!suggestionTmpNullable.Value.LeadToGrounded && !suggestion.DoIntersect)
            {
                // A track that reaches neither the gate nor ground is ranked by remaining distance
                // from its end point via the target group. It is considered only while no crossing
                // track has been kept.
                distTmp = SailUtils.GetRemainingDistanceToArrival(suggestionTmpNullable.Value.Target.Coord, currentCheckpointGroup + 1);
                // A track that does not stop before land beats one that does, whatever the
                // distances.
                if ((suggestion.RightBeforeLand && !suggestionTmpNullable.Value.RightBeforeLand) || (distTmp < suggestion.Target.DistanceOrthoMiles))
                {
                    suggestion = suggestionTmpNullable.Value;
                    suggestion.Target.DistanceOrthoMiles = distTmp;
                    suggestion.RightBeforeLand = suggestionTmpNullable.Value.RightBeforeLand;
                    suggestion.TargetCheckpointGroup = currentCheckpointGroup + 1;
                    suggestion.DoIntersect = false;
                    success = true;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Steps the boat through forecast wind from fromCoord and returns the hours elapsed once it
    /// comes within distToleranceMiles of toCoord. It returns maxHours when time runs out and NaN
    /// when wind is missing. With a 0.042 h step, reaching the 5-mile radius after 24 steps returns
    /// about 1.0 h.
    /// </summary>
    private float _ComputeETAHours(int currentSailId, Vector2 fromCoord, Vector2 toCoord, float heading, bool withAutoSails, bool withRegulator, float timeStepHours, float maxHours = 6f, float distToleranceMiles = 5f)
    {
        float hours = 0f;
        Vector2 currCoord = fromCoord;
        float currHeading = heading;
        int i = 0;
        float offsetAngle = 0f;
        while (true)
        {
            // The time cap is checked before the distance test, so a boat arriving exactly at
            // maxHours still reports maxHours.
            if (hours >= maxHours)
            {
                return maxHours;
            }

            if (SphericalTrigo.GetDistOrthoMiles(currCoord, toCoord) <= distToleranceMiles)
            {
                return hours;
            }

            if (withAutoSails)
            {
                currentSailId = (int)Singleton<SailControlManager>.Instance.GetBestSail(true, hours + Game.Instance.WindsManager.StartDeltaHours, currCoord.y, currCoord.x, currHeading);
            }

            WindData windData;
            WindData? windDataNullable = Game.Instance.WindsManager.GetWindData(currCoord.y, currCoord.x, hours + Game.Instance.WindsManager.StartDeltaHours);
            if (windDataNullable == null)
            {
                return float.NaN;
            }

            windData = (WindData)windDataNullable;
            windData.AngleDegree = MathsUtils.ClampAngle360(windData.AngleDegree);

            // The first step records the wind angle relative to the heading. Later steps with the
            // regulator set the heading to wind minus that angle, so the TWA stays constant as the
            // wind shifts.
            if (i == 0)
            {
                offsetAngle = SailUtils.GetTWA180(windData.AngleDegree, currHeading);
            }
            else if (withRegulator)
            {
                currHeading = MathsUtils.ClampAngle360(windData.AngleDegree - offsetAngle);
            }

            currCoord = Game.Instance.VPPDataManager.GetProjectionForWindForecast(currentSailId, windData.SpeedKmh, windData.AngleDegree, currCoord, timeStepHours, currHeading, false, false, false);

            hours += timeStepHours;
            i++;
        }
    }

    /// <summary>
    /// Projects a track up to PredictionManager.MaxPrevTime in equal steps. The first numSteps
    /// steps form the valid part and its end point becomes the target; the later steps form the
    /// extra part for display. Returns null as soon as wind is missing.
    /// </summary>
    private NavigationHelperSuggestion? _ComputePrediction(int currentSailId, Vector2 coordBoat, float heading, bool withAutoSails, bool withRegulator, float timeRangeHours = 6, int numSteps = 36)
    {
        if (numSteps < 1)
        {
            numSteps = 1;
        }

        // The valid range is capped to the full horizon, so numLoops is never below numSteps.
        if (timeRangeHours > (int)PredictionManager.MaxPrevTime)
        {
            timeRangeHours = (int)PredictionManager.MaxPrevTime;
        }

        float timeStep = timeRangeHours / numSteps;

        //--------------------------------------------------------------
        // Init positions
        int numLoops = Mathf.CeilToInt((int)PredictionManager.MaxPrevTime / timeStep);
        float deltaHours = Game.Instance.WindsManager.StartDeltaHours;

        int sailId = currentSailId;

        Vector2 coordCurr = coordBoat;
        Vector2 coordValid = coordBoat;
        Vector2 coordPrev = coordBoat;
        float currHeading = heading;

        WindData windData;
        WindData? windDataNullable;
        float twa = 0f;
        bool leadToGrounded = false;
        bool rightBeforeLand = false;
        bool isVMGInvalid = false;

        List<Vector2> validPoints = new List<Vector2>();
        List<Vector2> extraPoints = new List<Vector2>();
        List<NavigationHelperSuggestion.HourData> validHoursPoints = new List<NavigationHelperSuggestion.HourData>();
        List<NavigationHelperSuggestion.HourData> extraHoursPoints = new List<NavigationHelperSuggestion.HourData>();
        validPoints.Add(coordCurr);

        int currHour = 0;
        float elapsedHours = 0f;
        bool hitLand = false;
        float hoursToTarget = float.NaN;

        //--------------------------------------------------------------
        // Compute trajectory
        for (int step = 0; step < numLoops; step++)
        {
            // _onWindLoaded is registered with the lookup. A null result aborts the track, and
            // _CheckSuggestion turns that into a retry request.
            windDataNullable = Game.Instance.WindsManager.GetWindData(coordCurr.y, coordCurr.x, deltaHours, _onWindLoaded);
            if (windDataNullable == null)
            {
                Debug.LogWarningFormat(this, "No wind found for delta hours {0}, canceling current navigation suggestion".ColorTo("ffce00ff"), deltaHours);
                return null;
            }

            if (withAutoSails)
            {
                currentSailId = (int)Singleton<SailControlManager>.Instance.GetBestSail(true, deltaHours - Game.Instance.WindsManager.StartDeltaHours, coordCurr.y, coordCurr.x, currHeading);
                // With auto sails the reported SailId is the first step's choice offset by 10.
                // Otherwise it stays the sail passed in.
                if (step == 0)
                {
                    sailId = currentSailId + 10;
                }
            }

            windData = (WindData)windDataNullable;
            windData.AngleDegree = MathsUtils.ClampAngle360(windData.AngleDegree);

            // The TWA from the first step is both reported and held by the regulator on later
            // steps.
            if (step == 0)
            {
                twa = SailUtils.GetTWA180(windData.AngleDegree, currHeading);
            }
            else if (withRegulator)
            {
                currHeading = MathsUtils.ClampAngle360(windData.AngleDegree - twa);
            }

            coordPrev = coordCurr;
            coordCurr = Game.Instance.VPPDataManager.GetProjectionForWindForecast(currentSailId, windData.SpeedKmh, windData.AngleDegree, coordCurr, timeStep, currHeading, false, false, false);

            if (step < numSteps)
            {
                coordValid = coordCurr;
                validPoints.Add(coordCurr);
                // The last valid point also starts the extra track, so both parts join.
                // hoursToTarget becomes (numSteps-1) x timeStep, which is 35/6 h for the defaults.
                if (step == numSteps - 1)
                {
                    extraPoints.Add(coordCurr);
                    hoursToTarget = timeStep * step;
                }
            }
            else
            {
                extraPoints.Add(coordCurr);
            }

            deltaHours += timeStep;
            elapsedHours += timeStep;

            // Each time elapsed time crosses a whole hour, that hour gets a marker if it equals
            // the range or appears in PredictionManager.Hours. The marker goes to the valid or the
            // extra list depending on the step.
            if ((int)elapsedHours > currHour)
            {
                currHour++;
                if (currHour == (int)timeRangeHours || ArrayTools.Contains<int>(PredictionManager.Hours, currHour))
                {
                    if (step < numSteps)
                    {
                        validHoursPoints.Add(new NavigationHelperSuggestion.HourData(coordCurr, currHour));
                    }
                    else
                    {
                        extraHoursPoints.Add(new NavigationHelperSuggestion.HourData(coordCurr, currHour));
                    }
                }
            }

            // Land ends the track. In the valid part after the first step, the boat backs off to
            // the previous point and is flagged RightBeforeLand. On the first step the track is
            // flagged LeadToGrounded, and the grounded point becomes the target. Land in the extra
            // part leaves the valid result unchanged.
            if (m_grid.IsCollidingLand(coordCurr, true))
            {
                if (step < numSteps)
                {
                    if (step > 0)
                    {
                        coordCurr = coordPrev;
                        leadToGrounded = false;
                        rightBeforeLand = true;
                    }
                    else
                    {
                        leadToGrounded = true;
                        rightBeforeLand = false;
                    }

                    if (step == numSteps - 1)
                    {
                        hoursToTarget = step * timeStep;
                    }

                    coordValid = coordCurr;
                }

                hitLand = true;
                break;
            }
        }

        // A track that never touched land and has extra markers gets a closing marker at hour 24
        // on its final extra point.
        if (!hitLand && extraHoursPoints.Count > 0 && extraPoints.Count > 0)
        {
            if (extraHoursPoints[extraHoursPoints.Count - 1].hour < 24)
            {
                extraHoursPoints.Add(new NavigationHelperSuggestion.HourData(extraPoints[extraPoints.Count - 1], 24));
            }
        }

        NavigationHelperSuggestion suggestion = new NavigationHelperSuggestion();
        suggestion.SailId = sailId;
        suggestion.Heading = heading;
        suggestion.ShouldActivateRegulator = withRegulator;
        suggestion.Target = new NavigationHelperData();
        suggestion.Target.Coord = coordValid;
        suggestion.LeadToGrounded = leadToGrounded;
        suggestion.RightBeforeLand = rightBeforeLand;
        suggestion.IsVMGInvalid = isVMGInvalid;
        suggestion.TWA = twa;
        suggestion.ValidPoints = validPoints;
        suggestion.ValidHoursPoints = validHoursPoints;
        suggestion.ExtraPoints = extraPoints;
        suggestion.ExtraHoursPoints = extraHoursPoints;
        // When land stops the track before its last valid step, hoursToTarget stays NaN and the
        // full range is reported.
        suggestion.NumHoursToTarget = !float.IsNaN(hoursToTarget) ? hoursToTarget : timeRangeHours;
        return suggestion;
    }

    /// <summary>
    /// Success resets attempts, stops the run and keeps Suggestion. Failure without retry resets,
    /// stops and clears Suggestion. In both cases the callback runs once and is then cleared.
    /// Failure with retry keeps isRunning true and the callback stored, so _TryRetry accepts the
    /// next wind-loaded notification.
    /// </summary>
    private void _OnDone(bool success, bool willRetry = false)
    {
        if (success)
        {
            m_currentAttempt = 0;
            isRunning = false;

            if (Suggestion == null)
            {
                if (m_callback != null)
                {
                    m_callback(null);
                    m_callback = null;
                }
                return;
            }

            if (m_callback != null)
            {
                m_callback(Suggestion);
                m_callback = null;
            }
            return;
        }
        else
        {
            if (!willRetry)
            {
                m_currentAttempt = 0;
                isRunning = false;

                if (m_callback != null)
                {
                    m_callback(null);
                    m_callback = null;
                }
            }
            else
            {
                isRunning = true;
            }
        }

        Suggestion = null;
    }

    /// <summary>
    /// The arguments are ignored; any loaded wind triggers a retry attempt.
    /// </summary>
    private void _onWindLoaded(WindData windData, float latitude, float longitude)
    {
        _TryRetry();
    }

    private void _TryRetry()
    {
        // Acts only while a run is waiting, so notifications after a final outcome do nothing.
        if (!isRunning)
        {
            return;
        }

        // Once attempts are used up, the stored callback gets null.
        if (m_currentAttempt >= m_maxAttempts)
        {
            _OnDone(false, false);
            return;
        }

        m_currentAttempt++;
        // isRunning is cleared first so Launch does not reject the relaunch as already running.
        // The stored callback carries over.
        isRunning = false;
        Launch();
    }
}

/// <summary>
/// Plain holder for a prediction's start and next position, TWA, heading and sail, plus
/// LastDeltaHours.
/// </summary>
public class PredictionPositionHelper
{
    public float StartTWA;
    public float StartHeading;

    public Vector2 Position;
    public Vector2 StartPosition;
    public float NextHeading;
    public float NextTWA;

    public float LastDeltaHours;

    public Constants.SailsId NextSail;
    public Constants.SailsId StartSail;

    public PredictionPositionHelper() { }

    /// <summary>
    /// The parameter order differs from the field order (nextTwa comes before nextHeading), so
    /// match call sites by name.
    /// </summary>
    public PredictionPositionHelper(Vector2 position, Vector2 startPosition,
                                    float nextTwa, float nextHeading,
                                    float startTwa, float startHeading,
                                    float lastDeltaHours,
                                    Constants.SailsId nextSail, Constants.SailsId startSail)
    {
        Position = position;
        StartPosition = startPosition;
        NextHeading = nextHeading;
        StartTWA = startTwa;
        NextTWA = nextTwa;
        StartHeading = startHeading;
        LastDeltaHours = lastDeltaHours;
        NextSail = nextSail;
        StartSail = startSail;
    }
}

/// <summary>
/// Parallel per-waypoint arrays of ETA date, distance and angle, indexed alike. Being a struct
/// holding arrays, copies of it share the same arrays.
/// </summary>
public struct WaypointsETAsHelper
{
    public struct HourPoints
    {
        public Vector2 Coord;
        public Constants.PrevisionTime PrevisionTime;

        public HourPoints(Vector2 coord, int hour)
        {
            Coord = coord;
            // The int hour is cast to PrevisionTime without validation, so hours outside the
            // enum's named values are kept as raw numbers.
            PrevisionTime = (Constants.PrevisionTime)hour;
        }
    }

    public DateTime?[] Dates;
    public float[] Distances;
    public float[] Angles;

    public WaypointsETAsHelper(int numWaypoints)
    {
        // Dates start null, and distances and angles start at 0, for each of the numWaypoints
        // entries.
        Dates = new DateTime?[numWaypoints];
        Distances = new float[numWaypoints];
        Angles = new float[numWaypoints];
    }

    public WaypointsETAsHelper(DateTime?[] dates, float[] distances, float[] angles)
    {
        // Stores the given array references, so later changes by the caller show through here.
        Dates = dates;
        Distances = distances;
        Angles = angles;
    }
}
