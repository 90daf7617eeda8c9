using System;

/// <summary>
/// Enum parsing from the server's strings
/// </summary>
public static class EnumExtensions
{
  /// <summary>
  /// Parse a name (case ignored); on failure the result keeps the current value
  /// </summary>
  public static bool TryParse<T>(this T current, string value, out T result) where T : struct
  {
    if (!string.IsNullOrEmpty(value) && Enum.TryParse(value, true, out result) && Enum.IsDefined(typeof(T), result))
    {
      return true;
    }
    result = current;
    return false;
  }
}
