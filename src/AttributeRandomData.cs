/*
 * Plain data for random attribute rolls: each group and attribute type pairs with a list of chance
 * entries, each holding a chance, a min, a max and a unit.
 */
using UnityEngine;
using System.Collections.Generic;

namespace CS
{
    public class AttributeChanceData
    {
        public float mChance;
        public float mMin;
        public float mMax;
        public float mUnit;
    }

    public class AttributeRandomData
    {
        public ushort mGroup;
        public ushort mAttributeType;
        public List<AttributeChanceData> mChances=new List<AttributeChanceData>();
    }
}
