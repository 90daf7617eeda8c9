using UnityEngine;

/// <summary>
/// Add ButtonScaleOnMouse on top of BtnOpenOverlayPopup in order to handle click on News notification in a LOBBY.
/// </summary>
public class BtnNews : BtnOpenOverlayPopup
{
    [SerializeField]
    private bool m_enableForSceneSocial = true;

    /// <summary>
    /// Handle button OnClick event.
    /// </summary>
    protected override void OnButtonClicked()
    {
        ReducedModeManager reducedModeManager = Game.Instance != null ? Game.Instance.ReducedModeManager : null;
        if (reducedModeManager != null && reducedModeManager.CurrentMode == ReducedModeManager.Mode.Reduced)
        {
            reducedModeManager.ShowInfoPopup();
            return;
        }

        if (m_enableForSceneSocial)
        {
            Game.Instance.FSM.ChangeState("StateInNews", null, false);
        }
        else
        {
            if (popupTag == null)
            {
                popupTag = "PopupNews";
            }

            if (Game.Instance != null && Game.Instance.FSM != null && Game.Instance.FSM.CurrState is StateInLobby)
            {
                LobbyPopupManager.Instance.OpenPopupByTag(popupTag);
            }
        }
    }
}
