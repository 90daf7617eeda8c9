/*
 * Enables a validation button only while every listed input field holds at least three characters,
 * checked each frame in Update. OnEnable can first clear a separate list of fields. Paste writes
 * text into the focused field, or into the last usable one.
 */
using UnityEngine;
using UnityEngine.UI;

public class AllFieldsFilledValidator : MonoBehaviour {

	[SerializeField]
    protected InputField[] m_fieldsToClearOnEnable;

	[SerializeField]
	protected InputField[] m_fields;
	[SerializeField]
	protected ButtonScaleOnMouse m_btnValidation;
	[SerializeField]
	protected bool m_shouldClearOnEnable = true;

	/// <summary>
	/// Reads the button state, so it reflects the last Update.
	/// </summary>
	public bool IsValid => m_btnValidation.IsEnabled;
	
	/// <summary>
	/// Update is called right after clearing so the button state is correct at once rather than on
	/// the next frame.
	/// </summary>
	void OnEnable() {
        if (m_shouldClearOnEnable) {
            for (int i = 0, count = m_fieldsToClearOnEnable != null ? m_fieldsToClearOnEnable.Length : 0; i < count; i++) {
                m_fieldsToClearOnEnable[i].text = null;
            }

            Update();
        }
	}

    protected virtual void Update() {
		for (int i = 0, count = m_fields != null ? m_fields.Length : 0; i < count; i++) {
			// Example: "ab" fails and "abc" passes. The first failing field disables the button
			// and ends the scan.
			if (string.IsNullOrEmpty(m_fields[i].text) || m_fields[i].text.Length < 3) {
				m_btnValidation.IsEnabled = false;
				return;
			}
		}
		m_btnValidation.IsEnabled = true;
	}

	/// <summary>
	/// Clears only m_fields, not m_fieldsToClearOnEnable, and disables the button at once.
	/// </summary>
	public void ClearAll() {
		for (int i = 0, count = m_fields != null ? m_fields.Length : 0; i < count; i++) {
			m_fields[i].text = null;
		}
		m_btnValidation.IsEnabled = false;
	}

	/// <summary>
	/// Picks the focused field among active, interactable fields; if none is focused, the last
	/// active, interactable field gets the text. Returns false when no field qualifies.
	/// </summary>
	public virtual bool Paste(string pastedText = null) {
		if (m_fields == null) {
			return false;
		}

		InputField inputFieldToPaste = null;

		foreach (var field in m_fields) {
			if (field.isActiveAndEnabled && field.interactable) {
				inputFieldToPaste = field;

				if (field.isFocused) {
					break;
				}
			}
        }

        if (inputFieldToPaste != null) {
            inputFieldToPaste.text = pastedText;
            return true;
        }

        return false;
    }
}
