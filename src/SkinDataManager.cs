/*
 * Parses a space- or tab-separated text table of skin rows into SkinData objects held by a single
 * shared instance keyed by mKind. Each line is turned into one SkinData, with the name looked up
 * in TextDataManager and passed through ChanneledText.Filter. After all lines are stored, SelfTest
 * checks every skin's cost currency. Callers can fetch one skin, the whole dictionary, or the
 * skins matching a given applicable type and kind. SkinSetDataManager.CollectSkins reads this
 * dictionary, so skins need to be loaded before skin sets for the sets to be filled.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using UnityEngine;

namespace CS
{
    /// <summary> 皮肤数据管理器。</summary>
    public class SkinDataManager
    {
        private static readonly SkinDataManager instance = new SkinDataManager();
        public static char[] Separators = new char[] { ' ', '\t' };

        protected bool mLoaded = false;
        protected Dictionary<uint, SkinData> mDataList = new Dictionary<uint, SkinData>();

        private SkinDataManager() {}

        public static SkinDataManager Instance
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

                    // Columns in order: kind, name text id, quality, applicable type, applicable
                    // kind, attribute random group, set, cost type, cost, one column per mModel
                    // slot, ignore-attach flag, hide flags, icon, exhibit icon.
                    string[] vals = line.Split(Separators);
                    int index = 0;
                    SkinData data = new SkinData();
                    data.mKind = uint.Parse(vals[index++]);
                    uint name = uint.Parse(vals[index++]);
                    // The filtered result is what is stored; TextDataManager's content at this
                    // moment decides the name.
                    data.mName = ChanneledText.Filter(TextDataManager.Instance.GetData(name, true));
                    data.mQuality = ushort.Parse(vals[index++]);
                    data.mApplicableType = ushort.Parse(vals[index++]);
                    data.mApplicableKind = uint.Parse(vals[index++]);
                    data.mAttributeRandomGroup = ushort.Parse(vals[index++]);
                    data.mSet = uint.Parse(vals[index++]);
                    data.mCostType = ushort.Parse(vals[index++]);
                    data.mCost = long.Parse(vals[index++]);
                    // The number of model columns is the length of the mModel array created by
                    // SkinData, so the column positions after this loop shift if that array
                    // changes size.
                    for (ushort i = 0; i < data.mModel.Length; ++i)
                    {
                        data.mModel[i] = vals[index++];
                    }
                    // Any non-zero value reads as true, so "2" counts the same as "1".
                    data.mIgnoreAttachPoint = (ushort.Parse(vals[index++]) != 0);
                    data.mHideFlags = uint.Parse(vals[index++]);
                    data.mIcon = vals[index++];
                    data.mExhibitIcon = vals[index++];

                    AddData(data);
                }
            }

            // Warns about rows with a positive cost that is paid in a currency other than CRT_GOLD or
            // CRT_SILVER. Free skins, where mCost is 0 or below, are not checked.
            SelfTest();

            mLoaded = true;

            return true;
        }

        public SkinData GetData(uint kind)
        {
            SkinData data = null;
            if (mDataList.TryGetValue(kind, out data))
            {
                return data;
            }

            return null;
        }

        public Dictionary<uint, SkinData> GetDataList()
        {
            return mDataList;
        }

        /// <summary> 获取具有指定应用对象的皮肤列表。</summary>
        public List<SkinData> GetDataList(SkinApplicableType type, uint kind)
        {
            // Scans every skin, so the cost grows with the table size. Each call builds a new
            // list, and no match gives an empty list rather than null.
            List<SkinData> datas = new List<SkinData>();
            foreach (var kvp in mDataList)
            {
                // The enum is compared by its ushort value, because mApplicableType is stored as
                // the raw column number.
                if ((kvp.Value.mApplicableType == (ushort)type) &&
                    (kvp.Value.mApplicableKind == kind))
                {
                    datas.Add(kvp.Value);
                }
            }

            return datas;
        }

        protected void AddData(SkinData data)
        {
            if (mDataList.ContainsKey(data.mKind))
            {
                UnityEngine.Debug.LogWarning("A skin data with the same kind " + data.mKind + " already exists, will overwrite it with the new value.");
            }

            // Assigning through the indexer replaces a repeated kind after the warning instead of
            // throwing.
            mDataList[data.mKind] = data;
        }

        protected void SelfTest()
        {
            foreach (var kvp in mDataList)
            {
                // A skin with a positive cost in any other currency is reported by kind and
                // currency name, and each reported row gets its own warning.
                if ((kvp.Value.mCost > 0) &&
                    (kvp.Value.mCostType != (ushort)CurrencyType.CRT_GOLD) &&
                    (kvp.Value.mCostType != (ushort)CurrencyType.CRT_SILVER))
                {
                    UnityEngine.Debug.LogWarning("Skin could be purchased by an unexpected currency: " + kvp.Value.mKind + ", " +
                                                ((CurrencyType)kvp.Value.mCostType).ToString() + ".");
                }
            }
        }
    }
}
