using UnityEngine;

/// <summary>
/// Add ButtonScaleOnMouse on top of BtnOpenOverlayPopup in order to handle click on Schedule notification in a LOBBY.
/// </summary>
public class BtnSchedule : BtnOpenOverlayPopup
{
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

        if (popupTag == null)
        {
            popupTag = "PopupSchedule";
        }

        if (Game.Instance != null && Game.Instance.FSM != null && Game.Instance.FSM.CurrState is StateInLobby)
        {
            LobbyPopupManager.Instance.OpenPopupByTag(popupTag);
        }
    }
}
