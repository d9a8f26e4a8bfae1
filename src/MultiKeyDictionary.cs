/*
 * Two-level dictionary whose hiding indexer adds an empty inner map on first read, so callers can
 * write through it; ContainsKey(key1, key2) checks both levels without adding anything.
 */
using System.Collections.Generic;

public class MultiKeyDictionary<T1, T2, T3> : Dictionary<T1, Dictionary<T2, T3>>
{
    public MultiKeyDictionary() : base()
    {

    }

    public new Dictionary<T2, T3> this[T1 key]
    {
        get
        {
            if(!base.ContainsKey(key))
                base.Add(key, new Dictionary<T2, T3>());
            Dictionary<T2, T3> obj;
            base.TryGetValue(key, out obj);
            return obj;
        }
    }

    public bool ContainsKey(T1 key1, T2 key2)
    {
        Dictionary<T2, T3> obj;
        base.TryGetValue(key1, out obj);
        // A missing outer key leaves obj null, so this returns false.
        if(obj == null)
            return false;
        return obj.ContainsKey(key2);
    }
}
