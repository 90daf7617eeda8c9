using System;
using UnityEngine;

/// <summary>
/// Interpolates a position, scale, rotation or float value over time, along a Transitions curve.
/// The owner calls Update each frame: true while the tween runs (delay included), false once done.
/// Positions of UI elements (RectTransform) are their anchored positions.
/// </summary>
public class Tween
{
  /// <summary>
  /// Tween settings set in a scene
  /// </summary>
  [Serializable]
  public struct Setup
  {
    public Transitions.Type TransitionType;
    public float TimeS;
    public float DelayS;
  }

  enum Kind
  {
    None,
    Position,
    Scale,
    Rotation,
    Function
  }

  private Transform m_transform;
  private Kind m_kind;
  private bool m_fixedSpeed;
  private bool m_isShortestRotation;
  private Vector3 m_from;
  private Vector3 m_to;
  private Action<float> m_function;
  private Transitions.Type m_transitionType;
  private float m_timeS;
  private float m_delayS;
  private float m_elapsedS;
  private bool m_isRunning;

  /// <summary>
  /// Progress, from 0 to 1, linear in time
  /// </summary>
  public float RegularPercent { get; private set; }

  /// <summary>
  /// Progress, from 0 to 1, along the transition curve
  /// </summary>
  public float Percent
  {
    get { return Transitions.getTransition(m_transitionType, RegularPercent); }
  }

  /// <summary>
  /// True once done (or never started)
  /// </summary>
  public bool IsFinished
  {
    get { return !m_isRunning; }
  }

  public Tween(GameObject target)
  {
    m_transform = target != null ? target.transform : null;
  }

  public Tween(Component target) : this(target != null ? target.gameObject : null)
  {
  }

  /// <summary>
  /// Move from the current position.
  /// doFixSpeed: keep the speed whatever the game time scale (run on real frame time)
  /// </summary>
  public void TweenPos(Vector3 to, Transitions.Type type, float timeS, float delayS = 0f, bool doFixSpeed = false)
  {
    TweenPos(_GetPosition(), to, type, timeS, delayS, doFixSpeed);
  }

  public void TweenPos(Vector3 from, Vector3 to, Transitions.Type type, float timeS, float delayS = 0f, bool doFixSpeed = false)
  {
    _Start(Kind.Position, from, to, type, timeS, delayS, doFixSpeed);
  }

  public void TweenScale(Vector3 to, Transitions.Type type, float timeS, float delayS = 0f, bool doFixSpeed = false)
  {
    TweenScale(m_transform != null ? m_transform.localScale : Vector3.one, to, type, timeS, delayS, doFixSpeed);
  }

  public void TweenScale(Vector3 from, Vector3 to, Transitions.Type type, float timeS, float delayS = 0f, bool doFixSpeed = false)
  {
    _Start(Kind.Scale, from, to, type, timeS, delayS, doFixSpeed);
  }

  /// <summary>
  /// Rotate from the current local euler angles to the given ones;
  /// isShortestRotation turns the shortest way instead of angle by angle
  /// </summary>
  public void TweenRotation(Vector3 toEuler, Transitions.Type type, float timeS, float delayS = 0f, bool doFixSpeed = false, bool isShortestRotation = false)
  {
    Vector3 from = m_transform != null ? m_transform.localEulerAngles : Vector3.zero;
    _Start(Kind.Rotation, from, toEuler, type, timeS, delayS, doFixSpeed);
    m_isShortestRotation = isShortestRotation;
  }

  /// <summary>
  /// Call the function with a value going from "from" to "to"
  /// </summary>
  public void TweenFunctionFloat(Action<float> function, float from, float to, Transitions.Type type, float timeS, float delayS = 0f)
  {
    m_function = function;
    _Start(Kind.Function, new Vector3(from, 0f, 0f), new Vector3(to, 0f, 0f), type, timeS, delayS, false);
  }

  /// <summary>
  /// Advance the tween by the frame time and apply it; false once finished (or not started)
  /// </summary>
  public bool Update()
  {
    if (!m_isRunning) return false;

    m_elapsedS += m_fixedSpeed ? Time.unscaledDeltaTime : Time.deltaTime;
    if (m_elapsedS < m_delayS) return true;

    RegularPercent = m_timeS > 0f ? Mathf.Clamp01((m_elapsedS - m_delayS) / m_timeS) : 1f;
    _Apply(Percent);

    if (RegularPercent >= 1f)
    {
      m_isRunning = false;
      return false;
    }
    return true;
  }

  /// <summary>
  /// End the tween now; shouldApply sets the end value
  /// </summary>
  public void AdvanceToFinish(bool shouldApply = false)
  {
    RegularPercent = 1f;
    if (shouldApply) _Apply(1f);
    m_isRunning = false;
  }

  /// <summary>
  /// Stop and forget the target
  /// </summary>
  public void Destroy()
  {
    m_isRunning = false;
    m_kind = Kind.None;
    m_function = null;
    m_transform = null;
  }

  private void _Start(Kind kind, Vector3 from, Vector3 to, Transitions.Type type, float timeS, float delayS, bool doFixSpeed)
  {
    m_kind = kind;
    m_from = from;
    m_to = to;
    m_transitionType = type;
    m_timeS = Mathf.Max(0f, timeS);
    m_delayS = Mathf.Max(0f, delayS);
    m_fixedSpeed = doFixSpeed;
    m_isShortestRotation = false;
    m_elapsedS = 0f;
    RegularPercent = 0f;
    m_isRunning = true;
  }

  private void _Apply(float percent)
  {
    Vector3 value = m_from + (m_to - m_from) * percent;
    switch (m_kind)
    {
      case Kind.Function:
        if (m_function != null) m_function(value.x);
        break;
      case Kind.Position:
        _SetPosition(value);
        break;
      case Kind.Scale:
        if (m_transform != null) m_transform.localScale = value;
        break;
      case Kind.Rotation:
        if (m_transform == null) break;
        if (m_isShortestRotation) m_transform.localRotation = Quaternion.Slerp(Quaternion.Euler(m_from), Quaternion.Euler(m_to), percent);
        else m_transform.localEulerAngles = value;
        break;
    }
  }

  private Vector3 _GetPosition()
  {
    if (m_transform == null) return Vector3.zero;

    RectTransform rect = m_transform as RectTransform;
    return rect != null ? (Vector3)rect.anchoredPosition : m_transform.localPosition;
  }

  private void _SetPosition(Vector3 position)
  {
    if (m_transform == null) return;

    RectTransform rect = m_transform as RectTransform;
    if (rect != null) rect.anchoredPosition = position;
    else m_transform.localPosition = position;
  }
}
