/*
 * Decides which overlay popups stay visible and uses the main controls popup as the fallback when
 * nothing else is showing. HideNonRelevant hides every popup that the keep rules in
 * _IsPopupRelevant reject. It checks the children of m_popupsContainer first, then the popup
 * stack, then the current slot. It ends with _RefreshDisplay, which reopens the main controls
 * popup if the slot is empty and the manager is enabled.
 */
using UnityEngine;

public class ControlsPopupManager : OverlayPopupsManager<ControlsPopupManager>
{
	[SerializeField] private OverlayPopupMainControlsPopup m_controlsPopup;

	public OverlayPopupMainControlsPopup MainControlsPopup
	{
		get { return this.m_controlsPopup; }
	}

	/// <summary>
	/// The three passes mean stack entries and the current popup are checked even if the container
	/// pass did not reach them. The final _RefreshDisplay lets the main controls popup fill a slot
	/// this call emptied.
	/// </summary>
	public void HideNonRelevant()
	{
		int l;
		OverlayPopupBase popup;
		int idx;

		l = this.m_popupsContainer.childCount;
		for (int i = 0; i < l; ++i)
		{
			popup = this.m_popupsContainer.GetChild(i).GetComponent<OverlayPopupBase>();
			if(popup == null)
				continue ;

			// These are the keep rules of _IsPopupRelevant written out inline. They keep the main
			// controls popup, the programs popup while a program is active, the waypoints popup
			// while waypoints exist, and any popup holding a road suggestion manager that is
			// computing or showing a result.
			if(popup is OverlayPopupMainControlsPopup)
				continue ;

			if(popup is OverlayPopupPrograms)
			{
				ProgramControlManager manager = Singleton<ProgramControlManager>.Instance;
				if(manager != null && manager.IsProgramActivated)
					continue ;
			}

			if(popup is OverlayPopupWaypoints)
			{
				WaypointsControlManager manager = Singleton<WaypointsControlManager>.Instance;
				if(manager != null && manager.HasWaypoints)
					continue ;
			}

			RoadSuggestionControlManager m2;

			RoadSuggestionControlManager m = popup.GetComponentInChildren<RoadSuggestionControlManager>();
			m2 = m;
			if(m != null && (m2.IsShowingResult || m2.IsComputing))
				continue ;

			popup.Hide(true);
			idx = _StackPopupIndex(popup);
			if(idx > -1)
				this.m_stack.RemoveAt(idx);

			// Clearing the slot is what allows _RefreshDisplay to reopen the main controls popup.
			if(this.m_currentShownPopup != null && this.m_currentShownPopup.Popup == popup)
			{
				this.m_currentShownPopup = null;
			}
		}

		int len = (this.m_stack != null ? this.m_stack.Count : 0);
		PopupData data;
		// The stack is walked from the end, so removing the entry at the current position leaves
		// the entries still to be visited where they were.
		for (int i = len - 1; i >= 0; --i)
		{
			data = this.m_stack[i];
			if(data == null || (popup = data.Popup) == null)
				continue ;

			if(this._IsPopupRelevant(popup))
				continue ;

			popup.Hide(true);
			idx = _StackPopupIndex(popup);
			if(idx > -1)
				this.m_stack.RemoveAt(idx);
		}

		if(this.m_currentShownPopup != null)
		{
			OverlayPopupBase p;
			if((p = this.m_currentShownPopup.Popup) != null && !this._IsPopupRelevant(p))
			{
				p.Hide(true);
				this.m_currentShownPopup = null;
			}
		}

		this._RefreshDisplay();
	}

	public override void CloseCurrentPopup ()
	{
		// The main controls popup is never closed here, because it is the fallback that
		// _RefreshDisplay reopens.
		if(this.m_currentShownPopup == null || this.m_currentShownPopup.Popup == null || this.m_currentShownPopup.Popup == this.m_controlsPopup)
			return ;

		this.m_currentShownPopup.Popup.Close();
	}

	/// <summary>
	/// A missing manager singleton counts as inactive, so the matching popup is treated as not
	/// relevant.
	/// </summary>
	private bool _IsPopupRelevant(OverlayPopupBase popup)
	{
		if(popup is OverlayPopupMainControlsPopup)
		{
			return true;
		}

		if(popup is OverlayPopupPrograms)
		{
			ProgramControlManager manager = Singleton<ProgramControlManager>.Instance;
			if(manager != null && manager.IsProgramActivated)
				return true;
		}

		if(popup is OverlayPopupWaypoints)
		{
			WaypointsControlManager manager = Singleton<WaypointsControlManager>.Instance;
			if(manager != null && manager.HasWaypoints)
				return true;
		}

		RoadSuggestionControlManager manager2;
		if((manager2 = popup.GetComponentInChildren<RoadSuggestionControlManager>()) != null)
		{
			if(manager2.IsShowingResult || manager2.IsComputing)
				return true;
		}

		return false;
	}

	protected override void _RefreshDisplay()
	{
		base._RefreshDisplay();

		// When enabled, an empty slot falls back to the main controls popup unless a player info
		// popup is open. When disabled, all popups are closed.
		if(this.m_isEnabled)
		{
			if (this.m_currentShownPopup == null && !PlayerInfosPopupManager.IsAnyPopupOpen)
				this.m_controlsPopup.Open();
		}
		else
		{
			this.CloseAllPopups();
		}
	}
}
