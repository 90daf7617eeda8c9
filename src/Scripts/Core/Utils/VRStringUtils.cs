using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Number, duration, rank and coordinate labels shown in the interface
/// </summary>
public static class VRStringUtils
{
  /// <summary>
  /// A number with "precision" decimals, zero-padded to "precision_max" integer digits.
  /// isForceFract keeps the trailing zero decimals; a zero shows "-" unless isZeroDisplayable;
  /// a negative value shows without its sign unless isNegativeDisplayable.
  /// </summary>
  public static string FloatToString(float value, uint precision = 1, uint precision_max = 1, bool isZeroDisplayable = true,
                                     bool isForceFract = false, bool isNegativeDisplayable = true)
  {
    return DoubleToString(value, precision, precision_max, isZeroDisplayable, isForceFract, isNegativeDisplayable);
  }

  public static string DoubleToString(double value, uint precision = 1, uint precision_max = 1, bool isZeroDisplayable = true,
                                      bool isForceFract = false, bool isNegativeDisplayable = true)
  {
    if (double.IsNaN(value) || double.IsInfinity(value)) return "-";

    double rounded = Math.Round(value, (int)precision, MidpointRounding.AwayFromZero);
    if (rounded == 0d && !isZeroDisplayable) return "-";
    if (!isNegativeDisplayable) rounded = Math.Abs(rounded);

    string format = new string('0', (int)Math.Max(1, precision_max));
    if (precision > 0) format += "." + new string(isForceFract ? '0' : '#', (int)precision);
    return rounded.ToString(format, CultureInfo.InvariantCulture);
  }

  public static string FormatFloat(float value)
  {
    return FloatToString(value, 1, 1, true, false, true);
  }

  /// <summary>
  /// Integer with thousands separated by spaces: 12 345
  /// </summary>
  public static string FormatInt(int value)
  {
    return FormatLong(value);
  }

  public static string FormatLong(long value)
  {
    NumberFormatInfo format = (NumberFormatInfo)CultureInfo.InvariantCulture.NumberFormat.Clone();
    format.NumberGroupSeparator = " ";
    return value.ToString("#,0", format);
  }

  /// <summary>
  /// Signed integer: +12, -3, 0
  /// </summary>
  public static string FormatLongSigned(long value)
  {
    return value > 0 ? "+" + FormatLong(value) : FormatLong(value);
  }

  /// <summary>
  /// Duration by units, largest first: "2d 03h 05m 09s". maxUnits keeps only the largest units (0: all);
  /// showZeroUnits keeps the zero units after the first one.
  /// </summary>
  public static string FormatDuration(long durationS, Localizator localizator, int maxUnits = 0, bool showZeroUnits = true)
  {
    return _FormatDuration(durationS, localizator, maxUnits, showZeroUnits, true);
  }

  public static string FormatDurationNoSeconds(this long durationS, Localizator localizator, bool showZeroUnits = true)
  {
    return _FormatDuration(durationS, localizator, 0, showZeroUnits, false);
  }

  /// <summary>
  /// Duration in days and hours: "3d 04h"
  /// </summary>
  public static string FormatDurationDay(long durationS, Localizator localizator)
  {
    return _FormatDuration(durationS, localizator, 2, true, false);
  }

  /// <summary>
  /// Rank with its ordinal suffix ("1st", "2e"...), also written to the value and suffix labels when given.
  /// No rank (0 or less): emptyText, or the "unranked" name when showUnderRankName, else "-".
  /// </summary>
  public static string FormatRank(int rank, Localizator localizator, Text valueLabel = null, Text suffixLabel = null,
                                  string emptyText = null, bool showUnderRankName = false)
  {
    string value;
    string suffix;
    if (rank <= 0)
    {
      value = emptyText;
      if (string.IsNullOrEmpty(value))
      {
        value = showUnderRankName ? _GetLoc(localizator, "vro.app.ranking.Unranked", "Unranked") : "-";
      }
      suffix = string.Empty;
    }
    else
    {
      value = FormatInt(rank);
      suffix = _GetRankSuffix(rank, localizator != null ? localizator.CurrentLanguage : null);
    }

    if (valueLabel != null) valueLabel.text = value;
    if (suffixLabel != null) suffixLabel.text = suffix;
    return value + suffix;
  }

