/// <summary>
/// Type of a race, as the server names it
/// </summary>
public enum RaceType
{
    leg,
    record,
    race,
    classic,
    regular,
}
