/// <summary>
/// Stable hash codes (same value on every run and platform), for cache file names
/// </summary>
public static class HashCode
{
  /// <summary>
  /// 64 bits FNV-1a hash of a text (0 for null)
  /// </summary>
  public static long GetInt64HashCode(string text)
  {
    if (text == null) return 0;

    unchecked
    {
      ulong hash = 14695981039346656037UL;
      foreach (char c in text)
      {
        hash = (hash ^ c) * 1099511628211UL;
      }
      return (long)hash;
    }
  }
}
