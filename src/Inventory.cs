using System;
using System.Collections.Generic;

namespace CS
{
    //! @brief 캐릭터의 아이템 정보를 관리한다.
    public class Inventory
    {
        protected ushort                   mStorageBaseCapacity = 0;    //!< 저장소의 기본 용량.
        protected float                    mStorageExtraCapacity = 0f;  //!< 저장소의 추가 용량.
        protected ItemSlotManager          mStorage = new ItemSlotManager();  //!< 저장소.
        protected ItemSlotManager          mWeapons = new ItemSlotManager();   //!< 무장 슬롯.
        protected ItemSlotManager          mEquipments = new ItemSlotManager();  //!< 장비 슬롯.
        protected List<Item>               mItems = new List<Item>();  //!< 아이템 목록.
        public Inventory()
        {
            
        }
        //! @brief 저장소가 사용되고 있는 비율을 반환한다.
        public float GetStoregeUsedPercent()
        {
            // An empty slot manager returns 0 rather than dividing by zero.
            if (mStorage.GetNumSlots() == 0)
                return 0f;

            // Share of storage slots that hold an item, from 0 to 1; counts every slot the manager
            // holds, not just those within the current capacity.
            return (float)mStorage.GetNumSlotsWithItem() / (float)mStorage.GetNumSlots();
        }
        //! @brief 저장소의 기본 용량을 반환한다.
        public ushort GetStorageBaseCapacity()
        {
            return mStorageBaseCapacity;
        }
        //! @brief 저장소의 기본 용량을 설정한다.
        public void SetStorageBaseCapacity(ushort capacity)
        {
            mStorageBaseCapacity = capacity;
        }
        //! @brief 저장소의 추가 용량을 반환한다.
        public float GetStorageExtraCapacity()
        {
            return mStorageExtraCapacity;
        }
        //! @brief 저장소의 추가 용량을 설정한다.
        public void SetStorageExtraCapacity(float capacity)
        {
            mStorageExtraCapacity = capacity;
        }
        //! @brief 저장소의 용량을 반환한다.
        public ushort GetStorageCapacity()
        {
            // The base and extra capacity are summed before flooring, so base 10 and extra 2.6
            // give 12 slots.
            return CalcStorageCapacity(mStorageBaseCapacity + mStorageExtraCapacity);
        }
        //! @brief 추가용량 감소에 따른 저장소의 용량 감소를 계산한다.
        public ushort CalcStorageCapacityLoss(float capacity)
        {
            // Floors the extra capacity before and after removing the given amount and returns the
            // difference; with extra 2.6 and a loss of 0.7, floor(2.6) - floor(1.9) = 1 slot.
            return (ushort)(CalcStorageCapacity(mStorageExtraCapacity) - CalcStorageCapacity(mStorageExtraCapacity - capacity));
        }
        //! @brief 저장소 뒤에서 부터 해당 용량만큼 비워져 있는지 검사한다.
        public bool IsStorageCapacityFree(ushort capacity)
        {
            // A request larger than the whole storage can never be free.
            if (capacity > GetStorageCapacity())
                return false;

            // Walks the last `capacity` slots; with capacity 12 and a request of 3, that is
            // positions 9, 10 and 11.
            for (ushort i = capacity; i > 0; --i)
            {
                var slot = GetStorageSlot((ushort)(GetStorageCapacity() - i));
                if (slot.GetItem() != null)
                    return false;
            }
            return true;
        }
        //! @brief 저장소 뒤에서 부터 해당 용량만큼 아이템을 옮길수 있는 상인지 검사한다.
        public bool IsStorageCapacityFreeable(ushort capacity)
        {
            // The tail can be cleared only if the items it holds fit into the empty slots in front
            // of it.
            if (capacity > GetStorageCapacity())
                return false;
            ushort numItems = 0;
            for (ushort i = capacity; i > 0; --i)
            {
                var slot = GetStorageSlot((ushort)(GetStorageCapacity() - i));
                if (slot.GetItem() != null)
                    ++numItems;
            }
            ushort numCapacitys = 0;
            // Counts only empty slots before the tail, because items moved from the tail must land
            // outside the region being freed.
            for (ushort i = 0; i < GetStorageCapacity() - capacity; ++i)
            {
                var slot = GetStorageSlot(i);
                if (slot.GetItem() == null)
                    ++numCapacitys;
            }
            if (numItems > numCapacitys)
                return false;

            return true;
        }
        //! @brief 저장소 뒤에서 부터 해당 용량만큼 아이템을 옮겨 비운다.
        public bool FreeStorageCapacity(ushort capacity)
        {
            // The check runs first so no item is moved unless every item in the tail has a place
            // to go.
            if (!IsStorageCapacityFreeable(capacity))
                return false;

            for (ushort i = 0; i < capacity; ++i)
            {
                // Takes tail slots from the last one backwards.
                var pickSlot = GetStorageSlot((ushort)(GetStorageCapacity() - i - 1));
                if (pickSlot.GetItem() != null)
                {
                    // Searches the front region from its end towards position 0, so moved items
                    // fill the highest free front slots first.
                    for (ushort j = (ushort)(GetStorageCapacity() - capacity); j > 0; --j)
                    {
                        var dropSlot = GetStorageSlot((ushort)(j - 1));
                        if (dropSlot.GetItem() == null)
                        {
                            dropSlot.SetItem(pickSlot.GetItem());
                            // The source slot is cleared only after its item is placed, so each
                            // item is held by exactly one slot.
                            pickSlot.SetItem(null);
                            break;
                        }
                    }
                }
            }
            return true;
        }
        //! @brief 저장소의 슬롯을 관리하는 객채를 반환한다.
        public ItemSlotManager GetStorageSlots()
        {
            return mStorage;
        }
        //! @brief 저장소의 슬롯을 반환한다.
        public ItemSlot GetStorageSlot(ushort pos)
        {
            // Positions at or beyond the current capacity give null even when the manager holds
            // more slots, so every caller that dereferences the result must stay below capacity.
            if (pos < GetStorageCapacity())
                return mStorage.GetSlot(pos);
            return null;
        }
        //! @brief 저장소에서 해당 고유값을 가지는 아이템을 가진 슬롯을 반환한다.
        public ItemSlot GetStorageSlotByItem(uint id)
        {
            return mStorage.GetSlotByItem(id);
        }
        //! @brief 저장소에 해당 아이템을 넣을 수 있는 량을 반환한다.
        public uint GetStorageCapacityForItem(Item item)
        {
            uint count = 0;
            for (ushort i = 0; i < GetStorageCapacity(); ++i)
            {
                var slot = GetStorageSlot(i);
                // Each empty slot adds a full stack, so the total is the possible number of
                // pieces, not a slot count.
                count += slot.GetCapacityForItem(item);
            }
            return count;
        }
        //! @brief 저장소에서 아이템을 넣을 수 있는 슬롯을 반환한다( 아이템이 이미 있으면 거기서 우선 검색 아니면 아무것도 없는 슬롯).
        public ItemSlot GetStorageSlotForItem(ItemType type, uint kind)
        {
            ItemSlot itemSlot = null;
            for (ushort i = 0; i < GetStorageCapacity(); ++i)
            {
                var slot = GetStorageSlot(i);
                // First pass: a stack of the same type and kind that is not yet full comes first,
                // so pieces merge before a new slot is used.
                if (slot.GetItem() != null && slot.GetItem().IsSameKind(type, kind))
                {
                    if (slot.GetItem().GetCount() < slot.GetItem().GetStackable())
                    {
                        itemSlot = slot;
                        break;
                    }
                }
            }

            // Second pass runs only when no partial stack exists; a null result means the storage
            // has no room.
            if (itemSlot == null)
            {
                for (ushort i = 0; i < GetStorageCapacity(); ++i)
                {
                    var slot = GetStorageSlot(i);
                    if (slot.GetItem() == null)
                    {
                        itemSlot = slot;
                        break;
                    }
                }
            }
            return itemSlot;
        }
        //! @brief 저장소에서 해당 아이템을 가진 량을 반환한다.
        public uint GetStorageItemTotalCount(ItemType type, uint kind)
        {
            return mStorage.GetItemTotalCount(type, kind);
        }
        //! @brief 저장소 뒤에서 부터 해당 타입과 종류가 일치하는 아이템을 가진 슬롯을 반환한다.
        public ItemSlot GetStorageSlotByItemFromBack(ItemType type, uint kind)
        {
            ItemSlot resultSlot = null;

            // Counts down from capacity and reads i - 1, so the unsigned index never wraps below
            // zero.
            for (ushort i = GetStorageCapacity(); i > 0; --i)
            {
                var slot = GetStorageSlot((ushort)(i - 1));
                if (slot.GetItem() != null && slot.GetItem().IsSameKind(type, kind))
                {
                    resultSlot = slot;
                    break;
                }
            }

            return resultSlot;
        }
        //! @brief 출력 슬롯의 아이템들을 분류하여 반환한다.
        public Dictionary<uint, List<Item>> GetStorageItems(ItemType type)
        {
            Dictionary<uint, List<Item>> storageItems = new Dictionary<uint, List<Item>>();
            var items = mStorage.GetSlotsByItemType(type);
            items.Sort(delegate(ItemSlot a, ItemSlot b) {
                    // Sorts by position from highest to lowest, so each kind's list starts with
                    // the item nearest the back of storage.
                    return b.GetPosition() - a.GetPosition();
                });
            foreach (var i in items)
            {
                var item = i.GetItem();
                List<Item> itemList = null;
                // Groups items by kind; each list keeps the back-to-front order of the sort above.
                if (storageItems.TryGetValue(item.GetKind(), out itemList) == false)
                {
                    itemList = new List<Item>();
                    storageItems.Add(item.GetKind(), itemList);
                }
                itemList.Add(item);
            }
            return storageItems;
        }
        //! @brief 장비 슬롯을 관리하는 객채를 반환한다.
        public ItemSlotManager GetWeaponSlots()
        {
            return mWeapons;
        }
        //! @brief 장비 슬롯을 반환한다.
        public ItemSlot GetWeaponSlot(ushort pos)
        {
            // Weapon slots 0 to 3 are valid; the `pos >= 0` test is always true for an unsigned
            // value.
            if (pos >= 0 && pos <= 3)
                return mWeapons.GetSlot(pos);
            return null;
        }
        //! @brief 장비 슬롯에서 해당 고유값을 가지는 아이템을 가진 슬롯을 반환한다.
        public ItemSlot GetWeaponSlotByItem(uint id)
        {
            return mWeapons.GetSlotByItem(id);
        }
        //! @brief 캐릭터가 사용할 무기를 선택하여 반환한다.
        public Item PickWeapon()
        {
            Item pick = null;
            // The lowest-numbered filled weapon slot wins; null when all four are empty.
            for (ushort i = 0; i <= 3; ++i )
            {
                var slot = GetWeaponSlot(i);
                if (slot.GetItem() != null)
                {
                    pick = slot.GetItem();
                    break;
                }
            }
            return pick;
        }
        //! @brief 장비 슬롯을 관리하는 객채를 반환한다.
        public ItemSlotManager GetEquipmentSlots()
        {
            return mEquipments;
        }
        //! @brief 장비 슬롯을 반환한다.
        public ItemSlot GetEquipmentSlot(ushort pos)
        {
            // Equipment slots 0 to 7 are valid.
            if (pos >= 0 && pos <= 7)
                return mEquipments.GetSlot(pos);
            return null;
        }
        //! @brief 장비 슬롯에서 해당 고유값을 가지는 아이템을 가진 슬롯을 반환한다.
        public ItemSlot GetEquipmentSlotByItem(uint id)
        {
            return mEquipments.GetSlotByItem(id);
        }
        //! @brief 장비 슬롯에서 해당 타입의 장비가 있는 슬롯을 가진 슬롯을 반환한다.
        public ItemSlot GetEquipmentSlotByItemType(EquipmentType type)
        {
            List<ItemSlot> itemSlots = mEquipments.GetSlotsByItemType(ItemType.IT_EQUIPMENT, (ushort)type);
            if (itemSlots.Count > 0)
            {
                // When several slots hold that equipment type, the first one in the list returned
                // by the manager is used.
                return itemSlots[0];
            }
            return null;
        }
        //! @brief 해당 아이템의 고유값으로 실질적인 아이템 객체를 반환한다.
        public Item GetItem(uint id)
        {
            // Storage is searched first, then weapon slots, then equipment slots; the first match
            // is returned.
            Item item = null;
            if (item == null)
            {
                ItemSlot slot = GetStorageSlotByItem(id);
                if (slot != null)
                {
                    item = slot.GetItem();
                }
            }
            if (item == null)
            {
                ItemSlot slot = GetWeaponSlotByItem(id);
                if (slot != null)
                {
                    item = slot.GetItem();
                }
            }
            if (item == null)
            {
                ItemSlot slot = GetEquipmentSlotByItem(id);
                if (slot != null)
                {
                    item = slot.GetItem();
                }
            }
            return item;
        }
        //! @brief 인벤토리의 모든 아이템을 반환한다.
        public void GetItems(List<Item> items)
        {
            // Appends to the caller's list and does not clear it first.
            mStorage.GetItems(items);
            mWeapons.GetItems(items);
            mEquipments.GetItems(items);
        }
        //! @brief 인벤토리의 아이템을 모두 비운다.
        public void ClearItems()
        {
            mStorage.ClearItems();
            mWeapons.ClearItems();
            mEquipments.ClearItems();
        }
        //! @brief 소수점으로된 용량을 어떻게 처리할것인지 결정한다.
        public static ushort CalcStorageCapacity(float capacity)
        {
            // Fractional capacity is always rounded down, so 4.99 gives 4 slots.
            return (ushort)Math.Floor(capacity);
        }
    }
}
