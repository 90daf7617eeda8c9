/*
 * Generic singleton that queues popups by priority and shows the top one, with a blocker and a
 * loading icon around it. Waiting popups sit in m_stack; the displayed one is held apart in
 * m_currentShownPopup. Opening, closing and re-enabling funnel into _RefreshDisplay, which puts
 * the current popup back, sorts by Priority then push time, takes the last entry as the new
 * current and calls its Show; the popup's Show callback then hides the loading icon. Disabling the
 * manager closes everything, and opens are ignored until it is enabled again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class OverlayPopupsManager<T> : Singleton<T>, IOverlayPopupManager where T : Singleton<T>
{
	public class PopupData
	{
		public OverlayPopupBase Popup;

		public object Data;

		public PopupData(OverlayPopupBase popup, object data = null)
		{
			Popup = popup;
			Data = data;
		}
	}

	public Dictionary<string, OverlayPopupBase> PopupIndexes = new Dictionary<string, OverlayPopupBase>();

	protected PopupData m_currentShownPopup;

	/// <summary>
	/// Holds waiting popups only; sorted ascending before use, so the last entry is the next to
	/// show.
	/// </summary>
	protected List<PopupData> m_stack = new List<PopupData>();

	[SerializeField]
	protected bool m_shouldShowOnePopupAtATime = true;

	[SerializeField]
	public GameObject m_blocker;

	[SerializeField]
	protected GameObject m_loadingIcon;

	[SerializeField]
	protected Transform m_popupsContainer;

	[SerializeField]
	protected bool m_dontDestroyOnLoad;

	protected bool m_isEnabled = true;

	public virtual bool IsEnabled
	{
		get
		{
			return m_isEnabled;
		}
		set
		{
			m_isEnabled = value;
			if (!value)
			{
				CloseAllPopups();
			}
			else
			{
				_RefreshDisplay();
			}
		}
	}

	public bool IsBlockerClickEnabled
	{
		get
		{
			if (m_blocker == null)
			{
				return false;
			}
			UnityEngine.UI.Button component = m_blocker.GetComponent<UnityEngine.UI.Button>();
			if (component == null)
			{
				return false;
			}
			return component.enabled;
		}
		set
		{
			if (!(m_blocker == null))
			{
				UnityEngine.UI.Button component = m_blocker.GetComponent<UnityEngine.UI.Button>();
				if (!(component == null))
				{
					component.enabled = value;
				}
			}
		}
	}

	/// <summary>
	/// Skips one blocker repositioning, then clears itself.
	/// </summary>
	public bool FreezeBlockerPosition { get; set; }

	public bool IsAnyPopupOpen
	{
		get
		{
			return m_currentShownPopup != null;
		}
	}

	public OverlayPopupBase CurrentPopup
	{
		get
		{
			return (m_currentShownPopup == null) ? null : m_currentShownPopup.Popup;
		}
	}

	protected override void OnAwake()
	{
		base.OnAwake();
		// Starts with nothing shown and with the blocker and loading icon off.
		CloseAllPopups();
		FreezeBlockerPosition = false;
		if (m_dontDestroyOnLoad)
		{
			UnityEngine.Object.DontDestroyOnLoad(base.gameObject);
		}
	}

	public bool IsPopupOpen<P>(string tag) where P : OverlayPopupBase
	{
		GameObject gameObject = GameObject.FindWithTag(tag);
		if (gameObject == null)
		{
			return false;
		}
		P component = gameObject.GetComponent<P>();
		if (component == null)
		{
			return false;
		}
		return IsPopupOpen(component);
	}

	public bool IsPopupOpen(OverlayPopupBase popup)
	{
		if (IsPopupShown(popup))
		{
			return true;
		}
		// Open covers both the displayed popup and any still queued.
		return _StackPopupIndex(popup) > -1;
	}

	public bool IsPopupShown(OverlayPopupBase popup)
	{
		if (m_currentShownPopup == null)
		{
			return false;
		}
		return m_currentShownPopup.Popup == popup;
	}

	public void OpenPopup(OverlayPopupBase popup, float delayS = 0f)
	{
		OpenPopup(popup, (object)null, delayS, false);
	}

	public void OpenPopup(OverlayPopupBase popup, object data, float delayS = 0f)
	{
		OpenPopup(popup, data, delayS, false);
	}

	public void OpenPopup(OverlayPopupBase popup, float delayS = 0f, bool shouldForce = false)
	{
		OpenPopup(popup, (object)null, delayS, shouldForce);
	}

	public void TryOpenPopupByTag(string popupTag, object data = null, float delayS = 0f)
	{
		try
		{
			OpenPopupByTag(popupTag, data, delayS, false);
		}
		catch (Exception ex)
		{
			// Exceptions from the lookup, such as FindWithTag rejecting an undefined tag, become a
			// warning.
			Debug.LogWarningFormat("Cant find popup with tag '{0}': {1} ", popupTag, ex.Message);
		}
	}

	public void OpenPopupByTag(string popupTag)
	{
		OpenPopupByTag(popupTag, false);
	}

	public OverlayPopupBase FindPopupByTag(string popupTag)
	{
		OverlayPopupBase overlayPopupBase = null;
		// FindWithTag returns only active objects, so a popup whose root object is inactive isn't
		// found.
		GameObject gameObject = GameObject.FindWithTag(popupTag);
		if (gameObject != null)
		{
			overlayPopupBase = gameObject.GetComponent<OverlayPopupBase>();
		}
		if (overlayPopupBase != null)
		{
			return overlayPopupBase;
		}
		return null;
	}

	public OverlayPopupBase OpenPopupByTag(string popupTag, object data = null, float delayS = 0f, bool shouldForce = false)
	{
		if (!m_isEnabled)
		{
			return null;
		}
		OverlayPopupBase overlayPopupBase = FindPopupByTag(popupTag);
		if (overlayPopupBase != null)
		{
			OpenPopup(overlayPopupBase, data, delayS, shouldForce);
			return overlayPopupBase;
		}
		return null;
	}

	public OverlayPopupBase OpenPopupByTag(string popupTag, bool shouldForce = false)
	{
		if (!m_isEnabled)
		{
			return null;
		}
		OverlayPopupBase overlayPopupBase = FindPopupByTag(popupTag);
		if (overlayPopupBase != null)
		{
			OpenPopup(overlayPopupBase, 0f, shouldForce);
			return overlayPopupBase;
		}
		return null;
	}

	public void OpenPopup(OverlayPopupBase popup, object data, float delayS = 0f, bool shouldForce = false)
	{
		if (!m_isEnabled)
		{
			return;
		}
		// Reopening the displayed popup does nothing unless forced; forcing hides it and queues it
		// again with the new data.
		if (m_currentShownPopup != null && popup == m_currentShownPopup.Popup)
		{
			if (shouldForce)
			{
				m_currentShownPopup.Popup.Hide(true);
				m_currentShownPopup = null;
				m_stack.Add(new PopupData(popup, data));
			}
			else
			{
				return;
			}
		}
		else
		{
			int num = _StackPopupIndex(popup);
			// Without force, a queued popup keeps its entry but takes the new data; with force, it
			// is hidden and re-added.
			if (num > -1)
			{
				if (shouldForce)
				{
					m_stack[num].Popup.Hide(true);
					m_stack.RemoveAt(num);
					m_stack.Add(new PopupData(popup, data));
				}
				else
				{
					m_stack[num].Data = data;
					popup = m_stack[num].Popup;
				}
			}
			else
			{
				m_stack.Add(new PopupData(popup, data));
			}
		}
		// The fresh stamp makes this popup the newest within its priority, so the latest open wins
		// among equals; e.g. A shown and B opened at the same priority leaves B on top and A
		// queued.
		popup.PushTimeStamp = TimeUtils.UnixTimeStampNowServer;
		popup.ShowMinDelayS = delayS;
		_RefreshDisplay();
	}

	public void ClosePopup<P>(string tag) where P : OverlayPopupBase
	{
		GameObject gameObject = GameObject.FindWithTag(tag);
		if (!(gameObject == null))
		{
			P component = gameObject.GetComponent<P>();
			if (!(component == null))
			{
				ClosePopup(component);
			}
		}
	}

	public void ClosePopup(OverlayPopupBase popup)
	{
		int num = _StackPopupIndex(popup);
		if (num > -1)
		{
			// Closing a queued popup leaves the displayed one alone, so no refresh is needed.
			m_stack.RemoveAt(num);
			_SortStack();
			popup.Hide(true);
		}
		else if (m_currentShownPopup != null && !(popup != m_currentShownPopup.Popup))
		{
			// Current is cleared before the refresh so the next queued popup takes its place.
			m_currentShownPopup = null;
			_RefreshDisplay();
			popup.Hide(true);
		}
	}

	public virtual void CloseCurrentPopup()
	{
		if (m_currentShownPopup != null && !(m_currentShownPopup.Popup == null))
		{
			// Goes through the popup's own Close so overrides run; the base Close routes back to
			// ClosePopup.
			m_currentShownPopup.Popup.Close();
		}
	}

	public void CloseAllPopups()
	{
		// Force-hides every queued and displayed popup, skipping null entries, before clearing the
		// bookkeeping.
		int count = m_stack == null ? 0 : m_stack.Count;
		for (int i = 0; i < count; i++)
		{
			PopupData popupData = m_stack[i];
			if (popupData != null && !(popupData.Popup == null))
			{
				popupData.Popup.Hide(true);
			}
		}
		if (m_currentShownPopup != null && !(m_currentShownPopup.Popup == null))
		{
			m_currentShownPopup.Popup.Hide(true);
		}
		if (m_loadingIcon != null)
		{
			m_loadingIcon.SetActive(false);
		}
		if (m_blocker != null)
		{
			m_blocker.SetActive(false);
		}
		m_currentShownPopup = null;
		m_stack.Clear();
	}

	protected virtual void _RefreshDisplay()
	{
		if (m_currentShownPopup != null)
		{
			// The displayed popup competes with the queue again, so a newly queued higher-priority
			// popup can displace it.
			m_stack.Add(m_currentShownPopup);
			m_currentShownPopup = null;
		}
		_SortStack();
		int count = m_stack.Count;
		if (count == 0)
		{
			if (m_blocker != null)
			{
				m_blocker.SetActive(false);
			}
			if (m_loadingIcon != null)
			{
				m_loadingIcon.SetActive(false);
			}
			return;
		}
		for (int i = 0; i < count; i++)
		{
			// Only the last, highest entry becomes current and leaves the stack; earlier entries
			// are moved to last sibling in ascending order, so later entries draw over earlier
			// ones.
			if (i == count - 1)
			{
				m_currentShownPopup = m_stack[i];
				m_stack[i].Popup.transform.SetAsLastSibling();
				m_stack.RemoveAt(i);
				break;
			}
			m_stack[i].Popup.transform.SetAsLastSibling();
			if (m_shouldShowOnePopupAtATime)
			{
				m_stack[i].Popup.Hide();
			}
		}
		if (m_blocker != null)
		{
			if (!FreezeBlockerPosition)
			{
				// Moves the blocker to the sibling slot just before the shown popup's index, so
				// within a shared parent it draws above the queued popups and below the shown one.
				m_blocker.transform.SetSiblingIndex(m_currentShownPopup.Popup.transform.GetSiblingIndex() - 1);
			}
			else
			{
				FreezeBlockerPosition = false;
			}
		}
		if (m_blocker != null)
		{
			m_blocker.SetActive(true);
		}
		if (m_loadingIcon != null)
		{
			m_loadingIcon.SetActive(true);
		}
		// The loading icon stays on until the popup's show callback runs _onPopupShown.
		m_currentShownPopup.Popup.Show(_onPopupShown, m_currentShownPopup.Data);
		if (!m_shouldShowOnePopupAtATime)
		{
			// With several popups visible, Show does nothing more for a popup already shown, so
			// Refresh reruns its setup when the popup allows it.
			m_currentShownPopup.Popup.Refresh();
		}
	}

	protected void _SortStack()
	{
		// Orders by Priority, then PushTimeStamp, both ascending; entries equal on both compare as
		// 0, and List.Sort does not keep their order.
		m_stack.Sort(delegate(PopupData data1, PopupData data2)
		{
			if (data1.Popup.Priority < data2.Popup.Priority)
			{
				return -1;
			}
			if (data1.Popup.Priority > data2.Popup.Priority)
			{
				return 1;
			}
			if (data1.Popup.PushTimeStamp < data2.Popup.PushTimeStamp)
			{
				return -1;
			}
			return (data1.Popup.PushTimeStamp > data2.Popup.PushTimeStamp) ? 1 : 0;
		});
	}

	protected int _StackPopupIndex(OverlayPopupBase popup)
	{
		// Linear search by reference; returns -1 when absent, which callers treat as not queued.
		int count = m_stack.Count;
		if (count == 0)
		{
			return -1;
		}
		for (int i = 0; i < count; i++)
		{
			PopupData popupData = m_stack[i];
			if (popupData.Popup == popup)
			{
				return i;
			}
		}
		return -1;
	}

	protected void _onPopupShown()
	{
		if (m_loadingIcon != null)
		{
			m_loadingIcon.SetActive(false);
		}
	}
}
