/*
 * Parses a space- or tab-separated text table of melee rows into MeleeData objects held by a
 * single shared instance keyed by mKind. Each non-empty line becomes one MeleeData, and its name
 * is resolved through TextDataManager while the line is parsed. AddData stores the row, and a
 * repeated kind replaces the earlier row after a warning. Load does not clear earlier rows, and it
 * sets mLoaded only when every line has parsed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using UnityEngine;

namespace CS
{
    /// <summary> 近战数据管理器。</summary>
    public class MeleeDataManager
    {
        private static readonly MeleeDataManager instance = new MeleeDataManager();
        public static char[] Separators = new char[] { ' ', '\t' };

        protected bool mLoaded = false;
        protected Dictionary<uint, MeleeData> mDataList = new Dictionary<uint, MeleeData>();

        private MeleeDataManager() {}

        public static MeleeDataManager Instance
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

                    // Columns in order: kind, name text id, subtype, equip time, cooldown, start
                    // angle, end angle, speed, range, damage, default skin, then four plain
                    // strings; 15 in all, with extra columns ignored.
                    string[] vals = line.Split(Separators);
                    int index = 0;
                    MeleeData data = new MeleeData();
                    data.mKind = uint.Parse(vals[index++]);
                    uint name = uint.Parse(vals[index++]);
                    // The name is looked up at load time and only the result is stored.
                    // TextDataManager therefore needs its rows before this Load runs, otherwise
                    // the stored name is whatever it returns for an id it does not yet hold.
                    data.mName = TextDataManager.Instance.GetData(name, true);
                    data.mSubType = ushort.Parse(vals[index++]);
                    // InvariantCulture keeps '.' as the decimal mark whatever the device locale.
                    data.mEquipTime = float.Parse(vals[index++], System.Globalization.CultureInfo.InvariantCulture);
                    data.mCooldown = float.Parse(vals[index++], System.Globalization.CultureInfo.InvariantCulture);
                    data.mStartAngle = float.Parse(vals[index++], System.Globalization.CultureInfo.InvariantCulture);
                    data.mEndAngle = float.Parse(vals[index++], System.Globalization.CultureInfo.InvariantCulture);
                    data.mSpeed = float.Parse(vals[index++], System.Globalization.CultureInfo.InvariantCulture);
                    data.mRange = float.Parse(vals[index++], System.Globalization.CultureInfo.InvariantCulture);
                    data.mDamage = float.Parse(vals[index++], System.Globalization.CultureInfo.InvariantCulture);
                    data.mDefaultSkin = uint.Parse(vals[index++]);
                    data.mEquipSound = vals[index++];
                    data.mSlashSound = vals[index++];
                    data.mSkinApplicableIcon = vals[index++];
                    data.mFlatIcon = vals[index++];

                    AddData(data);
                }
            }

            mLoaded = true;

            return true;
        }

        public MeleeData GetData(uint kind)
        {
            MeleeData data = null;
            if (mDataList.TryGetValue(kind, out data))
            {
                return data;
            }

            return null;
        }

        public Dictionary<uint, MeleeData> GetDataList()
        {
            return mDataList;
        }

        protected void AddData(MeleeData data)
        {
            if (mDataList.ContainsKey(data.mKind))
            {
                UnityEngine.Debug.LogWarning("A melee data with the same kind " + data.mKind + " already exists, will overwrite it with the new value.");
            }

            // Assigning through the indexer adds a new kind or replaces an existing one; Add would
            // throw instead.
            mDataList[data.mKind] = data;
        }
    }
}
