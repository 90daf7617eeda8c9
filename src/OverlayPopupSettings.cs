/*
 * Runs the settings popup, where quality, distance units, music, sound and language are each
 * chosen through a group of toggles. _Show rebuilds the language toggles from the approved list
 * and records the language at open time. _Setup then marks the current value of every group and
 * wires each toggle to its change handler. Handlers ignore unchanged picks and otherwise apply and
 * persist the change. When the popup hides, the language is reported to the server if it differs
 * from the one recorded at open.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GameSparks.Core;
using Services.GameSparks;
using UnityEngine;
using UnityEngine.UI;

public class OverlayPopupSettings : OverlayPopupBase {

	/// <summary>
	/// Pairs the string value a choice stands for with the toggle that selects it.
	/// </summary>
	[Serializable]
	public struct SettingChoice {
		public string settingValue;
		public ToggleScaleWithLabel settingToggle;
	}

	
	[SerializeField]
	private SettingChoice[] qualitySettingsChoices;
	
	[SerializeField]
	private SettingChoice[] unitsSettingsChoices;

	[SerializeField]
	private SettingChoice[] musicSettingsChoices;
	
	[SerializeField]
	private SettingChoice[] soundSettingsChoices;

	[SerializeField]
	private GameObject langSettingsTemplate;
	
	[SerializeField]
	private GameObject langSettingsRoot;
	
	[SerializeField]
	private GameObject langSettingsScrollRoot;
	
	[SerializeField]
	private GameObject langSettingsScrollContent;

	/// <summary>
	/// Rebuilt at runtime by _Show, unlike the other groups, which are set in the inspector.
	/// </summary>
	[SerializeField]
	private List<SettingChoice> langSettingsChoices;
	
	/// <summary>
	/// Upper-cased language captured in _Show. Hide compares against it to detect a change.
	/// </summary>
	private string m_langOnShown;

	/// <summary>
	/// The language is reported only when there is no ReducedModeManager or it is in Normal mode,
	/// and only if the current language is approved and its upper-cased code differs from
	/// m_langOnShown.
	/// </summary>
	public override void Hide (bool shouldForce)
	{
		Game game = Game.Instance;
		
		//No changed if this is the tutorialbugfix version
		ReducedModeManager reducedModeManager = game != null ? game.ReducedModeManager : null;
		if (reducedModeManager == null || reducedModeManager.CurrentMode == ReducedModeManager.Mode.Normal)
		{
			Localizator localizator = game != null ? game.Localizator : null;
			string currLang = localizator != null && Languages.isApproved(localizator.CurrentLanguage) ? localizator.CurrentLanguage.ToUpper() : null;
			if (currLang != null && currLang != m_langOnShown)
			{
				GameSparksManager gameSparksManager =  game != null ? game.GameSparksManager : null;
				if (gameSparksManager != null)
				{
					gameSparksManager.SendUserLangCode(_OnLangSent);
					
				}
			}
		}

		base.Hide(shouldForce);
	}

	protected override IEnumerator _Show (System.Action callback, object data)
	{
		// More than three languages go in the scrolling container and three or fewer go in the
		// plain root. For example, five languages activate only the scroll root and place five
		// toggles under its content.
		langSettingsScrollRoot.SetActive(Languages.dynamicListApproved.Count > 3);
		langSettingsRoot.SetActive(Languages.dynamicListApproved.Count <= 3);
		
		// Old choices are dropped and old toggle objects destroyed so that reopening the popup
		// doesn't duplicate entries.
		langSettingsChoices.Clear();

		List<GameObject> children = new List<GameObject>();
		foreach (Transform child in langSettingsRoot.transform)
		{
			children.Add(child.gameObject);
		}
		children.ForEach(delegate(GameObject child) {
			GameObject.Destroy(child);
		});
		
		foreach (Transform child in langSettingsScrollContent.transform)
		{
			children.Add(child.gameObject);
		}
		children.ForEach(delegate(GameObject child) {
			GameObject.Destroy(child);
		});
		
		Localizator localizator = Game.Instance != null ? Game.Instance.Localizator : null;
		m_langOnShown =  localizator != null && !string.IsNullOrEmpty(localizator.CurrentLanguage) ? localizator.CurrentLanguage.ToUpper() : null;
		
		foreach (string lang in Languages.dynamicListApproved)
		{

			// The parent uses the same more-than-three rule as the active container above.
			GameObject settingsChoiceLangGO = GameObject.Instantiate(langSettingsTemplate, Languages.dynamicListApproved.Count > 3 ? langSettingsScrollContent.transform : langSettingsRoot.transform);
			settingsChoiceLangGO.GetComponentInChildren<Text>().text = localizator ? localizator.GetLoc("vro.app.user.LanguageTo" + lang, lang) : lang;
			// English uses the "GB" flag; every other code is passed as-is.
			settingsChoiceLangGO.GetComponentInChildren<FlagDisplayer>().SetFlag( lang == "EN" ? "GB" : lang);
			settingsChoiceLangGO.SetActive(true);
			SettingChoice settingChoice = new SettingChoice();
			settingChoice.settingToggle = settingsChoiceLangGO.GetComponent<ToggleScaleWithLabel>();
			settingChoice.settingValue = lang;
			langSettingsChoices.Add(settingChoice);
		}

		yield return base._Show(callback, data);
	}

	/// <summary>
	/// Closes instead of filling the form when there is no SoundsManager, because _FillForm and the
	/// music and sound handlers read it.
	/// </summary>
	protected override IEnumerator _Setup (object data)
	{
		if(SoundsManager.Instance == null)
		{
			Close();
			yield break;
		}
		
		_FillForm();
	}

	private void _FillForm()
	{
		Game game = Game.Instance;
		
		PlayerPreferences preferences = game != null ? game.Preferences : null;
		
		// Units, music and sound are matched as "1" or "0" strings, so those choices' settingValue
		// must use these strings.
		int isUsingMetric = preferences.IsUsingMetric ? 1 : 0;
		int isMusicEnabled = SoundsManager.Instance.MusicEnabled ? 1 : 0;
		int isSoundEnabled = SoundsManager.Instance.SoundEnabled ? 1 : 0;

		InitChoices(qualitySettingsChoices, preferences.QualitySetting.ToString(), _OnQualityChange);
		InitChoices(unitsSettingsChoices, isUsingMetric.ToString(), _OnUnitDistChange);
		InitChoices(musicSettingsChoices, isMusicEnabled.ToString(), _OnMusicChange);
		InitChoices(soundSettingsChoices, isSoundEnabled.ToString(), _OnSoundChange);
		// The current language is upper-cased because the match in InitChoices is an exact,
		// case-sensitive string comparison.
		InitChoices(langSettingsChoices, Game.Instance.Localizator.CurrentLanguage.ToUpper(), _OnLangChange);
	}
	
	/// <summary>
	/// Copies the list into an array so both kinds of group share a single implementation.
	/// </summary>
	private void InitChoices(List<SettingChoice> choices, string currentValue, System.Action<string, SettingChoice> setValueCallBack = null)
	{
		SettingChoice[] choicesArray = new SettingChoice[choices.Count];
		for (int i = 0; i < choices.Count; i++){
			choicesArray[i] = choices[i];
		}
		InitChoices(choicesArray, currentValue, setValueCallBack);
	}
	
	private void InitChoices(SettingChoice[] choices, string currentValue, System.Action<string, SettingChoice> setValueCallBack = null)
	{
		
		foreach (var settingsChoice in choices)
		{
			if (setValueCallBack != null)
			{
				// Clearing listeners first keeps repeated fills from stacking handlers on the same
				// toggle.
				settingsChoice.settingToggle.RemoveAllToggleEventListeners();
				// The toggle phase is ignored. The handler always receives the choice's own value
				// and the choice itself.
				settingsChoice.settingToggle.AddToggleEventListener(phase => setValueCallBack(settingsChoice.settingValue, settingsChoice));
			}

			// Only the choice whose settingValue exactly equals currentValue is shown as Phase1;
			// the rest are set to Idle.
			if (settingsChoice.settingValue == currentValue)
			{
				settingsChoice.settingToggle.SetPhase(TogglePhase.Phase1);
			}
			else
			{
				settingsChoice.settingToggle.SetPhase(TogglePhase.Idle);
			}
		}
	}

	void _OnQualityChange(string newQualityStr, SettingChoice settingChoice)
	{
		
		int newQuality = 0;
		// A value that fails to parse becomes 0.
		int.TryParse(newQualityStr, out newQuality);
		
		GameObject qualityManagerObject = GameObject.FindGameObjectWithTag("InGameQualityManager");
		InGameQualityManager qualityManager = qualityManagerObject ? qualityManagerObject.GetComponent<InGameQualityManager>() : null;
		
		Game game = Game.Instance;
		
		//If no change return
		if (newQuality == game.Preferences.QualitySetting)
		{
			// An unchanged pick just moves the toggle to its NextPhase and skips saving and
			// analytics.
			settingChoice.settingToggle.SetPhase(settingChoice.settingToggle.NextPhase);
			return;
		}
		
		// The preset is applied only if a tagged InGameQualityManager exists, but the preference
		// is saved and sent to analytics regardless.
		if (qualityManager)
		{
			qualityManager.ChangePreset((Constants.QualitySetting)newQuality);
		}

		game.Preferences.QualitySetting = newQuality;
		game.Preferences.UpdatePreferences(game.Preferences);
		
		Game.Instance.AnalyticsManager.SetUserOptions(game.Preferences);
	}
	
	void _OnUnitDistChange(string valueStr, SettingChoice settingChoice)
	{
		// The value is trimmed first, so " 1" counts as metric; anything else means not metric.
		bool isUsingMetric = valueStr.Trim() == "1";

		Game game = Game.Instance;
		PlayerPreferences preferences = game != null ? game.Preferences : null;

		if (preferences == null)
		{ return; }

		//If no change return
		if (isUsingMetric == preferences.IsUsingMetric)
		{
			settingChoice.settingToggle.SetPhase(settingChoice.settingToggle.NextPhase);
			return;
		}
		
		preferences.IsUsingMetric = isUsingMetric;
		preferences.UpdatePreferences(preferences);
		
		// Each distance display is refreshed only if its singleton exists.
		if (NavigationInfosManager.Instance)
		{
			NavigationInfosManager.Instance.RefreshAll();
		}
		
		if (SailsListControlManager.Instance)
		{
			SailsListControlManager.Instance.Refresh();
		}
		
		if (UIMapScale.Instance != null)
		{
			UIMapScale.Instance.RefreshDisplay(isUsingMetric);
		}
		
		Game.Instance.AnalyticsManager.SetUserOptions(preferences);
	}
	
	void _OnMusicChange(string valueStr, SettingChoice settingChoice)
	{
		if (SoundsManager.Instance == null)
		{
			return;
		}
		
		bool isMusicEnabled = (valueStr == "1");
		
		//If no change return
		if (isMusicEnabled == SoundsManager.Instance.MusicEnabled)
		{
			settingChoice.settingToggle.SetPhase(settingChoice.settingToggle.NextPhase);
			return;
		}

		Debug.Log("sound is "+isMusicEnabled);
		// Only the SoundsManager flag changes; nothing is written to Preferences here.
		SoundsManager.Instance.MusicEnabled = isMusicEnabled;
	}
	
	void _OnSoundChange(string valueStr, SettingChoice settingChoice)
	{
		if (SoundsManager.Instance == null)
		{
			return;
		}
		
		bool isSoundEnabled = (valueStr == "1");
		
		//If no change return
		if (isSoundEnabled == SoundsManager.Instance.SoundEnabled)
		{
			settingChoice.settingToggle.SetPhase(settingChoice.settingToggle.NextPhase);
			return;
		}
		
		SoundsManager.Instance.SoundEnabled = isSoundEnabled;
	}
	
	
	/// <summary>
	/// Unlike DropdownLanguage, this only switches and loads, without saving Preferences.Language.
	/// The no-change check compares against the saved preference, not the Localizator.
	/// </summary>
	void _OnLangChange(string newLang, SettingChoice settingChoice)
	{

		Game game = Game.Instance;
		Localizator localizator = game != null ? game.Localizator : null;
		
		//If no change return
		if (newLang == game.Preferences.Language)
		{
			settingChoice.settingToggle.SetPhase(settingChoice.settingToggle.NextPhase);
			return;
		}

        if (localizator.SwitchLanguage(newLang))
		{
			localizator.Load(newLang, 50,_OnLocalizatorLoaded);
		}
	}

	void _OnLangSent(ResponseSetUserInfos response){

		// On a valid response with an authenticated user, sets a PlayerPrefs flag keyed by that
		// user's id and logs the sent code.
		if (response != null && response.IsValid)
		{
			string prefKeyFormat = "langSentToServerOnce_{0}";
			if (GS.Authenticated && GS.GSPlatform != null && !string.IsNullOrEmpty(GS.GSPlatform.UserId))
			{
				PlayerPrefs.SetInt(string.Format(prefKeyFormat, GS.GSPlatform.UserId) , 1);

				Game game = Game.Instance;
				Localizator localizator = game != null ? game.Localizator : null;

				string currLang = localizator != null ? localizator.CurrentLanguage.ToUpper() : null;
				Debug.LogFormat("Language code {0}sent to server".ColorTo("7a92ffff"),
					(!string.IsNullOrEmpty(currLang) ? string.Format("{0} ", currLang.ColorTo("08ea00ff")) : string.Empty)
				);
			}
		}
	}

	/// <summary>
	/// After a language load, refreshes views that show localized text: the winds list, the races
	/// list (only in the lobby state), navigation infos, the sails list and the map scale.
	/// </summary>
	void _OnLocalizatorLoaded()
	{
		GameObject windsListControllerObj = GameObject.FindGameObjectWithTag("WindsListController");
		if (windsListControllerObj && windsListControllerObj.GetComponent<WindsListController>())
		{
			Debug.Log(windsListControllerObj.GetComponent<WindsListController>() );
			windsListControllerObj.GetComponent<WindsListController>().RefreshLabels();
		}

		Game game = Game.Instance;
		if (game.FSM.CurrState is StateInLobby)
		{
			GameObject raceListViewObj = GameObject.FindGameObjectWithTag("RacesList");
			if (raceListViewObj != null){ 
				GameObject.FindGameObjectWithTag("RacesList").GetComponent<RaceListView>().LangSettingRefresh();
			}
		}
		
		if (NavigationInfosManager.Instance)
		{
			NavigationInfosManager.Instance.RefreshAll();
		}
		
		if (SailsListControlManager.Instance)
		{
			SailsListControlManager.Instance.Refresh();
		}
		
		if (UIMapScale.Instance != null)
		{
			UIMapScale.Instance.RefreshDisplay();
		}
	}
}
