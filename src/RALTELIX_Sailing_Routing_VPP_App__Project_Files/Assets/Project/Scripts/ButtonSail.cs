/*
 * Drives a sail-choice button that shows the localized sail name and a VPP-derived boat speed, and
 * raises a click event carrying its sail id and enabled state. It mirrors its selected and enabled
 * state onto a list of linked toggles through the overridden properties, so disabling the button
 * also deselects it and the toggles follow. The name label is refreshed on enable and whenever the
 * sail id changes. The speed label is refreshed only when RefreshSailSpeedDisplay is called from
 * outside.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;


/// <summary>
/// Serializable so listeners can be wired in the Inspector; the arguments are the sail id and
/// whether the button was enabled at click time.
/// </summary>
[System.Serializable]
public class ButtonSailOnMouseClickEvent : UnityEvent<Constants.SailsId, bool> { }

public class ButtonSail : ButtonScaleSelectable
{
	// Data.
	[SerializeField]
	Constants.SailsId m_sailId;

	[SerializeField]
	ButtonSailOnMouseClickEvent m_clickSailEventListener;
	[SerializeField]
	Text m_labelSailName;
	[SerializeField]
	Text m_labelSailSpeed;

	[SerializeField]
	List<ToggleScaleWithLabel> m_legacyToggles = new List<ToggleScaleWithLabel>();

	public Constants.SailsId SailsId
	{ 
		get { return m_sailId; }
	}

	public override bool IsSelected
	{
		get
		{
			return base.IsSelected;
		}
		set
		{
			base.IsSelected = value;

			int togglesCount = m_legacyToggles.Count;
			if (togglesCount == 0)
			{
				return;
			}
			// Selecting moves only Idle toggles to Phase1, so a toggle already in a later phase
			// keeps it; deselecting sends every non-Idle toggle back to Idle.
			if (value)
			{
				for (int i = 0; i < togglesCount; ++i)
				{
					if (m_legacyToggles[i].Phase > TogglePhase.Idle)
					{
						continue;
					}
					m_legacyToggles[i].SetPhase(TogglePhase.Phase1);
				}
			}
			else 
			{
				for (int i = 0; i < togglesCount; ++i)
				{
					if (m_legacyToggles[i].Phase == TogglePhase.Idle)
					{
						continue;
					}
					m_legacyToggles[i].SetPhase(TogglePhase.Idle);
				}
			}
		}
	}

	public override bool IsEnabled
	{
		get
		{
			return base.IsEnabled;
		}
		set
		{
			base.IsEnabled = value;

			int togglesCount = m_legacyToggles.Count;
			// With no linked toggles, disabling still clears the selection, matching the branch
			// below.
			if (togglesCount == 0)
			{
				if (value == false)
				{
					IsSelected = false;
				}
				return;
			}

			if (value)
			{
				for (int i = 0; i < togglesCount; ++i)
				{
					m_legacyToggles[i].IsEnabled = true;
				}
			}
			else
			{
				// Disabling deselects first, which resets the toggles to Idle through the
				// IsSelected setter; enabling does not restore the selection.
				IsSelected = false;
				for (int i = 0; i < togglesCount; ++i)
				{
					m_legacyToggles[i].IsEnabled = false;
				}
			}
		}
	}

	/*/// Events.*/
	public override void OnEnable()
	{
		base.OnEnable();
		if (Game.Instance == null || Game.Instance.Localizator == null)
		{
			return;
		}
		// The localization key is the prefix plus the enum name, with the bare enum name as
		// fallback text; this is skipped while no localizer exists.
		m_labelSailName.text = $"{Game.Instance.Localizator.GetLoc("raltelix.app.general.SailName" + m_sailId.ToString(), m_sailId.ToString())}";
	}
	public override void OnPointerClick(PointerEventData eventData)
	{
		base.OnPointerClick(eventData);

		if (m_clickSailEventListener != null)
		{
			// Passes m_isEnabled, so listeners can tell a click on a disabled button from one on
			// an enabled button.
			m_clickSailEventListener.Invoke(m_sailId, m_isEnabled);
		}
	}

	/*/// Delegate setups.*/
	public void AddClickListener(UnityAction<Constants.SailsId, bool> listener)
	{
		if (listener != null)
		{
			m_clickSailEventListener.AddListener(listener);
		}
	}
	public void RemoveClickListener(UnityAction<Constants.SailsId, bool> listener)
	{
		if (listener != null)
		{
			m_clickSailEventListener.RemoveListener(listener);
		}
	}
	public override void RemoveAllClickListeners()
	{
		base.RemoveAllClickListeners();
		
		m_clickSailEventListener.RemoveAllListeners();
	}

	public void ChangeSailId(Constants.SailsId new_SailId)
	{
		// The id is stored before the localizer check, so it changes even when the label cannot be
		// relabelled yet.
		m_sailId = new_SailId;
		if (Game.Instance == null || Game.Instance.Localizator == null)
		{
			return;
		}
		m_labelSailName.text = $"{Game.Instance.Localizator.GetLoc("raltelix.app.general.SailName" + m_sailId.ToString(), m_sailId.ToString())}";
	}

	/*/// Updates.*/
	public float RefreshSailSpeedDisplay(Localizator localizator, VPPDataManager vppDataManager, float twsKmh, float twa, bool isMetric)
	{
		// Returns the speed in knots whatever the display unit; a missing VPP data manager clears
		// the label and returns 0.
		if (vppDataManager == null)
		{
			m_labelSailSpeed.text = null;
			return 0f;
		}
		string unit = localizator == null ? (isMetric ? "Km/h" : "Kts") : (isMetric ? localizator.GetLoc("raltelix.app.general.Kmh", "Km/h") : localizator.GetLoc("raltelix.app.general.Nds", "Kts"));
		// The sail enum's integer value is the index passed to the VPP lookup.
		float speed = vppDataManager.GetVPPSpeedKnots((int)m_sailId, twsKmh, twa, false, false, false);
		// Metric display converts knots to km/h by 1.852, e.g. 6 kts is formatted from 11.112.
		m_labelSailSpeed.text = $"<b>{VRStringUtils.FloatToString(isMetric ? speed * 1.852f : speed, 1, 1, false, false, false)}</b> <color=#c1d4ebff>{unit}</color>";
		return speed;
	}
}
