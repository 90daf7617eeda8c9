/*
 * Drives the in-game race screen as a state of the finite-state machine. Begin takes either race
 * entry data or an end-of-leg preparation response, hooks the scene controller's signals and loads
 * the "InGame" scene. Once that scene loads, _OnSceneLoaded finds the scene objects, positions the
 * map and creates the race-course display manager. Update then walks CurrentUpdateState one step
 * at a time through fleet loading, arrival handling, wind loading, map readiness, control setup
 * and course initialisation until it reaches Play. Steps that wait on asynchronous callbacks
 * (_OnGetFleet, _OnWindRefLoaded with the _LoadNextWinds chain, _OnBoatsLoaded) are released by
 * those callbacks calling _NextUpdateState. In Play, Update redraws the course only when forced or
 * when the map moved, End stops the started managers, and loading another scene disposes the
 * display manager.
 */
using UnityEngine;
using System;
using Services;


/// <summary>
/// All loading progress lives in CurrentUpdateState; the scene fields below are only filled once
/// _OnSceneLoaded has run for the "InGame" scene.
/// </summary>
public class StateInGame : State
{
    
    // objects and components
    private GameObject m_uiContainer;
    /// <summary>
    /// Map grid found by the "MapDisplay" tag; its zoom, resolution ratio and world offset feed
    /// _ScaleValue and the redraw check in Update.
    /// </summary>
    private MapDisplayGrid m_grid;
    /// <summary>
    /// Started on scene load and stopped in End; the SetupMap step waits for its IsLoaded flag.
    /// </summary>
    private MapDataManager m_mapData;
    /// <summary>
    /// Boat containers are looked up by tag, with a fallback search among the children of the
    /// "Boats" object, and are handed to RaceCourseDisplayManager; any that neither search finds
    /// stays null.
    /// </summary>
    private GameObject m_otherBoatsContainer;
    private GameObject m_friendsBoatsContainer;
    private GameObject m_myBoatContainer;
    private GameObject m_ghostBoatsContainer;
    private GameObject m_nearBoatsContainer;

    /// <summary>
    /// Based on an enumerator, set the current update state.
    /// </summary>
    public UpdateState CurrentUpdateState = UpdateState.Start;
    
    
    /// <summary>
    /// Created anew on each load of the "InGame" scene, initialised in the SetupRaceCourse step and
    /// disposed when another scene loads; it is null before the first load and after disposal,
    /// which is why most public helpers check it.
    /// </summary>
    private RaceCourseDisplayManager m_raceCourseDisplayManager = null;
    
    
    /// <summary>
    /// Race entry data the whole state reads from; replaced by Begin's argument or by the raceData
    /// of an end-of-leg preparation response.
    /// </summary>
    private EnterRaceData m_enterRaceData;
    
    /// <summary>
    /// Kept so the Init step can replay it through OnRacePrepValidated when m_raceIsInPrep is set.
    /// </summary>
    private Services.GameSparks.ResponseEndLegPrep m_endLegPrep;
    private bool m_raceIsInPrep;
    /// <summary>
    /// Server time in seconds of the last hourly wind reset in Play; zero means no time has been
    /// recorded yet.
    /// </summary>
    private long m_lastWindRefreshTS;
    /// <summary>
    /// Index into PredictionManager.Hours for the wind-loading chain; set to -1 before the chain so
    /// the first increment lands on 0.
    /// </summary>
    private int m_windIndex;
    /// <summary>
    /// When true, the next Play frame does a full forced redraw instead of the rotation-only
    /// update; it is cleared right after that redraw.
    /// </summary>
    private bool m_shouldForceRefresh = true;
    
    
    /// <summary>
    /// World offset used at the last full redraw; Update compares it with the grid's current offset
    /// to detect panning.
    /// </summary>
    private Vector3 m_currentWorldOffset = Vector3.zero;
    
    public StateInGame() :
            base("StateInGame")
    {
        // Gives the state an entry data object before Begin, so the accessors below have something
        // to read.
        m_enterRaceData = new EnterRaceData();
    }

    public RaceCourseDisplayManager RaceCourseDisplayManager
    {
        get { return m_raceCourseDisplayManager; }
    }
    
    /// <summary>
    /// Get readonly the enter race data's leg infos (or the last endLeg prep).
    /// </summary>
    public override RaceLegInfos RaceInfos
    {
        // The getter tolerates a null entry data object, while the setter below expects one to
        // exist.
        get { return m_enterRaceData != null ? m_enterRaceData.RaceInfos : null; }
        set
        {
            m_enterRaceData.RaceInfos = value;
        }
    }
    
    /// <summary>
    /// Enter race data container description.
    /// </summary>
    public EnterRaceData EnterRaceData
    {
        get { return m_enterRaceData; }
        set { m_enterRaceData = value; }
    }
    
    public MapDisplayGrid MapDisplay
    {
        get { return m_grid; }
    }

    public CoordSegment? LastGateSegment
    {
        // Null whenever the display manager does not exist, such as before the scene loads or
        // after disposal.
        get { return m_raceCourseDisplayManager != null ? m_raceCourseDisplayManager.LastGateSegment : null; }
    }

    public bool hasUnlimitedCards
    {
        get
        {
            // True only when the current boat state carries the full pack and the race itself
            // grants unlimited cards; a missing boat state gives false.
            if (m_enterRaceData.CurrentBoatState != null 
                && m_enterRaceData.CurrentBoatState.boatState != null 
                && m_enterRaceData.CurrentBoatState.boatState.fullpack
                && RaceInfos.unlimitedCards)
            {
                return true;
            }
            
            return false;
        }
    }

    public bool RecordOnly_IsArrived
    {
        get
        {
            // Stays false during loading because the display manager is not initialised before
            // Play.
            if (CurrentUpdateState < UpdateState.Play)
            {
                return false;
            }

            if (m_raceCourseDisplayManager == null)
            {
                return false;
            }

            return m_raceCourseDisplayManager.RecordOnly_IsArrived;
        }
    }

    private float _ScaleValue
    {
        get
        {
            // Linear map from zoom to boat scale, multiplied by the resolution ratio. Example with
            // ratio 1: ZoomLinear 0 gives 0.13, ZoomLinear 0.5 gives 0.13 + 0.275 = 0.405, and
            // ZoomLinear 1 gives 0.68.
            return (0.13f + m_grid.ZoomLinear * 0.55f) * m_grid.ResolutionRatioMultiplier;
        }
    } // _ScaleValue

