/*
 * Extends the phased toggle so that each phase change also updates an icon image's sprite and
 * color, each only when its ShouldApplyOnPhaseChange flag is set.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class ToggleScaleWithIcon : ToggleScaleWithLabel
{
  [SerializeField]
  private Image m_iconImage;

  [SerializeField]
  private SpriteSwap m_iconSpriteSwap;
  [SerializeField]
  private Colors m_iconColors;

  public override bool SetPhase(TogglePhase phase)
  {
    // If no change
    if (base.SetPhase(phase) == false)
      return false;

    // Do not continue if missing a target
    if (m_iconImage == null)
      return true;

    // Update icon sprite and color
    if (m_iconSpriteSwap.ShouldApplyOnPhaseChange == true)
      m_iconImage.sprite = m_iconSpriteSwap.Get(phase);

    if (m_iconColors.ShouldApplyOnPhaseChange == true)
      m_iconImage.color = m_iconColors.Get(phase);

    return true;
  }

  /// <summary>
  /// Sets the icon color directly and turns off phase coloring so later phase changes keep it;
  /// m_iconImage must be assigned.
  /// </summary>
  public void ForceIconColor(Color forcedColor)
  {
    m_iconImage.color = forcedColor;
    m_iconColors.ShouldApplyOnPhaseChange = false;
  }

  [Serializable]
  public struct SpriteSwap
  {
    public bool ShouldApplyOnPhaseChange;
    public Sprite Idle;
    public Sprite Phase1;
    public Sprite Phase2;
    public Sprite Phase3;
    public Sprite Phase4;

    /// <summary>
    /// Phase1 to Phase4 map to their own sprites; any other phase returns Idle.
    /// </summary>
    public Sprite Get(TogglePhase togglePhase)
    {
      switch (togglePhase)
      {
        case TogglePhase.Phase1: return Phase1;
        case TogglePhase.Phase2: return Phase2;
        case TogglePhase.Phase3: return Phase3;
        case TogglePhase.Phase4: return Phase4;
      }

      return Idle;
    }
  }
}
