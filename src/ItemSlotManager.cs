/*
 * Maps slot positions to ItemSlot objects, creating a slot the first time its position is asked
 * for. Every query scans all stored slots, skips those whose item is null, and then finds, counts,
 * filters, sums or collects the items. Results follow Dictionary enumeration order, not position
 * order. A second small class holds cached details of the last login, with empty defaults.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CS
{
    public class ItemSlotManager
    {
        /// <summary>
        /// Keyed by slot position. Entries are added only by GetSlot and removed only by RemoveSlot
        /// or ClearSlots.
        /// </summary>
        protected Dictionary<ushort, ItemSlot> mSlots = new Dictionary<ushort, ItemSlot>();

        public             ItemSlotManager() { }

        /// <summary>
        /// Never returns null: an unknown position gets a new empty slot that stays stored, so even
        /// a plain lookup raises GetNumSlots.
        /// </summary>
        public ItemSlot    GetSlot( ushort pos ) 
        { 
            ItemSlot ret = null; 
            if( !mSlots.TryGetValue( pos, out ret ) )
            {
                ret = new ItemSlot( pos ); 
                mSlots.Add( pos, ret );
            }
            return ret; 
        }

        /// <summary>
        /// Returns null when no slot holds an item with this id. If several do, which one comes
        /// back depends on enumeration order.
        /// </summary>
        public ItemSlot    GetSlotByItem( uint id )
        {
            ItemSlot ret = null;

            foreach( var slot in mSlots )
            {
                if( slot.Value.GetItem() != null && slot.Value.GetItem().GetID() == id )
                {
                    ret = slot.Value;
                    break;
                }
            } 

            return ret;
        }

        /// <summary>
        /// Counts empty slots too, since GetSlot stores slots before any item is set.
        /// </summary>
        public ushort      GetNumSlots()
        {
            return (ushort)mSlots.Count;
        }

        /// <summary>
        /// Appends to the caller's list without clearing it, so earlier entries remain.
        /// </summary>
        public void        GetSlotsWithItem( ref System.Collections.Generic.List<ItemSlot> slots )
        {
            foreach( KeyValuePair<ushort, ItemSlot> kvp in mSlots )
            {
                if( kvp.Value.GetItem() != null )
                {
                    slots.Add( kvp.Value );
                }
            }
        }

        public ushort      GetNumSlotsWithItem()
        {
            ushort ret = 0;
            foreach( KeyValuePair<ushort, ItemSlot> kvp in mSlots )
            {
                if( kvp.Value.GetItem() != null )
                {
                    ret++;
                }
            }

            return ret;
        }

        public List<ItemSlot> GetSlotsByItemType( ItemType type )
        {
            List<ItemSlot> ret = new List<ItemSlot>();
            foreach( var kvp in mSlots )
            {
                if( kvp.Value.GetItem() != null && kvp.Value.GetItem().GetItemType() == type )
                {
                    ret.Add( kvp.Value );
                }
            }
            return ret;
        }

        public List<ItemSlot> GetSlotsByItemType( ItemType type, ushort subType )
        {
            List<ItemSlot> ret = new List<ItemSlot>();
            foreach( var kvp in mSlots )
            {
                if    ( kvp.Value.GetItem() != null 
                     && kvp.Value.GetItem().GetItemType() == type 
                     && kvp.Value.GetItem().GetSubType() == subType )
                {
                    ret.Add( kvp.Value );
                }
            }
            return ret;
        }

        public void        RemoveSlot( ushort pos )
        {
            mSlots.Remove( pos );
        }

        public void        ClearSlots()
        {
            mSlots.Clear();
        }

        /// <summary>
        /// Adds up GetCount of every item matching IsSameKind; for example, matches holding 3 and 5
        /// give 8. The uint sum is unchecked, so it wraps on overflow.
        /// </summary>
        public uint        GetItemTotalCount( ItemType type, uint kind )
        {
            uint ret = 0;
            foreach( var kvp in mSlots )
            {
                if( kvp.Value.GetItem() != null && kvp.Value.GetItem().IsSameKind( type, kind ) )
                {
                    ret += kvp.Value.GetItem().GetCount();
                }
            }

            return ret;
        }

        /// <summary>
        /// Appends only non-null items and leaves existing list entries in place.
        /// </summary>
        public void        GetItems( List<Item> items )
        {
            foreach( KeyValuePair<ushort, ItemSlot> kvp in mSlots )
            {
                if( kvp.Value.GetItem() != null )
                {
                    items.Add( kvp.Value.GetItem() );
                }
            }
        }

        /// <summary>
        /// Empties each slot but keeps it stored, unlike ClearSlots, which drops the slots so later
        /// GetSlot calls build new ones.
        /// </summary>
        public void        ClearItems()
        {
            foreach( KeyValuePair<ushort, ItemSlot> kvp in mSlots )
            {
                if( kvp.Value.GetItem() != null )
                {
                    kvp.Value.SetItem( null );
                }
            }
        }
    }

    public class CachedLocalPlayerInfo
    {
        /// <summary>
        /// Defaults mean no prior login: an invalid server id, empty strings, and an empty tag
        /// array rather than null.
        /// </summary>
        public ushort   mLastLoginServer         = Defines.INVALID_SERVER_ID;
        public string   mLastLoginAccount        = string.Empty;
        public string   mLastLoginAccountChannel = string.Empty;
        public string[] mLastLoginAccountTags    = new string[0];
    }
}
