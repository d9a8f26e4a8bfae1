/*
 * Reports the pointer entering and leaving an inventory slot to the inventory GUI entity. Both
 * handlers classify mSlot in the same way and pass the same four values, so each exit names the
 * same slot as its enter. Slot classes that match no test are passed on as IST_NONE with zero IDs
 * and positions.
 */
namespace CS
{
	using UnityEngine;
	using UnityEngine.EventSystems;

	public class InventorySlotHoverable : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {
		public object mSlot;
		
		/// <summary>
		/// Computes the slot type, loot ID, host position and slot position, then calls
		/// HandleSlotPointerEnter.
		/// </summary>
		public void OnPointerEnter(PointerEventData eventData)
		{
			ItemSlotType slotType = ItemSlotType.IST_NONE;
			uint lootID = 0;
			ushort hostSlotPosition = 0;
			ushort slotPosition = 0;
			
			// Only loot slots carry a loot ID; every other type leaves it at 0.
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
				// For attachments, the host value is the position of the weapon slot holding the
				// attachment, and the slot value is the attachment's own position.
				hostSlotPosition = slot.GetHostSlot().GetPosition();
				slotPosition = slot.GetSlot().GetPosition();
			}
			
			GUIEntityInventory entity = GUISystem.Instance.GetEntity<GUIEntityInventory>();
			if (entity != null){
				// Nothing happens when no inventory entity exists.
				entity.HandleSlotPointerEnter(slotType, lootID, hostSlotPosition, slotPosition);
			}
		}
		
		/// <summary>
		/// Repeats the classification from OnPointerEnter, so the exit values match the enter
		/// values for the same slot.
		/// </summary>
		public void OnPointerExit(PointerEventData eventData)
		{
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
				hostSlotPosition = slot.GetHostSlot().GetPosition();
				slotPosition = slot.GetSlot().GetPosition();
			}
			
			GUIEntityInventory entity = GUISystem.Instance.GetEntity<GUIEntityInventory>();
			if (entity != null){
				// Nothing happens when no inventory entity exists.
				entity.HandleSlotPointerExit(slotType, lootID, hostSlotPosition, slotPosition);
			}
		}
	}
}
