/*
 * Common width-over-height screen ratios as float constants, such as 16:9 ≈ 1.778.
 */
using UnityEngine;

// Reference document : http://www.paladinstudios.com/2013/07/10/how-to-create-an-ipad-iphone-and-ipod-screen-resolution-cheat-sheet/
public sealed class CommonScreenRatio
{
    /// <summary>
    /// The f suffix forces float division; plain 16 / 9 would give 1.
    /// </summary>
    public const float W16H9 = 16 / 9f;
    public const float W16H10 = 16 / 10f;
    public const float W3H2 = 3 / 2f;
    public const float W4H3 = 4 / 3f;

    private CommonScreenRatio() { }

} // CommonScreenRatio
