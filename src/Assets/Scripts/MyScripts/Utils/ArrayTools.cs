using System;

/// <summary>
/// Arrays used as small immutable lists: each operation returns a new array
/// </summary>
public static class ArrayTools
{
    public static T[] PushLast<T>(T[] array, T item)
    {
        return InsertAt(array, item, array != null ? array.Length : 0);
    }

    public static T[] InsertAt<T>(T[] array, T item, int index)
    {
        int length = array != null ? array.Length : 0;
        index = Math.Max(0, Math.Min(index, length));
        T[] result = new T[length + 1];
        if (length > 0)
        {
            Array.Copy(array, 0, result, 0, index);
            Array.Copy(array, index, result, index + 1, length - index);
        }
        result[index] = item;
        return result;
    }

    // Without its first item
    public static T[] Pop<T>(T[] array)
    {
        return RemoveAt(array, 0);
    }

    public static T[] RemoveAt<T>(T[] array, int index)
    {
        return RemoveRange(array, index, index);
    }

    // Without the items from startIndex to endIndex, both included
    public static T[] RemoveRange<T>(T[] array, int startIndex, int endIndex)
    {
        int length = array != null ? array.Length : 0;
        startIndex = Math.Max(0, startIndex);
        endIndex = Math.Min(length - 1, endIndex);
        if (startIndex > endIndex)
            return array;
        int removed = endIndex - startIndex + 1;
        T[] result = new T[length - removed];
        Array.Copy(array, 0, result, 0, startIndex);
        Array.Copy(array, endIndex + 1, result, startIndex, length - endIndex - 1);
        return result;
    }

    public static T[] Concat<T>(params T[][] arrays)
    {
        int length = 0;
        for (int i = 0; i < arrays.Length; i++)
            length += arrays[i] != null ? arrays[i].Length : 0;
        T[] result = new T[length];
        int offset = 0;
        for (int i = 0; i < arrays.Length; i++)
        {
            if (arrays[i] == null)
                continue;
            Array.Copy(arrays[i], 0, result, offset, arrays[i].Length);
            offset += arrays[i].Length;
        }
        return result;
    }

    public static bool Contains<T>(T[] array, T item)
    {
        return array != null && Array.IndexOf(array, item) >= 0;
    }

    public static T Last<T>(T[] array)
    {
        return array[array.Length - 1];
    }
}
