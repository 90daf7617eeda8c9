using UnityEngine;

/// <summary>
/// Yes/no choice made of two ToggleScaleWithLabel buttons, that starts with neither chosen
/// </summary>
public class TwoButtonsToggleAndUnselected : MonoBehaviour
{
  public enum ToggleValue
  {
    Unselected,
    On,
    Off
  }

  [SerializeField] ToggleValue m_value = ToggleValue.Unselected;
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
    Value = phase > TogglePhase.Idle ? ToggleValue.On : ToggleValue.Unselected;
  }

  void _OnToggleOffChange(TogglePhase phase)
  {
    Value = phase > TogglePhase.Idle ? ToggleValue.Off : ToggleValue.Unselected;
  }

  void _UpdatePhases()
  {
    _SetPhase(m_toggleOn, m_value == ToggleValue.On);
    _SetPhase(m_toggleOff, m_value == ToggleValue.Off);
  }

  static void _SetPhase(ToggleScaleWithLabel toggle, bool isSelected)
  {
    TogglePhase phase = isSelected ? TogglePhase.Phase1 : TogglePhase.Idle;
    if (toggle != null && toggle.Phase != phase) toggle.SetPhase(phase);
  }
}
