/*
 * Reads ID, kind and count as three consecutive 4-byte unsigned values, twelve bytes per chip.
 */
using System.IO;

namespace CS
{
    public class ChipInstance
    {
        public uint mID;
        public uint mKind;
        public uint mCount;

        public void Read(BinaryReader br)
        {
            mID = br.ReadUInt32();
            mKind = br.ReadUInt32();
            mCount = br.ReadUInt32();
        }
    }
}
