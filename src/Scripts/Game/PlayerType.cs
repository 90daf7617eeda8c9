/// <summary>
/// Kind of a race player
/// </summary>
public enum PlayerType
{
    Me,
    Opponent,
    OpponentNear,
    Ghost,
}
