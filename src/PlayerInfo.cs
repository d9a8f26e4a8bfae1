/*
 * Decodes a player's full profile from a binary stream in one pass. Read takes every field in a
 * fixed sequence: name, creation time and 14 money values; level and experience; ladder data;
 * character and talents; the per-mode battle statistics; chest purchase counters; three nested
 * reward info objects; wealth and leaderboard info; then sign-in, tutorial, login, online,
 * recharge and raffle state. No length or version marker is read, so the sequence must match the
 * sender byte for byte.
 */
using System.IO;
using System.Text;

namespace CS
{
    public class PlayerInfo
    {
        public string mName;
        public long mCreateTime;
        /// <summary>
        /// Fourteen 8-byte values, read as one 112-byte run right after the creation time.
        /// </summary>
        public long[] mMoney = new long[14];
        public ushort mLevel;
        public long mExperience;
        public long mExperienceReceiveDaily;
        public long mExperienceReceiveTime;
        public ushort mLadderRankSolo;
        public long mLadderPointSolo;
        public ushort mLadderRankTopSolo;
        public ushort mLadderRankSquad;
        public long mLadderPointSquad;
        public ushort mLadderRankTopSquad;
        public uint mCharacter; // current selected character
        public uint[] mTalents = new uint[(ushort)Defines.NUM_TALENTS]; // talents on current selected character
        public uint mBattlesSolo;
        public uint mWinsSolo;
        public uint mTopsSolo;
        public uint mRatingSolo;
        public uint mKillsSolo;
        public uint mMaxKillsSingleBattleSolo;
        public float mDamageSolo;
        public float mMaxDamageSingleBattleSolo;
        public float mTimeSurvivedSolo;
        public float mMaxTimeSurvivedSingleBattleSolo;
        public float mTraveledSolo;
        public float mMaxTraveledSingleBattleSolo;
        public float mHealSolo;
        public uint mBattlesDuo;
        public uint mWinsDuo;
        public uint mKillsDuo;
        public uint mBattlesSquad;
        public uint mWinsSquad;
        public uint mTopsSquad;
        public uint mRatingSquad;
        public uint mKillsSquad;
        public uint mMaxKillsSingleBattleSquad;
        public float mDamageSquad;
        public float mMaxDamageSingleBattleSquad;
        public float mTimeSurvivedSquad;
        public float mMaxTimeSurvivedSingleBattleSquad;
        public float mTraveledSquad;
        public float mMaxTraveledSingleBattleSquad;
        public float mHealSquad;
        public uint mBattlesDeathmatch;
        public uint mWinsDeathmatch;
        public uint mKillsDeathmatch;
        public long mBattleZombieTime;
        public uint mBattleZombieTimesDaily;
        public uint mBattlesZombie;
        public uint mWinsZombie;
        public uint mKillsZombie;
        public long mChestPurchaseTime0;
        public ushort mChestPurchaseTimesDaily0;
        public long mChestPurchaseTime1;
        public ushort mChestPurchaseTimesDaily1;
        public uint[] mChestPremiumPurchaseTimes = new uint[(ushort)Defines.CHEST_PREMIUM_PURCHASE_COUNT];
        public uint[] mChestPremiumOpenTimes = new uint[(ushort)Defines.CHEST_PREMIUM_OPEN_COUNT];
        public QQBlueVipRewardInfo mQQBlueVipRewardInfo = new QQBlueVipRewardInfo();
        public QQYellowVipRewardInfo mQQYellowVipRewardInfo = new QQYellowVipRewardInfo();
        public QQGameRewardInfo mQQGameRewardInfo = new QQGameRewardInfo();
        public uint mWealth;
        public LeaderboardInfo mLeaderboardInfo = new LeaderboardInfo();
        public ushort mNameplate;
        public long mSignTime;
        public ushort mSignTimes;
        public bool mTutored;
        public uint mBattlesTutorial;
        public bool mGiftPackPurchased;
        public ushort mLoginDays; // successive login days
        public uint mLoginBonusReceived;
        public long mOnlineTimeDaily;
        public long mOnlineBonusReceiveTime;
        public long mRechargeDailyBonusReceiveTime;
        public uint mRechargeAccumulateBonusReceived;
        public uint mRafflePoint;
        public uint mRaffleTimes; // total times
        public uint mRaffleFreeTimes;
        public long mRaffleLastFreeTime;

