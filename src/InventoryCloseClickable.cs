/*
 * Removes the GUIEntityInventory entity from the GUI system whenever this object receives a
 * pointer click, closing the inventory window.
 */
namespace CS
{
    using UnityEngine;
    using UnityEngine.EventSystems;

    public class InventoryCloseClickable : MonoBehaviour, IPointerClickHandler
    {
        public object mSlot;

        public void OnPointerClick(PointerEventData eventData)
        {
            GUISystem.Instance.RemoveEntity<GUIEntityInventory>();
        }
    }
}
