using System.Text;
using GameSparks.Api.Responses;
using GameSparks.Core;

/// <summary>
/// One entry of a GameSparks leaderboard (player, or team on team leaderboards).
/// </summary>
public class LeaderboardItem
{
	public string userId;
	public string userName;
	public string country;
	public long rank;
	public long time;
	public float distance;
	public long points;
	public long score;
	public long last;
	public int level;
	public string teamId;

	public bool IsTeamData { get { return !string.IsNullOrEmpty(teamId); } }

	public LeaderboardItem FromLeaderboardData(LeaderboardDataResponse._LeaderboardData data)
	{
		return FromGSData(data);
	}

	public LeaderboardItem FromAroundMeLeaderboardData(AroundMeLeaderboardResponse._LeaderboardData data)
	{
		return FromGSData(data);
	}

	public LeaderboardItem FromGSData(GSData data)
	{
		if (data == null)
		{
			return this;
		}

		userId = data.GetString("userId");
		userName = data.GetString("userName");
		country = data.GetString("country");
		rank = data.GetLong("rank") ?? 0;
		time = data.GetLong("time") ?? 0;
		distance = data.GetFloat("distance") ?? 0;
		points = data.GetLong("points") ?? 0;
		score = data.GetLong("score") ?? 0;
		last = data.GetLong("last") ?? 0;
		level = data.GetInt("level") ?? 0;

		// team leaderboards rank teams: the team stands in the player's place
		teamId = data.GetString("teamId");
		if (IsTeamData)
		{
			if (string.IsNullOrEmpty(userId)) userId = teamId;
			if (string.IsNullOrEmpty(userName)) userName = data.GetString("teamName");
		}
		return this;
	}

	public override string ToString()
	{
		return new StringBuilder("rank: ").Append(rank)
			.Append(", userId: ").Append(userId)
			.Append(", userName: ").Append(userName)
			.Append(", country: ").Append(country)
			.Append(", time: ").Append(time)
			.Append(", distance: ").Append(distance)
			.Append(", points: ").Append(points)
			.Append(IsTeamData ? ", team score: " + score : string.Empty)
			.ToString();
	}
}