    public override void Begin(object arg = null)
    {
        // Without network the state does nothing, leaving the scene and CurrentUpdateState
        // untouched.
        if(!Singleton<DisconnectedScreen>.Instance.CheckNetwork())
        {
            return;
        }
        // Restarts the loading sequence; Update idles in Start until _OnSceneLoaded advances it.
        CurrentUpdateState = UpdateState.Start;

        string argType = string.Empty;
        // The exact-type checks ignore subclasses of either type; when neither matches, the data
        // kept from the constructor or the previous Begin is used, and m_raceIsInPrep keeps its
        // previous value.
        if (arg != null && arg.GetType() == typeof(EnterRaceData))
        {
            m_enterRaceData = (EnterRaceData) arg;
            m_raceIsInPrep = false;
            argType = "EnterRaceData";
        }
        else if(arg != null && arg.GetType() == typeof(Services.GameSparks.ResponseEndLegPrep))
        {
            m_endLegPrep = (Services.GameSparks.ResponseEndLegPrep)arg;
            // An end-of-leg preparation response carries its own race data; m_raceIsInPrep makes
            // the Init step apply the response through OnRacePrepValidated.
            m_enterRaceData = m_endLegPrep.raceData;
            m_raceIsInPrep = true;
            argType = "ResponseEndLegPrep";
        }
        var mode = "Mode: " + argType;
        // The entry mode is sent to the admin log before the race id check, so a rejected entry is
        // logged too.
        Game.Instance.GameSparksManager.RequestAdminLogUser("StateInGame.Begin", mode, m_enterRaceData.RaceId, m_enterRaceData.LegNum);

        // A race id of zero or below stops Begin before the scene is loaded.
        if (m_enterRaceData.RaceInfos.raceId <= 0)
        {
            Debug.LogErrorFormat("[StateInGame/Begin] No proper race infos passed (_id is {0})".ColorTo("ff4000ff"), m_enterRaceData.RaceInfos.raceId);
            return;
        }
        
        // Instances
        var g = Game.Instance;
        if (g == null)
        {
            Debug.LogError("[StateInGame/Begin] Game instance not found".ColorTo("ff4000ff"));
            return;
        }
        
        var SC = g.SceneController;
        if (SC == null)
        {
            Debug.LogError("[StateInGame/Begin] SceneController instance not found".ColorTo("ff4000ff"));
            return;
        }

        // Record buttons are hidden while loading; _OnSceneChanged and OnRacePrepValidated refresh
        // them later.
        RecordButtons recordButtons = Singleton<RecordButtons>.Instance;
        if(recordButtons != null)
            recordButtons.gameObject.SetActive(false);

        // Removing the handlers first keeps repeated Begin calls from registering them twice.
        // _OnSceneChanged unsubscribes itself once the "InGame" scene is shown, while
        // _OnSceneLoaded stays registered so a later scene load can tear this state down.
        SC.SignalOnSceneLoaded -= _OnSceneLoaded;
        SC.SignalOnSceneChanged -= _OnSceneChanged;
        SC.SignalOnSceneLoaded += _OnSceneLoaded;
        SC.SignalOnSceneChanged += _OnSceneChanged;
        // Setup continues in _OnSceneLoaded and _OnSceneChanged once the scene controller signals
        // them.
        SC.ChangeScene("InGame");
    }

    public override void End()
    {
        // With the state back at Start, Update and the public helpers, which compare against Play,
        // act as during loading until the next Begin.
        CurrentUpdateState = UpdateState.Start;
        var game = Game.Instance;
        if (game != null)
        {
            // Stops what this state started: prediction, the wind display, the winds manager
            // (whose data is also cleared) and the map data.
            game.PredictionManager.IsStarted = false;
            var windsManager = game.WindsManager;
            if (windsManager != null)
            {
                var windsDisplay = windsManager.WindsDisplay;
                if (windsDisplay != null)
                {
                    windsDisplay.IsStarted = false;
                }

                windsManager.IsStarted = false;
                windsManager.Clear();
            }
        }

        if (m_mapData != null)
        {
            m_mapData.IsStarted = false;
        }

        // A zeroed offset differs from any non-zero grid offset, so the first Play frame after the
        // next load does a full redraw.
        m_shouldForceRefresh = false;
        m_currentWorldOffset = Vector3.zero;

        if (Singleton<ErrorLogDisplayer>.Instance != null)
            Singleton<ErrorLogDisplayer>.Instance.Hide(true);
    }
        
    public override void Update()
    {
        // Before Play, each frame runs at most a few loading steps and returns; every check relies
        // on the integer order of UpdateState.
        if (CurrentUpdateState < UpdateState.Play)
        {
            if (CurrentUpdateState == UpdateState.Start)
            {
                return;
            }
            
            if (CurrentUpdateState == UpdateState.SetupOpponents)
            {
                // Moving to LoadingOpponents first means the fleet request is sent only once;
                // _OnGetFleet then advances to SetupArrival.
                _NextUpdateState();

                // The fleet is fetched only for a started leg in Normal reduced mode or when no
                // reduced-mode manager exists; otherwise a second _NextUpdateState skips
                // LoadingOpponents. Example: a leg not yet started goes SetupOpponents,
                // LoadingOpponents, SetupArrival within one Update call.
                if (RaceInfos.status >= LegStatus.started)
                {
                    var g = Game.Instance;
                    var rm = g != null ? g.ReducedModeManager : null;
                    if ((rm == null || rm.CurrentMode == ReducedModeManager.Mode.Normal) && Game.Instance.GameSparksManager != null)
                    {
                        Game.Instance.GameSparksManager.GetFleet(_OnGetFleet, m_enterRaceData.RaceId, m_enterRaceData.LegNum);
                    }
                    else
                    {
                        _NextUpdateState();

                    }
                }
                else
                {
                    _NextUpdateState();
                }
                return;
            }
            
            // Waits here until the fleet callback advances the state.
            if (CurrentUpdateState == UpdateState.LoadingOpponents)
            {
                return;
            }
            
            // The current player's race state decides below which controls and prediction modes
            // are enabled.
            var me = Game.Instance.PlayersManager.Me;
            if (CurrentUpdateState == UpdateState.SetupArrival)
            {
                // An arrived player or an ended leg turns off the controls popup and the boat
                // actions.
                if (me.State >= StateInRace.arrived || RaceInfos.status == LegStatus.ended)
                {
                    var cp = Singleton<ControlsPopupManager>.Instance;
                    if (cp != null)
                    {
                        cp.IsEnabled = false;
                    }
                    var ba = Singleton<BoatActionsManager>.Instance;
                    if (ba != null)
                    {
                        ba.IsActive = false;
                    }
                }
                
                var pm = Game.Instance.PredictionManager;
                if (pm != null)
                {
                    // Prediction is active only for a racing or waiting player in a leg that has
                    // not ended.
                    pm.IsActive = (me.State == StateInRace.racing || me.State == StateInRace.waiting) && RaceInfos.status < LegStatus.ended;
                }
                // No return follows, so the SetupWind step runs in the same frame.
                _NextUpdateState();
            }
            
            // Load winds, start from H0
            if (CurrentUpdateState == UpdateState.SetupWind)
            {
                // The state moves to LoadingWind before the reset starts, because _OnWindRefLoaded
                // only accepts the callback in that state.
                _NextUpdateState();

                Game.Instance.WindsManager.IsStarted = true;
                Game.Instance.WindsManager.Reset(_OnWindRefLoaded);
                return;
            }
            
            // Waits while _OnWindRefLoaded and the _LoadNextWinds chain fetch each prediction
            // hour.
            if (CurrentUpdateState == UpdateState.LoadingWind)
            {
                return;
            }
       
            if (CurrentUpdateState == UpdateState.SetupWindDisplay)
            {
                // The forecast offset is the time until race start plus 60 seconds, in hours, or 0
                // once that moment has passed. Example: a start 7200 s away gives (7200 + 60) /
                // 3600, about 2.02 hours.
                long now = TimeUtils.UnixTimeStampNowServer;
                // Reads the FSM's current state rather than this one; with no current state the
                // start falls back to now, which gives 0.
                State state = FSM != null ? FSM.CurrState : null;
                long raceStartTS = state != null ? state.RaceInfos.StartDateTS + 60 : now;
                Singleton<WindsListController>.Instance.ForcePrevision(raceStartTS > now ? (raceStartTS - now) / 3600f : 0);
                Debug.LogFormat("Prevision set to : {0}".ColorTo("ffce00ff"), Singleton<WindsListController>.Instance.PrevisionTimeSelection.ToString().ColorTo("addb00ff"));
                
                if (Game.Instance.WindsManager.WindsDisplay != null)
                {
                    Game.Instance.WindsManager.WindsDisplay.IsStarted = true;
                }
                _NextUpdateState();
                return;
            }

            if (CurrentUpdateState == UpdateState.SetupMap)
            {
                // Waits for the map data started in _OnSceneLoaded to report it is loaded.
                if (m_mapData != null && m_mapData.IsLoaded)
                {
                    _NextUpdateState();
                }

                return;
            }
            
            if (CurrentUpdateState == UpdateState.SetupControls)
            {
                // Controls are configured once, from the entry data's boat state and pending boat
                // actions.
                SetupControls();
                _NextUpdateState();
                return;
            }
            
            if (CurrentUpdateState == UpdateState.SetupRaceCourse)
            {
                // Init is started only when the manager is not already initialising; the state
                // stays in SetupRaceCourse until _OnBoatsLoaded advances it.
                if (!m_raceCourseDisplayManager.IsInitializing)
                {
                    m_raceCourseDisplayManager.Init(_ScaleValue, _OnBoatsLoaded, 2f, 400);
                    // Requests a full redraw on the first Play frame.
                    m_shouldForceRefresh = true;
                }
                return;
            }

            if (CurrentUpdateState == UpdateState.Init)
            {
                if (Game.Instance.WindsManager.WindStreamDisplay != null)
                {
                    Game.Instance.WindsManager.WindStreamDisplay.Refresh();
                }
                
                // Prediction starts only for a player who has not arrived in a leg that has not
                // ended, and is shown only when it is also active.
                if (me.State < StateInRace.arrived && RaceInfos.status < LegStatus.ended)
                {
                    Game.Instance.PredictionManager.IsStarted = true;
                    var isActive = (me.State == StateInRace.racing || me.State == StateInRace.waiting) && RaceInfos.status < LegStatus.ended;
                    Game.Instance.PredictionManager.IsActive = isActive;
                    if (isActive)
                    {
                        Game.Instance.PredictionManager.Show();
                    }
                }
                
                
                // Replays the stored end-of-leg preparation response, so its leg and boat state
                // replace the entry data before Play.
                if (m_raceIsInPrep)
                {
                    OnRacePrepValidated(m_endLegPrep);
                }

                RacePrepButton btn = Singleton<RacePrepButton>.Instance;
                if (btn != null)
                    btn.OnBoatStateRefreshed(EnterRaceData.CurrentBoatState.boatState);

                // Reaching Play runs the one-time Play setup inside _NextUpdateState.
                _NextUpdateState();
                return;
            }

            return;
        }

        // To recheck wind permanently
        if (Game.Instance.WindsManager is WindsManagerInterpolated)
        {
            // Only the interpolated winds manager is reset hourly; the first Play frame just
            // records the time. Example: with a time T recorded, the reset happens on the first
            // frame after T + Constants.kHour.
            if (m_lastWindRefreshTS == 0)
            {
                m_lastWindRefreshTS = TimeUtils.UnixTimeStampNowServer;
            }

            if (TimeUtils.UnixTimeStampNowServer > m_lastWindRefreshTS + Constants.kHour)
            {
                Debug.LogWarning("StateInGame : Refreshing WindsManager");
                m_lastWindRefreshTS = TimeUtils.UnixTimeStampNowServer;
                (Game.Instance.WindsManager as WindsManagerInterpolated).Reset(null, true);
            }
        }

        // Skips the full redraw when nothing forces it, the map is still and the world offset is
        // unchanged in x and z; y is not compared. Boats still get their rotation updated each
        // frame.
        if (!m_shouldForceRefresh && m_grid.IsMapStill && m_currentWorldOffset.x == m_grid.WorldOffset.x && m_currentWorldOffset.z == m_grid.WorldOffset.z)
        {
            m_raceCourseDisplayManager.UpdateBoatsRotationOnly(true);
            return;
        }

        // Stores the offset used for this redraw so the next frame compares against it.
        m_currentWorldOffset = m_grid.WorldOffset;
        _UpdateRaceDisplay(m_shouldForceRefresh, false, 0f);
        // Cleared after use, so a forced refresh applies to a single frame.
        m_shouldForceRefresh = false;
    }

