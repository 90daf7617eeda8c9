/*
 * Wraps a boat state record in a player model whose type and relationship flags are supplied by
 * derived classes. Most getters read from the held DataBoatState and fall back to defaults when it
 * is null. Coordinates are cached separately, so they can be overridden and refilled lazily.
 * Checkpoint progress comes from per-group counters and is used to pick the next displayed
 * checkpoint. A track refresh sends a GameSparks request only while the game is in an in-game
 * state and reduced mode is not active; the response handler calls the stored callback once and
 * then clears it.
 */
using static Constants;
using System.Collections.Generic;
using UnityEngine;
using Services.GameSparks;

public abstract class PlayerBase
{
    #region Fields
    /// <summary>
    /// May be null: most getters guard against that, but Heading, Twa, SailId and a Coords read
    /// with a NaN component all require it to be non-null.
    /// </summary>
    protected DataBoatState         m_boatState;
    protected string                m_id;
    /// <summary>
    /// Holds longitude in x and latitude in y; a NaN component is refilled from the boat state
    /// position on the next Coords read.
    /// </summary>
    protected Vector2               m_coords;
    #endregion

    #region Constructor / Destructor
    public PlayerBase(DataBoatState boatState, GameObject boatGameObject = null)
    {
        // Both constructors go through Update, so construction and later refreshes share one path,
        // and BoatInfos is set through the BoatState setter.
        Update(boatState, boatGameObject);
    }

    public PlayerBase(PlayerBase playerFrom)
    {
        Update(playerFrom);
    }
    #endregion

    #region Getter / Setter
    public abstract PlayerType PlayerType { get; }
    public abstract bool IsFollowee { get; set; }
    public abstract bool IsFollower { get; set; }
    public abstract bool IsTeam { get; set; }
    public abstract bool IsNear { get; set; }
    public abstract bool CanBeRemovedByRadar { get; set; }

    public string Id
    {
        // Besides returning the user id, the getter caches it in m_id; it returns null when no
        // state is held.
        get => m_boatState != null ? m_id = m_boatState._id.user_id : null;
    }

    public DataBoatState BoatState
    {
        get => m_boatState;
        // Keeps BoatInfos in step with the state, so clearing the state resets BoatInfos to
        // defaults instead of leaving stale data.
        set
        {
            m_boatState = value;
            if (value == null)
                BoatInfos = BoatInfos.FromDefault();
            else
                BoatInfos = value.boat;
        }
    }

    public bool IsMe => PlayerType == PlayerType.Me;

    public string Status
    {
        // Falls back to "normal" when there is no state or when PlayerStatus.IsValid rejects its
        // type.
        get => m_boatState != null && PlayerStatus.IsValid(m_boatState.type) ? m_boatState.type : "normal";
    }

    public BoatInfos        BoatInfos           { get; protected set; }
    public GameObject       BoatGameObject      { get; set; }
    public int              Rank                => m_boatState != null ? m_boatState.rank : 0;

    public virtual Vector2 Coords
    {
        get
        {
            // Each axis is checked on its own, so setting only Latitude to NaN makes the next read
            // restore y from pos.lat while the overridden x is kept.
            if (float.IsNaN(m_coords.x))
                m_coords.x = m_boatState.pos.lon;

            if (float.IsNaN(m_coords.y))
                m_coords.y = m_boatState.pos.lat;

            return m_coords;
        }

        set { m_coords = value; }
    }

    public virtual float Latitude
    {
        get => Coords.y;
        protected set { m_coords.y = value; }
    }

    public virtual float Longitude
    {
        get => Coords.x;
        protected set { m_coords.x = value; }
    }

    public virtual float        Heading             { get => m_boatState.heading; set => m_boatState.heading = value; }

    /// <summary>
    /// A missing twa reads as 0.
    /// </summary>
    public virtual float        Twa                 => m_boatState.twa != null ? m_boatState.twa.Value : 0f;
    public virtual float        WindSpeedKmh        { get; private set; }
    public virtual float        WindSpeedKnots      { get; private set; }
    public virtual SailsId      SailId              { get => m_boatState.sail; set => m_boatState.sail = value; }
    public virtual float        SpeedKnots          { get; private set; }

