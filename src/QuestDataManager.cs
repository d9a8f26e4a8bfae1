/*
 * Parses a space- or tab-separated text table of quest rows into QuestData objects held by a
 * single shared instance keyed by mKind. Each non-empty line supplies the quest's name text id,
 * type, one objective and one reward. The name is resolved through TextDataManager during parsing.
 * A repeated kind replaces the earlier row after a warning is logged.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using UnityEngine;

namespace CS
{
    /// <summary> 任务数据管理器。</summary>
    public class QuestDataManager
    {
        private static readonly QuestDataManager instance = new QuestDataManager();
        public static char[] Separators = new char[] { ' ', '\t' };

        protected bool mLoaded = false;
        protected Dictionary<uint, QuestData> mDataList = new Dictionary<uint, QuestData>();

        private QuestDataManager() {}

        public static QuestDataManager Instance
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

                    // Nine columns in order: kind, name text id, quest type, objective type,
                    // objective data, objective goal, reward type, then two reward data values;
                    // extras are ignored.
                    string[] vals = line.Split(Separators);
                    int index = 0;
                    QuestData data = new QuestData();
                    data.mKind = uint.Parse(vals[index++]);
                    uint name = uint.Parse(vals[index++]);
                    // Only the looked-up result is stored, so TextDataManager's content at this
                    // moment decides the name.
                    data.mName = TextDataManager.Instance.GetData(name, true);
                    data.mType = ushort.Parse(vals[index++]);
                    // The objective and reward fields are filled in place on the objects the new
                    // QuestData already holds.
                    data.mObjective.mType = ushort.Parse(vals[index++]);
                    data.mObjective.mData = uint.Parse(vals[index++]);
                    data.mObjective.mGoal = uint.Parse(vals[index++]);
                    data.mReward.mType = ushort.Parse(vals[index++]);
                    // mReward.mData is written by index, so it needs at least two slots.
                    data.mReward.mData[0] = uint.Parse(vals[index++]);
                    data.mReward.mData[1] = uint.Parse(vals[index++]);

                    AddData(data);
                }
            }

            mLoaded = true;

            return true;
        }

        public QuestData GetData(uint kind)
        {
            QuestData data = null;
            if (mDataList.TryGetValue(kind, out data))
            {
                return data;
            }

            return null;
        }

        public Dictionary<uint, QuestData> GetDataList()
        {
            return mDataList;
        }

        protected void AddData(QuestData data)
        {
            if (mDataList.ContainsKey(data.mKind))
            {
                UnityEngine.Debug.LogWarning("A quest data with the same kind " + data.mKind + " already exists, will overwrite it with the new value.");
            }

            mDataList[data.mKind] = data;
        }
    }
}
