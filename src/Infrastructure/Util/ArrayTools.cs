using System;
using System.Collections.Generic;

/// <summary>
/// Array helpers returning new arrays (the game keeps values in plain arrays)
/// </summary>
public static class ArrayTools
{
  public static T[] Concat<T>(params T[][] arrays)
  {
    List<T> result = new List<T>();
    foreach (T[] array in arrays)
    {
      if (array != null) result.AddRange(array);
    }
    return result.ToArray();
  }

  public static bool Contains<T>(T[] array, T value)
  {
    return array != null && Array.IndexOf(array, value) >= 0;
  }

  public static T Last<T>(T[] array)
  {
    return array[array.Length - 1];
  }

  public static T[] PushLast<T>(T[] array, T value)
  {
    return InsertAt(array, value, array != null ? array.Length : 0);
  }

  public static T[] InsertAt<T>(T[] array, T value, int index)
  {
    List<T> result = array != null ? new List<T>(array) : new List<T>();
    result.Insert(index, value);
    return result.ToArray();
  }

  /// <summary>
  /// The array less its last value
  /// </summary>
  public static T[] Pop<T>(T[] array)
  {
    return RemoveAt(array, array.Length - 1);
  }

  public static T[] RemoveAt<T>(T[] array, int index)
  {
    return RemoveRange(array, index, index);
  }

  /// <summary>
  /// The array less the values from startIndex to endIndex (included)
  /// </summary>
  public static T[] RemoveRange<T>(T[] array, int startIndex, int endIndex)
  {
    List<T> result = new List<T>(array);
    if (startIndex < 0 || startIndex >= result.Count || endIndex < startIndex) return result.ToArray();

    result.RemoveRange(startIndex, Math.Min(endIndex, result.Count - 1) - startIndex + 1);
    return result.ToArray();
  }
}
