/*
 * Plain data record tying a chip kind and type to a prototype kind and an exchange requirement.
 */
using UnityEngine;

namespace CS
{
    public class ChipData
    {
        public uint mKind;
        public ushort mType;
        public uint mPrototypeKind;
        public uint mExchangeRequires;
    }
}