    /// <summary>
    /// Configures each control manager that exists from the entry data: a pending boat action of
    /// the matching type wins over the stored boat state, and the action's ts is copied onto the
    /// manager's own boat action.
    /// </summary>
    public void SetupControls()
    {
        // Instances
        var g = Game.Instance;
        var pm = g != null ? g.PlayersManager : null;
        
        var me = pm != null ? pm.Me : null;
        // Without the current player nothing is configured, since the sail timer is kept on it.
        if (me == null)
        {
            Debug.LogError("Could not find the current player".ColorTo("ff4000ff"));
            return;
        }
        
        DataBoatState boatState = EnterRaceData.CurrentBoatState.boatState;
        Vector2 coords = boatState.pos.ToVector2();

        // HEADING
        HeadingControlManager hcm = Singleton<HeadingControlManager>.Instance;
        if (hcm != null)
        {
            float value;
            bool isAuto;
            string additionalMessage = string.Empty;

            // A heading action with a NaN value counts as absent.
            var ba = BoatAction.GetBoatAction(EnterRaceData.CurrentBoatState.actions, BoatActionType.heading);
            if (ba != null && !float.IsNaN(ba.value))
            {
                value = ba.value;
                // A missing autoTwa flag means a plain heading.
                isAuto = ba.autoTwa.HasValue ? ba.autoTwa.Value : false;
                additionalMessage = " from boat action";
            }
            else
            {
                isAuto = boatState.isRegulated;
                // A regulated boat resumes at twaAuto, any other boat at heading.
                value = isAuto ? boatState.twaAuto : boatState.heading;
                additionalMessage = " from boat state";
            }
            
            if (isAuto)
            {
                Debug.LogFormat("[StateInGame][Update] Initializing auto twa to {0}{1}".ColorTo("addb00ff"), value, additionalMessage);
            }
            else
            {
                Debug.LogFormat("[StateInGame][Update] Initializing heading to {0}{1}".ColorTo("addb00ff"), value, additionalMessage);
            }

            hcm.Setup(value, isAuto, coords, isAuto, false);
            // Done after Setup, so whatever ts Setup leaves is replaced by the pending action's.
            if (ba != null) hcm.BoatAction.ts = ba.ts;
        }


        // SAIL
        SailControlManager scm = Singleton<SailControlManager>.Instance;
        if (scm != null)
        {
            int qty = 0;
            Constants.SailsId sailId;

            long raceStartTS = EnterRaceData.StartDateTS;
            long? newAutosailEndTimestampS;

            // Also returns, through newAutosailEndTimestampS, the end time to adopt when the
            // action is used.
            var ba = BoatAction.GetSailBoatAction(EnterRaceData.CurrentBoatState.actions, raceStartTS, me.AutoSailEndTimestampS, out newAutosailEndTimestampS);
            if (ba != null && !float.IsNaN(ba.value))
            {
                qty = ba.qty;
                // For a sail action the float value field holds the sail id, cast here to the
                // enum.
                sailId = (Constants.SailsId)ba.value;
                me.AutoSailEndTimestampS = newAutosailEndTimestampS;
            }
            else
            {
                sailId = boatState.sail;
            }

            // An id rejected by IsSailValid falls back to sail id 1 with quantity 0, so no extra
            // time is added below.
            if (!scm.IsSailValid(sailId, false))
            {
                var defaultSailId = 1;
                Debug.LogErrorFormat("Received wrong sail id ({0}), setting to {1}".ColorTo("ff4000ff"), ((int)sailId).ToString(),defaultSailId.ToString());
                sailId = (Constants.SailsId) defaultSailId;
                qty = 0;
            }

            // Ids of 10 and above keep an end time in AutoSailEndTimestampS, and each unit of qty
            // adds autoSailDurationInHour hours. Example: with no existing end, qty 2 and a
            // 24-hour duration set the end to the later of race start and now plus 172800 s; an
            // existing end is extended by the same amount.
            if ((int)sailId >= 10)
            {
                if (me.AutoSailEndTimestampS == null)
                {
                    if (qty > 0)
                    {
                        var now = TimeUtils.UnixTimeStampNowServer;
                        me.AutoSailEndTimestampS = (((raceStartTS > now) ? raceStartTS : now) + qty * TimeUtils.HoursToSeconds(Game.ServerSettings.autoSailDurationInHour));
                    }
                }
                else
                {
                    me.AutoSailEndTimestampS = me.AutoSailEndTimestampS.Value + qty * TimeUtils.HoursToSeconds(Game.ServerSettings.autoSailDurationInHour);
                }
            }
            else
            {
                // Ids below 10 clear the timer.
                me.AutoSailEndTimestampS = null;
            }

            Debug.LogFormat("[StateInGame][Update] Initializing sail to {0} (AutoSailEndTimestampS: {1})".ColorTo("addb00ff"), sailId, me.AutoSailEndTimestampS);
            scm.Setup(qty, "StateInGame.SetupControls(1)", coords, sailId, true);
            if (ba != null) scm.BoatAction.ts = ba.ts;
        }

        // PROGS
        ProgramControlManager pcm = Singleton<ProgramControlManager>.Instance;
        if (pcm != null)
        {
            var ba = BoatAction.GetBoatAction(EnterRaceData.CurrentBoatState.actions, BoatActionType.prog);
            // Programs are set up only when the action holds at least one value, but its ts is
            // copied whenever an action exists.
            if (ba != null && ba.values != null)
            {
                var count = ba.values.Length;
                if (count > 0)
                {
                    Debug.LogWarningFormat("[StateInGame][Update] Initializing {0} progs".ColorTo("ff4000ff"), count);
                    pcm.Setup(coords, true, ba.GetProgData());
                }
            }
            if (ba != null) pcm.BoatAction.ts = ba.ts;
        }
        
        // WAYPOINTS
        WaypointsControlManager wcm = Singleton<WaypointsControlManager>.Instance;
        if (wcm != null)
        {
            var ba = BoatAction.GetBoatAction(EnterRaceData.CurrentBoatState.actions, BoatActionType.wp);
            // Same rule as programs: Setup runs only for a non-empty values array.
            if (ba != null && ba.values != null)
            {
                var count = ba.values.Length;
                if (count > 0)
                {
                    Debug.LogWarningFormat("[StateInGame][Update] Initializing {0} waypoints".ColorTo("ff4000ff"), count);
                    wcm.Setup(coords, true, ba.GetCoordsWithIndex());
                }
            }
            if (ba != null) wcm.BoatAction.ts = ba.ts;
        }

        // STEALTH
        StealthControlManager ssm = Singleton<StealthControlManager>.Instance;
        if (ssm != null)
        {
            bool hasBoatAction = false;
            int qty = 0;
			// The stealth end time is in milliseconds, unlike the second-based sail timer.
			long? stealthModeEndTimestampMS = null;

			var ba = BoatAction.GetBoatAction(EnterRaceData.CurrentBoatState.actions, BoatActionType.stealth);
            if (ba != null)
            {
                hasBoatAction = true;
                qty = ba.qty;
            }

			// The boat state's stored stealth end, when present, is the base a pending stealth
			// action extends.
			if (m_enterRaceData.CurrentBoatState.boatState.stealthMode.HasValue)
			{
				stealthModeEndTimestampMS = m_enterRaceData.CurrentBoatState.boatState.stealthMode.Value;
			}
			
			if (hasBoatAction)
            {
				// A pending action with no stored end starts from the later of race start and now,
				// converted from seconds to milliseconds.
				if (!stealthModeEndTimestampMS.HasValue)
				{
					long now = TimeUtils.UnixTimeStampNowServer;
					long raceStartTS = m_enterRaceData.StartDateTS;
					stealthModeEndTimestampMS = ((raceStartTS > now) ? raceStartTS : now) * 1000;
				}
				
				long? newModeEndTimestampMS = stealthModeEndTimestampMS;
				// Each unit of qty adds one day, with at least one day. Example: qty 0 adds 86400
				// × 1000 = 86,400,000 ms, and qty 3 adds 259,200,000 ms.
				stealthModeEndTimestampMS = newModeEndTimestampMS + TimeUtils.DaysToSeconds(Mathf.Max(1, qty)) * 1000;
            }
			
			Debug.LogFormat("[StateInGame][Update] Initializing stealth mode to {0}".ColorTo("addb00ff"), stealthModeEndTimestampMS.HasValue);
            // A null end time is passed when there is neither a stored end nor a pending action.
            ssm.Setup(stealthModeEndTimestampMS, m_enterRaceData.CurrentBoatState.boatState.tsNextAvailableStealth, true);
            ssm.ResetQty();
            if (ba != null) ssm.BoatAction.ts = ba.ts;
        }
    }



