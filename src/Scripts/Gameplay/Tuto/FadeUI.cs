using System;
using UnityEngine;

/// <summary>
/// Fades a UI element (its CanvasGroup alpha) from m_alphas.x to m_alphas.y, after a delay.
/// </summary>
public class FadeUI : MonoBehaviour
{
  [SerializeField] protected float m_delayS = 0f;
  [SerializeField] protected float m_timeS = 0.3f;
  [SerializeField] protected Transitions.Type m_transitionType = Transitions.Type.easeOut;

  // Start and end alpha of the fade
  public Vector2 m_alphas = new Vector2(0f, 1f);

  private CanvasGroup m_canvasGroup;
  private Tween m_tween;
  private bool m_shouldDeactivateOnEnd;
  private Action m_onEnd;

  public float DelayS
  {
    get { return m_delayS; }
    set { m_delayS = Mathf.Max(0f, value); }
  }

  /// <summary>
  /// Delay and fade time
  /// </summary>
  public float TotalTimeS
  {
    get { return m_delayS + m_timeS; }
  }

  public float CurrentAlpha
  {
    get { return _CanvasGroup.alpha; }
    set { _CanvasGroup.alpha = value; }
  }

  protected bool IsPlaying
  {
    get { return m_tween != null; }
  }

  private CanvasGroup _CanvasGroup
  {
    get
    {
      if (m_canvasGroup == null) m_canvasGroup = gameObject.GetOrAddComponent<CanvasGroup>();
      return m_canvasGroup;
    }
  }

  /// <summary>
  /// Start the fade; shouldDeactivateOnEnd hides the object once faded
  /// </summary>
  public void Play(bool shouldDeactivateOnEnd)
  {
    _Play(shouldDeactivateOnEnd, null);
  }

  /// <summary>
  /// Stop the fade; shouldReset puts back the start alpha
  /// </summary>
  public void Stop(bool shouldReset = true)
  {
    m_tween = null;
    m_onEnd = null;
    if (shouldReset) CurrentAlpha = m_alphas.x;
  }

  /// <summary>
  /// Set the end alpha now (and end the fade)
  /// </summary>
  public void AdvanceToFinish()
  {
    CurrentAlpha = m_alphas.y;
    if (m_tween != null) _OnFinished();
  }

  protected void _Play(bool shouldDeactivateOnEnd, Action onEnd)
  {
    m_shouldDeactivateOnEnd = shouldDeactivateOnEnd;
    m_onEnd = onEnd;
    CurrentAlpha = m_alphas.x;

    m_tween = new Tween(gameObject);
    m_tween.TweenFunctionFloat(alpha => CurrentAlpha = alpha, m_alphas.x, m_alphas.y, m_transitionType, m_timeS, m_delayS);
  }

  protected virtual void Update()
  {
    if (m_tween != null && !m_tween.Update()) _OnFinished();
  }

  private void _OnFinished()
  {
    Action onEnd = m_onEnd;
    m_tween = null;
    m_onEnd = null;

    if (m_shouldDeactivateOnEnd) gameObject.SetActive(false);
    if (onEnd != null) onEnd();
  }
}
