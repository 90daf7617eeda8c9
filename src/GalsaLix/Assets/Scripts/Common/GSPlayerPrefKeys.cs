// This struct manages all the keys for PlayerPrefs used within GameSparksManager
// Defined in a struct instead of in GameSparksManager itself to show that GameSparksManager is the only allowed user
// and that they shouldn't be saved outside of GameSparksManager
public struct GSPlayerPrefKeys
{
    public static string GameSparksEmailKey = "GSEmail";
    public static string GameSparksNewEmailKey = "GSNewEmail";
    public static string GameSparksPasswordKey = "GSPassword";
    
    public static string GSLastMailSentTime = "GSMailTime";

	// NOT TO USE
	public static string GSHasBeenToLobby = "GSToLobby";
}
