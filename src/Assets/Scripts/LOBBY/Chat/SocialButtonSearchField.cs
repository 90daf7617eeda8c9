using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Text field with its send button (chat message, player search): the button gives the field's text
/// to OnClickEventString.
/// </summary>
public class SocialButtonSearchField : MonoBehaviour
{
	[SerializeField]
	private InputField m_inputField = null;
	[SerializeField]
	private ButtonScaleOnMouse m_button = null;

	public Action<string> OnClickEventString;

	private void Awake()
	{
		m_button.AddClickListener(_Send);
	}

	public void ClearField()
	{
		m_inputField.text = string.Empty;
	}

	private void _Send()
	{
		if (OnClickEventString != null)
		{
			OnClickEventString(m_inputField.text);
		}
	}
}
