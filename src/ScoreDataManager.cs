/*
 * Reads a text file of score tables into ScoreDataList objects, numbered by the order in which
 * their blocks appear. A block is a run of "stats score" lines ended by a blank line, a "//"
 * comment line or the end of the text. GetScore finds the numbered table and returns its score for
 * a stat value, or 0 when no table has that number. Unlike the other managers, it is created with
 * new and is not a shared instance.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace CS
{
    /// <summary> 分值数据管理器。</summary>
    public class ScoreDataManager
    {
        public static string Comment = "//";
        public static char[] Separators = new char[] { ' ', '\t' };

        protected Dictionary<uint, ScoreDataList> mDataListMap = new Dictionary<uint, ScoreDataList>(); ///< 分值数据列表表

        public ScoreDataManager() {}

        /// <summary> 加载。</summary>
        public bool Load(string stream)
        {
            using (StringReader sr = new StringReader(stream))
            {
                // Block numbers start at 1, because kind is incremented when the first line of a
                // block is seen; key 0 is unused.
                uint kind = 0;
                ScoreDataList dList = null;
                for (string line = sr.ReadLine(); line != null; line = sr.ReadLine())
                {
                    // A blank or comment line closes the open block. For the lines "0 1", "10 2",
                    // "", "// x", "0 5", table 1 gets two entries and table 2 gets one; the
                    // comment line closes nothing, because no block is open by then.
                    if (string.IsNullOrEmpty(line) || line.IndexOf(Comment) == 0)
                    {
                        if (dList != null)
                        {
                            mDataListMap[kind] = dList;
                            dList = null;
                        }
                        continue;
                    }

                    if (dList == null)
                    {
                        dList = new ScoreDataList();
                        ++kind;
                    }

                    // Rows must be in ascending stats order for ScoreDataList.GetScore to pick the
                    // right entry; Load does not sort them.
                    string[] vals = line.Split(Separators);
                    int index = 0;
                    ScoreData data = new ScoreData();
                    data.mStats = float.Parse(vals[index++], System.Globalization.CultureInfo.InvariantCulture);
                    data.mScore = long.Parse(vals[index++]);
                    dList.AddData(data);
                }

                // Stores the last block when the text ends without a trailing blank line.
                if (dList != null)
                {
                    mDataListMap[kind] = dList;
                    dList = null;
                }
            }

            return true;
        }

        /// <summary> 获取分值数据列表。</summary>
        public ScoreDataList GetScoreDataList(uint idx)
        {
            ScoreDataList data = null;
            if (mDataListMap.TryGetValue(idx, out data))
            {
                return data;
            }

            return null;
        }

        /// <summary> 获取分数。</summary>
        public long GetScore(uint idx, float stats)
        {
            // A missing table gives 0, the same as a stat below every threshold.
            long score = 0;
            ScoreDataList data = GetScoreDataList(idx);
            if (data != null)
            {
                score = data.GetScore(stats);
            }

            return score;
        }
    }
}
