/*
 * Moves a RectTransform's anchored position back and forth between where it sat at Awake and a
 * target position, looping for as long as it runs. If a CanvasGroup is set, it can also fade in on
 * Play and fade out on Stop. Each frame, Update first handles the fade and decides whether the
 * stopping phase has finished, then advances the move tween. When a leg ends, Update flips
 * direction and starts the next leg. The shown alpha is the product of three factors: the fade
 * value, OverrideAlpha and a move-driven factor chosen by MoveAlphaMode. Awake must run before
 * Play or Stop, because it creates the tweens and records the origin.
 */
using System;
using UnityEngine;
[RequireComponent(typeof(RectTransform))]
public class MoveUIElementBackAndForth : MonoBehaviour
{
	[Serializable]
	public struct MoveSettings
	{
		public Vector2 TargetPosition;

		/// <summary>
		/// Used for the leg from the origin to TargetPosition; TransitionTypeBack is used for the
		/// return leg, and both legs last MoveTimeS.
		/// </summary>
		public Transitions.Type TransitionTypeForth;

		public Transitions.Type TransitionTypeBack;

		[Range(0f, 10f)]
		public float MoveTimeS;

		public float DelayTimeS;

		public bool ShouldApplyDelayOnlyTheFirstTime;

		public MoveSettings(Vector2 targetPosition, Transitions.Type transitionTypeForth, Transitions.Type transitionTypeBack, float moveTimeS, float delayTimeS = 0f, bool shouldApplyDelayOnlyTheFirstTime = true)
		{
			TargetPosition = targetPosition;
			TransitionTypeForth = transitionTypeForth;
			TransitionTypeBack = transitionTypeBack;
			MoveTimeS = moveTimeS;
			DelayTimeS = delayTimeS;
			ShouldApplyDelayOnlyTheFirstTime = shouldApplyDelayOnlyTheFirstTime;
		}
	}

	/// <summary>
	/// Selects how m_moveAlpha follows move progress in Update; None leaves it at 1.
	/// </summary>
	public enum MoveAlphaMode
	{
		None,
		OpaqueOnStart,
		OpaqueOnEnd,
		OpaqueOnForth,
		OpaqueOnBack
	}

	[Serializable]
	public struct FadeSettings
	{
		public bool ShouldFadeIn;

		public bool ShouldFadeOut;

		public float FadeInTimeS;

		public float FadeOutTimeS;

		public Transitions.Type TransitionFadeIn;

		public Transitions.Type TransitionFadeOut;

		public MoveAlphaMode MoveAlphaMode;

		[Range(0.1f, 1f)]
		public float TargetAlpha;

		/// <summary>
		/// A fade is switched off when its time is not positive, and TargetAlpha is clamped to at
		/// least 0.1: 0.05 becomes 0.1, and so does NaN, because !(NaN &gt;= 0.1) is true.
		/// </summary>
		public FadeSettings(bool shouldFadeIn, bool shouldFadeOut, float fadeInTimeS, float fadeOutTimeS, float targetAlpha, Transitions.Type transitionFadeIn = Transitions.Type.easeOut, Transitions.Type transitionFadeOut = Transitions.Type.easeOut, MoveAlphaMode moveAlphaMode = MoveAlphaMode.None)
		{
			FadeInTimeS = fadeInTimeS;
			FadeOutTimeS = fadeOutTimeS;
			ShouldFadeIn = (shouldFadeIn && FadeInTimeS > 0f);
			ShouldFadeOut = (shouldFadeOut && FadeOutTimeS > 0f);
			TargetAlpha = ((!(targetAlpha >= 0.1f)) ? 0.1f : targetAlpha);
			TransitionFadeIn = transitionFadeIn;
			TransitionFadeOut = transitionFadeOut;
			MoveAlphaMode = moveAlphaMode;
		}
	}

	/// <summary>
	/// Invoked once and cleared by _OnStopped when the stopping phase ends.
	/// </summary>
	public Action StopCallback;

	[SerializeField]
	private MoveSettings m_moveSettings;

	[SerializeField]
	private FadeSettings m_fadeSettings = new FadeSettings(true, true, 0.3f, 0.3f, 1f);

	[SerializeField]
	private CanvasGroup m_canvasGroup;

	[SerializeField]
	private bool m_isAutoPlay;

	private Tween m_tweenMove;

	private Tween m_tweenFade;

