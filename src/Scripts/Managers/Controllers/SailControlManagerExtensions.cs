/// <summary>
/// The sail calls the race files make in their short forms
/// </summary>
public static class SailControlManagerExtensions
{
    /// <summary>
    /// Best sail here and now: among the owned ones (optimalWithSailLevel), or among all sails
    /// </summary>
    public static Constants.SailsId GetBestSail(this SailControlManager sailControlManager, bool optimalWithSailLevel = true)
    {
        return sailControlManager.GetBestSail(optimalWithSailLevel);
    }

    // A sail chosen by the player: sent to the server
    public static void SetSail(this SailControlManager sailControlManager, string stackTrace, Constants.SailsId sailId)
    {
        sailControlManager.SetSail(stackTrace, sailId, true);
    }
}
