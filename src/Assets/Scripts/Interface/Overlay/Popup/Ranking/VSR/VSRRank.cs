using System.Collections.Generic;
using System.Text;

/// <summary>
/// One player of the VSR ranking: level, points, rank and the points of the last leg.
/// </summary>
public struct VSRRank
{
	public string _id;
	public string displayName;
	public string country;
	public int rank;
	public int level;
	public long points;
	public long last;

	public VSRRank FromJsonDict(Dictionary<string, object> dictRoot)
	{
		this = default(VSRRank);
		if (dictRoot == null) return this;

		object obj;
		_id = dictRoot.TryGetValue("_id", out obj) && obj != null ? obj.ToString() : null;
		displayName = dictRoot.TryGetValue("displayName", out obj) && obj != null ? obj.ToString() : null;
		country = dictRoot.TryGetValue("country", out obj) && obj != null ? obj.ToString() : null;
		if (!(dictRoot.TryGetValue("rank", out obj) && obj != null && int.TryParse(obj.ToString(), out rank))) rank = 0;
		if (!(dictRoot.TryGetValue("level", out obj) && obj != null && int.TryParse(obj.ToString(), out level))) level = 0;
		if (!(dictRoot.TryGetValue("points", out obj) && obj != null && long.TryParse(obj.ToString(), out points))) points = 0;
		if (!(dictRoot.TryGetValue("last", out obj) && obj != null && long.TryParse(obj.ToString(), out last))) last = 0;
		return this;
	}

	public override string ToString()
	{
		return new StringBuilder("_id: ").Append(_id)
			.Append(", displayName: ").Append(displayName)
			.Append(", country: ").Append(country)
			.Append(", rank: ").Append(rank)
			.Append(", level: ").Append(level)
			.Append(", points: ").Append(points)
			.Append(", last: ").Append(last)
			.ToString();
	}
}
