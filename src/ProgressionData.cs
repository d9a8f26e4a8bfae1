/*
 * Plain data records for scores, levels, ladder ranks and their groups, battle ratings, abilities
 * and talents. LadderGroupData creates its ladder list on construction, so entries can be added to
 * it straight away.
 */
using UnityEngine;
using System.Collections.Generic;

namespace CS {
    public class ScoreData {
        public float mStats;
        public long mScore;
    }

    public class LevelData {
        public ushort mLevel;
        public long mExperience;
    }

    public class LadderData {
        public ushort mRank;
        public string mName;
        public ushort mRankGroup;
        public long mPoint;
    }

    public class LadderGroupData {
        public ushort mGroup;
        public string mName;
        public string mIcon;
        public List<LadderData> mLadders=new List<LadderData>();
    }

    public class BattleRatingData {
        public ushort mRank;
        public uint mPoint;
        public string mIcon;
    }

    public class AbilityData {
        public uint mKind;
        public string mDescription;
        public float[] mData=new float[5];
    }

    public class TalentData {
        public uint mKind;
        public string mName;
        public string mDescription;
        public ushort mLevelRequired;
        /// <summary>
        /// Five values; TalentDataManager.Load reads exactly as many numbers as this array holds.
        /// </summary>
        public float[] mData=new float[5];
        public string mIcon;
    }
}
