/*
 * Lobby button that opens the social popup, optionally aimed at a preset player id and name. While
 * reduced mode is active, Start dims the button to half opacity and a click shows the reduced-mode
 * info popup instead. SetIdPlayer stores the values that the next click copies into a
 * SocialPopupInit passed to OpenPopupByTag; both start as empty strings.
 */
using UnityEngine;

/// <summary>
/// Add ButtonScaleOnMouse on top of BtnOpenOverlayPopup in order to handle click on Social notification in a LOBBY.
/// </summary>
public class BtnSocial : BtnOpenOverlayPopup
{
    // init id send
    private string m_sendIdForInit = string.Empty;
    private string m_sendNameForInit = string.Empty;

    #region MonoBehaviour
    private void Start()
    {
        ReducedModeManager reducedModeManager = Game.Instance != null ? Game.Instance.ReducedModeManager : null;
        if (reducedModeManager != null && reducedModeManager.CurrentMode == ReducedModeManager.Mode.Reduced)
        {
            // This needs a CanvasGroup on the same object. The alpha is chosen once in Start, so a
            // later change of mode does not update it.
            GetComponent<CanvasGroup>().alpha = 0.5f;
        }
        else
        {
            GetComponent<CanvasGroup>().alpha = 1.0f;
        }
    }
    #endregion

    #region public
    /// <summary>
    /// The name defaults to an empty string, so a call with only an id clears any earlier name.
    /// </summary>
    public void SetIdPlayer(string id, string name = "")
    {
        m_sendIdForInit = id;
        m_sendNameForInit = name;
    }
    #endregion

    #region private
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

        if (Game.Instance != null && Game.Instance.FSM != null )
        {
            OverlayPopupSocial.SocialPopupInit params_init = new OverlayPopupSocial.SocialPopupInit();
            params_init.id = m_sendIdForInit;
            params_init.name = m_sendNameForInit;

            LobbyPopupManager.Instance.OpenPopupByTag("PopupSocial", params_init);
        }
    }
    #endregion
}
