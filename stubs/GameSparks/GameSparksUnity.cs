// Stand-in for the GameSparks SDK's GameSparksUnity component and GameSparksSettings (the GameSparks
// service is gone): the component connects GS to the stand-in server when it starts.
using GameSparks.Core;
using UnityEngine;

public class GameSparksUnity : MonoBehaviour
{
    void Start()
    {
        GS.Connect();
    }
}

public static class GameSparksSettings
{
    /// <summary>The preview or the live server (both are the stand-in here).</summary>
    public static bool PreviewBuild { get; set; }
    public static bool DebugBuild { get; set; }
}