	private Vector2 m_origPosition;

	private RectTransform m_rectTransform;

	/// <summary>
	/// True while Update does work; _OnStopped clears it.
	/// </summary>
	private bool m_isRunning;

	/// <summary>
	/// True in the playing phase and false in the stopping phase, while m_isRunning is still true.
	/// </summary>
	private bool m_shouldPlay;

	/// <summary>
	/// True while the current leg heads toward TargetPosition.
	/// </summary>
	private bool m_forth;

	/// <summary>
	/// Copied from DelayTimeS on each Play; may be zeroed after the first return leg.
	/// </summary>
	private float m_moveDelay;

	private float m_alpha = 1f;

	private float m_overrideAlpha = 1f;

	private float m_moveAlpha = 1f;

	/// <summary>
	/// The setter reapplies the current fade value so a new override shows at once, not on the next
	/// fade step.
	/// </summary>
	public float OverrideAlpha
	{
		get
		{
			return m_overrideAlpha;
		}
		set
		{
			if (m_overrideAlpha != value)
			{
				m_overrideAlpha = value;
				_UpdateAlpha(m_alpha);
			}
		}
	}

	/// <summary>
	/// The move tween must exist before _Reset, which queues the first leg on it, and the origin is
	/// read before _Reset snaps the element back to it.
	/// </summary>
	private void Awake()
	{
		m_tweenMove = new Tween(base.gameObject);
		if (m_canvasGroup != null && (m_fadeSettings.ShouldFadeIn || m_fadeSettings.ShouldFadeOut))
		{
			m_tweenFade = new Tween(base.gameObject);
		}
		m_rectTransform = base.GetComponent<RectTransform>();
		m_origPosition = m_rectTransform.anchoredPosition;
		_Reset();
	}

	private void OnEnable()
	{
		if (m_isAutoPlay)
		{
			Play();
		}
	}

	/// <summary>
	/// Returns to the origin with the first leg queued, so a later Play starts cleanly.
	/// </summary>
	private void OnDisable()
	{
		_Reset();
		m_isRunning = false;
		m_shouldPlay = false;
	}

	private void Update()
	{
		if (!m_isRunning)
		{
			return;
		}
		if (m_canvasGroup != null)
		{
			if (m_shouldPlay)
			{
				if (m_fadeSettings.ShouldFadeIn)
				{
					// Play sets alpha to 0, so the fade-in tween starts on the first frame only;
					// after that alpha is above 0 and it is not restarted.
					if (m_canvasGroup.alpha <= 0f)
					{
						m_tweenFade.TweenFunctionFloat(_UpdateAlpha, 0f, m_fadeSettings.TargetAlpha, m_fadeSettings.TransitionFadeIn, m_fadeSettings.FadeInTimeS);
					}
					m_tweenFade.Update();
				}
				else if (m_canvasGroup.alpha != m_fadeSettings.TargetAlpha)
				{
					m_canvasGroup.alpha = m_fadeSettings.TargetAlpha;
				}
			}
			else if (m_fadeSettings.ShouldFadeOut)
			{
				// Stop sets alpha to TargetAlpha, so the fade-out starts once; as the tween lowers
				// alpha below the target, it is not restarted.
				if (m_canvasGroup.alpha >= m_fadeSettings.TargetAlpha)
				{
					m_tweenFade.TweenFunctionFloat(_UpdateAlpha, m_fadeSettings.TargetAlpha, 0f, m_fadeSettings.TransitionFadeOut, m_fadeSettings.FadeOutTimeS);
				}
				if (!m_tweenFade.Update())
				{
					_OnStopped();
				}
			}
			else
			{
				// With no fade-out configured, the element hides and stops at once.
				m_canvasGroup.alpha = 0f;
				_OnStopped();
			}
		}
		else if (!m_shouldPlay)
		{
			// Without a CanvasGroup, stopping takes effect on the first stopping frame.
			_OnStopped();
		}
		// The move tween still advances on the frame _OnStopped runs.
		if (!m_tweenMove.Update())
		{
			// Example: the outgoing leg ends, m_forth becomes false, and a return leg to
			// m_origPosition is queued with m_moveDelay as its delay.
			m_forth = !m_forth;
			if (m_forth)
			{
				m_tweenMove.TweenPos(m_moveSettings.TargetPosition, m_moveSettings.TransitionTypeForth, m_moveSettings.MoveTimeS);
				return;
			}
			m_tweenMove.TweenPos(m_origPosition, m_moveSettings.TransitionTypeBack, m_moveSettings.MoveTimeS, m_moveDelay);
			if (m_moveSettings.ShouldApplyDelayOnlyTheFirstTime)
			{
				m_moveDelay = 0f;
			}
		}
		else
		{
			// Example for OpaqueOnEnd: at RegularPercent 0.25, m_moveAlpha is 0.25 on the outgoing
			// leg and 0.75 on the return leg, so the element is most opaque near TargetPosition.
			if (m_fadeSettings.MoveAlphaMode == MoveAlphaMode.OpaqueOnEnd)
			{
				m_moveAlpha = (m_forth ? m_tweenMove.RegularPercent : (1f - m_tweenMove.RegularPercent));
				_UpdateAlpha(m_alpha);
				return;
			}
			if (m_fadeSettings.MoveAlphaMode == MoveAlphaMode.OpaqueOnStart)
			{
				m_moveAlpha = (m_forth ? (1f - m_tweenMove.RegularPercent) : m_tweenMove.RegularPercent);
				_UpdateAlpha(m_alpha);
				return;
			}
			if (m_fadeSettings.MoveAlphaMode == MoveAlphaMode.OpaqueOnForth)
			{
				// sin(p·π) is 0 at both ends and 1 at p = 0.5, so the element shows mid-leg on
				// outgoing legs only.
				m_moveAlpha = ((!m_forth) ? 0f : Mathf.Sin(m_tweenMove.RegularPercent * (float)Math.PI));
				_UpdateAlpha(m_alpha);
				return;
			}
			if (m_fadeSettings.MoveAlphaMode == MoveAlphaMode.OpaqueOnBack)
			{
				m_moveAlpha = ((!m_forth) ? Mathf.Sin(m_tweenMove.RegularPercent * (float)Math.PI) : 0f);
				_UpdateAlpha(m_alpha);
			}
		}
	}

