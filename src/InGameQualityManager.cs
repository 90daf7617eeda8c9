using System;
using UnityEngine;

// The graphics quality preset in force (tag "InGameQualityManager"), read by the
// components that draw less on low presets; the settings change it
public class InGameQualityManager : MonoBehaviour
{
    // In the order of Constants.QualitySetting, lowest first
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

    private void Awake()
    {
        // The player's saved choice
        Game game = Game.Instance;
        if (game != null && game.Preferences != null)
        {
            CurrentPreset = _ToPreset(game.Preferences.QualitySetting);
        }
    }

    public void ChangePreset(Constants.QualitySetting quality)
    {
        CurrentPreset = _ToPreset((int)quality);
        Debug.LogFormat("[InGameQualityManager] Quality preset set to {0}", CurrentPreset);
    }

    private static Presets _ToPreset(int index)
    {
        int max = Enum.GetValues(typeof(Presets)).Length - 1;
        return (Presets)Mathf.Clamp(index, 0, max);
    }
}
