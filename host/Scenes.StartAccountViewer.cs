// The Unity project's content for the start (reduced mode), account (in-race settings, partner branding) and viewer (fleet) jobs, as the host registers it.
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>The lobby's collection of the buttons that the reduced mode disables (its buttons add themselves to it as they wake).</summary>
        static void LobbyReducedModeButtons(GameObject lobby)
        {
            Singleton<ReducedModeButtonsCollection>(Child(lobby, "ReducedModeButtons", null));
        }
    }
}
