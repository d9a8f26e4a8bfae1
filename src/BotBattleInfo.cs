/*
 * Reads a bot's name, character and nameplate as 4, 4 and 2 bytes, ten bytes in order.
 */
using System.IO;

namespace CS
{
    public class BotBattleInfo
    {
        public uint mName;
        public uint mCharacter;
        public ushort mNameplate;

        public void Read(BinaryReader br)
        {
            mName = br.ReadUInt32();
            mCharacter = br.ReadUInt32();
            mNameplate = br.ReadUInt16();
        }
    }
}
