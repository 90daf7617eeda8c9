/*
 * Replaces its Text with the localized tutorial string at Start. The key is vro.app.tutorial. plus
 * m_textKey, or plus the object's name when m_textKey is empty, and the result is optionally
 * upper-cased.
 */
using UnityEngine;
using UnityEngine.UI;
using VRO;

[RequireComponent(typeof(Text))]
public class TutorialTextKey : MonoBehaviour {

	[SerializeField] bool m_toUpper = false;
	[SerializeField] string m_textKey = string.Empty;

	Localizator m_localizator;

	void Start()
	{
		m_localizator = GameObject.FindGameObjectWithTag("Localizator").GetComponent<Localizator>();
		if (m_localizator == null)
		{
			Debug.LogError("no TutorialLocalizator found");
		}
		if (m_textKey == string.Empty)
		{
			m_textKey = gameObject.name;
		}

		Text text = GetComponent<Text>();
		text.text = "vro.app.tutorial.";
		text.text += m_textKey;
		text.text = m_localizator.GetLoc(text.text);

		if(m_toUpper)
		{
			text.text = text.text.ToUpper();
		}
	}
}
