/*
 * Opens the boat preparation viewer from a lobby button. Awake hooks OnButtonClicked to the Button
 * and to a child ButtonScaleOnMouse when either exists, and OnDestroy unhooks them. A click first
 * closes the current popup if the social, ranking or ranking-records popup is open. It then
 * switches the game state machine to StateInViewer, passing the race data held by StateInGame.
 */
using UnityEngine;
using UnityEngine.UI;

public class BtnOpenBoatPrep : MonoBehaviour
{
    protected Button openingButton;
    protected ButtonScaleOnMouse m_openingButtonScale;

    protected void Awake()
    {
        openingButton = GetComponent<Button>();
        m_openingButtonScale = GetComponentInChildren<ButtonScaleOnMouse>();

        if (openingButton != null)
            openingButton.onClick.AddListener(OnButtonClicked);
        if (m_openingButtonScale != null)
            m_openingButtonScale.AddClickListener(OnButtonClicked);
    }
    private void OnDestroy()
    {
        if (openingButton)
            openingButton.onClick.RemoveListener(OnButtonClicked);
        if (m_openingButtonScale != null)
            m_openingButtonScale.RemoveClickListener(OnButtonClicked);
    }

	private void OnButtonClicked()
	{
		LobbyPopupManager popupManager = Singleton<LobbyPopupManager>.Instance;
		if (popupManager != null)
		{
			if (popupManager.IsPopupOpen<OverlayPopupSocial>("PopupSocial")
					   || popupManager.IsPopupOpen<OverlayPopupRanking>("PopupRanking")
					   || popupManager.IsPopupOpen<OverlayPopupRankingRecords>("PopupRankingRecords"))
				popupManager.CloseCurrentPopup();
		}

        // Open Boat Prep
        StateInGame inGameState = Game.Instance.FSM.GetState<StateInGame>();
        Game.Instance.FSM.ChangeState("StateInViewer", inGameState.EnterRaceData);
    }
}