    /// <summary>
    /// This and the display helpers below return without effect, or with false or 0, before Play,
    /// because the display manager is only initialised in the SetupRaceCourse step.
    /// </summary>
    public void ResetBoatByUser(PlayerBase targetPlayer, bool allowBoatInstantiation = false, float animationTimeS = 0, bool shouldForceTrajectoryUpdate = false)
    {
        if (CurrentUpdateState < UpdateState.Play)
        {
            return;
        }

        if (m_raceCourseDisplayManager != null)
        {
            m_raceCourseDisplayManager.ResetBoatByPlayer(targetPlayer, allowBoatInstantiation, animationTimeS, shouldForceTrajectoryUpdate);
        }
    }

    public void UpdateCheckpointsAndGates()
    {
        if (CurrentUpdateState < UpdateState.Play)
        {
            return;
        }

        if (m_raceCourseDisplayManager != null)
        {
            m_raceCourseDisplayManager.UpdateCheckpointsAndGates();
        }
    }

    public void UpdateBoatTrajectory(PlayerBase player, bool shouldForce = false)
    {
        if (CurrentUpdateState < UpdateState.Play)
        {
            return;
        }

        if (m_raceCourseDisplayManager != null)
        {
            m_raceCourseDisplayManager.UpdateBoatTrajectory(player, shouldForce);
        }
    }

    /// <summary>
    /// Also false without a display manager, so a refused call and a false result from the manager
    /// look the same to callers.
    /// </summary>
    public bool ForceBoatTrajectoryClear(PlayerBase player)
    {
        if (CurrentUpdateState < UpdateState.Play || m_raceCourseDisplayManager == null)
            return false;

        return m_raceCourseDisplayManager.ForceBoatTrajectoryClear(player);
    }

    public void UpdateCheckpoints()
    {
        if (CurrentUpdateState < UpdateState.Play)
        {
            return;
        }

        if (m_raceCourseDisplayManager != null)
        {
            m_raceCourseDisplayManager.UpdateCheckpoints();
        }
    }

    /// <summary>
    /// Full refresh: a forced redraw with the given animation time, then forced course and boat
    /// trajectories, then a forced prediction update; returns false and does nothing before Play or
    /// without a display manager.
    /// </summary>
    public bool ForceUpdateAll(float animationTimeS = 0)
    {
        if (CurrentUpdateState < UpdateState.Play)
        {
            return false;
        }

        if (m_raceCourseDisplayManager == null)
        {
            return false;
        }

        _UpdateRaceDisplay(true, false, animationTimeS);

        m_raceCourseDisplayManager.ForceRaceTrajectoryUpdate();
        m_raceCourseDisplayManager.ForceBoatsTrajectoryUpdate();

        var g = Game.Instance;
        var pm = g != null ? g.PredictionManager : null;
        if (pm != null)
        {
            pm.DoUpdate(true);
        }
        
        return true;
    }
    
    public bool FinishAsALine_GetIsArrived(Vector2 coords)
    {
        if (CurrentUpdateState < UpdateState.Play)
        {
            return false;
        }

        if (m_raceCourseDisplayManager == null)
        {
            return false;
        }
        return m_raceCourseDisplayManager.FinishAsALine_GetIsArrived(coords);
    }

