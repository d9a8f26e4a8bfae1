/*
 * Drags an inventory slot's item directly, with no scroll-view arbitration. Begin classifies mSlot
 * and calls HandleSlotBeginDrag, each move is passed to HandleSlotDrag, and the end calls
 * HandleSlotEndDrag. The entity is looked up on every event, so events are silently ignored while
 * no inventory entity exists.
 */
namespace CS
{
	using UnityEngine;
	using UnityEngine.EventSystems;

	public class InventorySlotDraggable : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler {

		public object mSlot;

		public void OnBeginDrag(PointerEventData eventData)
		{
			// The defaults stay in place for any slot class that no test matches, so an unknown
			// slot begins as IST_NONE at position 0.
			ItemSlotType slotType = ItemSlotType.IST_NONE;
			uint lootID = 0;
			ushort hostSlotPosition = 0;
			ushort slotPosition = 0;
			
			if (mSlot is GUIEntityInventory.LootSlot){
				slotType = ItemSlotType.IST_LOOT;
				GUIEntityInventory.LootSlot slot = mSlot as GUIEntityInventory.LootSlot;
				lootID = slot.GetLoot().GetID();
				slotPosition = slot.GetSlot().GetPosition();
			}
			else if (mSlot is GUIEntityInventory.StorageSlot){
				slotType = ItemSlotType.IST_STORAGE;
				GUIEntityInventory.StorageSlot slot = mSlot as GUIEntityInventory.StorageSlot;
				slotPosition = slot.GetSlot().GetPosition();
			}
			else if (mSlot is GUIEntityInventory.WeaponSlot){
				slotType = ItemSlotType.IST_WEAPON;
				GUIEntityInventory.WeaponSlot slot = mSlot as GUIEntityInventory.WeaponSlot;
				slotPosition = slot.GetSlot().GetPosition();
			}
			else if (mSlot is GUIEntityInventory.EquipmentSlot){
				slotType = ItemSlotType.IST_EQUIPMENT;
				GUIEntityInventory.EquipmentSlot slot = mSlot as GUIEntityInventory.EquipmentSlot;
				slotPosition = slot.GetSlot().GetPosition();
			}
			else if (mSlot is GUIEntityInventory.WeaponSlot.AttachmentSlot){
				slotType = ItemSlotType.IST_ATTACHMENT;
				GUIEntityInventory.WeaponSlot.AttachmentSlot slot = mSlot as GUIEntityInventory.WeaponSlot.AttachmentSlot;
				// Attachments also carry the position of the weapon slot that hosts them.
				hostSlotPosition = slot.GetHostSlot().GetPosition();
				slotPosition = slot.GetSlot().GetPosition();
			}
			
			GUIEntityInventory entity = GUISystem.Instance.GetEntity<GUIEntityInventory>();
			if (entity != null){
				entity.HandleSlotBeginDrag(slotType, lootID, hostSlotPosition, slotPosition);
			}
		}

		public void OnDrag(PointerEventData eventData)
		{
			GUIEntityInventory entity = GUISystem.Instance.GetEntity<GUIEntityInventory>();
			
			if (entity != null){
				entity.HandleSlotDrag(eventData);
			}
		}
		
		public void OnEndDrag(PointerEventData eventData)
		{
			GUIEntityInventory entity = GUISystem.Instance.GetEntity<GUIEntityInventory>();
			
			if (entity != null){
				entity.HandleSlotEndDrag();
				
				// Only a dragged storage slot hides the equip and drop controls and redraws the
				// storage slots.
				if (mSlot is GUIEntityInventory.StorageSlot){
					entity.SetEquipOrDropActive(false);
					entity.RefreshStorageSlots();
				}
			}
			
			// Runs even when the inventory entity is missing.
			if (StageBattle.actionBag != null){
				StageBattle.actionBag.RefreshBagProcess();
			}
		}
	}
}
