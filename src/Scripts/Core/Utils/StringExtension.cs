/// <summary>
/// String helpers used for the logs: rich text color and bold tags.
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

