/*
 * Parses a space- or tab-separated text table of online bonus rows into OnlineBonusData objects
 * held by a single shared instance keyed by mKind. Each line holds the kind followed by a fixed
 * number of rewards, and each reward reads its own fields from the same split array. A repeated
 * kind replaces the earlier row after a warning.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using UnityEngine;

namespace CS
{
    /// <summary> 在线奖励数据管理器。</summary>
    public class OnlineBonusDataManager
    {
        private static readonly OnlineBonusDataManager instance = new OnlineBonusDataManager();
        public static char[] Separators = new char[] { ' ', '\t' };

        protected bool mLoaded = false;
        protected Dictionary<uint, OnlineBonusData> mDataList = new Dictionary<uint, OnlineBonusData>();

        private OnlineBonusDataManager() {}

        public static OnlineBonusDataManager Instance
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
                    OnlineBonusData data = new OnlineBonusData();
                    data.mKind = uint.Parse(vals[index++]);
                    // Exactly ONLINE_BONUS_MAX_REWARDS rewards follow the kind. Reward.Read
                    // consumes its own fields and advances index through the ref, so each reward
                    // starts where the previous one ended.
                    for (ushort i = 0; i < Defines.ONLINE_BONUS_MAX_REWARDS; ++i)
                    {
                        Reward reward = new Reward();
                        reward.Read(vals, ref index);
                        // Writes by position, so mRewards must already have at least
                        // ONLINE_BONUS_MAX_REWARDS slots when OnlineBonusData is created.
                        data.mRewards[i] = reward;
                    }

                    AddData(data);
                }
            }

            // Reached only when no Parse threw; earlier Loads' rows are kept and merged with
            // these.
            mLoaded = true;

            return true;
        }

        public OnlineBonusData GetData(uint kind)
        {
            OnlineBonusData data = null;
            if (mDataList.TryGetValue(kind, out data))
            {
                return data;
            }

            return null;
        }

        public Dictionary<uint, OnlineBonusData> GetDataList()
        {
            return mDataList;
        }

        protected void AddData(OnlineBonusData data)
        {
            if (mDataList.ContainsKey(data.mKind))
            {
                UnityEngine.Debug.LogWarning("An online bonus data with the same kind " + data.mKind + " already exists, will overwrite it with the new value.");
            }

            mDataList[data.mKind] = data;
        }
    }
}
