/*
 * Reads a player's battle profile in this order: fixed-width name, level, two ladder ranks,
 * character and skin, NUM_TALENTS 4-byte talents, three full BadgeStats records, wealth and
 * nameplate.
 */
using System.IO;
using System.Text;

namespace CS
{
    public class PlayerBattleInfo
    {
        public string mName;
        public ushort mLevel;
        public ushort mLadderRankSolo;
        public ushort mLadderRankSquad;
        public uint mCharacter;
        public uint mCharacterSkin;
        public uint[] mTalents = new uint[(ushort)Defines.NUM_TALENTS];
        public BadgeStats[] mBadges = new BadgeStats[3];
        public uint mWealth;
        public ushort mNameplate;

        public void Read(BinaryReader br)
        {
            // The name is MAX_PLAYER_NAME_WSTR + 1 UTF-16 units wide, two bytes each, whatever the
            // name's length.
            mName = Encoding.Unicode.GetString(br.ReadBytes((Defines.MAX_PLAYER_NAME_WSTR + 1) * sizeof(char)));
            mName = Utility.TrimString(mName);
            mLevel = br.ReadUInt16();
            mLadderRankSolo = br.ReadUInt16();
            mLadderRankSquad = br.ReadUInt16();
            mCharacter = br.ReadUInt32();
            mCharacterSkin = br.ReadUInt32();
            for (ushort i = 0; i < mTalents.Length; ++i)
                mTalents[i] = br.ReadUInt32();
            // These are bare BadgeStats without the 4-byte ID that BadgeInstance adds, and each
            // read creates new objects.
            for(ushort i=0; i<mBadges.Length; ++i)
            {
                mBadges[i] = new BadgeStats();
                mBadges[i].Read(br);
            }
            mWealth = br.ReadUInt32();
            mNameplate = br.ReadUInt16();
        }
    }
}
