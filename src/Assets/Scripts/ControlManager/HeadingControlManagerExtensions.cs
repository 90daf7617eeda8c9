using UnityEngine;

/// <summary>
/// The heading call the race files make with its parameter named manualInterrupt
/// </summary>
public static class HeadingControlManagerExtensions
{
    // manualInterrupt : the player's own change, to be sent
    public static void Setup(this HeadingControlManager headingControlManager, float angle, bool autoTwa, Vector2 coords, bool isAngleTwa, bool manualInterrupt)
    {
        headingControlManager.Setup(angle, autoTwa, coords, isAngleTwa, manualInterrupt);
    }
}
