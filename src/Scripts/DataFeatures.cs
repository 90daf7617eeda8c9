/// <summary>
/// Game features switched on or off (Game.Features)
/// </summary>
public struct DataFeatures
{
  // Fleet refresh button in the race ranking HUD
  public bool fleet_refresh;

  public DataFeatures FromDefault()
  {
    fleet_refresh = true;
    return this;
  }
}
