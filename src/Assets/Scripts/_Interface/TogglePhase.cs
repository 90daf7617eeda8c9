/// <summary>
/// Phase of a multi-phase toggle (ToggleScaleWithLabel): Idle, then Phase1 to Phase4.
/// Two-phase toggles name their phases Off/On (Unchecked/Checked...).
/// </summary>
public enum TogglePhase
{
  Idle = 0,
  Phase1 = 1,
  Phase2 = 2,
  Phase3 = 3,
  Phase4 = 4,

  // Names of the two phases of an on/off toggle
  Phase0 = Idle,
  Off = Idle,
  OFF = Idle,
  Unchecked = Idle,
  DEACTIVATED = Idle,
  On = Phase1,
  ON = Phase1,
  Checked = Phase1,
  ACTIVATED = Phase1
}