	/// <summary>
	/// Does nothing if already in the playing phase. Zeroing alpha arms the fade-in check in
	/// Update, and the direct Update call applies the first step at once.
	/// </summary>
	public void Play()
	{
		if (m_isRunning && m_shouldPlay)
		{
			return;
		}
		m_isRunning = true;
		m_shouldPlay = true;
		if (m_canvasGroup != null)
		{
			m_canvasGroup.alpha = 0f;
		}
		m_moveDelay = m_moveSettings.DelayTimeS;
		Update();
	}

	/// <summary>
	/// The callback is appended even if nothing happens next. The body is skipped only while
	/// already stopping; when not running, the stop path runs at once and may invoke callbacks
	/// immediately.
	/// </summary>
	public void Stop(Action callback = null)
	{
		if (callback != null)
		{
			StopCallback = (Action)Delegate.Combine(StopCallback, callback);
		}
		if (!m_isRunning || m_shouldPlay)
		{
			m_isRunning = true;
			m_shouldPlay = false;
			if (m_canvasGroup != null)
			{
				m_canvasGroup.alpha = m_fadeSettings.TargetAlpha;
			}
			Update();
		}
	}

	/// <summary>
	/// Example: value 0.8, OverrideAlpha 0.5 and m_moveAlpha 1 give a CanvasGroup alpha of 0.4.
	/// </summary>
	private void _UpdateAlpha(float value)
	{
		m_alpha = value;
		if (!(m_canvasGroup == null))
		{
			m_canvasGroup.alpha = value * m_overrideAlpha * m_moveAlpha;
		}
	}

	private void _Reset()
	{
		_UpdateAlpha(m_fadeSettings.ShouldFadeIn ? 0f : m_fadeSettings.TargetAlpha);
		m_rectTransform.anchoredPosition = m_origPosition;
		m_forth = true;
		m_tweenMove.TweenPos(m_moveSettings.TargetPosition, m_moveSettings.TransitionTypeForth, m_moveSettings.MoveTimeS, 0f, false);
	}

	/// <summary>
	/// The callback is cleared before it is invoked, so a callback that calls Stop with a new one
	/// keeps the new one for a later stop.
	/// </summary>
	private void _OnStopped()
	{
		m_isRunning = false;
		Action stopCallback = StopCallback;
		StopCallback = null;
		if (stopCallback != null)
		{
			stopCallback();
		}
	}
}
