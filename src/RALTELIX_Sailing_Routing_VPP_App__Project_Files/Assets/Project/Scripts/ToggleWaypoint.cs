/*
 * A waypoint toggle that adds an hour label and a removal-pending mark, shown by recoloring a set
 * of texts and images. The mark is kept only while the toggle is Idle, and moving to any other
 * phase clears it.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class ToggleWaypoint : ToggleScaleWithIcon
{
	/*/// <summary>
	/// Data.
	/// </summary>*/
	[SerializeField]
	Text m_labelHour;
	bool				m_isRemovalPending = false;

	[Serializable]
	public struct RemovalPendingSetup
	{
		public Color	ColorActive;
		public Color	ColorInactive;

		public void SetActive(bool value)
		{
			Color color = value ? ColorActive : ColorInactive;

			// Null arrays count as empty, so either list may be left unset.
			int count = ColorableTexts != null ? ColorableTexts.Length : 0;
			for (int i = 0; i < count; ++i)
			{
				ColorableTexts[i].color = color;
			}
			count = ColorableImages != null ? ColorableImages.Length : 0;
			for (int i = 0; i < count; ++i)
			{
				ColorableImages[i].color = color;
			}
		}
		public Text[]	ColorableTexts;
		public Image[]	ColorableImages;
	}
	[SerializeField]
	RemovalPendingSetup m_removalPendingSetup;


	public Text LabelHour
	{
		get { return m_labelHour; }
	}
	public bool IsRemovalPending
	{
		get { return m_isRemovalPending; }
		set
		{
			m_isRemovalPending = value;
			m_removalPendingSetup.SetActive(value);
		}
	}
	public override bool SetPhase(TogglePhase phase)
	{
		if (base.SetPhase(phase) == false)
		{
			return false;
		}

		// Runs only after the base accepts the phase. Returning to Idle reapplies the pending
		// colors, while any other phase clears the flag and shows the inactive colors.
		if (m_phase == TogglePhase.Idle)
		{
			m_removalPendingSetup.SetActive(m_isRemovalPending);
		}
		else
		{
			IsRemovalPending = false;
		}
		return true;
	}
}
