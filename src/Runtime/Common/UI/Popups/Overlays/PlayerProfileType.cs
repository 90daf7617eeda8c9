/// <summary>
/// Which profile a player card shows, passed in place of the leg number (PlayerCardArg):
/// DEFAULT is the player's generic profile, out of any leg.
/// </summary>
public enum PlayerProfileType
{
	DEFAULT = 0,
}
