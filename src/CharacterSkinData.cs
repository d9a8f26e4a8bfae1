/*
 * Plain data record for a character skin: its identity, unlock rule, body fit, model and animator
 * asset names, and a fixed-size array of stats.
 */
using UnityEngine;

namespace CS
{
    public class CharacterSkinData
    {
        public uint mKind;
        public string mName;
        public uint mApplicable;
        public ushort mUnlockType;
        public long mUnlockData;
        public CharacterSkinVersion mVersion;
        public ushort mGender;
        public ushort mBodyType;
        public string mModel;
        public string mEye;
        public string mAnimator;
        public string mModelShow;
        public string mAnimatorShow;
        /// <summary>
        /// Every slot starts null, so each StatData must be created before its Read can fill it.
        /// </summary>
        public StatData[] mStats = new StatData[(int)Defines.CHARACTER_SKIN_STATS];
        public string mIcon;
        public string mPortrait;
    }
}
