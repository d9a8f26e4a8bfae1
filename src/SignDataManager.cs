/*
 * Parses a space- or tab-separated text table of daily sign-in rows into SignData objects held by
 * a single shared instance keyed by day. Unlike the fixed-size reward tables, each line states how
 * many rewards it carries, and each reward takes exactly three columns. A repeated day replaces
 * the earlier row after a warning is logged.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using UnityEngine;

namespace CS
{
    /// <summary> 每日签到数据管理器。</summary>
    public class SignDataManager
    {
        private static readonly SignDataManager instance = new SignDataManager();
        public static char[] Separators = new char[] { ' ', '\t' };

        protected bool mLoaded = false;
        protected Dictionary<ushort, SignData> mDataList = new Dictionary<ushort, SignData>();

        private SignDataManager() {}

        public static SignDataManager Instance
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
                    SignData data = new SignData();
                    data.mDay = ushort.Parse(vals[index++]);
                    // The count decides how many triples follow. For "1 2 3 100 0 4 5 6", day 1
                    // gets two rewards, (3,100,0) and (4,5,6). A count of 0 leaves the list empty,
                    // and a negative count reads no rewards.
                    int count = int.Parse(vals[index++]);
                    for (int i = 0; i < count; ++i)
                    {
                        Reward reward = new Reward();
                        // The reward's fields are parsed here directly rather than through
                        // Reward.Read, so the layout is fixed at type, data 0, data 1.
                        reward.mType = ushort.Parse(vals[index++]);
                        reward.mData[0] = uint.Parse(vals[index++]);
                        reward.mData[1] = uint.Parse(vals[index++]);
                        // Appended to a list, so the number of rewards per day is not capped by
                        // any constant.
                        data.mRewards.Add(reward);
                    }

                    AddData(data);
                }
            }

            mLoaded = true;

            return true;
        }

        public SignData GetData(ushort day)
        {
            SignData data = null;
            if (mDataList.TryGetValue(day, out data))
            {
                return data;
            }

            return null;
        }

        public Dictionary<ushort, SignData> GetDataList()
        {
            return mDataList;
        }

        protected void AddData(SignData data)
        {
            if (mDataList.ContainsKey(data.mDay))
            {
                // Days are keyed by their number as written, so gaps between days are allowed and
                // produce no entry.
                UnityEngine.Debug.LogWarning("A sign data with the same day " + data.mDay + " already exists, will overwrite it with the new value.");
            }

            mDataList[data.mDay] = data;
        }
    }
}
