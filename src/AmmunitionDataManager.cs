/*
 * Loads ammunition definitions from text into a single shared table keyed by kind, following the
 * same parse-then-AddData path as the other data managers. Each non-empty row holds, in order, a
 * kind, a text id for the name resolved through TextDataManager, a subtype, a stack value, a model
 * token and an icon token; the last two are stored as raw strings.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;

namespace CS
{

public class AmmunitionDataManager
{
    private static readonly AmmunitionDataManager instance = new AmmunitionDataManager ();
    public static char[] Separators = new char[]{ ' ', '\t' };

    protected bool mLoaded;
    protected Dictionary<uint, AmmunitionData> mDataList = new Dictionary<uint, AmmunitionData> ();

    static AmmunitionDataManager ()
    {
    }

    private AmmunitionDataManager ()
    {
    }

    public static AmmunitionDataManager Instance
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

    /// <summary>
    /// Returns true once every row is parsed; a row with too few tokens or a non-numeric field
    /// throws out of Parse or the indexer instead, leaving mLoaded false and the rows before it
    /// already added.
    /// </summary>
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
                AmmunitionData data = new AmmunitionData ();
                data.mKind = uint.Parse (tokens[t++]);
                uint nameKind = uint.Parse (tokens[t++]);
                data.mName = TextDataManager.Instance.GetData (nameKind, true);
                data.mSubType = ushort.Parse (tokens[t++]);
                data.mStackable = uint.Parse (tokens[t++]);
                data.mModel = tokens[t++];
                data.mIcon = tokens[t++];

                AddData (data);
            }
        }

        mLoaded = true;
        return true;
    }

    public AmmunitionData GetData (uint kind)
    {
        AmmunitionData data = null;
        if (mDataList.TryGetValue (kind, out data))
        {
            return data;
        }

        return null;
    }

    public Dictionary<uint, AmmunitionData> GetDataList ()
    {
        return mDataList;
    }

    /// <summary>
    /// A repeated kind is logged and replaced, so the last row for a kind wins.
    /// </summary>
    protected void AddData (AmmunitionData data)
    {
        if (mDataList.ContainsKey (data.mKind))
        {
            Debug.LogWarning (string.Concat ("An ammunition data with the same kind ", data.mKind, " already exists, will overwrite it with the new value."));
        }

        mDataList[data.mKind] = data;
    }
}

}
