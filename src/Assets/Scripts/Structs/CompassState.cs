/// <summary>
/// Three compass states: Up, Down and Drag.
/// </summary>
public enum CompassState
{
    Up,
    Down,
    Drag
}
