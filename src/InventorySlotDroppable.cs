/*
 * Reports a drop onto a storage, weapon, equipment or attachment slot to the inventory entity,
 * then refreshes the battle action bag. Loot slots are not recognised here, so a drop onto one is
 * reported as IST_NONE at position 0.
 */
namespace CS
{
	using UnityEngine;
	using UnityEngine.EventSystems;

	public class InventorySlotDroppable : MonoBehaviour, IDropHandler {

		public object mSlot;
	
		public void OnDrop(PointerEventData eventData)
		{
			ItemSlotType slotType = ItemSlotType.IST_NONE;
			ushort hostSlotPosition = 0;
			ushort slotPosition = 0;
			
			// Each test fills in only the target's type and positions; attachments also get their
			// host weapon slot position.
			if (mSlot is GUIEntityInventory.StorageSlot){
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
				// No loot ID is passed, so the target is identified only by its type and
				// positions.
				entity.HandleSlotDrop(slotType, hostSlotPosition, slotPosition);
			}

			// The refresh runs whether or not the entity existed.
			if (StageBattle.actionBag != null){
				StageBattle.actionBag.RefreshBagProcess();
			}
		}
	}
}
