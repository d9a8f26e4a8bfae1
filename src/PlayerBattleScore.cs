/*
 * Reads a player's per-battle score as 14 packed fields, 62 bytes in all: two 2-byte kill counts,
 * five 4-byte values, a 2-byte rank, three more 4-byte values, then three 8-byte totals.
 */
using System.IO;

namespace CS
{
    public class PlayerBattleScore
    {
        public ushort mKills;
        public ushort mAlliesKills;
        public float mDamage;
        public float mHeal;
        public float mTraveled;
        public uint mWeaponSwaps;
        public uint mRating;
        public ushort mRank;
        public float mTimeSurvived;
        public uint mCheats;
        public float mMoneyBonus;
        public long mMoney;
        public long mExperience;
        public long mLadderPoint;

        public void Read(BinaryReader br)
        {
            mKills = br.ReadUInt16();
            mAlliesKills = br.ReadUInt16();
            mDamage = br.ReadSingle();
            mHeal = br.ReadSingle();
            mTraveled = br.ReadSingle();
            mWeaponSwaps = br.ReadUInt32();
            mRating = br.ReadUInt32();
            mRank = br.ReadUInt16();
            mTimeSurvived = br.ReadSingle();
            mCheats = br.ReadUInt32();
            mMoneyBonus = br.ReadSingle();
            // Money, experience and ladder point are signed 8-byte values, so they can hold
            // negatives.
            mMoney = br.ReadInt64();
            mExperience = br.ReadInt64();
            mLadderPoint = br.ReadInt64();
        }
    }
}
