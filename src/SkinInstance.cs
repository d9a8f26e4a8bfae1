/*
 * Decodes a skin. SkinInstance reads a 4-byte ID and an 8-byte expiry time, then SkinStats reads a
 * 4-byte kind and MAX_SKIN_ATTRIBUTES six-byte entries, each a 2-byte type and a float.
 */
using System.IO;

namespace CS
{
    public class SkinAttributeEntry
    {
        public ushort mType;
        public float mData;

        public void Read(BinaryReader br)
        {
            mType = br.ReadUInt16();
            mData = br.ReadSingle();
        }
    }
    public class SkinStats
    {
        public uint mKind;
        public SkinAttributeEntry[] mAttribute = new SkinAttributeEntry[(ushort)Defines.MAX_SKIN_ATTRIBUTES];

        public void Read(BinaryReader br)
        {
            mKind = br.ReadUInt32();
            // With three attributes, SkinStats spans 4+3×6 = 22 bytes and a whole SkinInstance 34
            // bytes; each read creates new entries.
            for (ushort i = 0; i < mAttribute.Length; ++i)
            {
                mAttribute[i] = new SkinAttributeEntry();
                mAttribute[i].Read(br);
            }
        }
    }
    public class SkinInstance
    {
        public uint mID;
        public long mExpireTime;
        public SkinStats mStats = new SkinStats();

        public void Read(BinaryReader br)
        {
            mID = br.ReadUInt32();
            mExpireTime = br.ReadInt64();
            mStats.Read(br);
        }
    }
}
