using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Text field with its send button (chat message, player search): the button, or Return at the end
/// of the edit, gives the text to OnClickEventString.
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
		m_inputField.onEndEdit.AddListener(_OnEndEdit);
	}

	public void ClearField()
	{
		m_inputField.text = string.Empty;
	}

	private void _OnEndEdit(string text)
	{
		if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
		{
			_Send();
		}
	}

	private void _Send()
	{
		if (OnClickEventString != null)
		{
			OnClickEventString(m_inputField.text);
		}
	}
}