    public int GetNextCheckpointGroup(Vector2 coords)
    {
        if (CurrentUpdateState < UpdateState.Play)
        {
            return 0;
        }

        if (m_raceCourseDisplayManager == null)
        {
            return 0;
        }
        
        return m_raceCourseDisplayManager.GetNextCheckpointGroup(coords);
    }

    /// <summary>
    /// Public entry with a one-second default animation; unlike ForceUpdateAll it forces no
    /// trajectory or prediction update.
    /// </summary>
    public void UpdateRaceDisplay(bool shouldForce = false, bool boatsOnly = false, float animationTimeS = 1f)
    {
        _UpdateRaceDisplay(shouldForce, boatsOnly, animationTimeS);
    }

        

    
    /// <summary>
    /// Callback of WindsManager.Reset from the SetupWind step. If the state is no longer current or
    /// has left LoadingWind, the FSM is sent to the lobby; if references are not loaded yet, the
    /// state drops back to SetupWind so the next Update retries the reset.
    /// </summary>
    private void _OnWindRefLoaded()
    {
        Debug.LogWarningFormat("[_OnWindRefLoaded] StateInGame is current : {0}, Update State : {1}".ColorTo("ffce00ff"), IsCurrent, CurrentUpdateState);
        
        if (Game.Instance == null)
        {
            return;
        }
        
        if (!IsCurrent || CurrentUpdateState != UpdateState.LoadingWind || Game.Instance.WindsManager == null)
        {
            if (Game.Instance.FSM != null)
            {
                Game.Instance.FSM.ChangeState("StateInLobby", null, true);
            }
            return;
        }

        if (!Game.Instance.WindsManager.AreReferencesLoaded)
        {
            CurrentUpdateState = UpdateState.SetupWind;
            return;
        }
        
        // Let's load some
        m_windIndex = -1;
        _LoadNextWinds();
    }

    /// <summary>
    /// Callback overload for GetWindData; its arguments are ignored and the chain just moves on to
    /// the next hour.
    /// </summary>
    private void _LoadNextWinds(WindData windData, float lat, float lon)
    {
        _LoadNextWinds();
    }


    /// <summary>
    /// Requests wind data for each entry of PredictionManager.Hours in turn, offset by
    /// StartDeltaHours, and advances to SetupWindDisplay after the last one. Example: with three
    /// hours, indices 0, 1 and 2 are requested and index 3 ends the chain.
    /// </summary>
    private void _LoadNextWinds()
    {
        m_windIndex++;
        if (m_windIndex >= PredictionManager.Hours.Length)
        {
            _NextUpdateState();
            return;
        }

        if (Game.Instance == null)
        {
            return;
        }

        // Leaving the state mid-chain sends the FSM to the lobby, as in _OnWindRefLoaded.
        if (!IsCurrent || CurrentUpdateState != UpdateState.LoadingWind || Game.Instance.WindsManager == null)
        {
            if (Game.Instance.FSM != null)
            {
                Game.Instance.FSM.ChangeState("StateInLobby", null, true);
            }
            return;
        }
        
        var data = Game.Instance.WindsManager.GetWindData(0, 0, Game.Instance.WindsManager.StartDeltaHours + PredictionManager.Hours[m_windIndex], _LoadNextWinds);
        // Data returned directly moves on to the next hour at once; otherwise the callback
        // overload resumes the chain when the data arrives.
        if (data != null)
        {
            _LoadNextWinds();
        }
    }

    /// <summary>
    /// Advances out of LoadingWind only while this state is current and still waiting there; other
    /// calls are ignored.
    /// </summary>
    private void _OnH0WindsLoaded(WindData windData, float lat, float lon)
    {
        Debug.LogWarningFormat("[_OnH0WindsLoaded] StateInGame is current : {0}, Update State : {1}".ColorTo("ffce00ff"), IsCurrent, CurrentUpdateState);
        if (!IsCurrent || CurrentUpdateState != UpdateState.LoadingWind)
        {
            return;
        }
        
        _NextUpdateState();
    }

    
    /// <summary>
    /// Moves CurrentUpdateState one enum step forward, clamped to Play; at Play it does nothing.
    /// Example: Init (10) + 1 = 11 gives Play, which runs the one-time setup below.
    /// </summary>
    private void _NextUpdateState()
    {
        if (CurrentUpdateState >= UpdateState.Play)
        {
            return;
        }
        
        int state = Mathf.Max(0, (int)CurrentUpdateState + 1);
        CurrentUpdateState = state < (int)UpdateState.Play ? (UpdateState)state : UpdateState.Play;

        Debug.LogFormat("Changing for update state {0}".ColorTo("7a92ffff"), CurrentUpdateState.ToString());

        // One-time Play setup: refresh map data at the grid's bottom-left corner and resolution,
        // deactivate the container found by "InGameUIContainer", call the scene controller's
        // FadeOut, refresh winds and the boat state, then set up or destroy the record ghost
        // manager by race type.
        if (CurrentUpdateState == UpdateState.Play)
        {
            m_mapData.Refresh(m_grid.BotLeftLat, m_grid.BotLeftLon, m_grid.Resolution, false);

            m_uiContainer.SetActive(false);
            Game.Instance.SceneController.FadeOut();

            if (Game.Instance.WindsManager.WindsDisplay != null)
            {
                Game.Instance.WindsManager.WindsDisplay.Refresh();
            }

            if (Singleton<RefreshManager>.Instance != null)
            {
                Singleton<RefreshManager>.Instance.RefreshBoatState("StateInGame._NextUpdateState(1)", m_enterRaceData.CurrentBoatState.boatState);
            }
            
            var recordGhostManager = Singleton<RecordGhostManager>.Instance;
            if (recordGhostManager != null)
            {
                if (RaceInfos.raceType == RaceType.record)
                {
                    recordGhostManager.Setup();
                }
                else
                {
                    Singleton<RecordGhostManager>.Destroy();
                }
            }
            
            // ForceUpdateAll runs here only when "InGame" is already the current scene;
            // _OnSceneChanged does the same when Play was reached before its signal.
            if (Game.Instance.SceneController.CurrSceneName == "InGame")
            {
                ForceUpdateAll();
            }

            if (Singleton<ReconnectionManager>.Instance != null)
            {
                // Pushed purchases are processed once Play is reached.
                Singleton<ReconnectionManager>.Instance.ProcessPushedPurchase();
            }
        }
    }

    private void _UpdateRaceDisplay(bool shouldForce, bool boatsOnly = false, float animationTimeS = 1f)
    {
        if (CurrentUpdateState < UpdateState.Play)
        {
            return;
        }
        
        // Boat scale comes from _ScaleValue; the last argument is true only when ZoomLinear
        // exceeds 0.15.
        m_raceCourseDisplayManager.Update(_ScaleValue, shouldForce, boatsOnly, animationTimeS, (m_grid.ZoomLinear > 0.15f));
    }
    
