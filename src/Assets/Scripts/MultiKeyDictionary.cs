/*
 * Works as a two-level dictionary. Reading the indexer adds an empty inner dictionary for a
 * missing outer key, so a lookup also writes. ContainsKey with two keys checks both levels without
 * adding anything.
 */
using System.Collections.Generic;

public class MultiKeyDictionary<T1, T2, T3> : Dictionary<T1, Dictionary<T2, T3>>
{
    public new Dictionary<T2, T3> this[T1 key]
    {
        get
        {
            //if the key does not exist, add it
            if (!ContainsKey(key))
            {
                Add(key, new Dictionary<T2, T3>());
            }

            Dictionary<T2, T3> retiredDict;
            TryGetValue(key, out retiredDict);
            return retiredDict;
        }
    }

    public bool ContainsKey(T1 key1, T2 key2)
    {
        Dictionary<T2, T3> retiredDict;
        TryGetValue(key1, out retiredDict);

        if (retiredDict == null)
        {
            return false;
        }

        return retiredDict.ContainsKey(key2);
    }
}
