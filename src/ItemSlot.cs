namespace CS
{
    //! @brief 아이템의 위치를 나타낸다.
    public class ItemSlot
    {
        protected ushort mPosition = 0;  //!< 슬롯 위치.
        protected Item   mItem = null;  //!< 아이템 객채.
        public ItemSlot(ushort pos)
        {
            mPosition = pos;
        }
        //! @brief 슬롯 위치를 반환한다.
        public ushort GetPosition()
        {
            return mPosition;
        }
        //! @brief 아이템을 반환한다.
        public Item GetItem()
        {
            return mItem;
        }
        //! @brief 아이템 객체를 설정한다.
        public void SetItem(Item item)
        {
            mItem = item;
        }
        //! @brief 해당 아이템의 들어갈 수 있는 량을 반환한다.
        public uint GetCapacityForItem(Item item)
        {
            uint count = 0;
            if (mItem != null)
            {
                // Only a partial stack of the same type and kind takes more; any other filled slot
                // gives 0.
                if (mItem.IsSameKind(item) && mItem.GetCount() < mItem.GetStackable())
                {
                    // A stack limit of 20 holding 15 takes 5 more.
                    count += mItem.GetStackable() - mItem.GetCount();
                }
            }
            else
            {
                count = item.GetStackable();//빈 슬롯은 실제 공간이 있는 것이 아니기 때문에 그수만큼 다 늘어나는 것이다.
            }
            return count;
        }
    }
}
