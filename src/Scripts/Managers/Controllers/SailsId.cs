// The race part of Constants: the sail ids
public static partial class Constants
{
    /// <summary>
    /// Sail ids as the server sends them; Auto (10) and above are the auto-sail ids (10 + sail id)
    /// </summary>
    public enum SailsId
    {
        None = 0,
        none = None,
        Jib = 1,
        Spi = 2,
        Staysail = 3,
        LightJib = 4,
        Code0 = 5,
        HeavyGnk = 6,
        LightGnk = 7,
        Auto = 10,
        all = Auto,
        AutoJib = 11,
        AutoSpi = 12,
        AutoStaysail = 13,
        AutoLightJib = 14,
        AutoCode0 = 15,
        AutoHeavyGnk = 16,
        AutoLightGnk = 17,
    }
}