    /// <summary>
    /// Runs once for the "InGame" scene and then unsubscribes itself; other scene names are ignored
    /// and leave it subscribed.
    /// </summary>
    private void _OnSceneChanged(string scene)
    {
        if (scene != "InGame")
        {
            return;
        }
        
        Game.Instance.SceneController.SignalOnSceneChanged -= _OnSceneChanged;
        
        m_uiContainer.SetActive(true);

        // Covers the case where loading reached Play before this signal arrived.
        if (CurrentUpdateState == UpdateState.Play)
        {
            ForceUpdateAll();
        }

        var me = Game.Instance.PlayerManager.Me;
        // An ended leg opens the end-race popup for record races or for an arrived player, and the
        // end-race message otherwise; a running leg with an arrived player opens the record,
        // challenge or end-race popup by race type. A player still racing in a running leg gets
        // none of these.
        if (RaceInfos.status == LegStatus.ended)
        {
            if(RaceInfos.raceType == RaceType.record)
            {
                var epm = Singleton<EndRacePopupManager>.Instance;
                if (epm != null)
                {
                    epm.Open();
                }
            }
            else if (me.State == StateInRace.arrived)
            {
                var epm = Singleton<EndRacePopupManager>.Instance;
                if (epm != null)
                {
                    epm.Open();
                }
            }
            else
            {
                EndRaceMessage endRaceMessage = Singleton<EndRaceMessage>.Instance;
                if (endRaceMessage != null)
                    endRaceMessage.Show(true);
            }
        }
        else if (me.State == StateInRace.arrived)
        {
            if (RaceInfos.raceType == RaceType.record)
            {
                var epr = Singleton<PopupEndRaceRecord>.Instance;
                if (epr != null)
                {
                    epr.Open(false);
                }
            }
            else if(RaceInfos.challenge)
            {
                var ecpm = Singleton<EndChallengePopupManager>.Instance;
                if (ecpm != null)
                {
                    ecpm.Open();
                }
            }
            else
            {
                var epm = Singleton<EndRacePopupManager>.Instance;
                if (epm != null)
                {
                    epm.Open();
                }
            }
        }
        
        ActionMessages actionMessages = Singleton<ActionMessages>.Instance;
        if(actionMessages != null)
        {
            // Only the first matching problem is reported; badSail also triggers the
            // recommended-sail popup.
            if (RaceInfos.problem == RaceProblem.aground)
            {
                actionMessages.PushActionType("raceInfoProblemAground", ActionMessage.Type.Warning);
            }
            else if (RaceInfos.problem == RaceProblem.badSail)
            {
                actionMessages.PushActionType("raceInfoProblemBadSail", ActionMessage.Type.Warning);
                if (Singleton<CoroutineManagerPopupRecommandedSail>.Instance)
                    Singleton<CoroutineManagerPopupRecommandedSail>.Instance.InvokePopupRecommandSail(false);
            }
        }

        RecordButtons recordButtons = Singleton<RecordButtons>.Instance;
        if (recordButtons != null)
        {
            recordButtons.RefreshStartStopButtons(true);
            recordButtons.RefreshFullpackButtons();
        }

        if (Singleton<RankingDisplay>.Instance != null)
            Singleton<RankingDisplay>.Instance.Refresh();
    }

    /// <summary>
    /// Any scene other than "InGame" resets this state: loading restarts from Start, players are
    /// cleared unless the scene is "BoatSimulation", the display manager is disposed, boat state
    /// refresh is cancelled and this handler unsubscribes itself.
    /// </summary>
    private void _OnSceneLoaded(string scene)
    {
        if (scene != "InGame")
        {
            CurrentUpdateState = UpdateState.Start;

            if (scene != "BoatSimulation")
            {
                Game.Instance.PlayersManager.Clear();
            }

            if (m_raceCourseDisplayManager != null)
            {
                m_raceCourseDisplayManager.Dispose();
            }
            
            m_raceCourseDisplayManager = null;
            Game.Instance.CancelBoatStateRefresh();
            Game.Instance.SceneController.SignalOnSceneLoaded -= _OnSceneLoaded;
            return;
        }
        
        // Objects
        m_uiContainer = GameObject.FindGameObjectWithTag("InGameUIContainer");
        m_grid = GameObject.FindGameObjectWithTag("MapDisplay").GetComponent<MapDisplayGrid>();
        m_mapData = GameObject.FindGameObjectWithTag("MapDataManager").GetComponent<MapDataManager>();
        m_mapData.IsStarted = true;
        m_otherBoatsContainer = GameObject.FindGameObjectWithTag("OtherBoatsContainer");
        m_friendsBoatsContainer = GameObject.FindGameObjectWithTag("FriendsBoatsContainer");
        m_myBoatContainer = GameObject.FindGameObjectWithTag("MyBoatContainer");
        m_ghostBoatsContainer = GameObject.FindGameObjectWithTag("GhostBoatsContainer");
        m_nearBoatsContainer = GameObject.FindGameObjectWithTag("NearBoatsContainer");

        // Containers not found by tag are searched among the direct children of the "Boats"
        // object; if that object is missing, numChildren is 0 and the loops do nothing.
        GameObject goBoats = GameObject.FindGameObjectWithTag("Boats");
        int numChildren = goBoats != null ? goBoats.transform.childCount : 0;
        
        // In case TAGs are not available, members of the containers are fetched via their root
        if (m_otherBoatsContainer == null)
        {
            for (int i = 0; i < numChildren; ++i)
            {
                if (goBoats.transform.GetChild(i).tag == "OtherBoatsContainer")
                {
                    m_otherBoatsContainer = goBoats.transform.GetChild(i).gameObject;
                    break;
                }
            }
        }
        if (m_friendsBoatsContainer == null)
        {
            for (int i = 0; i < numChildren; ++i)
            {
                if (goBoats.transform.GetChild(i).tag == "FriendsBoatsContainer")
                {
                    m_friendsBoatsContainer = goBoats.transform.GetChild(i).gameObject;
                    break;
                }
            }
        }
        if (m_myBoatContainer == null)
        {
            for (int i = 0; i < numChildren; ++i)
            {
                if (goBoats.transform.GetChild(i).tag == "MyBoatContainer")
                {
                    m_myBoatContainer = goBoats.transform.GetChild(i).gameObject;
                    break;
                }
            }
        }
        if (m_ghostBoatsContainer == null)
        {
            for (int i = 0; i < numChildren; ++i)
            {
                if (goBoats.transform.GetChild(i).tag == "GhostBoatsContainer")
                {
                    m_ghostBoatsContainer = goBoats.transform.GetChild(i).gameObject;
                    break;
                }
            }
        }
        if (m_nearBoatsContainer == null)
        {
            for (int i = 0; i < numChildren; ++i)
            {
                if (goBoats.transform.GetChild(i).tag == "NearBoatsContainer")
                {
                    m_nearBoatsContainer = goBoats.transform.GetChild(i).gameObject;
                    break;
                }
            }
        }
        
        // A NaN resolution in the start data keeps the grid's current resolution.
        if (!float.IsNaN(m_enterRaceData.StartData.Resolution))
        {
            m_grid.Resolution = m_enterRaceData.StartData.Resolution;
        }
        m_grid.UpdateZoomValue();
            
        // A boat state ordered below racing gets a view centred on the race; otherwise the map
        // jumps to the boat's position.
        if (m_enterRaceData.CurrentBoatState.boatState.state < StateInRace.racing)
        {
            m_grid.CenterOnRace(m_enterRaceData.LegInfos);
        }
        else
        {
            m_grid.TeleportOnPosition(m_enterRaceData.CurrentBoatState.boatState.pos.lat, m_enterRaceData.CurrentBoatState.boatState.pos.lon);
        }

        m_raceCourseDisplayManager = new RaceCourseDisplayManager(m_grid, m_friendsBoatsContainer, m_otherBoatsContainer, m_myBoatContainer, m_ghostBoatsContainer, m_nearBoatsContainer);

        // The justEntered flag is consumed here, so the survey check only runs on a later load of
        // the same entry data.
        if(m_enterRaceData.CurrentBoatState.justEntered)
            m_enterRaceData.CurrentBoatState.justEntered = false;
        else
        {
            var g = Game.Instance;
            var rm = g != null ? g.ReducedModeManager : null;
            if (rm == null || rm.CurrentMode == ReducedModeManager.Mode.Normal)
            {
                // registered is divided by 1000 before adding ten days in seconds, so it is read
                // as milliseconds. Example: registered 1,000,000,000,000 gives 1,000,000,000 s,
                // and the popup can open once server time passes 1,000,864,000.
                if (Game.Instance != null && Game.Instance.PlayerDetails != null && !Game.Instance.PlayerDetails.isSurveyAnswered 
                    && TimeUtils.UnixTimeStampNowServer > Game.Instance.PlayerDetails.registered / 1000 + TimeUtils.DaysToSeconds(10))
                {
                    var lpm = Singleton<LobbyPopupManager>.Instance;
                    lpm.OpenPopupByTag("PopupSondage");
                }
            }
        }
        
        // Because the flag is set after the check, later loads see the survey as answered for as
        // long as this PlayerDetails object is kept.
        if (Game.Instance != null && Game.Instance.PlayerDetails != null)
        {
            // Temp force remove pop up sondage
            Game.Instance.PlayerDetails.isSurveyAnswered = true;
        }
        
        // Start becomes SetupOpponents, which lets Update begin loading.
        _NextUpdateState();
    }

