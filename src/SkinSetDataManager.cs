/*
 * Builds skin sets from a space- or tab-separated table in which each line is one effect of a set.
 * Lines with the same set kind are grouped into one SkinSetData, and their effects are kept in
 * file order. Once all lines are read, CollectSkins attaches every skin that SkinDataManager
 * currently holds to the set named by that skin's mSet. GetData returns null for an unknown set
 * kind.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace CS
{
    /// <summary> 皮肤套装数据管理器。</summary>
    public class SkinSetDataManager
    {
        private static readonly SkinSetDataManager instance = new SkinSetDataManager();
        public static char[] Separators = new char[] { ' ', '\t' };

        protected bool mLoaded = false;
        protected Dictionary<uint, SkinSetData> mDataList = new Dictionary<uint, SkinSetData>();

        private SkinSetDataManager() {}

        public static SkinSetDataManager Instance
        {
            get { return instance; }
        }

        public bool IsLoaded()
        {
            return mLoaded;
        }

        public bool Load(string stream)
        {
            using (StringReader sr = new StringReader(stream))
            {
                for (string line = sr.ReadLine(); line != null; line = sr.ReadLine())
                {
                    if (string.IsNullOrEmpty(line)) { continue; }

                    string[] vals = line.Split(Separators);
                    int index = 0;
                    // A line describes a single effect, not a whole set; the set is created on
                    // demand from the kind column.
                    SkinSetEffectData data = new SkinSetEffectData();
                    uint kind = uint.Parse(vals[index++]);
                    data.mCount = ushort.Parse(vals[index++]);
                    uint description = uint.Parse(vals[index++]);
                    // Only the looked-up description is stored, so TextDataManager needs its rows
                    // before this runs.
                    data.mDescription = TextDataManager.Instance.GetData(description, true);
                    data.mType = ushort.Parse(vals[index++]);
                    // The length of the mData array created by SkinSetEffectData fixes how many
                    // float columns follow the type.
                    for (ushort i = 0; i < data.mData.Length; ++i)
                    {
                        data.mData[i] = float.Parse(vals[index++], System.Globalization.CultureInfo.InvariantCulture);
                    }

                    AddEffectData(kind, data);
                }
            }

            // Reads SkinDataManager's dictionary as it stands now, so any skins loaded after this
            // call are not attached to their sets.
            CollectSkins();

            mLoaded = true;

            return true;
        }

        public SkinSetData GetData(uint kind)
        {
            SkinSetData data = null;
            if (mDataList.TryGetValue(kind, out data))
            {
                return data;
            }

            return null;
        }

        public Dictionary<uint, SkinSetData> GetDataList()
        {
            return mDataList;
        }

        protected void AddEffectData(uint kind, SkinSetEffectData data)
        {
            SkinSetData setData = null;
            // The first line for a kind creates the set, and later lines with that kind append to
            // it. No warning is logged for a repeated kind, because repeats are how a set gets
            // several effects.
            if (!mDataList.TryGetValue(kind, out setData))
            {
                setData = new SkinSetData();
                setData.mKind = kind;
                mDataList[setData.mKind] = setData;
            }

            setData.mEffects.Add(data);
        }

        protected void CollectSkins()
        {
            // A skin whose mSet names no loaded set is skipped without a warning. Skins are
            // appended in the dictionary's enumeration order.
            foreach (var kvp in SkinDataManager.Instance.GetDataList())
            {
                SkinSetData setData = GetData(kvp.Value.mSet);
                if (setData != null)
                {
                    setData.mSkins.Add(kvp.Value);
                }
            }
        }
    }
}
