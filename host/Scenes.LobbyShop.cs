// The Unity project's content for the lobby's and the shop's parts that join other areas' popups (the history's ranking), as the host registers it.
using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        static void PopupsLobbyShop(GameObject popups)
        {
            // a past leg's full ranking opens in the race ranking popup
            LobbyField(popups.transform.Find("PopupLegHistory").GetComponent<OverlayPopupLegHistory>(), "rankingPopup", popups.transform.Find("PopupRanking").GetComponent<OverlayPopupRanking>());
        }

        /// <summary>A tap's listener as the scene or prefab holds it: a method of target called with an object (Instantiate points a copy's at the copies).</summary>
        static void Persistent(ButtonScaleOnMouse button, Object target, string method, Object argument)
        {
            Field<ButtonScaleOnMouseClickEvent>(button, "m_onClickListenerThis").AddPersistentListener(target, method, argument);
        }
    }
}
