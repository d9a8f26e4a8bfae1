/*
 * Decodes social data from a binary stream. SocialStats reads a fixed-width UTF-16 name, passes it
 * through Utility.TrimString, and then lets its two nested info objects read whatever follows.
 * FriendInfo, PlayerStats and LeaderboardItem all embed SocialStats, so any change to its layout
 * shifts all three. FriendInfo reads a GUID, then SocialStats, then a 2-byte SocialStatus;
 * FriendApply reads only a GUID and a name. PlayerStats reads its embedded SocialStats first, then
 * level, ladder data and two solo and squad stat blocks of the same shape.
 */
using System.Text;
using System.IO;

namespace CS
{
    public class SocialStatus
    {
        public ushort mStatus;

        public void Read(BinaryReader br)
        {
            mStatus = br.ReadUInt16();
        }
    }

    public class SocialStats
    {
        public string mName;
        /// <summary>
        /// Both info objects are created once, and each Read fills them again in place.
        /// </summary>
        public QQBlueVipInfo mQQBlueVipInfo = new QQBlueVipInfo();
        public QQYellowVipInfo mQQYellowVipInfo = new QQYellowVipInfo();

        public void Read(BinaryReader br)
        {
            // The name always takes MAX_PLAYER_NAME_WSTR + 1 UTF-16 units of two bytes each; with
            // a limit of 15 that is 32 bytes whatever the name's real length, so the next read
            // starts at a fixed offset.
            mName = Encoding.Unicode.GetString(br.ReadBytes((Defines.MAX_PLAYER_NAME_WSTR + 1) * sizeof(char)));
            mName = Utility.TrimString(mName);
            mQQBlueVipInfo.Read(br);
            mQQYellowVipInfo.Read(br);
        }
    }

    public class FriendInfo
    {
        public uint mGUID;
        public SocialStats mStats = new SocialStats();
        public SocialStatus mStatus = new SocialStatus();

        public void Read(BinaryReader br)
        {
            mGUID = br.ReadUInt32();
            mStats.Read(br);
            mStatus.Read(br);
        }
    }

    public class FriendApply
    {
        public uint mGUID;
        public string mName;

        public void Read(BinaryReader br)
        {
            mGUID = br.ReadUInt32();
            // This is the same fixed-width name field as in SocialStats, but the two info objects
            // do not follow it.
            mName = Encoding.Unicode.GetString(br.ReadBytes((Defines.MAX_PLAYER_NAME_WSTR + 1) * sizeof(char)));
            mName = Utility.TrimString(mName);
        }
    }

    public class PlayerStats
    {
        public ushort mLevel;
        public long mExperience;
        public ushort mLadderRankSolo;
        public long mLadderPointSolo;
        public ushort mLadderRankTopSolo;
        public ushort mLadderRankSquad;
        public long mLadderPointSquad;
        public ushort mLadderRankTopSquad;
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
        public SocialStats mSocialStats = new SocialStats();
        public ushort mNameplate;
        public uint mCharacter;
        public uint mCharacterBattles;
        public uint mCharacterWins;

        public void Read(BinaryReader br)
        {
            // The embedded SocialStats comes first on the wire even though it is declared near the
            // end; declaration order does not set the read order.
            mSocialStats.Read(br);
            mLevel = br.ReadUInt16();
            mExperience = br.ReadInt64();
            // Ladder points are signed 8-byte values, and ranks are 2 bytes.
            mLadderRankSolo = br.ReadUInt16();
            mLadderPointSolo = br.ReadInt64();
            mLadderRankTopSolo = br.ReadUInt16();
            mLadderRankSquad = br.ReadUInt16();
            mLadderPointSquad = br.ReadInt64();
            mLadderRankTopSquad = br.ReadUInt16();
            // The solo block is six 4-byte counts followed by seven floats; the squad block below
            // has the same shape.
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
            // The nameplate and the character fields come after both stat blocks.
            mNameplate = br.ReadUInt16();
            mCharacter = br.ReadUInt32();
            mCharacterBattles = br.ReadUInt32();
            mCharacterWins = br.ReadUInt32();
        }
    }
}
