/*
 * Reads one battle result: battle ID, mode, time, size, team count, a signed data value and the
 * character, then the nested PlayerBattleScore.
 */
using System.IO;

namespace CS
{
    public class PlayerBattleResult
    {
        public uint mBattle;
        public ushort mMode;
        public long mTime;
        public ushort mBattleSize;
        public ushort mNumTeams;
        public int mData;
        public PlayerBattleScore mBattleScore = new PlayerBattleScore();
        public uint mCharacter;

        public void Read(BinaryReader br)
        {
            mBattle = br.ReadUInt32();
            mMode = br.ReadUInt16();
            mTime = br.ReadInt64();
            mBattleSize = br.ReadUInt16();
            mNumTeams = br.ReadUInt16();
            mData = br.ReadInt32();
            // mCharacter comes before the score on the wire, although it is declared after it.
            mCharacter = br.ReadUInt32();
            mBattleScore.Read(br);
        }
    }
}