    [System.Obsolete("You should call Game.Instance.GameSparksManager.GetFleet and _OnGetFleet now", false)]
    private void _OnGetOpponents(Services.GameSparks.ResponseGetOpponents response)
    {
        Debug.LogFormat("[_OnGetOpponents] response : {0}", response);
        
        var numExpectedOpponents = 0;
        
        // Instances
        var g = Game.Instance;
        var playersManager = g != null ? g.PlayersManager : null;

        if (playersManager != null)
        {
            if (response != null && response.IsValid)
            {
                if (response.BoatStates != null)
                {
                    // The logged count is the size of the response, including entries skipped
                    // below.
                    numExpectedOpponents = response.BoatStates.Count;

                    for (int i = 0; i < numExpectedOpponents; ++i)
                    {
                        Debug.LogFormat("[_OnGetOpponents] trying opponent deserialization #{0}", i+1);
                        
                        DataBoatState dataBoatState = response.BoatStates[i];
                        if (dataBoatState == null)
                        {
                            continue;
                        }
                        
                        Debug.LogFormat("[_OnGetOpponents] deserialized opponent with id {0}", dataBoatState._id.user_id);

                        if (string.IsNullOrEmpty(dataBoatState._id.user_id))
                        {
                            continue;
                        }

                        if (dataBoatState.type == "pilotBoat"
                                && (RaceInfos.StartDateTS + TimeUtils.HoursToSeconds(1) > TimeUtils.UnixTimeStampNowServer || RaceInfos.state != StateInRace.racing)
                            )
                        {
                            continue;
                        }
                        
                        var playerBase = playersManager.GetById(dataBoatState._id.user_id);
                        if (playerBase == null || !playerBase.IsMe)
                        {
                            playersManager.Add(dataBoatState, PlayerType.Opponent);
                        }
                    }
                }
            }
            
            Debug.LogFormat("Adding {0} opponents".ColorTo("addb00ff"), numExpectedOpponents.ToString().ColorTo("ffce00ff"));
        }
        else
        {
            Debug.LogError("Could not add any opponents as playersManager is nowhere to be found");
        }
        
        // Also, asking for followees
        var gsManager = g != null ? g.GameSparksManager : null;
        if (gsManager != null)
        {
            gsManager.GetFollowees(_OnGetFollowees, m_enterRaceData.RaceId, m_enterRaceData.LegNum);
        }
    }
    
    [System.Obsolete("You should call Game.Instance.GameSparksManager.GetFleet and _OnGetFleet now", false)]
    private void _OnGetFollowees(Services.GameSparks.ResponseGetOpponents response)
    {
        Debug.LogFormat("[_OnGetFollowees] response : {0}", response);

        int numFollowees = 0;
        
        // Instances
        var g = Game.Instance;
        var playersManager = g != null ? g.PlayersManager : null;

        if (playersManager != null)
        {
            if (response != null && response.IsValid)
            {
                if (response.BoatStates != null)
                {
                    numFollowees = response.BoatStates.Count;

                    for (int i = 0; i < numFollowees; ++i)
                    {
                        Debug.LogFormat("[_OnGetFollowees] trying followees deserialization #{0}", i+1);
                        
                        DataBoatState dataBoatState = response.BoatStates[i];
                        if (dataBoatState == null)
                        {
                            continue;
                        }

                        Debug.LogFormat("[_OnGetFollowees] deserialized followees with id {0}", dataBoatState._id.user_id);

                        if (string.IsNullOrEmpty(dataBoatState._id.user_id))
                        {
                            continue;
                        }
                        
                        // Unknown followees are added as opponents; known players other than the
                        // current one are only flagged.
                        var playerBase = playersManager.GetById(dataBoatState._id.user_id);
                        if (playerBase == null)
                        {
                            playerBase = Game.Instance.PlayersManager.Add(dataBoatState, PlayerType.Opponent);
                            playerBase.IsFollowee = true;
                        }
                        else if (!playerBase.IsMe)
                        {
                            playerBase.IsFollowee = true;
                        }
                    }
                }
            }
            
            Debug.LogFormat("Adding {0} opponents".ColorTo("addb00ff"), numFollowees.ToString().ColorTo("ffce00ff"));
        }
        else
        {
            Debug.LogError("Could not add any opponents as playersManager is nowhere to be found");
        }

        // Advances even on an invalid response or without a players manager, so loading continues
        // past this step.
        _NextUpdateState();
    }
    
    /// <summary>
    /// Merges a fleet response into the players manager and then advances the update state; at Play
    /// that advance does nothing, which lets _OnGetNearFleet reuse this method.
    /// </summary>
    private void _OnGetFleet(Services.GameSparks.ResponseGetOpponents response)
    {
        Debug.LogWarningFormat("[_OnGetFleet] response : {0}", (response != null ? response.ToString() : "null"));
        
        var numOpponents = 0;
        var numAddedArrivals = 0;
        
        // Instances
        var g = Game.Instance;
        var playersManager = g != null ? g.PlayersManager : null;

        if (playersManager != null)
        {
            Debug.LogWarningFormat("playersManager not null, num boat states : {0}", ((response != null && response.BoatStates != null) ? response.BoatStates.Count : 0).ToString());


            if (response != null && response.IsValid)
            {
                if (response.BoatStates != null)
                {
                    // As in the older path, the logged count is the response size, not the number
                    // of players added.
                    numOpponents = response.BoatStates.Count;

                    for (int i = 0; i < numOpponents; ++i)
                    {
                        Debug.LogFormat("[_OnGetFleet] trying opponent deserialization #{0}", i+1);
                        
                        DataBoatState dataBoatState = response.BoatStates[i];
                        if (dataBoatState == null)
                        {
                            continue;
                        }

                        Debug.LogFormat("[_OnGetFleet] deserialized opponent with id {0}", dataBoatState._id.user_id);

                        if (string.IsNullOrEmpty(dataBoatState._id.user_id))
                        {
                            continue;
                        }
                        
                        // Pilot boats are skipped in the first hour after race start and whenever
                        // the race state is not racing.
                        if (dataBoatState.type == "pilotBoat"
                                && (RaceInfos.StartDateTS + TimeUtils.HoursToSeconds(1) > TimeUtils.UnixTimeStampNowServer || RaceInfos.state != StateInRace.racing)
                            )
                        {
                            continue;
                        }

                        var playerBase = playersManager.GetById(dataBoatState._id.user_id);
                        if (playerBase == null)
                        {
                            // For types other than pilotBoat and real, only the first arrived boat
                            // in the response is added, and boats ordered below racing are
                            // skipped; the arrival count is taken before the racing check.
                            if ((dataBoatState.type != "pilotBoat" && dataBoatState.type != "real"))
                            {
                                if (dataBoatState.state == StateInRace.arrived)
                                {
                                    if (numAddedArrivals >= 1)
                                    {
                                        continue;
                                    }
                                    numAddedArrivals++;
                                }
                                
                                if (dataBoatState.state < StateInRace.racing)
                                {
                                    continue;
                                }
                            }
                            
                            // Near boats get their own player type and may be removed by the
                            // radar; other new boats may not.
                            var type = dataBoatState.flagNear ? PlayerType.OpponentNear : PlayerType.Opponent;
                            playerBase = Game.Instance.PlayersManager.Add(dataBoatState, type);
                            playerBase.CanBeRemovedByRadar = dataBoatState.flagNear;

                            if (dataBoatState.flagFollowed)
                            {
                                playerBase.IsFollowee = true;
                            }
                            if (dataBoatState.flagTeam)
                            {
                                playerBase.IsTeam = true;
                            }
                            if (dataBoatState.flagNear)
                            {
                                playerBase.IsNear = true;
                            }
                        }
                        else if (!playerBase.IsMe)
                        {
                            // Flags on an existing player are only ever set, never cleared, and
                            // CanBeRemovedByRadar is turned off for it.
                            if (dataBoatState.flagFollowed)
                            {
                                playerBase.IsFollowee = true;
                            }
                            if (dataBoatState.flagTeam)
                            {
                                playerBase.IsTeam = true;
                            }
                            if (dataBoatState.flagNear)
                            {
                                playerBase.IsNear = true;
                            }
                            playerBase.CanBeRemovedByRadar = false;
                        }
                    }
                }
            }

            Debug.LogFormat("Adding {0} opponents".ColorTo("addb00ff"), numOpponents.ToString().ColorTo("ffce00ff"));
        }
        else
        {
            Debug.LogError("Could not add any opponents as playersManager is nowhere to be found");
        }
        
        _NextUpdateState();
    }

