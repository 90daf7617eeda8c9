// The race map's content (RACE-MAP) in the InGame scene, as the host registers it: the map's player card.
using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        static void RaceMap(GameObject map)
        {
            // a boat tapped on the map opens the player card that the lobby's popups use
            Asset(map.GetComponent<WorldMapInputs>(), "playerInfosPopupPrefab", PlayerCardPrefab());
            // the card's boat is shown by the scene's boat view (found by its tag)
            Child(map, "BoatPrep3D", "BoatPrep3D", typeof(Boat3DDisplay));
        }
    }
}
