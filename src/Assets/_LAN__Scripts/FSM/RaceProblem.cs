// Problem the player's boat has in a leg ("problem" in the legs list).
// The force* values are only client-side marks for ProblemDisplayedStatus.
public enum RaceProblem
{
    none,
    aground,
    wasAground,     // aground already shown to the player
    badSail,        // a sail less performant than the best one
    forceBadSail,
    forceNoBadSail
}
