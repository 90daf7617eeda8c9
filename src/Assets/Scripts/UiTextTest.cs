/*
 * Loads a localization language in Awake and writes one tutorial string into thisText every frame.
 */
using UnityEngine;
using UnityEngine.UI;
using VRO;

public class UiTextTest : MonoBehaviour {
	[SerializeField] Localizator m_localizator;

	[SerializeField] Text thisText;

	[SerializeField] bool m_useMyOwnLanguage = false;
	[SerializeField] string m_language = "EN";
	[SerializeField] string m_myOwnLanguage = "ES";


	// Use this for initialization
	void Awake () {
		// Overwrites the serialized m_language, so the system language is loaded unless
		// m_useMyOwnLanguage picks m_myOwnLanguage.
		m_language = Languages.System;
		Debug.Log (m_language);
		if(m_localizator != null)
		{
			if(m_useMyOwnLanguage)
			{
				m_localizator.Load(m_myOwnLanguage);
			}
			else
			{
				m_localizator.Load(m_language);
			}
		}
	}

	// Update is called once per frame
	void Update () {
		thisText.text = m_localizator.GetLoc("vro.app.tutorial.BoatConstructionExplanation");
	}
}
