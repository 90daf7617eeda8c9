/// <summary>
/// Represents another racer whose telemetry is read straight from the boat state: heading, TWA,
/// wind and speed. Each falls back to 0 when the state or value is missing, and wind in km/h is
/// knots times 1.852. The follower, team, near and radar-removal flags are stored in plain fields,
/// and radar removal defaults to allowed. Setting IsFollowee, including through the constructor
/// argument, also asks the current StateInGame, when it is the active FSM state, to reset this boat
/// via ResetBoatByUser. Heading writes go to the boat state and are dropped when there is none.
/// </summary>
public class PlayerOpponent : PlayerBase
{
    #region Fields
    private bool m_isFollowee;
    private bool m_isFollower;
    private bool m_isTeam;
    private bool m_isNear;
    private bool m_canBeRemoved = true;
    #endregion

    #region Constructor / Destructor
    public PlayerOpponent(DataBoatState boatState, bool isFollowed = false)
        : base(boatState)
    {
        IsFollowee = isFollowed;
    }

    public PlayerOpponent(PlayerBase playerFrom)
        : base(playerFrom)
    { }
    #endregion

    #region Getter / Setter
    public override bool IsFollowee
    {
        get => m_isFollowee;
        set
        {
            m_isFollowee = value;

            Game game = Game.Instance;
            FSM fsm = game != null ? game.FSM : null;
            StateInGame raceState = fsm != null ? fsm.CurrState as StateInGame : null;
            if (raceState != null)
                raceState.ResetBoatByUser(this);
        }
    }

    public override bool IsFollower { get => m_isFollower; set { m_isFollower = value; } }
    public override bool IsTeam { get => m_isTeam; set { m_isTeam = value; } }
    public override bool IsNear { get => m_isNear; set { m_isNear = value; } }
    public override bool CanBeRemovedByRadar { get => m_canBeRemoved; set { m_canBeRemoved = value; } }

    public override PlayerType PlayerType => PlayerType.Opponent;

    public override float    Heading
    {
        get => m_boatState != null ? m_boatState.heading : 0;
        set { if (m_boatState != null) m_boatState.heading = value; }
    }

    public override float Twa => m_boatState != null && m_boatState.twa != null ? m_boatState.twa.Value : 0f;
    public override float WindSpeedKnots => m_boatState != null && m_boatState.tws != null ? m_boatState.tws.Value : 0f;
    public override float WindSpeedKmh => m_boatState != null && m_boatState.tws != null ? m_boatState.tws.Value * 1.852f : 0f;
    public override float SpeedKnots => m_boatState != null ? m_boatState.speedKnots : 0f;
    #endregion
}
