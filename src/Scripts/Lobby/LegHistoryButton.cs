/*
 * Half-fades this lobby button while reduced mode is active and registers it with the shared
 * reduced-mode button list. On click it either shows the reduced-mode info popup or opens the leg
 * history popup.
 */
using UnityEngine;
using UnityEngine.UI;

public class LegHistoryButton : MonoBehaviour {

    public void Awake() {
        // If Game.Instance is missing, the button acts as in full mode, with alpha 1 and a normal
        // click.
        ReducedModeManager reducedModeManager = (Game.Instance != null) ? Game.Instance.ReducedModeManager : null;
        if (reducedModeManager != null && reducedModeManager.CurrentMode == ReducedModeManager.Mode.Reduced) {
            GetComponent<CanvasGroup>().alpha = 0.5f;
        } else {
            GetComponent<CanvasGroup>().alpha = 1.0f;
        }

        // Adding this button to reduced mode collection.
        ReducedModeButtonsCollection globalButtonsCollection = Singleton<ReducedModeButtonsCollection>.Instance;
        if (globalButtonsCollection != null) {
            // The collection stores the ButtonScaleOnMouse found on this same object.
            globalButtonsCollection.Buttons.Add(GetComponent<ButtonScaleOnMouse>());
        }
    }

    public void OnClick() {
        ReducedModeManager reducedModeManager = (Game.Instance != null) ? Game.Instance.ReducedModeManager : null;
        if (reducedModeManager != null && reducedModeManager.CurrentMode == ReducedModeManager.Mode.Reduced) {
            reducedModeManager.ShowInfoPopup();
        } else {
            if (Singleton<LobbyPopupManager>.Instance != null) {
                Singleton<LobbyPopupManager>.Instance.OpenPopupByTag("PopupLegHistory");
            }
        }
    }
}
