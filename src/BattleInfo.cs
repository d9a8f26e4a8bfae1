/*
 * Reads battle settings from a binary stream in a fixed, unpadded order: a 2-byte mode, a 4-byte
 * duration, a 4-byte map, a 2-byte bot count, then seven 4-byte floats for the bots, 40 bytes in
 * all (2+4+4+2+7×4).
 */
using System.IO;

namespace CS
{
    public class BattleInfo
    {
        public ushort mMode;
        public float mDuration;
        public uint mMap;
        public ushort mNumBots;

        public float mBotTeleportRatio;
        public float mBotDamageFactorMin;
        public float mBotDamageFactorMax;
        public float mBotDamageFactorIncreaseFrequency;
        public float mBotDamageFactorIncrease;
        public float mBotDamagedFactor;
        public float mBotDetectRange;

        public void Read(BinaryReader br)
        {
            mMode = br.ReadUInt16();
            mDuration = br.ReadSingle();
            mMap = br.ReadUInt32();
            mNumBots = br.ReadUInt16();

            // The bot float block follows the bot count directly, so reordering any of these reads
            // shifts every later value.
            mBotTeleportRatio = br.ReadSingle();
            mBotDamageFactorMin = br.ReadSingle();
            mBotDamageFactorMax = br.ReadSingle();
            mBotDamageFactorIncreaseFrequency = br.ReadSingle();
            mBotDamageFactorIncrease = br.ReadSingle();
            mBotDamagedFactor = br.ReadSingle();
            mBotDetectRange = br.ReadSingle();
        }
    }
}
