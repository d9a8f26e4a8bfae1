/*
 * Plain data records for chests and the loot entries they hold, where each loot entry pairs a
 * guarantee flag and a chance with a reward.
 */
using UnityEngine;

namespace CS
{
    public class ChestLootData
    {
        public bool mGuarantee;
        public float mChance;
        public Reward mReward = new Reward();
    }

    public class ChestData
    {
        public uint mKind;
        public string mName;
        public string mDescription;
        public string mTip;
        public ushort mType;
        public ushort mQuality;
        public float[] mPrice = new float[(int)Defines.CHEST_PRICE_FIELDS];
        public bool mPurchasable;
        public long mRebate;
        /// <summary>
        /// Every slot starts null, unlike mReward, which each ChestLootData creates when it is
        /// constructed.
        /// </summary>
        public ChestLootData[] mLoots = new ChestLootData[(int)Defines.CHEST_LOOTS];
        public string mModel;
        public string mIcon;
    }
}
