using UnityEngine.Events;

/// <summary>
/// Small form whose validation button stays enabled only while every field is filled
/// (AllFieldsFilledValidator); a click on it tells the validation listeners.
/// </summary>
public class UIValidator : AllFieldsFilledValidator
{
	private UnityEvent m_onValidation = new UnityEvent();

	private void Awake()
	{
		m_btnValidation.AddClickListener(_OnValidationClick);
	}

	public void AddValidationListener(UnityAction listener)
	{
		m_onValidation.AddListener(listener);
	}

	public void RemoveAllListeners()
	{
		m_onValidation.RemoveAllListeners();
	}

	private void _OnValidationClick()
	{
		if (IsValid)
		{
			m_onValidation.Invoke();
		}
	}
}
