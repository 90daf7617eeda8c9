/// <summary>
/// A member's role in a team, as the server names it; ordered by rights (the coach owns the team).
/// </summary>
public enum TeamRole
{
	member,
	cocoach,
	coach,
}
