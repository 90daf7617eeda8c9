/*
 * Enables the validation button each frame only when every field holds text that RegexUtils
 * accepts as an email; with no fields it stays enabled.
 */
using UnityEngine;

public class EmailFieldValidator : AllFieldsFilledValidator
{
	protected override void Update()
	{
		int count = m_fields != null ? m_fields.Length : 0;
		for (int i = 0; i < count; ++i)
		{
			if(!RegexUtils.IsValidEmail(m_fields[i].text))
			{
				m_btnValidation.IsEnabled = false;
				return;
			}
		}
		m_btnValidation.IsEnabled = true;
	}
}
