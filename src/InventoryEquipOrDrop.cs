/*
 * Handles a click on an equip-or-drop button whose mode comes from operate, acting on the slot
 * held in InventorySlotSelected.mSelectedSlot. In both modes, when an inventory entity exists, the
 * equip-or-drop controls are deactivated and the storage slots redrawn; any other operate value
 * does nothing.
 */
namespace CS
{
    using UnityEngine;
    using UnityEngine.EventSystems;

    public class InventoryEquipOrDrop : MonoBehaviour, IPointerClickHandler
    {
        //装备 1 丢弃 2
        public int operate;

        public void OnPointerClick(PointerEventData eventData)
        {
            if(operate == 1)
            {
                if (InventorySlotSelected.mSelectedSlot != null)
                {
                    // Equipping reuses ClickSlot, so it does whatever a normal click on that slot
                    // does.
                    InventorySlotClickable.ClickSlot(InventorySlotSelected.mSelectedSlot);
                }
                GUIEntityInventory entity = GUISystem.Instance.GetEntity<GUIEntityInventory>();
                if (entity != null)
                {
                    entity.SetEquipOrDropActive(false);
                    entity.RefreshStorageSlots();
                }
            }
            else if(operate == 2)
            {
                GUIEntityInventory entity = GUISystem.Instance.GetEntity<GUIEntityInventory>();
                if (entity != null)
                {
                    // Dropping goes through the inventory entity's DropSlot with the selected
                    // slot.
                    entity.DropSlot(InventorySlotSelected.mSelectedSlot);
                    entity.SetEquipOrDropActive(false);
                    entity.RefreshStorageSlots();
                }
            }
        }
    }
}
