/*
 * Plain data records for item skins and skin sets. A SkinSetData creates its skin list and its set
 * effect list on construction.
 */
using UnityEngine;
using System.Collections.Generic;

namespace CS
{
    public class SkinData
    {
        public uint mKind;
        public string mName;
        public ushort mQuality;
        public ushort mApplicableType;
        public uint mApplicableKind;
        public ushort mAttributeRandomGroup;
        public uint mSet;
        public ushort mCostType;
        public long mCost;
        /// <summary>
        /// Always exactly two model names.
        /// </summary>
        public string[] mModel = new string[2];
        public bool mIgnoreAttachPoint;
        public uint mHideFlags;
        public string mIcon;
        public string mExhibitIcon;
    }

    public class SkinSetEffectData
    {
        public ushort mCount;
        public string mDescription;
        public ushort mType;
        /// <summary>
        /// Length fixed by SKIN_SET_EFFECT_DATA_SIZE; any slot that is not assigned stays 0.
        /// </summary>
        public float[] mData=new float[(int)Defines.SKIN_SET_EFFECT_DATA_SIZE];
    }

    public class SkinSetData
    {
        public uint mKind;
        public List<SkinData> mSkins=new List<SkinData>();
        public List<SkinSetEffectData> mEffects=new List<SkinSetEffectData>();
    }
}
