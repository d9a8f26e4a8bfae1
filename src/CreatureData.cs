/*
 * Plain data record for a creature: name and description, health, speed, body size, fire height,
 * melee cooldown, range, cast time and damage, and a model name.
 */
using UnityEngine;

namespace CS
{
    public class CreatureData
    {
        public uint mKind;
        public string mName;
        public string mDescription;
        public float mMaxHealth;
        public float mSpeed;
        public float mRadius;
        public float mLength;
        public float mFireHeight;
        public float mMeleeCooldown;
        public float mMeleeRange;
        public float mMeleeCastTime;
        public float mMeleeDamage;
        public string mModel;
    }
}
