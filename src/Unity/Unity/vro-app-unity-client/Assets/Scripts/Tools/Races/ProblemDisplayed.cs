/*
 * Tracks which race problem notices are shown and which bad-sail overrides are forced;
 * SetAsDisplayed sets one flag for each listed problem to the same value.
 */
using Types;

public struct ProblemDisplayedStatus
{
	public bool AgroundDisplayed;
	public bool BadSailDisplayed;

	public bool ForceIgnoreBadSail;
	public bool ForceBadSail;

	public void SetAsDisplayed(bool value, params RaceProblem[] problems)
	{
		// A null array is skipped, and values other than the four handled ones change nothing.
		for (int i = -1; problems != null && ++i < problems.Length; )
		{
			RaceProblem problem = problems[i];

			if (problem == RaceProblem.aground)
			{
				AgroundDisplayed = value;
			}
			else if (problem == RaceProblem.badSail)
			{
				BadSailDisplayed = value;
			}
			else if (problem == RaceProblem.forceNoBadSail)
			{
				ForceIgnoreBadSail = value;
			}
			else if (problem == RaceProblem.forceBadSail)
			{
				ForceBadSail = value;
			}
		}
	}
}
