/*
 * Base for popups that route opening and closing through one of several popup managers, chosen by
 * m_type, while the manager calls back into Show and Hide to display them. Open, Close and Toggle
 * only ask the manager. Show runs a coroutine that calls _Setup, waits out any remaining minimum
 * delay, activates m_container, raises events and plays a sound. Hide stops these coroutines and
 * deactivates the container, so a hide during setup cancels the pending show. IsShown guards
 * against double shows and hides unless a hide is forced.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class OverlayPopupBase : MonoBehaviour
{
	public enum Type
	{
		Lobby,
		ControlsMain,
		ControlsSecondary,
		Menu,
		Infos,
		Viewer
	}

	[SerializeField]
	protected GameObject m_container;

	[SerializeField]
	protected Type m_type;

	public PopupPriority Priority = PopupPriority.Regular;

	[SerializeField]
	protected bool m_shouldOpenOnStart;

	[SerializeField]
	protected float m_showMinDelayS;

	[SerializeField]
	protected bool m_refreshOnFocus;

	protected IOverlayPopupManager m_popupManager;

	[SerializeField]
	private UnityEvent onPopupShown = new UnityEvent();

	[SerializeField]
	private UnityEvent onPopupHidden = new UnityEvent();

	[SerializeField]
	private SoundAction onShowSound = SoundAction.popSlide;

	public bool IsShown { get; protected set; }

	public object Data { get; protected set; }

	public long PushTimeStamp { get; set; }

	public float ShowMinDelayS
	{
		get
		{
			return m_showMinDelayS;
		}
		set
		{
			// Negative delays clamp to 0.
			m_showMinDelayS = ((value >= 0f) ? value : 0f);
		}
	}

	public event UnityAction OnPopupShown
	{
		add
		{
			onPopupShown.AddListener(value);
		}
		remove
		{
			onPopupShown.RemoveListener(value);
		}
	}

	public event UnityAction OnPopupHidden
	{
		add
		{
			onPopupHidden.AddListener(value);
		}
		remove
		{
			onPopupHidden.RemoveListener(value);
		}
	}

	public bool IsOpen
	{
		get
		{
			if (_PopupManager == null)
			{
				Debug.LogWarningFormat(this, "[{0}][IsOpen] Could not find popup manager".ColorTo("ffce00ff"), GetType());
				return false;
			}
			return _PopupManager.IsPopupOpen(this);
		}
	}

	protected IOverlayPopupManager _PopupManager
	{
		get
		{
			// Resolved lazily and cached; if the chosen instance is null, the lookup repeats on
			// the next access.
			if (m_popupManager == null)
			{
				if (m_type == Type.Lobby)
				{
					m_popupManager = LobbyPopupManager.Instance;
				}
				else if (m_type == Type.ControlsMain)
				{
					m_popupManager = ControlsPopupManager.Instance;
				}
				else if (m_type == Type.ControlsSecondary)
				{
					m_popupManager = SecondaryControlsPopupManager.Instance;
				}
				else if (m_type == Type.Menu)
				{
					m_popupManager = MenuPopupManager.Instance;
				}
				else if (m_type == Type.Infos)
				{
					m_popupManager = InfoPopupManager.Instance;
				}
				else if (m_type == Type.Viewer)
				{
					m_popupManager = ViewerPopupManager.Instance;
				}
			}
			return m_popupManager;
		}
	}

	protected virtual void Start()
	{
		if (m_shouldOpenOnStart)
		{
			Open(Data);
		}
	}

	public void Toggle()
	{
		Toggle((object)null, 0f);
	}

	public void Toggle(object data, float delayS = 0f)
	{
		if (_PopupManager == null)
		{
			Debug.LogWarningFormat(this, "[{0}][Toggle] Could not find popup manager".ColorTo("ffce00ff"), GetType());
		}
		else if (_PopupManager.IsPopupOpen(this))
		{
			_PopupManager.ClosePopup(this);
		}
		else
		{
			// With no new data, the last data set on this popup is reused.
			_PopupManager.OpenPopup(this, (data != null) ? data : Data, delayS);
		}
	}

	public void Open()
	{
		Open((object)null, 0f);
	}

	public virtual void Open(object data, float delayS = 0f)
	{
		if (_PopupManager == null)
		{
			Debug.LogWarningFormat(this, "[{0}][Open] Could not find popup manager".ColorTo("ffce00ff"), GetType());
		}
		else
		{
			_PopupManager.OpenPopup(this, data, delayS);
		}
	}

	public virtual void Close()
	{
		if (_PopupManager == null)
		{
			Debug.LogWarningFormat(this, "[{0}][Close] Could not find popup manager".ColorTo("ffce00ff"), GetType());
		}
		else
		{
			_PopupManager.ClosePopup(this);
		}
	}

	public virtual void Show(Action callback = null, object data = null)
	{
		// When the popup is already showing, setup is skipped and only the callback runs, so the
		// manager's callback still fires.
		if (IsShown)
		{
			if (callback != null)
			{
				callback();
			}
		}
		else
		{
			IsShown = true;
			StartCoroutine(_Show(callback, data));
		}
	}

	public void Hide()
	{
		Hide(false);
	}

	public virtual void Hide(bool shouldForce)
	{
		if (shouldForce || IsShown)
		{
			// Stops a pending _Show and a pending delayed sound.
			StopAllCoroutines();
			m_container.SetActive(false);
			if (onPopupHidden != null)
			{
				onPopupHidden.Invoke();
			}
			IsShown = false;
		}
	}

	protected virtual IEnumerator _Show(Action callback = null, object data = null)
	{
		// Holds the start time first, then the remaining wait; e.g. a 1 s minimum with 0.2 s spent
		// in setup waits 0.8 s more, measured in real time so the time scale doesn't stretch it.
		float delayS = Time.realtimeSinceStartup;
		yield return _Setup(data);
		float remaining;
		delayS = (remaining = m_showMinDelayS - (Time.realtimeSinceStartup - delayS));
		if (remaining > 0f)
		{
			yield return new WaitForSecondsRealtime(delayS);
		}
		m_container.SetActive(true);
		if (onPopupShown != null)
		{
			onPopupShown.Invoke();
		}
		if (callback != null)
		{
			callback();
		}
		float delay = 0f;
		if (m_container.GetComponent<MoveUIElementTo>() != null)
		{
			delay = m_container.GetComponent<MoveUIElementTo>().TotalAnimationTimeS;
		}
		if (delay > 0f)
		{
			// The sound leads the end of the container's animation by 0.3 s, e.g. 1.0 s becomes
			// 0.7 s, and anything up to 0.3 s plays at once.
			delay = Mathf.Max(0f, delay - 0.3f);
		}
		StartCoroutine(playSoundDelayed(delay));
	}

	private IEnumerator playSoundDelayed(float delay)
	{
		// Unlike the show delay, this wait uses scaled time.
		yield return new WaitForSeconds(delay);
		if (SoundsManager.Instance != null)
		{
			SoundsManager.Instance.TryPlaySound(onShowSound);
		}
	}

	protected virtual IEnumerator _Setup(object data = null)
	{
		// Reset runs before Data is assigned, so a subclass reset can't wipe the new data.
		_Reset();
		Data = data;
		yield return null;
	}

	internal virtual void Refresh()
	{
		if (m_refreshOnFocus)
		{
			// Re-runs setup with the current data, without re-showing the container or raising
			// events.
			StartCoroutine(_Setup(Data));
		}
	}

	protected virtual void _Reset()
	{
		Data = null;
	}
}
