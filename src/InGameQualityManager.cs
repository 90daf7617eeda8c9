using UnityEngine;

/// <summary>
/// Graphics quality of the race scene (tag "InGameQualityManager"), from the player's preferences;
/// the map and 3D views read the current preset.
/// </summary>
public class InGameQualityManager : MonoBehaviour
{
  public enum Presets
  {
    VeryLow,
    Low,
    Medium,
    High
  }

  public Presets CurrentPreset { get; private set; } = Presets.High;

  public bool IsOnHighestPreset
  {
    get { return CurrentPreset == Presets.High; }
  }

  void Awake()
  {
    Game game = Game.Instance;
    if (game != null && game.Preferences != null)
    {
      ChangePreset((Constants.QualitySetting)game.Preferences.QualitySetting);
    }
  }

  public void ChangePreset(Constants.QualitySetting quality)
  {
    switch (quality)
    {
      case Constants.QualitySetting.VeryLow: CurrentPreset = Presets.VeryLow; break;
      case Constants.QualitySetting.Low:     CurrentPreset = Presets.Low; break;
      case Constants.QualitySetting.Medium:  CurrentPreset = Presets.Medium; break;
      default:                               CurrentPreset = Presets.High; break;
    }
    Debug.LogFormat("[InGameQualityManager] Preset {0}".ColorTo("7a92ffff"), CurrentPreset);
  }
}
