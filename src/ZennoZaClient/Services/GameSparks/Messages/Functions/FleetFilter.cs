/// <summary>
/// Boats asked for in Game_GetFleet (sent by name)
/// </summary>
public enum FleetFilter
{
    opponents,
    followed,
    team,
    nearest,
}
