/*
 * Builds the shared table of attachment definitions from text rows keyed by kind. A row gives a
 * kind, a name text id, a subtype, then a count followed by that many compatible ids, then a stats
 * block read through StatData.Read, and finally model and icon strings. StatData.Read shares the
 * token index t with this loop, so every field after the compatibles depends on each step leaving
 * t exactly on the next token.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;

namespace CS
{

public class AttachmentDataManager
{
    private static readonly AttachmentDataManager instance = new AttachmentDataManager ();
    public static char[] Separators = new char[]{ ' ', '\t' };

    protected bool mLoaded;
    protected Dictionary<uint, AttachmentData> mDataList = new Dictionary<uint, AttachmentData> ();

    static AttachmentDataManager ()
    {
    }

    private AttachmentDataManager ()
    {
    }

    public static AttachmentDataManager Instance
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
                AttachmentData data = new AttachmentData ();
                data.mKind = uint.Parse (tokens [t++]);
                uint nameKind = uint.Parse (tokens [t++]);
                data.mName = TextDataManager.Instance.GetData (nameKind, true);
                data.mSubType = ushort.Parse (tokens [t++]);
                // Example: a row starting "7 12 1 2 30 31" gives kind 7, name id 12, subtype 1 and
                // two compatible ids, 30 and 31; a count of 0 yields an empty array and moves
                // straight on.
                ushort c = ushort.Parse (tokens [t++]);
                data.mCompatibles = new uint[c];
                for (ushort i = 0; i < data.mCompatibles.Length; ++i)
                {
                    data.mCompatibles [i] = ushort.Parse (tokens [t++]);
                }
                // Empty tokens made by consecutive separators are skipped here, which lets the
                // stats block be set off by extra spaces or tabs.
                while (string.IsNullOrEmpty (tokens [t]) == true)
                    t++;  // skip
                // One StatData per slot of mStats; each Read takes t by reference, so it consumes
                // its own tokens and the loop continues from where it stopped.
                for (ushort i = 0; i < data.mStats.Length; ++i)
                {
                    StatData stat = new StatData ();
                    stat.Read (tokens, ref t);
                    data.mStats [i] = stat;
                }
                data.mModel = tokens [t++];
                data.mIcon = tokens [t++];
                AddData (data);
            }
        }

        mLoaded = true;
        return true;
    }

    public AttachmentData GetData (uint kind)
    {
        AttachmentData data = null;
        if (mDataList.TryGetValue (kind, out data))
        {
            return data;
        }

        return null;
    }

    public Dictionary<uint, AttachmentData> GetDataList ()
    {
        return mDataList;
    }

    protected void AddData (AttachmentData data)
    {
        if (mDataList.ContainsKey (data.mKind))
        {
            Debug.LogWarning (string.Concat ("An attachment data with the same kind ", data.mKind, " already exists, will overwrite it with the new value."));
        }

        mDataList[data.mKind] = data;
    }
}

}
