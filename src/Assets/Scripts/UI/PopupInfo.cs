/*
 * Shows a message in a popup label, either as raw text or from a localization tag. The label is
 * cleared before every set and whenever the object is disabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupInfo : MonoBehaviour
{
	#region INSPECTOR VARIABLES

	[SerializeField] private Text m_labelContent		= null;

	#endregion
   
	#region EVENTS

	void Start()
	{
		if (m_labelContent == null)
		{
			// Falls back to the first Text found on this object or its children.
			m_labelContent = GetComponentInChildren<Text>();
		}
	}

	void OnDisable()
	{
		_Reset();
	}

	#endregion

	#region PUBLIC METHODS

	public void SetText(string text)
	{
		_Reset();
		if (text == null || text.Length == 0)
		{
			return;
		}

		m_labelContent.text = text;
	}

	public void SetLocalizationTag(string tag)
	{
		_Reset();
		Game game = Game.Instance;
		Localizator localizator = game != null ? game.Localizator : null;

		if (localizator == null)
		{
			return;
		}

		m_labelContent.text = localizator.GetLoc(tag, string.Empty);
	}

	#endregion

	#region PRIVATE METHODS

	private void _Reset()
	{
		m_labelContent.text = string.Empty;
	}

	#endregion
}