    public virtual bool         IsAutoTwaActivated { get; set; }

    /// <summary>
    /// Both distances read 0 when no state is held.
    /// </summary>
    public virtual float?       DistanceRemainingMiles =>   m_boatState != null ? m_boatState.distanceToEnd : 0f;
    public virtual float?       DistanceDoneMiles =>        m_boatState != null ? m_boatState.distanceFromStart : 0f;
    
    /// <summary>
    /// Groups are numbered from 1, and the first group whose counter is zero is the next to
    /// complete. For example, counters [2,1,0,0] give 3, [1,1] gives 3 (one past the last group),
    /// and null or empty counters give 1.
    /// </summary>
    public int NextCheckpointGroup
    {
        get
        {
            int count;
            
            if (m_boatState == null 
            || m_boatState.gateGroupCounters == null 
            || (count = m_boatState.gateGroupCounters.Count) == 0)
                return 1;

            for (int i = 0; i < count; i++)
                if (m_boatState.gateGroupCounters[i] == 0)
                    return i + 1;

            return count + 1;
        }
    }

    /// <summary>
    /// True when there is no state or there are no counters; otherwise every counter must be
    /// non-zero, so [2,1,0] gives false.
    /// </summary>
    public bool HasValidatedAllCheckpoints
    {
        get
        {
            int count;
            if (m_boatState == null)
                return true;

            if (m_boatState.gateGroupCounters == null || (count = m_boatState.gateGroupCounters.Count) == 0)
                return true;

            for (int i = 0; i < count; i++)
                if (m_boatState.gateGroupCounters[i] == 0)
                    return false;

            return true;
        }
    }

    public StateInRace State => m_boatState != null ? m_boatState.state : StateInRace.waiting;

    [System.Obsolete("No longer used in RALTELIX 3")]
    public virtual bool         IsUsingMetric       { get; set; }
    public virtual string       Name                { get; set; }
    public virtual string       Country             { get; set; }
    /// <summary>
    /// Falls back to Constants.MainColorBoatDefault when there is no state or Color1 is unset.
    /// </summary>
    public Color                Color1              => m_boatState != null && m_boatState.boat.display.Color1.HasValue        ? m_boatState.boat.display.Color1.Value : Constants.MainColorBoatDefault;
    public Color?               Color2              => m_boatState != null ? m_boatState.boat.display.Color2 : null;

    /// <summary>
    /// Builds a new list on each read. Jib and Spi are always present, and each option adds its
    /// sails; for example, light plus reach gives Jib, Spi, LightJib, LightGnk, Code0.
    /// </summary>
    public List<SailsId>        OwnedSails          {
        get
        {
            List<SailsId> result = new List<SailsId>();
            result.Add(SailsId.Jib);
            result.Add(SailsId.Spi);

            if (m_boatState == null)
                return result;

            if (m_boatState.HasOption(BoatOptionType.light))
            {
                result.Add(SailsId.LightJib);
                result.Add(SailsId.LightGnk);
            }

            if (m_boatState.HasOption(BoatOptionType.heavy))
            {
                result.Add(SailsId.Staysail);
                result.Add(SailsId.HeavyGnk);
            }

            if (m_boatState.HasOption(BoatOptionType.reach))
                result.Add(SailsId.Code0);

            return result;
        }
    }
    #endregion

    #region Public Methods
    /// <summary>
    /// Assumes checkpoints are ordered by group. The local group counter advances by one whenever
    /// an entry's group differs from it, so it tracks position rather than copying the stored
    /// value. Entries before the target group and entries with display none are skipped. For
    /// example, groups [1,1,2,3] with NextCheckpointGroup 2 return index 2 unless it is hidden.
    /// </summary>
    public CheckpointInfos? GetNextVisibleCheckpoint(List<CheckpointInfos> checkpoints)
    {
        int checkpointCount = checkpoints != null ? checkpoints.Count : 0;
        if (checkpointCount == 0)
            return null;

        int checkpointGroupToComplete = NextCheckpointGroup;
        int curCheckpointIndex;
        int curCheckpointGroup = 1;

        for (curCheckpointIndex = 0; curCheckpointIndex < checkpointCount; curCheckpointIndex++)
        {
            if (checkpoints[curCheckpointIndex].group != curCheckpointGroup)
                curCheckpointGroup++;

            if (curCheckpointGroup < checkpointGroupToComplete)
                continue;

            if (checkpoints[curCheckpointIndex].display == CheckpointInfos.Display.none)
                continue;

            return checkpoints[curCheckpointIndex];
        }

        return null;
    }

