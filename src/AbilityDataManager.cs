/*
 * Parses rows of whitespace-separated text into AbilityData records and keeps them in one shared
 * instance keyed by kind. Load reads each row as a kind, then a text id whose string is looked up
 * in TextDataManager at parse time, then one float per slot of the record's mData array, and
 * AddData stores the record. Other code then reads one record through GetData or the whole live
 * map through GetDataList.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;

namespace CS
{

public class AbilityDataManager
{
    private static readonly AbilityDataManager instance = new AbilityDataManager ();
    public static char[] Separators = new char[]{ ' ', '\t' };

    protected bool mLoaded;
    protected Dictionary<uint, AbilityData> mDataList = new Dictionary<uint, AbilityData> ();

    /// <summary>
    /// The empty static constructor keeps the type from being marked beforefieldinit, so instance
    /// is created when the class is first used.
    /// </summary>
    static AbilityDataManager ()
    {
    }

    private AbilityDataManager ()
    {
    }

    public static AbilityDataManager Instance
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

                // Split keeps empty tokens, so two separators in a row shift every later field by
                // one position.
                string[] tokens = line.Split (Separators);
                int t = 0;
                AbilityData data = new AbilityData ();
                data.mKind = uint.Parse (tokens[t++]);
                uint descKind = uint.Parse (tokens[t++]);
                data.mDescription = TextDataManager.Instance.GetData (descKind, true);
                for (ushort i = 0; i < data.mData.Length; i++)
                {
                    data.mData[i] = float.Parse (tokens[t++]);
                }

                AddData (data);
            }
        }

        mLoaded = true;
        return true;
    }

    public AbilityData GetData (uint kind)
    {
        AbilityData data = null;
        if (mDataList.TryGetValue (kind, out data))
        {
            return data;
        }

        return null;
    }

    public Dictionary<uint, AbilityData> GetDataList ()
    {
        return mDataList;
    }

    protected void AddData (AbilityData data)
    {
        if (mDataList.ContainsKey (data.mKind))
        {
            Debug.LogWarning (string.Concat ("An ability data with the same kind ", data.mKind, " already exists, will overwrite it with the new value."));
        }

        mDataList[data.mKind] = data;
    }
}

}
