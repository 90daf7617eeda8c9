/// <summary>
/// The stealth call the race files make in its short form
/// </summary>
public static class StealthControlManagerExtensions
{
    // Re-applies the current stealth state (its button and quantity), nothing sent
    public static void SetStealthMode(this StealthControlManager stealthControlManager)
    {
        stealthControlManager.SetStealthMode(stealthControlManager.stealthMode, stealthControlManager.nextTS, false);
    }
}