    /// <summary>
    /// Disables the near-fleet button while the request runs; _OnGetNearFleet re-enables it only on
    /// an empty response.
    /// </summary>
    public void GetNearFleet()
    {
        BtnNearFleet bnf = Singleton<BtnNearFleet>.Instance;
        if(bnf != null)
            bnf.IsEnabled = false;

        Game.Instance.GameSparksManager.GetNearestFleet(_OnGetNearFleet, m_enterRaceData.RaceId, m_enterRaceData.LegNum, OnNearFleetFailed);
    }
    private void _OnGetNearFleet(Services.GameSparks.ResponseGetOpponents response)
    {
        // A null or empty response turns the button back on in its off position and adds nobody.
        if (response == null || response.BoatStates == null || response.BoatStates.Count == 0)
        {
            BtnNearFleet bnf = Singleton<BtnNearFleet>.Instance;
            if (bnf != null)
            {
                bnf.IsEnabled = true;
                bnf.IsOn = false;
            }
            return;
        }

        // Every returned boat is marked near before merging, so new ones become OpponentNear and
        // removable by the radar.
        response.BoatStates.ForEach(delegate (DataBoatState dbs)
        {
            dbs.flagNear = true;
        }
        );
        // Reuses the fleet merge; at Play its trailing _NextUpdateState has no effect.
        _OnGetFleet(response);

        if (m_raceCourseDisplayManager != null)
            m_raceCourseDisplayManager.UpdateNearFleet(true);
    }
    private void OnNearFleetFailed(Services.GameSparks.ResponseGetOpponents response)
    {
        // Only logs; the near-fleet button stays in the disabled state set by GetNearFleet.
        Debug.LogWarning("Can't get the fleet around me: " + response.ErrorMessageClean);
    }
    /// <summary>
    /// Disables the button and hides near boats in the display manager.
    /// </summary>
    public void HideNearFleet()
    {
        BtnNearFleet bnf = Singleton<BtnNearFleet>.Instance;
        if (bnf != null)
            bnf.IsEnabled = false;
        m_raceCourseDisplayManager.UpdateNearFleet(false);
    }

    /// <summary>
    /// Init callback from the SetupRaceCourse step: moves to Init and requests a full redraw.
    /// </summary>
    private void _OnBoatsLoaded()
    {
        Debug.Log("All boats loaded!".ColorTo("addb00ff"));
        _NextUpdateState();

        m_shouldForceRefresh = true;
    }
    
    /// <summary>
    /// Applies an end-of-leg preparation result: new leg infos are stored and saved locally when
    /// ids are positive, the new boat state is pushed to the viewer and loading states and to the
    /// current player, then prediction and controls are re-enabled. A null response does nothing.
    /// </summary>
    public void OnRacePrepValidated(Services.GameSparks.ResponseEndLegPrep response)
    {
        if (response == null)
        {
            return;
        }

        if (response.leg != null)
        {
            // The incoming leg takes the current LastLegUpdateTS, so replacing LegInfos keeps that
            // time.
            response.leg.lastUpdateTS = m_enterRaceData.LastLegUpdateTS;
            m_enterRaceData.LegInfos = response.leg;
            Debug.LogFormat("[StateRacePrep] Saving leg infos : {0}".ColorTo("ffce00ff"), response.leg);
            if (RaceInfos.raceId > 0 && RaceInfos.legNum > 0)
            {
                Game.Instance.LocalStorage.SaveObject<LegInfos>(response.leg, m_enterRaceData.LegInfosFilename);
            }
        }

        if (response.boatState != null)
        {
            m_enterRaceData.CurrentBoatState.boatState = response.boatState;

            // The free-cards popup opens only without unlimited cards; hasUnlimitedCards already
            // reads the boat state assigned just above.
            if(!hasUnlimitedCards && response.freeCardDeck.Sum > 0)
                Singleton<LobbyPopupManager>.Instance.TryOpenPopupByTag("PopupFreeCards", response.freeCardDeck);

            var g = Game.Instance;
            var fsm = g != null ? g.FSM : null;
            if (fsm != null)
            {
                // The viewer and loading states hold their own entry data, so their boat state is
                // replaced too when the containers exist.
                var stateInViewer = fsm.GetState<StateInViewer>();
                var stateInGameLoading = fsm.GetState<StateInGameLoading>();
                if (stateInViewer != null && stateInViewer.EnterRaceData != null && stateInViewer.EnterRaceData.CurrentBoatState != null)
                {
                    stateInViewer.EnterRaceData.CurrentBoatState.boatState = response.boatState;
                }
                if (stateInGameLoading != null && stateInGameLoading.EnterRaceData != null && stateInGameLoading.EnterRaceData.CurrentBoatState != null)
                {
                    stateInGameLoading.EnterRaceData.CurrentBoatState.boatState = response.boatState;
                }
            }
            PlayerMe Me = Game.Instance.PlayerManager.Me;

            if (Me != null)
                Me.BoatState = response.boatState;
        }

        // Prediction is started, activated and shown without the player and leg checks used in the
        // Init step.
        Game.Instance.PredictionManager.IsStarted = true;
        Game.Instance.PredictionManager.IsActive = true;
        Game.Instance.PredictionManager.Show();

        var cm = Singleton<ControlsPopupManager>.Instance;
        if (cm != null)
        {
            var ipm = Singleton<InfoPopupManager>.Instance;
            if (ipm != null)
            {
                ipm.CloseAllPopups();
            }

            cm.IsEnabled = true;
            // Any open info popups are closed before the main controls popup opens.
            cm.MainControlsPopup.Open();
        }

        RecordButtons recordButtons = Singleton<RecordButtons>.Instance;
        if(recordButtons != null)
        {
            recordButtons.RefreshStartStopButtons(true);
            recordButtons.RefreshFullpackButtons();
        }
    }
    
    /// <summary>
    /// The lobby is the named fallback, the same target used when wind loading is interrupted.
    /// </summary>
    public override string FallbackState()
    {
        return "StateInLobby";
    }


    /// <summary>
    /// Order matters: Update, the public helpers and _NextUpdateState compare these values as
    /// integers, and _NextUpdateState steps through them by adding one, from Start (0) to Play
    /// (11).
    /// </summary>
    public enum UpdateState
    {
        Start = 0,
        SetupOpponents,
        LoadingOpponents,
        SetupArrival,
        SetupWind,
        LoadingWind,
        SetupWindDisplay,
        SetupMap,
        SetupControls,
        SetupRaceCourse,
		Init,
		Play
    }
}
