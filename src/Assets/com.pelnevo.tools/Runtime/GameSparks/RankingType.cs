/// <summary>
/// What a ranking is sorted on: distance to go (legs, records), total time (races) or points.
/// </summary>
public enum RankingType
{
	Distance,
	Time,
	Points,
}
