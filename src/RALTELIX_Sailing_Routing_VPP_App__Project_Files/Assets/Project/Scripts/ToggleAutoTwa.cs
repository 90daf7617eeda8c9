/*
 * Links a toggle to the heading control manager's automatic TWA mode: any phase above Idle turns
 * it on, and Idle turns it off.
 */
using UnityEngine;
using UnityEngine.Events;


public class ToggleAutoTwa : MonoBehaviour
{
	/*/// <summary>
	/// Sail toggle to display.
	/// </summary>*/
	[SerializeField]
	private ToggleScaleWithLabel m_toggle;
	
	/*/// Initialization.*/
	private void Start()
	{
		// Get default layout if necessary.
		if (m_toggle == null)
		{
			// When none is assigned, an icon toggle on the same object is tried first, then a
			// label toggle.
			m_toggle = GetComponent<ToggleScaleWithIcon>();
		}
		if (m_toggle == null)
		{
			m_toggle = GetComponent<ToggleScaleWithLabel>();
		}
		// Init.
		m_toggle.AddToggleEventListener(_OnValueChange);
	}

	/// <summary>
	/// Unsubscribes so the toggle no longer calls into this destroyed component.
	/// </summary>
	private void OnDestroy()
	{
		if (m_toggle != null)
		{
			m_toggle.RemoveToggleEventListener(_OnValueChange);
		}
	}

	/*/// <summary>
	/// Event handlers.
	/// </summary>*/
	private void _OnValueChange(TogglePhase phase)
	{
		HeadingControlManager hdgControlManager = HeadingControlManager.Instance;
		if (hdgControlManager != null)
		{
			hdgControlManager.SetAutoTwa(phase > TogglePhase.Idle);
		}
	}
}
