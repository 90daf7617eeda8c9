/// <summary>
/// String helpers: rich text color and bold tags for the logs, search text cleaning.
/// </summary>
public static class StringExtension
{
  /// <summary>
  /// "text".ColorTo("ff4000ff") => "&lt;color=#ff4000ff&gt;text&lt;/color&gt;"
  /// </summary>
  public static string ColorTo(this string text, string color)
  {
    return string.Format("<color=#{0}>{1}</color>", color, text);
  }

  public static string ColorTo(this string text, ColorType colorType)
  {
    return ColorTo(text, ColorTypeToHex(colorType));
  }

  public static string Bold(this string text)
  {
    return string.Format("<b>{0}</b>", text);
  }

  /// <summary>
  /// Search text sent to the server: trimmed, letters, digits, spaces and _ - . @ only
  /// </summary>
  public static string Sanitize(this string text)
  {
    if (string.IsNullOrEmpty(text)) return string.Empty;

    System.Text.StringBuilder sb = new System.Text.StringBuilder(text.Length);
    foreach (char c in text)
    {
      if (char.IsLetterOrDigit(c) || c == ' ' || c == '_' || c == '-' || c == '.' || c == '@') sb.Append(c);
    }
    return sb.ToString().Trim();
  }

  /// <summary>
  /// Hex color (rrggbbaa) of a log color type
  /// </summary>
  private static string ColorTypeToHex(ColorType colorType)
  {
    switch (colorType)
    {
      case ColorType.Error:   return "ff4000ff";
      case ColorType.Warning: return "ffce00ff";
      case ColorType.Success: return "addb00ff";
      case ColorType.Loaded:  return "addb00ff";
      case ColorType.Message: return "d440a1ff";
      default:                return "7a92ffff";
    }
  }
}

