/*
 * Parses a space- or tab-separated text table of daily recharge bonus rows into
 * RechargeDailyBonusData objects held by a single shared instance keyed by mKind. Each line holds
 * the kind followed by a fixed number of rewards that read their own fields from the split array.
 * AddData replaces a repeated kind after logging a warning, and Load merges into rows from earlier
 * calls instead of clearing them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using UnityEngine;

namespace CS
{
    /// <summary> 每日充值奖励数据管理器。</summary>
    public class RechargeDailyBonusDataManager
    {
        private static readonly RechargeDailyBonusDataManager instance = new RechargeDailyBonusDataManager();
        public static char[] Separators = new char[] { ' ', '\t' };

        protected bool mLoaded = false;
        protected Dictionary<uint, RechargeDailyBonusData> mDataList = new Dictionary<uint, RechargeDailyBonusData>();

        private RechargeDailyBonusDataManager() {}

        public static RechargeDailyBonusDataManager Instance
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
                    RechargeDailyBonusData data = new RechargeDailyBonusData();
                    data.mKind = uint.Parse(vals[index++]);
                    // RECHARGE_DAILY_BONUS_MAX_REWARDS rewards follow the kind. Reward.Read moves
                    // index forward through the ref, so the field count per reward is set by
                    // Reward and not by this loop.
                    for (ushort i = 0; i < Defines.RECHARGE_DAILY_BONUS_MAX_REWARDS; ++i)
                    {
                        Reward reward = new Reward();
                        reward.Read(vals, ref index);
                        // mRewards must already hold at least the loop count of slots, because it
                        // is assigned by position.
                        data.mRewards[i] = reward;
                    }

                    AddData(data);
                }
            }

            // Left false if any Parse throws; rows parsed before the failing line are still
            // stored.
            mLoaded = true;

            return true;
        }

        public RechargeDailyBonusData GetData(uint kind)
        {
            RechargeDailyBonusData data = null;
            if (mDataList.TryGetValue(kind, out data))
            {
                return data;
            }

            return null;
        }

        public Dictionary<uint, RechargeDailyBonusData> GetDataList()
        {
            return mDataList;
        }

        protected void AddData(RechargeDailyBonusData data)
        {
            if (mDataList.ContainsKey(data.mKind))
            {
                UnityEngine.Debug.LogWarning("A recharge daily bonus data with the same kind " + data.mKind + " already exists, will overwrite it with the new value.");
            }

            mDataList[data.mKind] = data;
        }
    }
}
