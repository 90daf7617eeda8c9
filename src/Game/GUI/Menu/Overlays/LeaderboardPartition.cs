namespace Services.GameSparks
{
	/// <summary>
	/// Partition of a race leaderboard: which players are ranked together.
	/// The names are sent to the server as they are written (see RequestGetLeaderboardRank).
	/// </summary>
	public enum LeaderboardPartition
	{
		world = 0,
		country,
		region,
		town,
		club,
		friends,
		team,
		branding_id,
		branding_parent,
		interteam,
		gs,				// records validated by the game staff

		general = world,	// server's name for the world ranking: sent as its number
		global = world,		// records' name for the world ranking
	}
}
