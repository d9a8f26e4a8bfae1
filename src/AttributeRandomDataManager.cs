/*
 * Loads chance-based attribute roll tables from text and indexes them twice: by group then
 * attribute type for the records themselves, and by attribute type alone for the lowest minimum
 * and highest maximum seen in any group. Both indexes are filled in the same pass of Load, so the
 * per-type bounds are ready as soon as loading ends. Lookups go through GetData for a record,
 * GetDataMin and GetDataMax for the bounds across groups, and GetMinMax for the bounds inside one
 * record.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;

namespace CS
{

public class AttributeRandomDataManager
{
    private static readonly AttributeRandomDataManager instance = new AttributeRandomDataManager ();
    public static char[] Separators = new char[]{ ' ', '\t' };

    protected bool mLoaded;
    /// <summary>
    /// Outer key is group, inner key is attribute type; inner maps are created on demand by
    /// AddData.
    /// </summary>
    protected Dictionary<ushort, Dictionary<ushort, AttributeRandomData>> mDataList = new Dictionary<ushort, Dictionary<ushort, AttributeRandomData>> ();
    /// <summary>
    /// Lowest mMin and highest mMax across every chance entry of each attribute type, regardless of
    /// group.
    /// </summary>
    protected Dictionary<ushort, float> mDataMin = new Dictionary<ushort, float> ();
    protected Dictionary<ushort, float> mDataMax = new Dictionary<ushort, float> ();

    static AttributeRandomDataManager ()
    {
    }

    private AttributeRandomDataManager ()
    {
    }

    public static AttributeRandomDataManager Instance
    {
        get
        {
            return instance;
        }
    }

    public bool IsLoaded ()
    {
        return mLoaded;
    }

    public bool Load (string stream)
    {
        using (StringReader sr = new StringReader (stream))
        {
            string line;
            while ((line = sr.ReadLine ()) != null)
            {
                if (string.IsNullOrEmpty (line))
                    continue;

                string[] tokens = line.Split (Separators);
                int t = 0;
                AttributeRandomData data = new AttributeRandomData ();
                data.mGroup = ushort.Parse (tokens [t++]);
                data.mAttributeType = ushort.Parse (tokens [t++]);
                // A row is group, type, entry count, then four floats per entry: chance, min, max
                // and unit; a count of 0 makes a record with no entries and leaves the bounds
                // untouched.
                ushort c = ushort.Parse (tokens [t++]);
                for (int i = 0; i < c; ++i)
                {
                    AttributeChanceData chance = new AttributeChanceData ();
                    chance.mChance = float.Parse (tokens [t++]);
                    chance.mMin = float.Parse (tokens [t++]);
                    chance.mMax = float.Parse (tokens [t++]);
                    chance.mUnit = float.Parse (tokens [t++]);
                    data.mChances.Add (chance);

                    // Example: type 5 with an entry (min 1, max 3) in group 1 and one (min 2, max
                    // 6) in group 2 ends with mDataMin[5] = 1 and mDataMax[5] = 6. The first entry
                    // seen for a type seeds both maps.
                    if (mDataMin.ContainsKey (data.mAttributeType))
                    {
                        if (chance.mMin < mDataMin [data.mAttributeType])
                            mDataMin [data.mAttributeType] = chance.mMin;
                    }
                    else
                    {
                        mDataMin [data.mAttributeType] = chance.mMin;
                    }
                    if (mDataMax.ContainsKey (data.mAttributeType))
                    {
                        if (chance.mMax > mDataMax [data.mAttributeType])
                            mDataMax [data.mAttributeType] = chance.mMax;
                    }
                    else
                    {
                        mDataMax [data.mAttributeType] = chance.mMax;
                    }
                }
                // Bounds were already folded in above, so a record that a later duplicate row
                // replaces still counts toward them.
                AddData (data);
            }
        }

        mLoaded = true;
        return true;
    }

    public AttributeRandomData GetData (ushort group, ushort type)
    {
        AttributeRandomData data = null;
        Dictionary<ushort, AttributeRandomData> dict = null;
        if (mDataList.TryGetValue (group, out dict))
        {
            if (dict.TryGetValue (type, out data))
            {
                return data;
            }

            return null;
        }

        return null;
    }

    public float GetDataMin (ushort type)
    {
        if (mDataMin.ContainsKey (type))
            return mDataMin [type];
        // An attribute type that was never loaded reads as 0, the same as a real bound of 0.
        return 0;
    }

    public float GetDataMax (ushort type)
    {
        if (mDataMax.ContainsKey (type))
            return mDataMax [type];
        return 0;
    }

    public void GetMinMax (ushort group, ushort type, out float min, out float max)
    {
        // Seeded with the extreme float values so the first entry always replaces them; with no
        // entries they come back unchanged, with min above max.
        min = float.MaxValue;
        max = float.MinValue;

        AttributeRandomData data = GetData (group, type);
        foreach (var i in data.mChances)
        {
            if (i.mMin < min)
                min = i.mMin;
            if (i.mMax > max)
                max = i.mMax;
        }
    }

    public Dictionary<ushort, Dictionary<ushort, AttributeRandomData>> GetDataList ()
    {
        return mDataList;
    }

    protected void AddData (AttributeRandomData data)
    {
        if (mDataList.ContainsKey (data.mGroup))
        {
            if (mDataList [data.mGroup].ContainsKey (data.mAttributeType))
            {
                Debug.LogWarning (string.Concat ("A attribute random data with the same group ", data.mGroup, " type ", data.mAttributeType, " already exists, will overwrite it with the new value."));
            }
        }
        else
        {
            mDataList [data.mGroup] = new Dictionary<ushort, AttributeRandomData> ();
        }

        mDataList [data.mGroup] [data.mAttributeType] = data;
    }
}

}
