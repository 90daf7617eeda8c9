/*
 * Drives a tabbed settings screen where buttons and panels each carry an InGameSettingsType. The
 * current type decides which button is highlighted, which panel is active and which localized
 * title shows. Clicks and ForceType set the type and rerun _UpdateSelection. Enabling the object
 * refreshes the assistance texts and the selection. The bot search field and button are locked on
 * the Friends and Followers tabs and unlocked on other tabs and on disable.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettingsListController : MonoBehaviour
{
	[SerializeField]
	SettingsListButton[] m_buttons;

	[SerializeField]
	BackButton	m_backButton;

	[SerializeField]
	SettingsPanel[] m_panels;

	[SerializeField]
	InputField	m_botSearchfield;

	[SerializeField]
	Button		m_botSearchBtn;

	[SerializeField]
	Text		m_labelTitle;


	Constants.InGameSettingsType	m_currType = Constants.InGameSettingsType.Preferences;

	public Constants.InGameSettingsType CurrentType { get { return m_currType; } }

	void Awake()
	{
	}

    private void OnEnable()
    {
		RefreshAssistance();
    }

    /// <summary>
    /// Unlocks the search controls so they aren't left locked by a Friends or Followers tab.
    /// </summary>
    private void OnDisable()
	{
		m_botSearchBtn.interactable = true;
		m_botSearchfield.interactable = true;
	}

	/// <summary>
	/// Passing false refreshes the assistance texts without touching the tab selection.
	/// </summary>
	public void RefreshAssistance(bool shouldUpdateSelection = true)
	{

		PlayerMe me = Game.Instance.PlayersManager.Me;

		if (me != null)
		{
			// Only the first AssistancePanel gets its texts refreshed, and only when the local
			// player exists.
			for (int i = 0, count = m_panels.Length; i < count; i++)
			{
				AssistancePanel assistancePanel = m_panels[i] as AssistancePanel;

				if (assistancePanel == null)
				{
					continue;
				}

				assistancePanel.RefreshTexts();
				break;
			}
		}


		if (shouldUpdateSelection)
		{
			_UpdateSelection();
		}
	}

	public void ForceType(Constants.InGameSettingsType type)
	{
		m_currType = type;
		_UpdateSelection();
	}

	public void OnButtonClick(SettingsListButton btn)
	{
		m_currType = btn.Type;
		_UpdateSelection();
	}

	void _UpdateSelection()
	{

		//Check number of buttons
		int numberOfButtons = m_backButton.gameObject.activeSelf ? 1 : 0;
		for (int i = 0, count = m_buttons != null ? m_buttons.Length : 0; i < count; i++)
		{
			if (m_buttons[i].gameObject.activeSelf)
				++numberOfButtons;
		}

		for (int i = 0, count = m_buttons.Length; i < count; i++)
		{
			SettingsListButton btn = m_buttons[i];

			// Inactive buttons keep whatever IsSelected value they already had.
			if (!btn.gameObject.activeSelf)
			{ continue; }

			if (btn.Type == m_currType)
			{
				
				btn.IsSelected = true;
			}
			else
			{
				btn.IsSelected = false;
			}
		}

		//Panel
		for (int i = 0, count = m_panels.Length; i < count; i++)
		{
			SettingsPanel panel = m_panels[i];
			// Each panel whose Type matches is shown and all others are hidden; if none match,
			// every panel is hidden.
			panel.gameObject.SetActive(panel.Type == m_currType);
		}

		try
		{
			if (m_currType == Constants.InGameSettingsType.Followers || m_currType == Constants.InGameSettingsType.Friends)
			{
				m_botSearchBtn.interactable = false;
				m_botSearchfield.interactable = false;
			}
			else
			{
				m_botSearchBtn.interactable = true;
				m_botSearchfield.interactable = true;
			}
		}catch{}
		


		// Cleared first so the title stays empty without a Localizator or for a type with no case
		// below.
		m_labelTitle.text = string.Empty;
		Localizator localizator;
		if (Game.Instance == null || (localizator = Game.Instance.Localizator) == null)
		{ return; }
		switch (m_currType)
		{
			case Constants.InGameSettingsType.Friends:
				m_labelTitle.text = localizator.GetLoc("vro.app.user.Friends");
				break;

			case Constants.InGameSettingsType.Messages:
				m_labelTitle.text = localizator.GetLoc("vro.app.user.YourMessages");
				break;

			case Constants.InGameSettingsType.Rankings:

				m_labelTitle.text = localizator.GetLoc("vro.app.general.Classement");
				break;

			case Constants.InGameSettingsType.OtherRaces:
				m_labelTitle.text = localizator.GetLoc("vro.app.user.PopupOtherCourse_Header");

				break;

			case Constants.InGameSettingsType.Assistance:
				m_labelTitle.text = localizator.GetLoc("vro.app.user.PopupAssistance_Header");

				break;

			case Constants.InGameSettingsType.Preferences:
				m_labelTitle.text = localizator.GetLoc("vro.app.options.PrefsTitle");

				break;

			case Constants.InGameSettingsType.Followers:
				m_labelTitle.text = localizator.GetLoc("vro.app.options.FollowerTitle");

				break;
		}
	}


}
