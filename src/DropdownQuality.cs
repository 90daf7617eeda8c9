/*
 * Fills the attached dropdown with one localized label per quality setting and preselects the
 * stored preference. When the user picks an option, the index goes to any subscriber, then to a
 * tagged in-game quality manager if one exists, and is saved to preferences. Init must run before
 * OnEnable will attach listeners, and each localization reload rebuilds the labels.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent (typeof(Dropdown))]
public class DropdownQuality : MonoBehaviour {
	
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

		string lang;

		List<string> labels = new List<string>();
		Game game = Game.Instance;
		Localizator localizator = game != null ? game.Localizator : null;

		// Option i is cast to enum value i, so the enum's values must run 0 to N-1 for options and
		// stored indices to match.
		for (int i = 0; i < Enum.GetNames(typeof(Constants.QualitySetting)).Length; i++)
		{
			lang = ((Constants.QualitySetting)i).ToString();
			if (i == game.Preferences.QualitySetting)
			{
				currentIndex = i;
			}
			labels.Add(localizator.GetLoc("vro.app.user.QualitySetting" + lang , lang));
		}
	
		_Dropdown.AddOptions(labels);
		//Setting the value triggers this listener when the qualityManager is not loaded
		_Dropdown.onValueChanged.RemoveListener(_OnValueChanged);
		_Dropdown.value = currentIndex;
		_Dropdown.onValueChanged.AddListener(_OnValueChanged);
	}

	void OnEnable()
	{
		
		// Before Init, nothing is attached here; Init's relabel adds the value listener itself.
		if (!IsInit) { return; }
	
		_Dropdown.onValueChanged.AddListener(_OnValueChanged);
		Localizator.OnLocalizationLoaded += _LocalizeLabel;
	}

	void OnDisable()
	{
		
		_Dropdown.onValueChanged.RemoveListener(_OnValueChanged);
		Localizator.OnLocalizationLoaded -= _LocalizeLabel;
	}

	void OnDestroy()
	{
		Localizator.OnLocalizationLoaded -= _LocalizeLabel;
	}

	void _OnValueChanged(int index)
	{
		if (OnValueChangeEvent != null)
		{
			OnValueChangeEvent(index);
		}
		
		// The manager is looked up by tag on every change, so if none is found only the preset
		// change is skipped and the preference is still saved.
		GameObject qualityManagerObject = GameObject.FindGameObjectWithTag("InGameQualityManager");
		InGameQualityManager m_qualityManager = qualityManagerObject ? qualityManagerObject.GetComponent<InGameQualityManager>() : null;
		if (m_qualityManager)
		{
			m_qualityManager.ChangePreset((Constants.QualitySetting)index);
		}

		Game game = Game.Instance;
		// This stored index is what _LocalizeLabel compares against to preselect the option.
		game.Preferences.QualitySetting = index;
		game.Preferences.UpdatePreferences(game.Preferences);
	}
}
