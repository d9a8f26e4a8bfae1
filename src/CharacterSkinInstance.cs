/*
 * Reads one 4-byte kind value from the stream into mKind.
 */
using System.IO;

namespace CS
{
    public class CharacterSkinInstance
    {
        public uint mKind;

        public void Read(BinaryReader br)
        {
            mKind = br.ReadUInt32();
        }
    }
}
