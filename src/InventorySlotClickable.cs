/*
 * Turns a short press on a slot into a click, and provides static helpers that classify a slot
 * object and send it to the inventory GUI entities. A press counts as a click when the pointer
 * moves less than the square root of 20, about 4.47 pixels, between down and up. ClickSlot always
 * notifies the main inventory entity, and for loot-window slots it notifies the loot entity as
 * well. AutoPickSlot hands the slot to the loot entity's SlotAutoPick and returns its result. Both
 * helpers refresh the battle action bag afterwards.
 */
namespace CS
{
	using UnityEngine;
	using UnityEngine.UI;
	using UnityEngine.EventSystems;

	public class InventorySlotClickable : MonoBehaviour, IPointerDownHandler, IPointerUpHandler {
		public object mSlot;
		
		private Vector2 mTouchPoint = new Vector2();

		/// <summary>
		/// Returns false when no loot entity exists; otherwise it returns what SlotAutoPick
		/// reports. The bag refresh happens in both cases.
		/// </summary>
		public static bool AutoPickSlot(object _slot)
		{
			bool success = false;
			ItemSlotType slotType = ItemSlotType.IST_NONE;
			uint lootID = 0;
			ushort hostSlotPosition = 0;
			ushort slotPosition = 0;
			
			if (_slot is GUIEntityInventory.LootSlot){
				slotType = ItemSlotType.IST_LOOT;
				GUIEntityInventory.LootSlot slot = _slot as GUIEntityInventory.LootSlot;
				lootID = slot.GetLoot().GetID();
				slotPosition = slot.GetSlot().GetPosition();
			}
			else if (_slot is GUIEntityInventory.StorageSlot){
				slotType = ItemSlotType.IST_STORAGE;
				GUIEntityInventory.StorageSlot slot = _slot as GUIEntityInventory.StorageSlot;
				slotPosition = slot.GetSlot().GetPosition();
			}
			else if (_slot is GUIEntityInventory.WeaponSlot){
				slotType = ItemSlotType.IST_WEAPON;
				GUIEntityInventory.WeaponSlot slot = _slot as GUIEntityInventory.WeaponSlot;
				slotPosition = slot.GetSlot().GetPosition();
			}
			else if (_slot is GUIEntityInventory.EquipmentSlot){
				slotType = ItemSlotType.IST_EQUIPMENT;
				GUIEntityInventory.EquipmentSlot slot = _slot as GUIEntityInventory.EquipmentSlot;
				slotPosition = slot.GetSlot().GetPosition();
			}
			else if (_slot is GUIEntityInventory.WeaponSlot.AttachmentSlot){
				slotType = ItemSlotType.IST_ATTACHMENT;
				GUIEntityInventory.WeaponSlot.AttachmentSlot slot = _slot as GUIEntityInventory.WeaponSlot.AttachmentSlot;
				hostSlotPosition = slot.GetHostSlot().GetPosition();
				slotPosition = slot.GetSlot().GetPosition();
			}
			else if (_slot is GUIEntityInventoryLoots.LootSlot){
				slotType = ItemSlotType.IST_LOOT;
				GUIEntityInventoryLoots.LootSlot slot = _slot as GUIEntityInventoryLoots.LootSlot;
				lootID = slot.GetLoot().GetID();
				slotPosition = slot.GetSlot().GetPosition();
			}
			
			GUIEntityInventoryLoots entity = GUISystem.Instance.GetEntity<GUIEntityInventoryLoots>();
			if (entity != null){
				success = entity.SlotAutoPick(slotType, lootID, hostSlotPosition, slotPosition);
			}
			
			if (StageBattle.actionBag != null){
				StageBattle.actionBag.RefreshBagProcess();
			}

			return success;
		}

		/// <summary>
		/// Uses the same classification as AutoPickSlot; a class that matches no test goes out as
		/// IST_NONE with zeros.
		/// </summary>
		public static void ClickSlot(object _slot)
		{
			ItemSlotType slotType = ItemSlotType.IST_NONE;
			uint lootID = 0;
			ushort hostSlotPosition = 0;
			ushort slotPosition = 0;
			
			if (_slot is GUIEntityInventory.LootSlot){
				slotType = ItemSlotType.IST_LOOT;
				GUIEntityInventory.LootSlot slot = _slot as GUIEntityInventory.LootSlot;
				lootID = slot.GetLoot().GetID();
				slotPosition = slot.GetSlot().GetPosition();
			}
			else if (_slot is GUIEntityInventory.StorageSlot){
				slotType = ItemSlotType.IST_STORAGE;
				GUIEntityInventory.StorageSlot slot = _slot as GUIEntityInventory.StorageSlot;
				slotPosition = slot.GetSlot().GetPosition();
			}
			else if (_slot is GUIEntityInventory.WeaponSlot){
				slotType = ItemSlotType.IST_WEAPON;
				GUIEntityInventory.WeaponSlot slot = _slot as GUIEntityInventory.WeaponSlot;
				slotPosition = slot.GetSlot().GetPosition();
			}
			else if (_slot is GUIEntityInventory.EquipmentSlot){
				slotType = ItemSlotType.IST_EQUIPMENT;
				GUIEntityInventory.EquipmentSlot slot = _slot as GUIEntityInventory.EquipmentSlot;
				slotPosition = slot.GetSlot().GetPosition();
			}
			else if (_slot is GUIEntityInventory.WeaponSlot.AttachmentSlot){
				slotType = ItemSlotType.IST_ATTACHMENT;
				GUIEntityInventory.WeaponSlot.AttachmentSlot slot = _slot as GUIEntityInventory.WeaponSlot.AttachmentSlot;
				hostSlotPosition = slot.GetHostSlot().GetPosition();
				slotPosition = slot.GetSlot().GetPosition();
			}
			else if (_slot is GUIEntityInventoryLoots.LootSlot){
				slotType = ItemSlotType.IST_LOOT;
				GUIEntityInventoryLoots.LootSlot slot = _slot as GUIEntityInventoryLoots.LootSlot;
				lootID = slot.GetLoot().GetID();
				slotPosition = slot.GetSlot().GetPosition();
				
				// The loot entity is told first, and then control continues to the main entity
				// below, so a loot-window click reaches both.
				GUIEntityInventoryLoots entityLoots = GUISystem.Instance.GetEntity<GUIEntityInventoryLoots>();
				if (entityLoots != null){
					entityLoots.HandleSlotClick(slotType, lootID, hostSlotPosition, slotPosition);
				}
			}
			
			// Every click reaches the main inventory entity, whatever the slot class.
			GUIEntityInventory entity = GUISystem.Instance.GetEntity<GUIEntityInventory>();
			if (entity != null){
				entity.HandleSlotClick(slotType, lootID, hostSlotPosition, slotPosition);
			}
			
			if (StageBattle.actionBag != null){
				StageBattle.actionBag.RefreshBagProcess();
			}
		}
		
		public void OnPointerDown(PointerEventData eventData){
			// Stores the press point so OnPointerUp can measure how far the pointer moved.
			mTouchPoint = Input.mousePosition;
		}
		
		public void OnPointerUp(PointerEventData eventData){
			Vector2 touchPoint = Input.mousePosition;
			// The squared distance avoids a square root. For example, moving 3 and 3 gives 18,
			// which counts as a click, while 4 and 3 gives 25, which does not.
			float moved = Vector2.SqrMagnitude(touchPoint - mTouchPoint);
			if (moved < 20.0f){
				ClickSlot(mSlot);
			}
		}
	}
}
