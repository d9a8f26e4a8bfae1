/*
 * Parses a space- or tab-separated text table of recharge leaderboard bonus rows into
 * RechargeLeaderboardBonusData objects held by a single shared instance keyed by mKind. Each line
 * holds the kind followed by a fixed number of rewards, each read by Reward from the same split
 * array. A repeated kind replaces the earlier row after a warning, and GetData returns null when a
 * kind is missing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using UnityEngine;

namespace CS
{
    /// <summary> 充值排行奖励数据管理器。</summary>
    public class RechargeLeaderboardBonusDataManager
    {
        private static readonly RechargeLeaderboardBonusDataManager instance = new RechargeLeaderboardBonusDataManager();
        public static char[] Separators = new char[] { ' ', '\t' };

        protected bool mLoaded = false;
        protected Dictionary<uint, RechargeLeaderboardBonusData> mDataList = new Dictionary<uint, RechargeLeaderboardBonusData>();

        private RechargeLeaderboardBonusDataManager() {}

        public static RechargeLeaderboardBonusDataManager Instance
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
                    RechargeLeaderboardBonusData data = new RechargeLeaderboardBonusData();
                    data.mKind = uint.Parse(vals[index++]);
                    // The number of rewards read per row comes from
                    // Defines.RECHARGE_DAILY_BONUS_MAX_REWARDS. Each Reward.Read advances index
                    // through the ref.
                    for (ushort i = 0; i < Defines.RECHARGE_DAILY_BONUS_MAX_REWARDS; ++i)
                    {
                        Reward reward = new Reward();
                        reward.Read(vals, ref index);
                        // Assigned by position, so mRewards must have at least that many slots.
                        data.mRewards[i] = reward;
                    }

                    AddData(data);
                }
            }

            // Set only once every line has parsed; the dictionary keeps earlier Loads' rows
            // alongside these.
            mLoaded = true;

            return true;
        }

        public RechargeLeaderboardBonusData GetData(uint kind)
        {
            RechargeLeaderboardBonusData data = null;
            if (mDataList.TryGetValue(kind, out data))
            {
                return data;
            }

            return null;
        }

        public Dictionary<uint, RechargeLeaderboardBonusData> GetDataList()
        {
            return mDataList;
        }

        protected void AddData(RechargeLeaderboardBonusData data)
        {
            if (mDataList.ContainsKey(data.mKind))
            {
                UnityEngine.Debug.LogWarning("A recharge leaderboard bonus data with the same kind " + data.mKind + " already exists, will overwrite it with the new value.");
            }

            mDataList[data.mKind] = data;
        }
    }
}
