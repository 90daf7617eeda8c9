/*
 * Shows a numeric badge. Setting Value updates the label and turns on the reflect and bump
 * effects, while the first update in Awake turns them off. A value of 0 hides the whole object;
 * any other value shows it.
 */
using UnityEngine;
using UnityEngine.UI;

public class BtnNotif : MonoBehaviour {

	[SerializeField]
	private PanelReflect m_reflect;

	[SerializeField]
	private Bump m_bump;

	[SerializeField]
	private Text m_label;

	private int m_displayedValue;

	public int Value {
		get {
			return m_displayedValue;
		}
		set {
			m_displayedValue = value;
			_UpdateValue(true);
		}
	}

	void Awake () {
		_UpdateValue(false);
	}

	void _UpdateValue (bool shouldAnimate = true) {
		if (m_displayedValue == 0) {
			m_label.text = "0";
			if (gameObject.activeSelf) {
				gameObject.SetActive(false);
			}
		} else {
			// Non-zero values are formatted by VRStringUtils.FormatInt, and the object is
			// reactivated if it was hidden.
			m_label.text = VRStringUtils.FormatInt(m_displayedValue);
			if (!gameObject.activeSelf) {
				gameObject.SetActive(true);
			}
			if (shouldAnimate) {
				if (m_reflect != null) {
					m_reflect.IsEnabled = true;
				}
				if (m_bump != null) {
					m_bump.IsEnabled = true;
				}
			} else {
				if (m_reflect != null) {
					m_reflect.IsEnabled = false;
				}
				if (m_bump != null) {
					m_bump.IsEnabled = false;
				}
			}
		}
	}
}
