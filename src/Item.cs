using System.IO;
using UnityEngine;

namespace CS
{
    //! @brief 아이템 정보를 관리한다.
    public abstract class Item
    {
        protected uint          mID;    //!< 아이템의 고유값.
        protected ItemType      mType;    //!< 아이템의 타입.
        protected uint          mCount = 0;  //!< 누적된 아이템의 갯수.
        public abstract uint GetKind();
        public abstract string GetName();
        public abstract ushort GetSubType();
        public abstract uint GetStackable();
        public abstract string GetModel(BodyType body);
        public abstract string GetIcon();
        public abstract string GetExhibitIcon();
        public abstract string GetFlatIcon();
        public Item(uint id, ItemType type)
        {
            mID = id;
            mType = type;
        }
        //! @brief 아이템의 고유값을 반환한다.
        public uint GetID()
        {
            return mID;
        }
        //! @brief 아이템의 타입을 반환한다.
        public ItemType GetItemType()
        {
            return mType;
        }
        //! @brief 아이템의 타입과 종류가 같은지 알린다.
        public bool IsSameKind(ItemType type, uint kind)
        {
            return GetItemType() == type && GetKind() == kind;
        }
        //! @brief 아이템의 타입과 종류가 같은지 알린다.
        public bool IsSameKind(Item item)
        {
            // Matches on type and kind only; the ID and count are not compared.
            return IsSameKind(item.GetItemType(), item.GetKind());
        }
        //! @brief 아이템이 누적된 갯수를 반환한다.
        public uint GetCount()
        {
            return mCount;
        }
        public void SetCount(uint count)
        {
            mCount = count;
        }

        public virtual void Read(BinaryReader br)
        {
            // The stack count is the first field of every serialized item, and subclasses read
            // their own fields after it.
            uint count = br.ReadUInt32();
            SetCount(count);
        }
    }
}
