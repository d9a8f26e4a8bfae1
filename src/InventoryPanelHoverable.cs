/*
 * Reports pointer enter and exit on a panel to the current GUIEntityInventory through
 * HandlePanelPointerEnter and HandlePanelPointerExit, tagged with the panel's mType. The entity is
 * looked up again on each event, and the event is dropped when none is registered.
 */
namespace CS
{
    using UnityEngine;
    using UnityEngine.EventSystems;

    public class InventoryPanelHoverable : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public ItemSlotType mType;

        public void OnPointerEnter(PointerEventData eventData)
        {
            GUIEntityInventory inventoryGUI = GUISystem.Instance.GetEntity<GUIEntityInventory>();

            if (inventoryGUI != null)
            {
                inventoryGUI.HandlePanelPointerEnter(mType);
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            GUIEntityInventory inventoryGUI = GUISystem.Instance.GetEntity<GUIEntityInventory>();

            if (inventoryGUI != null)
            {
                inventoryGUI.HandlePanelPointerExit(mType);
            }
        }
    }
}