        public void Read(BinaryReader br)
        {
            // The name spans MAX_PLAYER_NAME_WSTR + 1 UTF-16 units of two bytes each, regardless
            // of its actual length.
            mName = Encoding.Unicode.GetString(br.ReadBytes((Defines.MAX_PLAYER_NAME_WSTR + 1) * sizeof(char)));
            mName = Utility.TrimString(mName);
            mCreateTime = br.ReadInt64();
            // The loop bound is the array length, 14, not a Defines constant.
            for (ushort i = 0; i < mMoney.Length; ++i)
                mMoney[i] = br.ReadInt64();
            mLevel = br.ReadUInt16();
            // Experience and the daily received amount and time are each signed 8-byte values.
            mExperience = br.ReadInt64();
            mExperienceReceiveDaily = br.ReadInt64();
            mExperienceReceiveTime = br.ReadInt64();
            // Ranks are 2 bytes and points are signed 8 bytes; solo and squad each read rank, then
            // points, then top rank.
            mLadderRankSolo = br.ReadUInt16();
            mLadderPointSolo = br.ReadInt64();
            mLadderRankTopSolo = br.ReadUInt16();
            mLadderRankSquad = br.ReadUInt16();
            mLadderPointSquad = br.ReadInt64();
            mLadderRankTopSquad = br.ReadUInt16();
            mCharacter = br.ReadUInt32();
            // The talent count is NUM_TALENTS, fixed when the array is created.
            for (ushort i = 0; i < mTalents.Length; ++i)
                mTalents[i] = br.ReadUInt32();
            // Solo block: six 4-byte counts followed by seven floats, 52 bytes.
            mBattlesSolo = br.ReadUInt32();
            mWinsSolo = br.ReadUInt32();
            mTopsSolo = br.ReadUInt32();
            mRatingSolo = br.ReadUInt32();
            mKillsSolo = br.ReadUInt32();
            mMaxKillsSingleBattleSolo = br.ReadUInt32();
            mDamageSolo = br.ReadSingle();
            mMaxDamageSingleBattleSolo = br.ReadSingle();
            mTimeSurvivedSolo = br.ReadSingle();
            mMaxTimeSurvivedSingleBattleSolo = br.ReadSingle();
            mTraveledSolo = br.ReadSingle();
            mMaxTraveledSingleBattleSolo = br.ReadSingle();
            mHealSolo = br.ReadSingle();
            // The duo block holds only battles, wins and kills, with no tops, rating or float
            // stats.
            mBattlesDuo = br.ReadUInt32();
            mWinsDuo = br.ReadUInt32();
            mKillsDuo = br.ReadUInt32();
            // The squad block has the same 52-byte shape as the solo block.
            mBattlesSquad = br.ReadUInt32();
            mWinsSquad = br.ReadUInt32();
            mTopsSquad = br.ReadUInt32();
            mRatingSquad = br.ReadUInt32();
            mKillsSquad = br.ReadUInt32();
            mMaxKillsSingleBattleSquad = br.ReadUInt32();
            mDamageSquad = br.ReadSingle();
            mMaxDamageSingleBattleSquad = br.ReadSingle();
            mTimeSurvivedSquad = br.ReadSingle();
            mMaxTimeSurvivedSingleBattleSquad = br.ReadSingle();
            mTraveledSquad = br.ReadSingle();
            mMaxTraveledSingleBattleSquad = br.ReadSingle();
            mHealSquad = br.ReadSingle();
            // Deathmatch has the same three counts as duo.
            mBattlesDeathmatch = br.ReadUInt32();
            mWinsDeathmatch = br.ReadUInt32();
            mKillsDeathmatch = br.ReadUInt32();
            // The zombie data starts with an 8-byte time and a 4-byte daily count before its three
            // counts.
            mBattleZombieTime = br.ReadInt64();
            mBattleZombieTimesDaily = br.ReadUInt32();
            mBattlesZombie = br.ReadUInt32();
            mWinsZombie = br.ReadUInt32();
            mKillsZombie = br.ReadUInt32();
            // Two chest purchase pairs, each an 8-byte time followed by a 2-byte daily count, ten
            // bytes per pair.
            mChestPurchaseTime0 = br.ReadInt64();
            mChestPurchaseTimesDaily0 = br.ReadUInt16();
            mChestPurchaseTime1 = br.ReadInt64();
            mChestPurchaseTimesDaily1 = br.ReadUInt16();
            // Both premium arrays are read at their fixed Defines sizes, the purchase counts
            // before the open counts.
            for (ushort i = 0; i < mChestPremiumPurchaseTimes.Length; ++i)
                mChestPremiumPurchaseTimes[i] = br.ReadUInt32();
            for (ushort i = 0; i < mChestPremiumOpenTimes.Length; ++i)
                mChestPremiumOpenTimes[i] = br.ReadUInt32();
            // The three reward info objects and the leaderboard info are created once and read in
            // place, each taking its own share of the stream.
            mQQBlueVipRewardInfo.Read(br);
            mQQYellowVipRewardInfo.Read(br);
            mQQGameRewardInfo.Read(br);
            // Wealth sits between the reward infos and the leaderboard info.
            mWealth = br.ReadUInt32();
            mLeaderboardInfo.Read(br);
            mNameplate = br.ReadUInt16();
            mSignTime = br.ReadInt64();
            mSignTimes = br.ReadUInt16();
            // A boolean takes one byte, and any nonzero byte reads as true.
            mTutored = br.ReadBoolean();
            mBattlesTutorial = br.ReadUInt32();
            mGiftPackPurchased = br.ReadBoolean();
            // From here on, each field is read in declaration order down to the last raffle time.
            mLoginDays = br.ReadUInt16();
            mLoginBonusReceived = br.ReadUInt32();
            mOnlineTimeDaily = br.ReadInt64();
            mOnlineBonusReceiveTime = br.ReadInt64();
            mRechargeDailyBonusReceiveTime = br.ReadInt64();
            mRechargeAccumulateBonusReceived = br.ReadUInt32();
            mRafflePoint = br.ReadUInt32();
            mRaffleTimes = br.ReadUInt32();
            mRaffleFreeTimes = br.ReadUInt32();
            // This is the last read; the reader is left just past it for whatever the caller reads
            // next.
            mRaffleLastFreeTime = br.ReadInt64();
        }
    }
}
