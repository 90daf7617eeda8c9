using System;
using System.Globalization;
using System.Text;

/// <summary>
/// Unix timestamps (seconds unless named MS), server time and date/duration labels.
/// </summary>
public static class TimeUtils
{
  private static readonly DateTime m_epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

  /// <summary>
  /// Device time, in seconds since epoch
  /// </summary>
  public static long UnixTimeStampNow
  {
    get { return DateTimeToTimeUnixS(DateTime.UtcNow); }
  }

  /// <summary>
  /// Device time computed from the clock ticks, in seconds since epoch
  /// </summary>
  public static long UnixTimeStampNowByTicks
  {
    get { return (DateTime.UtcNow.Ticks - m_epoch.Ticks) / TimeSpan.TicksPerSecond; }
  }

  /// <summary>
  /// Server time: device time corrected by the delta the server settings gave
  /// </summary>
  public static long UnixTimeStampNowServer
  {
    get { return UnixTimeStampNowByTicks + Game.ServerSettings.deltaTS; }
  }

  /// <summary>
  /// Server time rounded up to the next minute
  /// </summary>
  public static long UnixTimeStampNowMinuteCeil
  {
    get { return _Ceil(UnixTimeStampNowServer, 60); }
  }

  /// <summary>
  /// Server time rounded up to the next 10 minutes
  /// </summary>
  public static long UnixTimeStampNow10MinuteCeil
  {
    get { return _Ceil(UnixTimeStampNowServer, 600); }
  }

  public static long HoursToSeconds(float hours)
  {
    return (long)(hours * Constants.kHour);
  }

  public static long DaysToSeconds(float days)
  {
    return (long)(days * 86400);
  }

  public static DateTime UnixTimeToDateTime(long timestampS)
  {
    return m_epoch.AddSeconds(timestampS);
  }

  public static long DateTimeToTimeUnixS(DateTime date)
  {
    return (long)(date.ToUniversalTime() - m_epoch).TotalSeconds;
  }

  public static long DateTimeToTimeUnixMS(DateTime date)
  {
    return (long)(date.ToUniversalTime() - m_epoch).TotalMilliseconds;
  }

  /// <summary>
  /// True when the timestamp is passed; remainingS tells the seconds left before it otherwise
  /// </summary>
  public static bool IsPast(long timestampS, out long remainingS, bool useServerTime = true)
  {
    long now = useServerTime ? UnixTimeStampNowServer : UnixTimeStampNow;
    remainingS = timestampS - now;
    if (remainingS < 0) remainingS = 0;
    return timestampS <= now;
  }

  public static string DateTimeToString(DateTime date, string format)
  {
    return date.ToString(format, CultureInfo.CurrentCulture);
  }

  /// <summary>
  /// Local date/time of a timestamp (format "d", "t", "g"...)
  /// </summary>
  public static string TimeStampToDateTimeString(long timestampS, string format)
  {
    return DateTimeToString(UnixTimeToDateTime(timestampS).ToLocalTime(), format);
  }

  /// <summary>
  /// Month name of a month index (1 to 12)
  /// </summary>
  public static string _GetMonthNameByIndex(int month)
  {
    return CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(month);
  }

  /// <summary>
  /// Duration label from a format such as "dd'j' HH'h' mm'm' ss's'" (dd days, HH hours, mm minutes, ss seconds,
  /// quoted text as is). trimZeros drops the leading units that are zero.
  /// </summary>
  public static string DurationToReadable(long durationS, string format, bool trimZeros = false)
  {
    if (string.IsNullOrEmpty(format)) return durationS.ToString();

    TimeSpan span = TimeSpan.FromSeconds(Math.Abs(durationS));
    StringBuilder result = new StringBuilder();
    StringBuilder part = new StringBuilder();
    bool leading = trimZeros;
    bool partIsZero = true;

    int i = 0;
    while (i < format.Length)
    {
      char c = format[i];
      if (c == '\'')
      {
        int end = format.IndexOf('\'', i + 1);
        if (end < 0) end = format.Length;
        part.Append(format, i + 1, end - i - 1);
        i = end + 1;
        continue;
      }
      if (c == ' ')
      {
        _FlushPart(result, part, ref leading, partIsZero);
        partIsZero = true;
        i++;
        continue;
      }

      int count = 1;
      while (i + count < format.Length && format[i + count] == c) count++;

      long value;
      switch (c)
      {
        case 'd': value = (long)span.TotalDays; break;
        case 'H':
        case 'h': value = span.Hours; break;
        case 'm': value = span.Minutes; break;
        case 's': value = span.Seconds; break;
        default:  part.Append(c, count); i += count; continue;
      }
      part.Append(value.ToString(new string('0', count)));
      partIsZero &= (value == 0);
      i += count;
    }
    _FlushPart(result, part, ref leading, false);

    return (durationS < 0 ? "-" : string.Empty) + result.ToString();
  }

  private static void _FlushPart(StringBuilder result, StringBuilder part, ref bool leading, bool partIsZero)
  {
    if (part.Length == 0) return;

    if (!(leading && partIsZero))
    {
      if (result.Length > 0) result.Append(' ');
      result.Append(part);
      leading = false;
    }
    part.Length = 0;
  }

  private static long _Ceil(long value, long step)
  {
    return ((value + step - 1) / step) * step;
  }
}
