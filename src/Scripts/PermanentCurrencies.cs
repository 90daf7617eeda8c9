/// <summary>
/// Currencies the player keeps from race to race (Game.PermanentCredits)
/// </summary>
public struct PermanentCurrencies
{
  public int Credits;
}
