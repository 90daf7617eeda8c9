// The Unity project's content for the lobby (race list, race details, entering a race, schedule, history, preparation, skins, free packs) and the maintenance screen, as the host registers it.
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        static void RegisterLobby()
        {
            // a race card of the list, as the prefab holds it (its sponsor sits in the card's horizontal layout)
            Engine.RegisterPrefab("Prefabs/Lobby/RaceLauncherButton", () => Obj("RaceLauncherButton", null, typeof(HorizontalLayoutGroup), typeof(RaceLauncherButton)));
            Engine.RegisterScene("Lobby", () =>
            {
                GameObject lobby = Obj("Lobby", null);
                GameObject list = Child(lobby, "RaceList", null, typeof(RaceListView));
                LobbyPrefabField(list.GetComponent<RaceListView>(), "raceLauncherPrefab", "Prefabs/Lobby/RaceLauncherButton");
                Child(lobby, "RaceGlobalCounter", null, typeof(RaceGlobalCounter));
            });
            Engine.RegisterScene("Maintenance", () => { Obj("Maintenance", null); });
        }

        static void PopupsLobby(GameObject popups)
        {
            Popup<OverlayPopupRaceInfos>(popups, "PopupRaceInfos");
        }

        /// <summary>A field that holds a prefab (an asset outside the scene), in place of the blank child the stand-in gave it.</summary>
        static void LobbyPrefabField(Component target, string field, string prefabPath)
        {
            Object.DestroyImmediate(Field<GameObject>(target, field));
            Set(target, field, Resources.Load<GameObject>(prefabPath));
        }
    }
}
