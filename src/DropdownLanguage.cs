/*
 * Fills a Unity Dropdown with one localized label per approved language and switches the game
 * language when the user picks one. Init builds the options and marks the component ready.
 * OnEnable subscribes only if Init has already run, so Init must come before the object is enabled
 * for picks to be handled. A pick raises OnValueChangeEvent, asks the Localizator to switch,
 * starts a load and saves the preference. When loading finishes, the labels are rebuilt in the new
 * language.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent (typeof(Dropdown))]
public class DropdownLanguage : MonoBehaviour {
	
	public Action<int> OnValueChangeEvent;
	
	private Dropdown m_dropDrown;

	Dropdown _Dropdown
	{
		get {
			if (m_dropDrown == null)
			{
				m_dropDrown = GetComponent<Dropdown>();
			}
			return m_dropDrown;
		}
	}

	public bool IsInit{get;private set;}

	public void Init()
	{
		_LocalizeLabel();
		IsInit = true;
	}

	void _LocalizeLabel()
	{
		int currentIndex = 0;

		_Dropdown.ClearOptions();
		//Get languages defined

		string lang;

		List<string> labels = new List<string>();

		Game game = Game.Instance;
		Localizator localizator = game != null ? game.Localizator : null;

		// The option index is used as the enum value, here and in _OnValueChanged, so this relies
		// on ListApproved members being numbered consecutively from 0.
		for (int i = 0; i < Enum.GetNames(typeof(Languages.ListApproved)).Length; i++)
		{
			lang = ((Languages.ListApproved)i).ToString();
			if (lang == localizator.CurrentLanguage)
			{
				// If no approved language matches CurrentLanguage, index 0 stays selected.
				currentIndex = i;
			}
			labels.Add(localizator.GetLoc("vro.app.user.LanguageTo" + lang , lang));
		}

		_Dropdown.AddOptions(labels);
		_Dropdown.value = currentIndex;
	}

	void OnEnable()
	{
		if (!IsInit) { return; }
		_Dropdown.onValueChanged.AddListener(_OnValueChanged);
	}

	void OnDisable()
	{
		_Dropdown.onValueChanged.RemoveListener(_OnValueChanged);
	}


	void _OnValueChanged(int index)
	{
		if (OnValueChangeEvent != null)
		{
			OnValueChangeEvent(index);
		}

		Game game = Game.Instance;
		Localizator localizator = game != null ? game.Localizator : null;
		// Loading and saving the preference happen only when SwitchLanguage returns true, but
		// OnValueChangeEvent has already been raised either way.
		if (localizator.SwitchLanguage(((Languages.ListApproved)index).ToString() ))
		{

			localizator.Load(((Languages.ListApproved)index).ToString(), 50,_OnLocalizatorLoaded);
			game.Preferences.Language = ((Languages.ListApproved)index).ToString();
			game.Preferences.UpdatePreferences(game.Preferences);
		}
	}



	/// <summary>
	/// Called once Load completes. It relabels this dropdown in the new language and refreshes a
	/// tagged WindsListController if the scene has one.
	/// </summary>
	void _OnLocalizatorLoaded()
	{
		_LocalizeLabel();
		GameObject windsListControllerObj = GameObject.FindGameObjectWithTag("WindsListController");
		if (windsListControllerObj && windsListControllerObj.GetComponent<WindsListController>())
		{
			Debug.Log(windsListControllerObj.GetComponent<WindsListController>() );
			windsListControllerObj.GetComponent<WindsListController>().RefreshLabels();
		}
	}
}
