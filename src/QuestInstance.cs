/*
 * Reads a quest's kind, reset time, progression and a one-byte completion flag, 17 bytes in order
 * (4+8+4+1).
 */
using System.IO;

namespace CS
{
    public class QuestInstance
    {
        public uint mKind;
        public long mResetTime;
        public uint mProgression;
        public bool mCompleted;

        public void Read(BinaryReader br)
        {
            mKind = br.ReadUInt32();
            mResetTime = br.ReadInt64();
            mProgression = br.ReadUInt32();
            mCompleted = br.ReadBoolean();
        }
    }
}
