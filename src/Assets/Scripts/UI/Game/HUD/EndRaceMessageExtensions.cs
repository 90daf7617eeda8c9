/// <summary>
/// The end-of-race message call RefreshManager makes without saying whether the boat was disqualified
/// </summary>
public static class EndRaceMessageExtensions
{
    // Disqualified when my boat's state says so
    public static void Show(this EndRaceMessage endRaceMessage)
    {
        PlayerMe me = Game.Instance != null && Game.Instance.PlayersManager != null ? Game.Instance.PlayersManager.Me : null;
        endRaceMessage.Show(me != null && me.State == StateInRace.dsq);
    }
}
