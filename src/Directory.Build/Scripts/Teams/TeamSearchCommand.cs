/// <summary>
/// What a team search asks: a new search (first page), the same page again, the next or the previous page.
/// </summary>
public enum TeamSearchCommand
{
	New,
	Same,
	Next,
	Prev,
}
