/// <summary>
/// Bounds of the sail ids a boat state can carry
/// </summary>
public static class BoatSailType
{
  // Highest valid sail id (the auto light gennaker)
  public const Constants.SailsId VG = Constants.SailsId.AutoLightGnk;
}
