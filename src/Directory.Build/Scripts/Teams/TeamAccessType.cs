/// <summary>
/// Who may join a team: anybody (public), or players knowing its access key (private).
/// </summary>
public enum TeamAccessType
{
	Public,
	Restricted,
}
