using System.Globalization;
using UnityEngine;

/// <summary>
/// Player's settings kept on the device (PlayerPrefs): interface language, graphics quality, units.
/// </summary>
public class PlayerPreferences
{
  const string LanguageKey = Languages.PlayerPrefKey;
  const string QualityKey  = "QualitySetting";
  const string MetricKey   = "IsUsingMetric";

  /// <summary>
  /// Preferences last loaded
  /// </summary>
  public static PlayerPreferences Current { get; private set; }

  public string Language;
  public int    QualitySetting;
  public bool   IsUsingMetric;

  /// <summary>
  /// Read the preferences saved on the device (defaults for the missing ones)
  /// </summary>
  public static PlayerPreferences Load()
  {
    PlayerPreferences prefs = new PlayerPreferences();
    prefs.Language       = PlayerPrefs.GetString(LanguageKey, Languages.System);
    prefs.QualitySetting = PlayerPrefs.GetInt(QualityKey, (int)Constants.QualitySetting.High);
    prefs.IsUsingMetric  = PlayerPrefs.GetInt(MetricKey, 0) != 0;

    Current = prefs;
    return prefs;
  }

  /// <summary>
  /// Take the values of the given preferences and save them.
  /// delaySave only sets them, to be written with the next save.
  /// </summary>
  public void UpdatePreferences(PlayerPreferences preferences, bool delaySave = false)
  {
    if (preferences == null) return;

    Language       = preferences.Language;
    QualitySetting = preferences.QualitySetting;
    IsUsingMetric  = preferences.IsUsingMetric;

    if (!string.IsNullOrEmpty(Language)) PlayerPrefs.SetString(LanguageKey, Language);
    PlayerPrefs.SetInt(QualityKey, QualitySetting);
    PlayerPrefs.SetInt(MetricKey, IsUsingMetric ? 1 : 0);

    Current = this;
    if (!delaySave) PlayerPrefs.Save();
  }

  /// <summary>
  /// Culture of the interface language, for dates and numbers
  /// </summary>
  public CultureInfo GetCulture()
  {
    if (string.IsNullOrEmpty(Language)) return CultureInfo.InvariantCulture;
    try
    {
      return CultureInfo.GetCultureInfo(Language.ToLowerInvariant());
    }
    catch (CultureNotFoundException)
    {
      return CultureInfo.InvariantCulture;
    }
  }
}
