/*
 * Plain data records for badges: rank upgrade costs, level experience thresholds, badge
 * definitions, stat factors, abilities and sets. Fields carry no behavior of their own.
 */
using UnityEngine;

namespace CS
{
    public class BadgeRankUpgradeData
    {
        public ushort mQuality;
        public ushort mSlot;
        public ushort mRank;
        /// <summary>
        /// mCostType and mCost are sized by the same constant, so the two arrays always have equal
        /// length.
        /// </summary>
        public ushort[] mCostType = new ushort[(int)Defines.BADGE_RANK_UPGRADE_COSTS];
        public long[] mCost = new long[(int)Defines.BADGE_RANK_UPGRADE_COSTS];
    }

    public class BadgeLevelUpgradeData
    {
        public ushort mLevel;
        public long mExperience;
    }

    public class BadgeData
    {
        public uint mKind;
        public string mName;
        public string mDescription;
        public ushort mQuality;
        public ushort mSlot;
        public ushort mMaxRank;
        public uint mSet;
        public string mIcon;
    }

    public class BadgeStatData
    {
        public ushort mStat;
        public string mName;
        public string mDisplayFormat;
        /// <summary>
        /// One factor per stat level segment; the length is fixed by the constant when the object
        /// is created.
        /// </summary>
        public float[] mFactor = new float[(int)Defines.BADGE_STAT_LEVEL_NUM_SEGMENT];
    }

    public class BadgeAbilityData
    {
        public uint mKind;
        public string mName;
        public string mDescription;
        /// <summary>
        /// Exactly ten values; any slot that is not assigned stays 0.
        /// </summary>
        public float[] mData = new float[10];
    }

    public class BadgeSetData
    {
        public uint mKind;
        public string mName;
        public string mDescription;
        public float[] mData = new float[5];
    }
}
