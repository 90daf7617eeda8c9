/*
 * Drives the row of partition toggles for the leaderboard and feeds clicks back into a shared
 * RecordFilter. Setup stores the filter and race infos and paints every selector; UpdateDisplay
 * repaints with the stored ones and refuses to run before Setup. A click goes through _OnSelector,
 * which maps the toggle back to its partition and writes it to the filter's CurrentPartition,
 * whose setter then notifies the filter's listener. Reset unhooks listeners and hides the toggles.
 */
using UnityEngine;
using UnityEngine.Events;
using System;

using SRF;

using Services.GameSparks;

[Serializable]
public class RecordToggles
{
	#region Members
	[SerializeField]
	private PartitionSelector[] m_selectors = null;

	/// <summary>
	/// Guards UpdateDisplay and the click handlers; true only between Setup and Reset.
	/// </summary>
	private bool m_isSetup = false;
	private RecordFilter m_filter = null;
	private RaceLegInfos m_raceInfos = null;
	#endregion

	#region Public methods
	public void Setup(RaceLegInfos currentRaceInfos, RecordFilter filter)
	{
		m_filter = filter;
		m_raceInfos = currentRaceInfos;

		int max = m_selectors != null ? m_selectors.Length : 0;
		PartitionSelector selector = null;
		ToggleScaleWithIcon toggle = null;
		bool isVisible = false;
		for (int i = 0; i < max; ++i)
		{
			selector = m_selectors[i];
			toggle = selector.selectorButton;
			if (toggle == null)
				continue;

			isVisible = selector.UpdateVisibility(currentRaceInfos, filter.CurrentStatus);

			// Auto toggling is off so the phase shown is set only here, from the filter's state.
			toggle.IsAutoToggle = false;
			// Listeners are cleared before adding, so repeated Setup or UpdateDisplay calls leave
			// one handler per toggle.
			toggle.RemoveAllClickListeners();
			toggle.AddClickListener(_OnSelector);

			// Hidden selectors are shown idle and disabled so they can't be clicked.
			if (isVisible == false)
			{
				toggle.SetPhase(TogglePhase.Idle);
				toggle.enabled = false;
				continue;
			}

			// The selected partition's toggle is shown in Phase1 and disabled, so clicking it
			// again does nothing; the others stay idle and clickable.
			if (filter.CurrentPartition == selector.selectorPartition)
			{
				toggle.SetPhase(TogglePhase.Phase1);
				toggle.enabled = false;
			}
			else
			{
				toggle.SetPhase(TogglePhase.Idle);
				toggle.enabled = true;
			}
		}

		m_isSetup = true;
	}

	public void Reset()
	{
		m_isSetup = false;
		m_filter = null;
		m_raceInfos = null;

		int max = m_selectors != null ? m_selectors.Length : 0;
		PartitionSelector selector = null;
		ToggleScaleWithIcon toggle = null;
		for (int i = 0; i < max; ++i)
		{
			selector = m_selectors[i];
			toggle = selector.selectorButton;
			if (toggle == null)
				continue;
			
			toggle.RemoveAllClickListeners();
			toggle.SetPhase(TogglePhase.Idle);
			toggle.gameObject.SetActive(false);
			toggle.enabled = true;
		}
	}

	public void UpdateDisplay()
	{
		if (m_isSetup == false)
		{
			Debug.LogError("RecordToggles is not setup".ColorTo("ff4000ff"));
			return;
		}

		int max = m_selectors != null ? m_selectors.Length : 0;
		PartitionSelector selector = null;
		ToggleScaleWithIcon toggle = null;
		bool isVisible = false;
		for (int i = 0; i < max; ++i)
		{
			selector = m_selectors[i];
			toggle = selector.selectorButton;
			if (toggle == null)
				continue;

			// Same painting as Setup, but using the stored race infos and filter, for repaints
			// after the filter changes.
			isVisible = selector.UpdateVisibility(m_raceInfos, m_filter.CurrentStatus);
			
			toggle.IsAutoToggle = false;
			toggle.RemoveAllClickListeners();
			toggle.AddClickListener(_OnSelector);
			
			if (isVisible == false)
			{
				toggle.SetPhase(TogglePhase.Idle);
				toggle.enabled = false;
				continue;
			}

			if (m_filter.CurrentPartition == selector.selectorPartition)
			{
				toggle.SetPhase(TogglePhase.Phase1);
				toggle.enabled = false;
			}
			else
			{
				toggle.SetPhase(TogglePhase.Idle);
				toggle.enabled = true;
			}
		}
	}
	#endregion

	#region Private Methods
	private void _OnSelector(ButtonScaleOnMouse toggle)
	{
		if (m_isSetup == false)
		{
			Debug.LogError("RecordToggles is not setup".ColorTo("ff4000ff"));
			return;
		}

		// The handler receives the base button type; a button of another type casts to null and
		// falls back to the default partition.
		m_filter.CurrentPartition = _GetPartition(toggle as ToggleScaleWithIcon);
	}

	/// <summary>
	/// Finds the selector whose button is this exact toggle, compared by reference; with no match,
	/// the filter's default partition is returned.
	/// </summary>
	private LeaderboardPartition _GetPartition(ToggleScaleWithIcon toggle)
	{
		if (m_isSetup == false || toggle == null)
			return m_filter.DefaultPartition;

		int max = m_selectors != null ? m_selectors.Length : 0;
		PartitionSelector selector = null;
		for (int i = 0; i < max; ++i)
		{
			selector = m_selectors[i];
			if (selector.selectorButton == toggle)
				return selector.selectorPartition;
		}
		return m_filter.DefaultPartition;
	}
	#endregion
}
