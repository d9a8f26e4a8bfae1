/*
 * Reads a GUID, an embedded SocialStats record, then LEADERBOARD_DATA_SIZE 4-byte values; the loop
 * bound and the array size come from that same constant.
 */
using System.IO;

namespace CS
{
    public class LeaderboardItem
    {
        public uint mGUID;
        public SocialStats mSocialStats = new SocialStats();
        public uint[] mData = new uint[(int)Defines.LEADERBOARD_DATA_SIZE];

        public void Read(BinaryReader br)
        {
            mGUID = br.ReadUInt32();
            mSocialStats.Read(br);
            for (int i = 0; i < Defines.LEADERBOARD_DATA_SIZE; ++i)
                mData[i] = br.ReadUInt32();
        }
    }
}