    /// <summary>
    /// Copies references only, so both players afterwards share the same DataBoatState object.
    /// </summary>
    public void Update(PlayerBase playerFrom)
    {
        BoatState               = playerFrom.BoatState;
        BoatGameObject          = playerFrom.BoatGameObject;
    }

    public void Update(ResponseGetUserCard userCard)
    {
        Name = userCard.displayName;
        Country = userCard.country;
    }

    /// <summary>
    /// A null game object keeps the current one. A non-null state resets the coordinates from pos
    /// and discards any override; a null state leaves them untouched.
    /// </summary>
    public void Update(DataBoatState boatState, GameObject boatGameObject = null)
    {
        BoatState = boatState;
        if (boatGameObject != null)
            BoatGameObject = boatGameObject;

        if (boatState != null)
            m_coords = new Vector2(boatState.pos.lon, boatState.pos.lat);
    }

    /// <summary>
    /// The running flag stops overlapping requests, and the callback and display wait here until
    /// the response arrives.
    /// </summary>
    bool                    trackServiceRunning;
    System.Action<BoatDisplay> trackCallback;
    BoatDisplay                boatDisplay;
    public List<TrajectoryPoint> trajectoryPoints;
    /// <summary>
    /// Clears the running flag first so that a new refresh can start. Errors are logged, but any
    /// points in the response are still used, and an empty list is stored as null. The saved
    /// callback is called once with the saved display, and then both are cleared.
    /// </summary>
    void ResponseGetBoatTrack(ResponseGetBoatTrack response)
    {
        trackServiceRunning = false;
        if (response != null)
        {
            if (response.HasGSErrors || response.HasRCError)
            {
                Debug.LogError("ResponseGetBoatTrack : GSERRORS :" + response.HasGSErrors + " RCERROR : " + response.HasRCError);
                Debug.LogError(response.RCError.Message);
            }
        }

        trajectoryPoints = response != null && response.trajectoryPoints != null && response.trajectoryPoints.Count > 0 ? response.trajectoryPoints : null;

        if (trackCallback != null)
            trackCallback(boatDisplay);

        trackCallback = null;
        boatDisplay = null;
    }

    /// <summary>
    /// If no callback is pending, this one is stored even when a request is already in flight, so
    /// it fires on that request's response. Starting a new request overwrites both the callback and
    /// the display.
    /// </summary>
    public void RefreshTrack(System.Action<BoatDisplay> _callback = null, BoatDisplay _boatDisplay = null)
    {
        if (State < StateInRace.started)
            return; // no track yet if not in race

        if (trackCallback == null)
        {
            trackCallback = _callback;
            boatDisplay = _boatDisplay;
        }

        Game game = Game.Instance;

        ReducedModeManager reducedModeManager = game != null ? game.ReducedModeManager : null;
        // A missing manager counts as normal mode. In reduced mode no request is sent and a stored
        // callback waits for a later refresh.
        if (reducedModeManager == null || reducedModeManager.CurrentMode == ReducedModeManager.Mode.Normal)
        {
            if (!trackServiceRunning)
            {
                FSM fsm = game != null ? game.FSM : null;
                StateInGame gameState = fsm != null ? fsm.CurrState as StateInGame : null;
                if (gameState != null)
                {
                    trackServiceRunning = true;
                    trackCallback       = _callback;
                    boatDisplay         = _boatDisplay;

                    // Uses the race id and leg number of the current in-game state and routes the
                    // response to ResponseGetBoatTrack.
                    Game.Instance.GameSparksManager.GetBoatTrack(ResponseGetBoatTrack, Id, gameState.RaceInfos.raceId, gameState.RaceInfos.legNum);
                }
            }
        }
    }
    #endregion
}
