/*
 * Reads a character record: kind and skin, three 4-byte badge values, then the solo and squad
 * battle and win counts, 36 bytes in order (4+4+3×4+4×4).
 */
using System.IO;

namespace CS
{
    public class CharacterInstance
    {
        public uint mKind;
        public uint mSkin;
        public uint[] mBadges = new uint[3];
        public uint mBattlesSolo;
        public uint mWinsSolo;
        public uint mBattlesSquad;
        public uint mWinsSquad;

        public void Read(BinaryReader br)
        {
            mKind = br.ReadUInt32();
            mSkin = br.ReadUInt32();
            // The loop count comes from the array's fixed length of three.
            for (ushort i = 0; i < mBadges.Length; ++i)
                mBadges[i] = br.ReadUInt32();
            mBattlesSolo = br.ReadUInt32();
            mWinsSolo = br.ReadUInt32();
            mBattlesSquad = br.ReadUInt32();
            mWinsSquad = br.ReadUInt32();
        }
    }
}