  /// <summary>
  /// Local time of a timestamp (seconds): "14:05" or "14:05:30"
  /// </summary>
  public static string TimestampToTimeString(long timestampS, bool showSeconds)
  {
    return TimeUtils.UnixTimeToDateTime(timestampS).ToLocalTime().ToString(showSeconds ? "HH:mm:ss" : "HH:mm", CultureInfo.InvariantCulture);
  }

  /// <summary>
  /// Position in degrees, minutes, seconds: 47°12'30"N - 002°05'00"W
  /// </summary>
  public static string CoordToString(float latitude, float longitude)
  {
    return _DegreesToString(latitude, 2, "N", "S") + " - " + _DegreesToString(longitude, 3, "E", "W");
  }

  /// <summary>
  /// Dictionary content for the logs: {key: value, ...}
  /// </summary>
  public static string DictToString(Dictionary<string, object> dict, string open, string close)
  {
    if (dict == null) return "null";

    StringBuilder sb = new StringBuilder(open);
    bool isFirst = true;
    foreach (KeyValuePair<string, object> pair in dict)
    {
      if (!isFirst) sb.Append(", ");
      isFirst = false;

      Dictionary<string, object> inner = pair.Value as Dictionary<string, object>;
      sb.Append(pair.Key).Append(": ").Append(inner != null ? DictToString(inner, open, close) : (pair.Value != null ? pair.Value.ToString() : "null"));
    }
    return sb.Append(close).ToString();
  }

  /// <summary>
  /// A player's name as displayed: no rich text tags or control characters
  /// </summary>
  public static string FilterString(string value)
  {
    if (string.IsNullOrEmpty(value)) return value;

    StringBuilder sb = new StringBuilder(value.Length);
    foreach (char c in value)
    {
      if (c == '<' || c == '>' || char.IsControl(c)) continue;
      sb.Append(c);
    }
    return sb.ToString().Trim();
  }

  private static string _FormatDuration(long durationS, Localizator localizator, int maxUnits, bool showZeroUnits, bool withSeconds)
  {
    if (durationS < 0) durationS = 0;

    long[] values = { durationS / 86400, (durationS % 86400) / 3600, (durationS % 3600) / 60, durationS % 60 };
    string[] units =
    {
      _GetLoc(localizator, "vro.app.general.DayShort", "d"),
      _GetLoc(localizator, "vro.app.general.HourShort", "h"),
      _GetLoc(localizator, "vro.app.general.MinuteShort", "m"),
      _GetLoc(localizator, "vro.app.general.SecondShort", "s")
    };
    int numUnits = withSeconds ? 4 : 3;

    StringBuilder sb = new StringBuilder();
    int numShown = 0;
    for (int i = 0; i < numUnits; i++)
    {
      bool isLast = i == numUnits - 1;
      if (numShown == 0 && values[i] == 0 && !isLast) continue;
      if (numShown > 0 && values[i] == 0 && !showZeroUnits) continue;
      if (maxUnits > 0 && numShown >= maxUnits) break;

      if (sb.Length > 0) sb.Append(' ');
      sb.Append(numShown > 0 ? values[i].ToString("00") : values[i].ToString()).Append(units[i]);
      numShown++;
    }
    return sb.ToString();
  }

  private static string _DegreesToString(float degrees, int numDigits, string positive, string negative)
  {
    double abs = Math.Abs((double)degrees);
    int totalSeconds = (int)Math.Round(abs * 3600d);
    int deg = totalSeconds / 3600;
    int min = (totalSeconds % 3600) / 60;
    int sec = totalSeconds % 60;
    return string.Format("{0}°{1:00}'{2:00}\"{3}", deg.ToString(new string('0', numDigits)), min, sec, degrees < 0 ? negative : positive);
  }

  private static string _GetRankSuffix(int rank, string language)
  {
    switch ((language ?? Languages.English).ToUpperInvariant())
    {
      case Languages.French:
        return rank == 1 ? "er" : "e";
      case Languages.Espanol:
        return "º";
      default:
        int lastTwo = rank % 100;
        if (lastTwo >= 11 && lastTwo <= 13) return "th";
        switch (rank % 10)
        {
          case 1:  return "st";
          case 2:  return "nd";
          case 3:  return "rd";
          default: return "th";
        }
    }
  }

  private static string _GetLoc(Localizator localizator, string key, string defaultValue)
  {
    return localizator != null ? localizator.GetLoc(key, defaultValue) : defaultValue;
  }
}
