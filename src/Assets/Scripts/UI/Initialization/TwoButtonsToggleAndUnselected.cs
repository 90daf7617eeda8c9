using UnityEngine;

/// <summary>
/// Yes/no choice made of two ToggleScaleWithLabel buttons, that starts with neither chosen
/// </summary>
public class TwoButtonsToggleAndUnselected : MonoBehaviour
{
  /// <summary>As the callers read it: Off while neither button is chosen, On for yes, No for no</summary>
  public enum ToggleValue
  {
    Off,
    On,
    No
  }

  [SerializeField] ToggleValue m_value = ToggleValue.Off;
  [SerializeField] ToggleScaleWithLabel m_toggleOn;
  [SerializeField] ToggleScaleWithLabel m_toggleOff;

  public ToggleValue Value
  {
    get { return m_value; }
    set
    {
      m_value = value;
      _UpdatePhases();
    }
  }

  void OnEnable()
  {
    m_toggleOn.AddToggleEventListener(_OnToggleOnChange);
    m_toggleOff.AddToggleEventListener(_OnToggleOffChange);
    _UpdatePhases();
  }

  void OnDisable()
  {
    m_toggleOn.RemoveToggleEventListener(_OnToggleOnChange);
    m_toggleOff.RemoveToggleEventListener(_OnToggleOffChange);
  }

  void _OnToggleOnChange(TogglePhase phase)
  {
    Value = phase > TogglePhase.Idle ? ToggleValue.On : ToggleValue.Off;
  }

  void _OnToggleOffChange(TogglePhase phase)
  {
    Value = phase > TogglePhase.Idle ? ToggleValue.No : ToggleValue.Off;
  }

  void _UpdatePhases()
  {
    _SetPhase(m_toggleOn, m_value == ToggleValue.On);
    _SetPhase(m_toggleOff, m_value == ToggleValue.No);
  }

  static void _SetPhase(ToggleScaleWithLabel toggle, bool isSelected)
  {
    TogglePhase phase = isSelected ? TogglePhase.Phase1 : TogglePhase.Idle;
    if (toggle != null && toggle.Phase != phase) toggle.SetPhase(phase);
  }
}
