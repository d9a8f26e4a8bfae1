/*
 * Parses a space- or tab-separated text table of raffle rows into RaffleData objects held by a
 * single shared instance keyed by mKind. Each row carries a fixed number of reward slots, each
 * made of a chance followed by the reward's own fields. After all lines are stored, SelfTest
 * checks that every raffle's chances add up to one and logs a warning for each raffle whose
 * chances do not.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace CS
{
    /// <summary> 抽奖数据管理器。</summary>
    public class RaffleDataManager
    {
        private static readonly RaffleDataManager instance = new RaffleDataManager();
        public static char[] Separators = new char[] { ' ', '\t' };

        protected bool mLoaded = false;
        protected Dictionary<uint, RaffleData> mDataList = new Dictionary<uint, RaffleData>();

        private RaffleDataManager() {}

        public static RaffleDataManager Instance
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
                    RaffleData data = new RaffleData();
                    data.mKind = uint.Parse(vals[index++]);
                    for (ushort i = 0; i < Defines.RAFFLE_MAX_REWARDS; ++i)
                    {
                        RaffleRewardData reward = new RaffleRewardData();
                        // A slot's chance comes first; mReward.Read then consumes its own fields
                        // and moves index past them through the ref.
                        reward.mChance = float.Parse(vals[index++], CultureInfo.InvariantCulture);
                        reward.mReward.Read(vals, ref index);
                        data.mRewards[i] = reward;
                    }

                    AddData(data);
                }
            }

            // Runs over the whole dictionary, so rows kept from earlier Loads are checked again.
            // It only warns, and Load still returns true.
            SelfTest();

            mLoaded = true;

            return true;
        }

        public RaffleData GetData(uint kind)
        {
            RaffleData data = null;
            if (mDataList.TryGetValue(kind, out data))
            {
                return data;
            }

            return null;
        }

        public Dictionary<uint, RaffleData> GetDataList()
        {
            return mDataList;
        }

        protected void AddData(RaffleData data)
        {
            if (mDataList.ContainsKey(data.mKind))
            {
                UnityEngine.Debug.LogWarning("A raffle data with the same kind " + data.mKind + " already exists, will overwrite it with the new value.");
            }

            mDataList[data.mKind] = data;
        }

        protected void SelfTest()
        {
            // Sums every slot in mRewards, not just the RAFFLE_MAX_REWARDS filled by Load. Chances
            // 0.5, 0.3 and 0.2 total 1.0 and pass; 0.5 and 0.3 total 0.8 and log a warning.
            // Mathf.Approximately allows a tiny float rounding difference.
            foreach (var kvp in mDataList)
            {
                float total = 0.0f;
                for (ushort i = 0; i < kvp.Value.mRewards.Length; ++i)
                {
                    total += kvp.Value.mRewards[i].mChance;
                }
                if (!Mathf.Approximately(total, 1.0f))
                {
                    UnityEngine.Debug.LogWarning("Raffle data rewards total chance is not equal to one: " + kvp.Value.mKind + ", " + total + ".");
                }
            }
        }
    }
}
