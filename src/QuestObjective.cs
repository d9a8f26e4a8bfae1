/*
 * Plain data record for a quest objective: a type code, a data value and a goal value.
 */
using UnityEngine;

namespace CS
{
    public class QuestObjective
    {
        public ushort mType;
        public uint mData;
        public uint mGoal;
    }
}
