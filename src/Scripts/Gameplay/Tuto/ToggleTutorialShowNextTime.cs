/*
 * Keeps a two-state toggle in step with the saved "shouldShowTutorial" preference, the same key as
 * TutorialSlidesManager.PlayerPrefsKeyShouldShowTutorial. On enable it shows the stored value, and
 * each click flips that value between 0 and 1 and saves it at once.
 */
using UnityEngine;

[RequireComponent(typeof(ToggleScaleWithIcon))]
public class ToggleTutorialShowNextTime : MonoBehaviour
{
	#region Serialized
	[SerializeField] private ToggleScaleWithIcon m_toggle; // Reference to the toggle.
	#endregion

	#region Properties
	/// <summary>
	/// Looks in the children on first use only when nothing was assigned in the inspector, then
	/// caches the result.
	/// </summary>
	private ToggleScaleWithIcon _Toggle
	{
		get
		{
			if (m_toggle == null) {
				m_toggle = GetComponentInChildren<ToggleScaleWithIcon>();
			}
			return m_toggle;
		}
	}
	#endregion

	#region MonoBehaviour
	private void OnEnable()
	{
		// Default 1 means a player who has never clicked sees ACTIVATED, so the tutorial is shown.
		_Toggle.SetPhase ((PlayerPrefs.GetInt ("shouldShowTutorial", 1) > 0) ?
			TogglePhase.ACTIVATED : TogglePhase.DEACTIVATED);
		// Clearing first stops repeated enables from registering _OnToggle twice, which would flip
		// the value twice per click and leave it unchanged.
		_Toggle.RemoveAllClickListeners ();
		_Toggle.AddClickListener (_OnToggle);
	}
	private void OnDisable()
	{
		_Toggle.RemoveAllClickListeners ();
	}
	#endregion

	#region Private methods
	/// <summary>
	/// Raises the toggle event.
	/// </summary>
	private void _OnToggle()
	{
		// Basically flip the shouldShowTutorial
		int currValue = (PlayerPrefs.GetInt("shouldShowTutorial", 1) + 1) % 2;
		PlayerPrefs.SetInt ("shouldShowTutorial", currValue);
		// Writes the preference right away instead of waiting for the application to quit.
		PlayerPrefs.Save ();
		// currValue is now 0 or 1, for example a stored 1 becomes (1+1)%2 = 0, so the "won't be
		// shown" branch runs.
		if (currValue > 0) {
			Debug.Log ("Tutorial will be shown next time".ColorTo("7a92ffff"));
		} else {
			Debug.Log ("Tutorial won't be shown next time".ColorTo("7a92ffff"));
		}
	}
	#endregion
}
