/*
 * Decodes a badge record from a binary stream. BadgeInstance reads a 4-byte ID, then BadgeStats
 * reads kind, rank, level, experience, BADGE_MAX_STATS 2-byte entries and an ability value, all
 * back to back, so the order of the calls is the byte layout.
 */
using System.IO;

namespace CS
{
    public class BadgeStatEntry
    {
        public ushort mType;

        public void Read(BinaryReader br)
        {
            mType = br.ReadUInt16();
        }
    }
    public class BadgeStats
    {
        public uint mKind;
        public ushort mRank;
        public ushort mLevel;
        public long mExperience;
        public BadgeStatEntry[] mStat = new BadgeStatEntry[(ushort)Defines.BADGE_MAX_STATS];
        public uint mAbility;

        public void Read(BinaryReader br)
        {
            mKind = br.ReadUInt32();
            mRank = br.ReadUInt16();
            mLevel = br.ReadUInt16();
            mExperience = br.ReadInt64();
            // Each call builds new entry objects, so reading again replaces the earlier entries
            // instead of updating them.
            for(ushort i=0; i < mStat.Length; ++i)
            {
                mStat[i] = new BadgeStatEntry();
                mStat[i].Read(br);
            }
            mAbility = br.ReadUInt32();
        }
    }
    public class BadgeInstance
    {
        public uint mID;
        public BadgeStats mStats = new BadgeStats();

        public void Read(BinaryReader br)
        {
            mID = br.ReadUInt32();
            mStats.Read(br);
        }
    }
}
