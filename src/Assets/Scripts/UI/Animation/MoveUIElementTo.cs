/*
 * Animates a RectTransform once, from a start position to a stop position, and can tween the alpha
 * of an Image, Text or CanvasGroup between two values. Awake picks the alpha target, fixes the
 * stop position and snaps the element to the start. Play or Setup builds the tween, and Update
 * advances it until _OnFinished applies the end state, fires the finish event, starts a chained
 * animation and, by default, destroys the component. The start position can be mirrored on either
 * axis.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
[RequireComponent(typeof(RectTransform))]
public class MoveUIElementTo : MonoBehaviour
{
	public bool ShouldFlipStartPositionX;

	public bool ShouldFlipStartPositionY;

	[SerializeField]
	private bool m_autoPlay;

	[SerializeField]
	private float m_delayTimeS = 0.5f;

	[SerializeField]
	private float m_animationTimeS = 0.8f;

	[SerializeField]
	private Vector2 m_startPosition = Vector2.zero;

	[SerializeField]
	private Vector2 m_endPosition = Vector2.zero;

	[SerializeField]
	private bool m_shouldUpdate;

	[SerializeField]
	private bool m_shouldUseEndPosition;

	[SerializeField]
	private Transitions.Type m_transitionType;

	[SerializeField]
	private bool m_shouldRemoveComponentOnFinished = true;

	[SerializeField]
	private bool m_shouldTweenAlpha;

	private Tween m_tween;

	private Vector2 m_stopPosition;

	private bool m_isStopPositionSet;

	[SerializeField]
	private Image m_image;

	[SerializeField]
	private Text m_text;

	[SerializeField]
	private CanvasGroup m_canvasGroup;

	/// <summary>
	/// x is the start alpha and y the end alpha.
	/// </summary>
	[SerializeField]
	private Vector2 m_alphas = new Vector2(0f, 1f);

	/// <summary>
	/// Disabled in Awake and OnDisable so its own OnEnable autoplay waits until this animation
	/// finishes.
	/// </summary>
	[SerializeField]
	private MoveUIElementTo m_chainedAnim;

	[SerializeField]
	private UnityEvent m_onFinishedEvent = new UnityEvent();

	public bool IsPlaying => m_shouldUpdate;

	public bool IsAutoPlay => m_autoPlay;

	public float TotalAnimationTimeS => m_delayTimeS + m_animationTimeS;

	public float DelayTimeS
	{
		get
		{
			return m_delayTimeS;
		}
		set
		{
			// Negative values become 0; the new value takes effect at the next SetTween.
			m_delayTimeS = Mathf.Max(value, 0f);
		}
	}

	/// <summary>
	/// Example: m_startPosition (100, −20) with the X flip gives (−100, −20).
	/// </summary>
	private Vector2 _StartPosition
	{
		get
		{
			Vector2 startPosition = m_startPosition;
			if (ShouldFlipStartPositionX)
			{
				startPosition.x = 0f - startPosition.x;
			}
			if (ShouldFlipStartPositionY)
			{
				startPosition.y = 0f - startPosition.y;
			}
			return startPosition;
		}
	}

	private void Awake()
	{
		if (m_chainedAnim != null)
		{
			m_chainedAnim.enabled = false;
		}
		if (m_shouldTweenAlpha)
		{
			// When no target is assigned, the first component found is used, in the order Image,
			// Text, CanvasGroup; a CanvasGroup is added if none of them exists.
			if (m_image == null && m_text == null && m_canvasGroup == null)
			{
				if ((m_image = base.GetComponent<Image>()) == null)
				{
					if ((m_text = base.GetComponent<Text>()) == null)
					{
						if ((m_canvasGroup = base.GetComponent<CanvasGroup>()) == null)
						{
							m_canvasGroup = base.gameObject.AddComponent<CanvasGroup>();
						}
						m_canvasGroup.alpha = m_alphas.x;
					}
					else
					{
						Color color = m_text.color;
						color.a = m_alphas.x;
						m_text.color = color;
					}
				}
				else
				{
					Color color2 = m_image.color;
					color2.a = m_alphas.x;
					m_image.color = color2;
				}
			}
			else
			{
				_SetAlpha(m_alphas.x);
			}
		}
		RectTransform component = base.GetComponent<RectTransform>();
		// The stop position is either the configured end position or the position the element had
		// at Awake.
		m_stopPosition = (m_shouldUseEndPosition ? m_endPosition : component.anchoredPosition);
		m_isStopPositionSet = true;
		_ResetToStartPosition(component);
	}

	private void OnEnable()
	{
		// m_shouldUpdate is serialized, so enabling while marked as playing restarts from the
		// start.
		if (m_autoPlay || m_shouldUpdate)
		{
			Play();
		}
	}

	public void SetTween()
	{
		if (m_tween == null)
		{
			m_tween = new Tween(this);
		}
		// The tween is reused and rebuilt each time from the mirrored start, m_stopPosition and
		// the current delay.
		m_tween.TweenPos(_StartPosition, m_stopPosition, m_transitionType, m_animationTimeS, m_delayTimeS);
	}

	private void OnDisable()
	{
		if (m_chainedAnim != null)
		{
			m_chainedAnim.enabled = false;
		}
		// Dropped here; Play or Setup rebuilds it through SetTween.
		m_tween = null;
		if (!m_shouldRemoveComponentOnFinished)
		{
			// When the component is kept, it returns to its start state so the next enable replays
			// from the beginning.
			_ResetToStartPosition();
			_SetAlpha(m_alphas.x);
		}
	}

	private void Update()
	{
		if (m_shouldUpdate)
		{
			if (!m_tween.Update())
			{
				_OnFinished();
			}
			else
			{
				// Example: with alphas (0, 1) and Percent 0.3, the alpha is 0.3.
				_SetAlpha(Mathf.Lerp(m_alphas.x, m_alphas.y, m_tween.Percent));
			}
		}
	}

	public void Play()
	{
		SetTween();
		_SetAlpha(m_alphas.x);
		m_shouldUpdate = true;
	}

	public void Stop(bool shouldReset = true)
	{
		m_shouldUpdate = false;
		if (shouldReset)
		{
			_ResetToStartPosition();
			_SetAlpha(m_alphas.x);
		}
	}

	public void PlayFromTo(Vector2 fromPosition, Vector2 toPosition, bool shouldCheckCurrentPosition = true)
	{
		if (Setup(fromPosition, toPosition, shouldCheckCurrentPosition))
		{
			Play();
		}
	}

	/// <summary>
	/// Returns false and changes nothing when the check is requested and the element is not at
	/// fromPosition. PlayFromTo checks by default; Setup does not.
	/// </summary>
	public bool Setup(Vector2 fromPosition, Vector2 toPosition, bool shouldCheckCurrentPosition = false)
	{
		RectTransform component = base.GetComponent<RectTransform>();
		if (shouldCheckCurrentPosition && fromPosition != component.anchoredPosition)
		{
			return false;
		}
		m_startPosition = fromPosition;
		_ResetToStartPosition(component);
		m_stopPosition = toPosition;
		SetTween();
		return true;
	}

	public void SetNewStartBeforeAwake(Vector2 startpos)
	{
		// Only stores the value; Awake then snaps the element to it.
		m_startPosition = startpos;
	}

	/// <summary>
	/// Applies the same end state as a natural finish, including the chained animation and
	/// self-destroy.
	/// </summary>
	public void AdvanceToFinish()
	{
		_OnFinished();
	}

	public void AddOnFinishedEventListener(UnityAction listener)
	{
		if (listener != null)
		{
			m_onFinishedEvent.AddListener(listener);
		}
	}

	public void RemoveOnFinishedEventListener(UnityAction listener)
	{
		if (listener != null)
		{
			m_onFinishedEvent.RemoveListener(listener);
		}
	}

	public void RemoveAllOnFinishedEventListeners()
	{
		m_onFinishedEvent.RemoveAllListeners();
	}

	private void _OnFinished()
	{
		m_shouldUpdate = false;
		// Position and alpha are final before the event fires, so listeners see the end state.
		if (m_isStopPositionSet)
		{
			RectTransform component = base.GetComponent<RectTransform>();
			component.anchoredPosition = m_stopPosition;
		}
		_SetAlpha(m_alphas.y);
		if (m_onFinishedEvent != null)
		{
			m_onFinishedEvent.Invoke();
		}
		if (m_chainedAnim != null)
		{
			// Enabling lets an autoplay chained animation start itself from OnEnable; otherwise it
			// is played here.
			m_chainedAnim.enabled = true;
			if (!m_chainedAnim.IsAutoPlay)
			{
				m_chainedAnim.Play();
			}
		}
		if (m_shouldRemoveComponentOnFinished)
		{
			// Destroy is deferred to the end of the frame, so the rest of this call still runs.
			UnityEngine.Object.Destroy(this);
		}
	}

	/// <summary>
	/// Writes to the first non-null target, in the order Image, Text, then CanvasGroup.
	/// </summary>
	private void _SetAlpha(float alpha)
	{
		if (!m_shouldTweenAlpha)
		{
			return;
		}
		if (m_image != null)
		{
			Color color = m_image.color;
			color.a = alpha;
			m_image.color = color;
		}
		else if (m_text != null)
		{
			Color color2 = m_text.color;
			color2.a = alpha;
			m_text.color = color2;
		}
		else
		{
			m_canvasGroup.alpha = alpha;
		}
	}

	private void _ResetToStartPosition(RectTransform rectTransform = null)
	{
		if (rectTransform == null)
		{
			rectTransform = base.GetComponent<RectTransform>();
		}
		rectTransform.anchoredPosition = _StartPosition;
	}
}
