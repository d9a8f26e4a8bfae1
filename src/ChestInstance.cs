/*
 * Reads a chest's 4-byte ID followed by its 4-byte kind.
 */
using System.IO;

namespace CS
{
    public class ChestInstance
    {
        public uint mID;
        public uint mKind;

        public void Read(BinaryReader br)
        {
            mID = br.ReadUInt32();
            mKind = br.ReadUInt32();
        }
    }
}
