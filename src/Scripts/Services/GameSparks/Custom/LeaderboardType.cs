namespace Services.GameSparks
{
	/// <summary>
	/// Kind of leaderboard a LeaderboardFilter points at: VSR (no race), whole race or one leg.
	/// </summary>
	public enum LeaderboardType
	{
		VSR,
		RACE,
		LEG,
	}
}
