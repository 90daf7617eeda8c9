using System;
using UnityEngine;

namespace HubServices
{
	/// <summary>
	/// Tabs: a group of toggles of which one only is selected; the listeners get the selected index.
	/// </summary>
	public class TogglesGroup : MonoBehaviour
	{
		[SerializeField]
		private ToggleScaleWithIcon[] m_toggles = null;

		private int m_selectedIndex = 0;
		private Action<int> m_onSelected = null;

		private void Awake()
		{
			int count = m_toggles != null ? m_toggles.Length : 0;
			for (int i = 0; i < count; i++)
			{
				m_toggles[i].IsAutoToggle = false;
				m_toggles[i].AddClickListener(_OnToggleClicked);
			}
		}

		/// <summary> Shows the selection again; may select the first toggle and tell the listeners </summary>
		public void Init(bool shouldSelectFirst, bool shouldNotify)
		{
			if (shouldSelectFirst)
			{
				m_selectedIndex = 0;
			}
			_UpdatePhases();
			if (shouldNotify && m_onSelected != null)
			{
				m_onSelected(m_selectedIndex);
			}
		}

		/// <summary> Adds a listener once, even if it was added before </summary>
		public void RemoveAndAddListener(Action<int> listener)
		{
			m_onSelected -= listener;
			m_onSelected += listener;
		}

		/// <summary> Selects a toggle and tells the listeners, even when it was already selected </summary>
		public void ForceSelection(int index)
		{
			m_selectedIndex = index;
			_UpdatePhases();
			if (m_onSelected != null)
			{
				m_onSelected(index);
			}
		}

		private void _OnToggleClicked(ButtonScaleOnMouse toggle)
		{
			int index = Array.IndexOf(m_toggles, toggle as ToggleScaleWithIcon);
			if (index < 0 || index == m_selectedIndex)
			{
				return;
			}
			ForceSelection(index);
		}

		private void _UpdatePhases()
		{
			int count = m_toggles != null ? m_toggles.Length : 0;
			for (int i = 0; i < count; i++)
			{
				m_toggles[i].SetPhase(i == m_selectedIndex ? TogglePhase.Phase1 : TogglePhase.Idle);
			}
		}
	}
}
