using System.Globalization;
using UnityEngine;

/// <summary>
/// Colors from hexadecimal strings ("RRGGBB" or "RRGGBBAA", with or without '#'), and the delta colors
/// </summary>
public static class ColorExtensions
{
  public static readonly Color PositiveGreen = new Color(0.03f, 0.92f, 0f, 1f);
  public static readonly Color NegativeRed = new Color(1f, 0.25f, 0f, 1f);

  /// <summary>
  /// "00C800FF".FromHexa(); a wrong string gives white
  /// </summary>
  public static Color FromHexa(this string hexa)
  {
    return FromHexa(Color.white, hexa);
  }

  /// <summary>
  /// Color of the hexa string; alpha (0 to 255) replaces its alpha, 256 keeps it.
  /// A wrong string gives the given color.
  /// </summary>
  public static Color FromHexa(this Color color, string hexa, int alpha = 256)
  {
    if (hexa == null) return color;

    string digits = hexa.TrimStart('#');
    uint value;
    if ((digits.Length != 6 && digits.Length != 8) || !uint.TryParse(digits, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value))
    {
      return color;
    }
    if (digits.Length == 6) value = (value << 8) | 0xFF;

    Color result = new Color(((value >> 24) & 0xFF) / 255f, ((value >> 16) & 0xFF) / 255f, ((value >> 8) & 0xFF) / 255f, (value & 0xFF) / 255f);
    if (alpha >= 0 && alpha < 256) result.a = alpha / 255f;
    return result;
  }

  /// <summary>
  /// Hexa string of the color, which FromHexa reads back: prefix then "RRGGBB", and "AA" when withAlpha ("#00C800FF")
  /// </summary>
  public static string ToHexa(this Color color, string prefix, bool withAlpha)
  {
    Color32 c = color;
    string hexa = prefix + c.r.ToString("X2") + c.g.ToString("X2") + c.b.ToString("X2");
    return withAlpha ? hexa + c.a.ToString("X2") : hexa;
  }
}
