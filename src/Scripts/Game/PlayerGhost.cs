/// <summary>
/// Represents a ghost boat as a player that is never followed, following, a team mate, nearby or
/// removable by radar; writes to those flags are ignored. Heading is read from and written to the
/// boat state, with 0 returned and writes dropped when there is none. Twa comes from a private
/// field rather than the boat state.
/// </summary>
public class PlayerGhost : PlayerBase
{
    #region Fields
    public bool     IsLeader;

    private float   m_twa;
    #endregion

    #region Constructor / Destructor
    public PlayerGhost(DataBoatState boatState)
        : base(boatState)
    { }

    public PlayerGhost(PlayerBase playerFrom)
        : base(playerFrom)
    { }
    #endregion

    #region Getter / Setter
    public override PlayerType PlayerType => PlayerType.Ghost;
    public override bool IsFollowee { get => false; set { } }
    public override bool IsFollower { get => false; set { } }
    public override bool IsTeam { get => false; set { } }
    public override bool IsNear { get => false; set { } }
    public override bool CanBeRemovedByRadar { get => false; set { } }
    public override float Heading
    {
        get => m_boatState != null ? m_boatState.heading : 0; 
        set { if (m_boatState != null) m_boatState.heading = value; }
    }

    public override float Twa => m_twa;
    #endregion
}
