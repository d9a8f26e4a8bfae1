/*
 * Parses a space- or tab-separated text table of accumulated-recharge bonus rows into
 * RechargeAccumulateBonusData objects held by a single shared instance keyed by mKind. Each line
 * holds the kind, the recharge amount and a fixed number of rewards that read themselves from the
 * split array. A repeated kind replaces the earlier row after a warning. mLoaded turns true only
 * when every line has parsed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using UnityEngine;

namespace CS
{
    /// <summary> 累计充值奖励数据管理器。</summary>
    public class RechargeAccumulateBonusDataManager
    {
        private static readonly RechargeAccumulateBonusDataManager instance = new RechargeAccumulateBonusDataManager();
        public static char[] Separators = new char[] { ' ', '\t' };

        protected bool mLoaded = false;
        protected Dictionary<uint, RechargeAccumulateBonusData> mDataList = new Dictionary<uint, RechargeAccumulateBonusData>();

        private RechargeAccumulateBonusDataManager() {}

        public static RechargeAccumulateBonusDataManager Instance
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
                    RechargeAccumulateBonusData data = new RechargeAccumulateBonusData();
                    data.mKind = uint.Parse(vals[index++]);
                    // Parsed as long, so amounts beyond the uint range fit; a negative value
                    // parses without complaint.
                    data.mRecharge = long.Parse(vals[index++]);
                    // RECHARGE_ACCUMULATE_BONUS_MAX_REWARDS rewards follow the amount. Each
                    // Reward.Read advances index through the ref, so the next reward starts where
                    // the previous one stopped.
                    for (ushort i = 0; i < Defines.RECHARGE_ACCUMULATE_BONUS_MAX_REWARDS; ++i)
                    {
                        Reward reward = new Reward();
                        reward.Read(vals, ref index);
                        // Written by index, so mRewards must already be sized to the loop count.
                        data.mRewards[i] = reward;
                    }

                    AddData(data);
                }
            }

            mLoaded = true;

            return true;
        }

        public RechargeAccumulateBonusData GetData(uint kind)
        {
            RechargeAccumulateBonusData data = null;
            if (mDataList.TryGetValue(kind, out data))
            {
                return data;
            }

            return null;
        }

        public Dictionary<uint, RechargeAccumulateBonusData> GetDataList()
        {
            return mDataList;
        }

        protected void AddData(RechargeAccumulateBonusData data)
        {
            if (mDataList.ContainsKey(data.mKind))
            {
                UnityEngine.Debug.LogWarning("A recharge accumulate bonus data with the same kind " + data.mKind + " already exists, will overwrite it with the new value.");
            }

            mDataList[data.mKind] = data;
        }
    }
}
