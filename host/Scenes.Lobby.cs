// The Unity project's content for the lobby (race list, race details, entering a race, schedule, history, preparation, skins, free packs) and the maintenance screen, as the host registers it.
using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        static void RegisterLobby()
        {
        }

        static void PopupsLobby(GameObject popups)
        {
        }
    }
}
