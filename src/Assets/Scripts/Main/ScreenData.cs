/*
 * Reports Unity's monitor and window sizes multiplied by a shared ContentScale; call Init first,
 * because a default struct leaves the scale at 0 and every size reads 0.
 */
using UnityEngine;

//--------------------------------------------
/// <summary>
/// Definition of the struct <c>ScreenData</c>.
/// </summary>
//--------------------------------------------
public struct ScreenData
{
    public float ContentScale;
    /// <summary>
    /// Uses the display's current resolution rather than the window size, so a 1920-wide monitor at
    /// scale 0.5 gives 960.
    /// </summary>
    public float ResolutionWidth { get { return Screen.currentResolution.width * ContentScale; } }
    public float ResolutionHeight { get { return Screen.currentResolution.height * ContentScale; } }
    public float Width { get { return Screen.width * ContentScale; } }
    public float Height { get { return Screen.height * ContentScale; } }

    //--------------------------------------------
    public void Init()
    {
        ContentScale = 1.0f;
    }
}
