using System.Collections.Generic;

/// <summary>
/// One page of a team search (Team_GetList): the teams found and the pagination.
/// </summary>
public class TeamSearchResultData
{
	public List<TeamSemiExtendedData> Data = new List<TeamSemiExtendedData>();
	public PaginationStruct Pagination;

	public bool HasNextPage { get { return Pagination.hasNextPage; } }

	public bool FromJsonDict(Dictionary<string, object> dictRoot)
	{
		Data.Clear();
		Pagination = Pagination.FromDefault();
		if (dictRoot == null) return false;

		object o;
		List<object> teams = dictRoot.TryGetValue("res", out o) ? o as List<object> : null;
		if (teams == null) return false;

		int count = teams.Count;
		for (int i = 0; i < count; i++)
		{
			TeamSemiExtendedData team = new TeamSemiExtendedData();
			if (team.FromJsonDict(teams[i] as Dictionary<string, object>))
			{
				Data.Add(team);
			}
		}

		Pagination = Pagination.FromJsonDict(dictRoot.TryGetValue("pagination", out o) ? o as Dictionary<string, object> : null);
		return true;
	}
}
