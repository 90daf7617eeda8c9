/*
 * Turns the scaling button into a multi-phase toggle. Each accepted click advances the phase,
 * restyles the label color and background image for that phase, then notifies the plain,
 * self-passing and named toggle listeners. Calling SetPhase directly changes the phase without
 * notifying anyone. Named listeners live in string-keyed dictionaries, so several can share a name
 * and be removed together; the unnamed events are serialized and can be edited in the inspector.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using HeavyDutyInspector;
using TMPro;

public partial class ToggleScaleWithLabel : ButtonScaleWithLabel
{
  [ReadOnly]
  public int Index;

  /// <summary>
  /// Current phase; starts at the enum's default value, 0.
  /// </summary>
  protected TogglePhase m_phase;

  [SerializeField]
  private Colors m_labelColors;

  [SerializeField]
  private SpriteSwap m_backgroundImageSpriteSwap;
  [SerializeField]
  private ColorsAndAlpha m_backgroundImageColors;

  [SerializeField]
  private ToggleScaleWithLabelClickEvent m_onToggledListener = new ToggleScaleWithLabelClickEvent();
  
  [SerializeField]
  private ToggleScaleWithLabelClickEventWithObj m_onToggledListenerThis = new ToggleScaleWithLabelClickEventWithObj();

  private Dictionary<string, ToggleScaleWithLabelClickEvent> m_onToggledNamedListener = new Dictionary<string, ToggleScaleWithLabelClickEvent>();
  private Dictionary<string, ToggleScaleWithLabelClickEventWithObj> m_onToggledNamedListenerThis = new Dictionary<string, ToggleScaleWithLabelClickEventWithObj>();

  public override string Label
  {
    // Reads m_label directly, with no lazy lookup, so it returns null until Start or the inspector
    // sets the label.
    get { return m_label != null ? m_label.text : null; }
    set
    {
      if (m_label != null)
        m_label.text = value;

      int textCount = m_labelsCopy != null ? m_labelsCopy.Length : 0;
      Text text;
      for (int i=0; i<textCount; i++)
      {
        if ((text = m_labelsCopy[i]) == null)
          continue;
        text.text = value;
      }
    }
  }

  public TogglePhase Phase { get { return m_phase; } }
  /// <summary>
  /// True for every phase ordered after Phase2.
  /// </summary>
  public bool IsSelected { get { return m_phase > TogglePhase.Phase2; } }

  /// <summary>
  /// Replaces the base click handling entirely, so a toggle's click events, override events and
  /// click sound are not used here.
  /// </summary>
  public override void OnPointerClick(UnityEngine.EventSystems.PointerEventData eventData)
  {
    if (m_isEnabled == false && (m_isClickableIfDisable == false || m_doBlockRaycastIfDisable == true))
      return;

    // Advances by one and wraps at Count, so the phase after the last one is the value 0.
    // Listeners are notified even when SetPhase reports no change.
    SetPhase((TogglePhase)(((int)m_phase + 1) % (int)TogglePhase.Count));

    if (m_onToggledListener != null)
      m_onToggledListener.Invoke(m_phase);

    if (m_onToggledListenerThis != null)
      m_onToggledListenerThis.Invoke(m_phase, this);

    if (m_onToggledNamedListener.Count > 0)
    {
      // Listeners must not add or remove named entries while these loops run, because changing a
      // Dictionary during foreach throws.
      foreach (var item in m_onToggledNamedListener)
        item.Value.Invoke(m_phase);
    }

    if (m_onToggledNamedListenerThis.Count > 0)
    {
      foreach (var item in m_onToggledNamedListenerThis)
        item.Value.Invoke(m_phase, this);
    }
  }

  public virtual bool SetPhase(TogglePhase phase)
  {
    // No change?
    if (m_phase == phase)
      return false;

    // Set phase
    m_phase = phase;

    // Do not continue if missing a target
    if (m_label == null)
      return true;

    // TextColor also colors the label copies.
    if (m_labelColors.ShouldApplyOnPhaseChange == true)
      TextColor = m_labelColors.Get(phase);

    // Update background if applicable
    if (Background != null)
    {
      // Background lazily finds an Image under the target transform; sprite and color are each
      // applied only when their flag is set.
      if (m_backgroundImageSpriteSwap.ShouldApplyOnPhaseChange == true)
        Background.sprite = m_backgroundImageSpriteSwap.Get(phase);

      if (m_backgroundImageColors.ShouldApplyOnPhaseChange == true)
        Background.color = m_backgroundImageColors.Get(phase);
    }

    return true;
  }

  public void AddToggleOnListener(string name, UnityEngine.Events.UnityAction<TogglePhase> listener)
  {
    ToggleScaleWithLabelClickEvent namedEvent;
    // The first listener for a name creates its event, and later listeners with the same name are
    // added to that event.
    if (m_onToggledNamedListener.TryGetValue(name, out namedEvent) == true)
    {
      namedEvent.AddListener(listener);
      return;
    }

    namedEvent = new ToggleScaleWithLabelClickEvent();
    namedEvent.AddListener(listener);

    m_onToggledNamedListener.Add(name, namedEvent);
  }

  public void AddToggleOnListener(string name, UnityEngine.Events.UnityAction<TogglePhase, ToggleScaleWithLabel> listener)
  {
    ToggleScaleWithLabelClickEventWithObj namedEvent;
    if (m_onToggledNamedListenerThis.TryGetValue(name, out namedEvent) == true)
    {
      namedEvent.AddListener(listener);
      return;
    }

    namedEvent = new ToggleScaleWithLabelClickEventWithObj();
    namedEvent.AddListener(listener);

    m_onToggledNamedListenerThis.Add(name, namedEvent);
  }

  public void AddToggleOnListener(UnityEngine.Events.UnityAction<TogglePhase> listener)
  {
    if(listener != null)
      m_onToggledListener.AddListener(listener);
  }

  public void AddToggleOnListener(UnityEngine.Events.UnityAction<TogglePhase, ToggleScaleWithLabel> listener)
  {
    if(listener != null)
      m_onToggledListenerThis.AddListener(listener);
  }

  /// <summary>
  /// Clears and drops only the single-argument named event; a self-passing event with the same name
  /// is untouched.
  /// </summary>
  public void RemoveToggleOnListener(string name)
  {
    ToggleScaleWithLabelClickEvent namedEvent;
    if (m_onToggledNamedListener.TryGetValue(name, out namedEvent) == false)
      return;

    namedEvent.RemoveAllListeners();
    m_onToggledNamedListener.Remove(name);
  }

  /// <summary>
  /// Removes one listener but keeps the named entry, even when it becomes empty.
  /// </summary>
  public void RemoveToggleOnListener(string name, UnityEngine.Events.UnityAction<TogglePhase> listener)
  {
    if(listener == null)
      return;

    ToggleScaleWithLabelClickEvent namedEvent;
    if (m_onToggledNamedListener.TryGetValue(name, out namedEvent) == false)
      return;

    namedEvent.RemoveListener(listener);
  }

  public void RemoveToggleOnListener(UnityEngine.Events.UnityAction<TogglePhase> listener)
  {
    if(listener != null)
      m_onToggledListener.RemoveListener(listener);
  }

  public void RemoveToggleOnListener(string name, UnityEngine.Events.UnityAction<TogglePhase, ToggleScaleWithLabel> listener)
  {
    if(listener == null)
      return;

    ToggleScaleWithLabelClickEventWithObj namedEvent;
    if (m_onToggledNamedListenerThis.TryGetValue(name, out namedEvent) == false)
      return;

    namedEvent.RemoveListener(listener);
  }

  public void RemoveToggleOnListener(UnityEngine.Events.UnityAction<TogglePhase, ToggleScaleWithLabel> listener)
  {
    if(listener != null)
      m_onToggledListenerThis.RemoveListener(listener);
  }

  /// <summary>
  /// Base OnDestroy calls this override. It clears the toggle events and empties the named events
  /// but keeps their names; the base click events keep their listeners because the base method is
  /// not called.
  /// </summary>
  public override void RemoveAllClickListeners()
  {
    m_onToggledListener.RemoveAllListeners();
    m_onToggledListenerThis.RemoveAllListeners();

    foreach (var item in m_onToggledNamedListener)
      item.Value.RemoveAllListeners();
    foreach (var item in m_onToggledNamedListenerThis)
      item.Value.RemoveAllListeners();
  }
}
