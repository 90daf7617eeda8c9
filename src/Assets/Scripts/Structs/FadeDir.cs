/// <summary>
/// Fade directions, with UNSET kept apart from an explicit NONE.
/// </summary>
public enum FadeDir
{
    UNSET = 0,
    NONE = 1,
    IN = 2,
    OUT = 3
}
