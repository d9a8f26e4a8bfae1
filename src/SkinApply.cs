/*
 * Reads a character value and then a skin value, 4 bytes each.
 */
using System.IO;

namespace CS
{
    public class SkinApply
    {
        public uint mCharacter;
        public uint mSkin;

        public void Read(BinaryReader br)
        {
            mCharacter = br.ReadUInt32();
            mSkin = br.ReadUInt32();
        }
    }
}
