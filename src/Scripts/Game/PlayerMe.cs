/*
 * Models the local player's boat, preferring live values from the singleton heading, sail, program
 * and waypoint control managers over the stored boat state. Each live read is copied into a
 * TempData cache, so when a manager is absent the getters fall back to that cache. The boat state
 * is used only while the matching cache entry is still NaN (unset). Option and balance changes are
 * pushed to the boat-state copies held by the in-game, viewer and loading FSM states. Clear and
 * ClearTempData reset the cache, so boat-state values show through again.
 */
using static Constants;
using UnityEngine;

public class PlayerMe : PlayerBase
{
    #region Types
    /// <summary>
    /// Cache of the last values read from the control managers. NaN marks a value that has not been
    /// set yet, which lets the getters tell when to use the boat state instead.
    /// </summary>
    public class TempData
    {
        #region Fields
        public SailsId SailId;
        public Vector2 Position = Vector2.zero;
        public float Heading = float.NaN;
        public float SpeedKnots = float.NaN;
        public float Twa = float.NaN;
        public float TwsKnots = float.NaN;
        #endregion

        #region Getter / Setter
        /// <summary>
        /// Stored only as knots and converted with 1.852 in both directions, so the two units can
        /// never disagree. For example, 10 knots reads as 18.52 km/h, and writing 37.04 km/h stores
        /// 20 knots. NaN passes through unchanged both ways.
        /// </summary>
        public float TwsKmh
        {
            get
            {
                if (float.IsNaN(TwsKnots))
                    return float.NaN;

                return TwsKnots * 1.852f;
            }
            set
            {
                if (float.IsNaN(value))
                {
                    TwsKnots = float.NaN;
                    return;
                }

                TwsKnots = value / 1.852f;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Returns every entry to its unset state: NaN for the numeric values, None for the sail
        /// and zero for the position.
        /// </summary>
        public void Clear()
        {
            Heading = float.NaN;
            SpeedKnots = float.NaN;
            Twa = float.NaN;
            TwsKnots = float.NaN;
            SailId = SailsId.None;
            Position = Vector2.zero;
        }
        #endregion
    }
    #endregion Types

    #region Fields
    /// <summary>
    /// Created once per player and reset in place by Clear, never replaced.
    /// </summary>
    private TempData m_tempData = new TempData();
    #endregion

    #region Constructor / Destructor
    public PlayerMe(DataBoatState boatState, GameObject boatGameObject = null)
        : base(boatState, boatGameObject)
    { }

    public PlayerMe(PlayerBase playerFrom)
        : base(playerFrom)
    { }
    #endregion

    #region Getter / Setter
    public override bool IsFollowee { get => false; set { } }
    public override bool IsFollower { get => false; set { } }
    public override bool IsTeam { get => false; set { } }
    public override bool IsNear { get => false; set { } }
    public override bool CanBeRemovedByRadar { get => false; set { } }
    public override PlayerType PlayerType => PlayerType.Me;

    public SailsId AutoSailId { get; set; }

    /// <summary>
    /// The boat state keeps the auto-sail end time in milliseconds. This is null when there is no
    /// boat state or no end time.
    /// </summary>
    public long? AutoSailEndTimestampMS => m_boatState != null && m_boatState.tsEndOfAutoSail != null ? (long?)m_boatState.tsEndOfAutoSail.Value : null;
    /// <summary>
    /// Integer division truncates, so 1234567 ms reads as 1234 s. Writing 1234 stores 1234000 ms,
    /// so the sub-second part is lost in a round trip. Writing null clears the end time, and writes
    /// are ignored without a boat state.
    /// </summary>
    public long? AutoSailEndTimestampS
    {
        get => m_boatState != null && m_boatState.tsEndOfAutoSail != null ? (long?)(m_boatState.tsEndOfAutoSail.Value / 1000) : null;
        set
        {
            if (m_boatState == null)
                return;

            m_boatState.tsEndOfAutoSail = value != null ? (long?)(value.Value * 1000) : null;
        }
    }

    /// <summary>
    /// With a HeadingControlManager present, its heading is returned and cached. Without one, the
    /// cached heading wins as soon as it has been set. The boat state is used only while the cache
    /// is NaN, and NaN itself is returned if there is no boat state either.
    /// </summary>
    public override float Heading
    {
        get
        {
            HeadingControlManager temp = Singleton<HeadingControlManager>.Instance;
            if (temp != null)
            {
                return m_tempData.Heading = temp.Heading;
            }
            else
            {
                if (m_boatState != null && float.IsNaN(m_tempData.Heading))
                    return m_boatState.heading;

                return m_tempData.Heading;
            }
        }
        // The value is always cached, even when it is also forwarded to the manager, so a later
        // read without the manager still returns it.
        set
        {
            HeadingControlManager temp = Singleton<HeadingControlManager>.Instance;
            if (temp != null)
            {
                temp.SetHeading(value);
            }
            m_tempData.Heading = value;
        }
    }

    /// <summary>
    /// Follows the Heading pattern, but the boat-state TWA is used only when it is non-null and not
    /// NaN. If nothing is available the result is 0 rather than NaN.
    /// </summary>
    public override float Twa
    {
        get
        {
            HeadingControlManager headingControlManager;
            if ((headingControlManager = Singleton<HeadingControlManager>.Instance) != null)
            {
                return m_tempData.Twa = headingControlManager.Twa;
            }
            else
            {
                if (m_boatState != null && m_boatState.twa != null && !float.IsNaN(m_boatState.twa.Value) && float.IsNaN(m_tempData.Twa))
                    return m_boatState.twa.Value;

                return !float.IsNaN(m_tempData.Twa) ? m_tempData.Twa : 0;
            }
        }
    }

    /// <summary>
    /// Caching through TwsKmh stores the value as knots, so WindSpeedKnots sees the same cached
    /// wind in its own unit. Without the manager, the boat state's km/h value is used only while
    /// its tws is valid and the cache is unset.
    /// </summary>
    public override float WindSpeedKmh
    {
        get
        {
            HeadingControlManager headingControlManager;
            if ((headingControlManager = Singleton<HeadingControlManager>.Instance) != null)
            {
                float    value = headingControlManager.WindSpeedKmh;

                m_tempData.TwsKmh = value;
                return value;
            }
            else
            {
                if (m_boatState != null && m_boatState.tws != null && !float.IsNaN(m_boatState.tws.Value) && float.IsNaN(m_tempData.TwsKnots))
                    return m_boatState.twsInKm;

                return !float.IsNaN(m_tempData.TwsKnots) ? m_tempData.TwsKmh : 0;
            }
        }
    }

    /// <summary>
    /// Shares the TwsKnots cache with WindSpeedKmh, so either getter refreshes it for the other.
    /// </summary>
    public override float WindSpeedKnots
    {
        get
        {
            HeadingControlManager headingControlManager;
            if ((headingControlManager = Singleton<HeadingControlManager>.Instance) != null)
            {
                return m_tempData.TwsKnots = headingControlManager.WindSpeedKnots;
            }
            else
            {
                if (m_boatState != null && m_boatState.tws != null && !float.IsNaN(m_boatState.tws.Value) && float.IsNaN(m_tempData.TwsKnots))
                    return m_boatState.tws.Value;

                return !float.IsNaN(m_tempData.TwsKnots) ? m_tempData.TwsKnots : 0;
            }
        }
    }

    /// <summary>
    /// The raw id is cached while the manager's resolved id is returned. Without the manager, any
    /// cached id at or above Auto collapses to Auto, which treats raw values from Auto upward as
    /// auto mode.
    /// </summary>
    public override SailsId     SailId
    {
        get
        {
            SailControlManager sailControlManager;
            if ((sailControlManager = Singleton<SailControlManager>.Instance) != null)
            {
                m_tempData.SailId = sailControlManager.RawSailId;
                return sailControlManager.SailId;
            }
            else
            {
                if (m_tempData.SailId >= SailsId.Auto)
                    return SailsId.Auto;

                return m_tempData.SailId;
            }
        }
    }

    /// <summary>
    /// Without the manager, ids above Auto are mapped back by subtracting 10, and ids below Auto
    /// are returned unchanged. An id of exactly Auto has no underlying sail and yields None.
    /// </summary>
    public SailsId      SailIdNoAuto
    {
        get
        {
            SailControlManager sailControlManager;
            if ((sailControlManager = Singleton<SailControlManager>.Instance) != null)
            {
                m_tempData.SailId = sailControlManager.RawSailId;
                return sailControlManager.SailIdNoAuto;
            }
            else
            {
                if (m_tempData.SailId > SailsId.Auto)
                    return m_tempData.SailId - 10;

                if (m_tempData.SailId < SailsId.Auto)
                    return m_tempData.SailId;

                return SailsId.None;
            }
        }
    }

    /// <summary>
    /// Refreshes the cache from the manager when one exists. Otherwise it returns the last cached
    /// id, which is None after Clear.
    /// </summary>
    public SailsId      RawSailId
    {
        get
        {
            SailControlManager sailControlManager;
            if ((sailControlManager = Singleton<SailControlManager>.Instance) != null)
            {
                return m_tempData.SailId = sailControlManager.RawSailId;
            }
            return m_tempData.SailId;
        }
    }

    /// <summary>
    /// This and the following three flags read false whenever their control manager singleton does
    /// not exist.
    /// </summary>
    public override bool        IsAutoTwaActivated
    {
        get
        {
            HeadingControlManager headingControlManager;
            if ((headingControlManager = Singleton<HeadingControlManager>.Instance) != null)
            {
                return headingControlManager.IsAutoTwaActivated;
            }

            return false;
        }
    }

    public bool        IsAutoSailActivated
    {
        get
        {
            SailControlManager sailControlManager;
            if ((sailControlManager = Singleton<SailControlManager>.Instance) != null)
            {
                return sailControlManager.IsAutoSailActivated;
            }

            return false;
        }
    }

    public bool        IsProgramActivated
    {
        get
        {
            ProgramControlManager programControlManager;
            if ((programControlManager = Singleton<ProgramControlManager>.Instance) != null)
            {
                return programControlManager.IsProgramActivated;
            }

            return false;
        }
    }

    /// <summary>
    /// Waypoint mode counts as active whenever the manager holds any waypoints.
    /// </summary>
    public bool IsWaypointActivated
    {
        get
        {
            WaypointsControlManager waypointsControlManager;
            if ((waypointsControlManager = Singleton<WaypointsControlManager>.Instance) != null)
            {
                return waypointsControlManager.HasWaypoints;
            }

            return false;
        }
    }

    /// <summary>
    /// Returns 0 when the boat state is at or beyond aground in the StateInRace ordering. It also
    /// returns 0 when the current FSM state is StateInGame and the race reports aground or an ended
    /// leg.
    /// </summary>
    public override float SpeedKnots
    {
        get
        {
            if (m_boatState != null && m_boatState.state >= StateInRace.aground)
                return 0;

            Game        game            = Game.Instance;
            FSM         fsm             = game != null ? game.FSM : null;
            StateInGame raceState       = fsm != null ? fsm.CurrState as StateInGame : null;
            if (raceState != null && raceState.RaceInfos != null 
            && (raceState.RaceInfos.problem == RaceProblem.aground || raceState.RaceInfos.status == LegStatus.ended))
            {
                return 0;
            }
            // When the sail, heading and VPP sources are all present, the speed is computed and
            // cached. If any is missing, the last cached speed is returned, which is NaN until the
            // first computation and again after Clear.
            SailControlManager sailControlManager = Singleton<SailControlManager>.Instance;
            if (sailControlManager != null)
            {
                SailsId         sailId = sailControlManager.SailIdNoAuto;
                if (sailControlManager.IsSailValid(sailId, true))
                {
                    HeadingControlManager headingControlManager = Singleton<HeadingControlManager>.Instance;
                    if (headingControlManager != null)
                    {
                        VPPDataManager  vppManager = game != null ? game.VPPDataManager : null;
                        if (vppManager != null)
                        {
                            // The VPP lookup takes the non-auto sail as an int, with the heading
                            // manager's wind in km/h and its TWA.
                            return m_tempData.SpeedKnots = vppManager.GetVPPSpeedKnots((int)sailId, headingControlManager.WindSpeedKmh, headingControlManager.Twa);
                        }
                    }
                }
                return m_tempData.SpeedKnots;
            }
            return m_tempData.SpeedKnots;
        }
    }
    #endregion

    #region Public Methods
    /// <summary>
    /// Without a boat state, a warning is logged and the result is false.
    /// </summary>
    public bool IsFullOptions(bool shouldCheckSkin = false)
    {
        if (m_boatState == null)
        {
            Debug.LogWarning("[PlayerMe][IsFullOptions] The player does not have a boat state".ColorTo("ffce00ff"));
            return false;
        }

        return m_boatState.IsFullOption(shouldCheckSkin);
    }

    /// <summary>
    /// Same no-boat-state handling as IsFullOptions.
    /// </summary>
    public bool HasOption(BoatOptionType option)
    {
        if (m_boatState == null)
        {
            Debug.LogWarning("[PlayerMe][HasOption] The player does not have a boat state".ColorTo("ffce00ff"));
            return false;
        }

        return m_boatState.HasOption(option);
    }

    /// <summary>
    /// The player's own boat state is overwritten first, even when no FSM exists. The options are
    /// then copied into each of the three FSM states that exist, so whichever one reads its boat
    /// state later sees the same options. Any null link in a chain skips only that state.
    /// </summary>
    public void SetOptions(BoatOptionType options)
    {
        if (m_boatState != null)
            m_boatState.options = options;

        Game game = Game.Instance;
        FSM fsm = game != null ? game.FSM : null;

        if (fsm == null)
            return;

        StateInGame         raceState = fsm.GetState<StateInGame>();
        StateInViewer       viewerState = fsm.GetState<StateInViewer>();
        StateInGameLoading  loadingState = fsm.GetState<StateInGameLoading>();

        if (raceState != null && raceState.EnterRaceData != null && raceState.EnterRaceData.CurrentBoatState != null 
        && raceState.EnterRaceData.CurrentBoatState.boatState != null)
            raceState.EnterRaceData.CurrentBoatState.boatState.options = options;

        if (viewerState != null && viewerState.EnterRaceData != null && viewerState.EnterRaceData.CurrentBoatState != null 
        && viewerState.EnterRaceData.CurrentBoatState.boatState != null)
            viewerState.EnterRaceData.CurrentBoatState.boatState.options = options;

        if (loadingState != null && loadingState.EnterRaceData != null && loadingState.EnterRaceData.CurrentBoatState != null 
        && loadingState.EnterRaceData.CurrentBoatState.boatState != null)
            loadingState.EnterRaceData.CurrentBoatState.boatState.options = options;

    }

    /// <summary>
    /// Flags are only ever added, never removed. For example, existing A plus added B gives A|B,
    /// and adding A again changes nothing.
    /// </summary>
    public void AddOptions(BoatOptionType options)
    {
        if (m_boatState != null)
            m_boatState.options |= options; // This method is a merge of the old and new options

        Game game = Game.Instance;
        FSM fsm = game != null ? game.FSM : null;

        if (fsm == null)
            return;

        StateInGame         raceState = fsm.GetState<StateInGame>();
        StateInViewer       viewerState = fsm.GetState<StateInViewer>();
        StateInGameLoading  loadingState = fsm.GetState<StateInGameLoading>();

        if (raceState != null && raceState.EnterRaceData != null && raceState.EnterRaceData.CurrentBoatState != null && raceState.EnterRaceData.CurrentBoatState.boatState != null)
            raceState.EnterRaceData.CurrentBoatState.boatState.options |= options; // This method is a merge of the old and new options

        if (viewerState != null && viewerState.EnterRaceData != null && viewerState.EnterRaceData.CurrentBoatState != null && viewerState.EnterRaceData.CurrentBoatState.boatState != null)
            viewerState.EnterRaceData.CurrentBoatState.boatState.options |= options; // This method is a merge of the old and new options

        if (loadingState != null && loadingState.EnterRaceData != null && loadingState.EnterRaceData.CurrentBoatState != null && loadingState.EnterRaceData.CurrentBoatState.boatState != null)
            loadingState.EnterRaceData.CurrentBoatState.boatState.options |= options; // This method is a merge of the old and new options
    }

    /// <summary>
    /// The balance is stored only in the FSM states' CurrentBoatState, not on this player. Nothing
    /// happens when there is no FSM.
    /// </summary>
    public void SetBalance(DataBalance balance)
    {
        Game game = Game.Instance;
        FSM fsm = game != null ? game.FSM : null;

        if (fsm == null)
            return;

        StateInGame         raceState = fsm.GetState<StateInGame>();
        StateInViewer       viewerState = fsm.GetState<StateInViewer>();
        StateInGameLoading  loadingState = fsm.GetState<StateInGameLoading>();

        if (raceState != null && raceState.EnterRaceData != null && raceState.EnterRaceData.CurrentBoatState != null)
            raceState.EnterRaceData.CurrentBoatState.balance = balance;

        if (viewerState != null && viewerState.EnterRaceData != null && viewerState.EnterRaceData.CurrentBoatState != null)
            viewerState.EnterRaceData.CurrentBoatState.balance = balance;

        if (loadingState != null && loadingState.EnterRaceData != null && loadingState.EnterRaceData.CurrentBoatState != null)
            loadingState.EnterRaceData.CurrentBoatState.balance = balance;
    }

    /// <summary>
    /// The comparison is strict and in whole seconds. With an end of 1000 s, a query at 999 returns
    /// true and a query at 1000 returns false. An end of 1000999 ms truncates to 1000 s, and a
    /// missing end time returns false.
    /// </summary>
    public bool WillAutoSailsBeActivated(long timestampS)
    {
        long? endTimestampS = AutoSailEndTimestampS;
        if (endTimestampS == null)
            return false;

        return endTimestampS.Value > timestampS;
    }

    /// <summary>
    /// Dropping the boat state makes the boat-state-backed getters fall back to the cache. The boat
    /// GameObject is destroyed through Unity and its reference nulled, then the cache is reset as
    /// well.
    /// </summary>
    public void Clear()
    {
        m_boatState = null;

        if (BoatGameObject != null)
        {
            Object.Destroy(BoatGameObject);
            BoatGameObject = null;
        }

        m_tempData.Clear();
    }

    /// <summary>
    /// Resets only the cache, keeping the boat state and GameObject, so boat-state values show
    /// through again where the getters allow.
    /// </summary>
    public void ClearTempData()
    {
        m_tempData.Clear();
    }
    #endregion
}
