/*
 * Holds stat thresholds with their scores in insertion order and maps a stat value to the score of
 * the last threshold it reaches.
 */
using System.Collections.Generic;

namespace CS
{
    /// <summary> 分值数据列表。</summary>
    public class ScoreDataList
    {
        protected List<ScoreData> mDataList = new List<ScoreData>(); ///< 分值数据列表

        public ScoreDataList() {}

        /// <summary> 添加数据。</summary>
        public void AddData(ScoreData data)
        {
            mDataList.Add(data);
        }

        /// <summary> 获取分数。</summary>
        public long GetScore(float stats)
        {
            // Relies on ascending mStats order, because the scan stops at the first threshold
            // above stats. With (0,10), (50,20) and (100,30), stats 75 gives 20, stats 100 gives
            // 30 and stats -1 gives 0.
            long score = 0;
            foreach (ScoreData data in mDataList)
            {
                if (stats >= data.mStats)
                {
                    score = data.mScore;
                }
                else
                {
                    break;
                }
            }

            return score;
        }
    }
}
