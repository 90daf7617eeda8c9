/*
 * Scales a target transform toward per-state factors as the mouse hovers over, presses and
 * releases this object's collider, plays a sound on hover, press and click, and raises click
 * events on a completed click. The mouse callbacks only choose m_targetScale. Update then eases
 * the real localScale toward that factor times the scale captured in Awake. Click listeners come
 * in two sets: whenever any override listener is recorded in m_overrideListenerHashCodes, a click
 * invokes only the override events and skips the regular ones.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;

[System.Serializable]
public class ButtonScaleOnMouseClickEvent : UnityEvent<ButtonScaleOnMouse> { }

public class ScaleGameObjectOnMouse : MonoBehaviour
{
	public object Data;
	[SerializeField] protected Transform m_targetTransform;
	protected Vector3 m_targetScale;
	protected Vector3 m_standardScale;
	protected bool m_isOver;
	protected bool m_isDown;
	[SerializeField] protected Vector3 m_scaleOver = new Vector3( 1.05f, 1.05f, 1.00f );
	[SerializeField] protected Vector3 m_scaleDown = new Vector3( 0.95f, 0.95f, 1.00f );
	[SerializeField] protected Vector3 m_scaleUp = new Vector3( 1.00f, 1.00f, 1.00f );
	[SerializeField] protected float m_scaleSpeed = 15.0f;
	/// <summary>
	/// Snap threshold for the easing in Update; only x and y are compared against it, z is not
	/// checked.
	/// </summary>
	protected Vector3 m_epislonScale = new Vector3( 0.01f, 0.01f, 1f );
	[SerializeField] protected UnityEvent m_onClickListener = new UnityEvent();
	[SerializeField] protected ScaleGameObjectOnMouseClickEvent m_onClickListenerThis = new ScaleGameObjectOnMouseClickEvent();
	protected UnityEvent m_onClickListenerOverride = new UnityEvent();
	protected ScaleGameObjectOnMouseClickEvent m_onClickListenerThisOverride = new ScaleGameObjectOnMouseClickEvent();
	/// <summary>
	/// Holds one hash per registered override listener; a non-empty list is what switches clicks
	/// over to the override events.
	/// </summary>
	protected List<int> m_overrideListenerHashCodes = new List<int>();
    [SerializeField] private SoundAction soundOnUp = SoundAction.tap;
    [SerializeField] private SoundAction soundOnDown = SoundAction.defaultClick;
    [SerializeField] private SoundAction soundOnHover = SoundAction.hover;

    public bool IsDown{ get { return m_isDown; } }

	protected virtual void Awake()
	{
		if( m_targetTransform == null )
		{
			// GetComponentInChildren searches this GameObject first, so this normally resolves to
			// its own transform.
			m_targetTransform = GetComponentInChildren<Transform>();
		}
		// Baseline that every scale factor multiplies, so the size set in the inspector is kept;
		// it is captured once, before any easing runs.
		m_standardScale = m_targetTransform.localScale;
	}

	public virtual void OnEnable()
	{
		m_targetScale = m_scaleUp;
	}

	private void OnDisable()
	{
		// Jumps straight to the baseline and clears both pointer flags, so a later re-enable does
		// not resume a half-pressed look.
		m_targetTransform.localScale = m_standardScale;
		m_targetScale = m_scaleUp;
		m_isOver = false;
		m_isDown = false;
	}

	protected virtual void OnDestroy()
	{
		RemoveAllClickListeners();
		RemoveAllOverrideClickListeners();
	}

	private void Update()
	{
		Vector3 lastScale = m_targetTransform.localScale;
		// Example: a baseline of 2 with m_scaleOver 1.05 gives a target of 2.1 on x and y.
		Vector3 targetScale = new Vector3( m_targetScale.x * m_standardScale.x, m_targetScale.y * m_standardScale.y, m_targetScale.z * m_standardScale.z );
		// Lerp clamps t to 1; at 60 fps with speed 15, t is 0.25, so each frame closes a quarter
		// of the remaining gap.
		m_targetTransform.localScale = Vector3.Lerp( lastScale, targetScale, Time.deltaTime * m_scaleSpeed );

		// The gap is measured from the scale before this frame's lerp. Once x and y are both
		// within epsilon, the scale is set exactly, which ends the otherwise endless approach.
		Vector3 deltaScale = targetScale - lastScale;
		if ( Mathf.Abs(deltaScale.x) <= m_epislonScale.x && Mathf.Abs(deltaScale.y) <= m_epislonScale.y )
		{
			m_targetTransform.localScale = targetScale;
		}
	}

	public void OnMouseEnter()
	{
		m_isOver = true;
		// If the button is still held when the pointer re-enters, the pressed look is kept instead
		// of the hover look.
		m_targetScale = m_isDown ? m_scaleDown : m_scaleOver;
        if (SoundsManager.Instance != null)
            SoundsManager.Instance.TryPlaySound(soundOnHover);
	}

	public void OnMouseExit()
	{
		m_isOver = false;
		m_targetScale = m_isDown ? m_scaleDown : m_scaleUp;
	}

	public void OnMouseDown()
	{	
		m_isDown = true;
		m_targetScale = m_scaleDown;
        if (SoundsManager.Instance != null)
            SoundsManager.Instance.TryPlaySound(soundOnDown);
    }

	public void OnMouseUp()
	{
		m_isDown = false;
		// Unity calls OnMouseUp on release wherever the pointer is, so the scale returns to hover
		// or rest depending on m_isOver.
		m_targetScale = m_isOver ? m_scaleOver : m_scaleUp;
	}

	/// <summary>
	/// Unity calls this only when the release happens over the same collider that was pressed, so
	/// only this path counts as a click and triggers listeners.
	/// </summary>
	public void OnMouseUpAsButton()
	{
		m_isDown = false;
		m_targetScale = m_isOver ? m_scaleOver : m_scaleUp;
        if (SoundsManager.Instance != null)
            SoundsManager.Instance.TryPlaySound(soundOnUp);

        // Overrides win: while any override listener is registered, the regular listeners do not
        // run for this click.
        if (m_overrideListenerHashCodes.Count > 0)
		{
			if( m_onClickListenerOverride != null )
			{
				m_onClickListenerOverride.Invoke();
			}
			if( m_onClickListenerThisOverride != null )
			{
				m_onClickListenerThisOverride.Invoke( this );
			}
		}
		else
		{
			if( m_onClickListener != null )
			{
				m_onClickListener.Invoke();
			}
			if( m_onClickListenerThis != null )
			{
				m_onClickListenerThis.Invoke( this );
			}
		}
	}

	public void AddClickListener( UnityAction listener )
	{
		if (listener != null)
		{
			m_onClickListener.AddListener( listener );
		}
	}

	public void AddClickListener( UnityAction<ScaleGameObjectOnMouse> listener )
	{
		if (listener != null)
		{
			m_onClickListenerThis.AddListener( listener );
		}
	}

	public void AddOverrideClickListener( UnityAction listener )
	{
		if (listener != null)
		{
			m_onClickListenerOverride.AddListener( listener );
			// A hash is recorded on every call, so adding the same delegate twice records it
			// twice.
			m_overrideListenerHashCodes.Add( listener.GetHashCode() );
		}
	}

	public void AddOverrideClickListener( UnityAction<ScaleGameObjectOnMouse> listener )
	{
		if (listener != null)
		{
			m_onClickListenerThisOverride.AddListener( listener );
			m_overrideListenerHashCodes.Add( listener.GetHashCode() );
		}
	}
	
	public void RemoveClickListener( UnityAction listener )
	{
		if (listener != null)
		{
			m_onClickListener.RemoveListener( listener );
		}
	}

	public void RemoveClickListener( UnityAction<ScaleGameObjectOnMouse> listener )
	{
		if (listener != null)
		{
			m_onClickListenerThis.RemoveListener( listener );
		}
	}

	public void RemoveClickListenerOverride( UnityAction listener )
	{
		if (listener != null)
		{
			m_onClickListenerOverride.RemoveListener( listener );
			// List.Remove drops one matching hash, so clicks return to the regular listeners only
			// after every added override is removed or RemoveAllOverrideClickListeners runs.
			m_overrideListenerHashCodes.Remove(listener.GetHashCode());
		}
	}

	public void RemoveClickListenerOverride( UnityAction<ScaleGameObjectOnMouse> listener )
	{
		if (listener != null)
		{
			m_onClickListenerThisOverride.RemoveListener(listener);
			m_overrideListenerHashCodes.Remove(listener.GetHashCode());
		}
	}

	public virtual void RemoveAllClickListeners()
	{
		m_onClickListener.RemoveAllListeners();
		m_onClickListenerThis.RemoveAllListeners();
	}

	public void RemoveAllOverrideClickListeners()
	{
		m_onClickListenerOverride.RemoveAllListeners();
		m_onClickListenerThisOverride.RemoveAllListeners();
		// Emptying the hash list is what returns clicks to the regular listeners.
		m_overrideListenerHashCodes.Clear();
	}
}
