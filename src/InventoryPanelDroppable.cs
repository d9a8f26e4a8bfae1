/*
 * Forwards a drop on this panel to the current GUIEntityInventory's HandlePanelDrop with the
 * panel's mType; nothing happens when no inventory entity exists.
 */
namespace CS
{
    using UnityEngine;
    using UnityEngine.EventSystems;

    public class InventoryPanelDroppable : MonoBehaviour, IDropHandler
    {
        public ItemSlotType mType;

        public void OnDrop(PointerEventData eventData)
        {
            GUIEntityInventory inventoryGUI = GUISystem.Instance.GetEntity<GUIEntityInventory>();

            if (inventoryGUI != null)
            {
                inventoryGUI.HandlePanelDrop(mType);
            }
        }
    }
}
