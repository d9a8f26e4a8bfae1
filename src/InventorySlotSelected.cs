using UnityEngine;

namespace CS
{
	using UnityEngine.UI;
	using UnityEngine.EventSystems;

	/// <summary>
	/// Tap-to-select for storage slots. It gives the equip/drop buttons to touch users, who cannot
	/// drag as easily.
	/// </summary>
	public class InventorySlotSelected : MonoBehaviour, IPointerDownHandler, IPointerUpHandler {
		public object mSlot;
		/// <summary>
		/// Static, so one selection is shared across all instances. It is set only when a battle
		/// stage is current, and a new selection overwrites the old one.
		/// </summary>
		public static object mSelectedSlot;

		private Vector2 mTouchPoint = new Vector2();
		
		public void OnPointerDown(PointerEventData eventData){
			mTouchPoint = Input.mousePosition;
		}
		
		public void OnPointerUp(PointerEventData eventData){
			Vector2 touchPoint = Input.mousePosition;
			float moved = Vector2.SqrMagnitude(touchPoint - mTouchPoint);
			if (moved < 20.0f){
				Select();
			}
		}
		
		private void Select()
		{
			ItemSlotType slotType = ItemSlotType.IST_NONE;
			uint lootID = 0;
			ushort hostSlotPosition = 0;
			ushort slotPosition = 0;
			
			if (mSlot is GUIEntityInventory.StorageSlot){
				slotType = ItemSlotType.IST_STORAGE;
				GUIEntityInventory.StorageSlot slot = mSlot as GUIEntityInventory.StorageSlot;
				slotPosition = slot.GetSlot().GetPosition();

				StageBattle stage = StageManager.Instance.GetCurrentStage() as StageBattle;
				if (stage != null){
					LocalController lc = stage.GetLocalController();
					
					// The selection is recorded before the item is checked, so an empty storage
					// slot can still become the selected slot.
					mSelectedSlot = mSlot;
					
					Item item = slot.GetSlot().GetItem();
					if (item != null){
						if (item is ItemAttachment){
							ItemAttachment itemAttachment = item as ItemAttachment;
							ItemSlotType weaponAttachmentType = ItemSlotType.IST_NONE;
							
							ushort hostWeaponSlotPosition = 0;
							ushort hostAttachmentSlotPosition = 0;
							
							// for attachment item, we find its target gun
							if (lc.GetUnit().PickSlotForAttachment(itemAttachment, ref hostWeaponSlotPosition, ref hostAttachmentSlotPosition)){
								ItemSlot hostSlot = lc.GetUnit().GetInventory().GetWeaponSlot(hostWeaponSlotPosition);
								// This assumes PickSlotForAttachment only reports success for a
								// weapon slot that holds an ItemGun. Otherwise itemGun would be
								// null on the next line.
								ItemGun itemGun = hostSlot.GetItem() as ItemGun;
								ItemSlot targetSlot = itemGun.GetAttachmentSlot(hostAttachmentSlotPosition);
								
								// the equip slot to highlight
								GUIEntityInventory entity = GUISystem.Instance.GetEntity<GUIEntityInventory>();
								if (entity != null){
									GUIEntityInventory.WeaponSlot.AttachmentSlot targetGUISlot = entity.GetAttachmentSlot(hostWeaponSlotPosition, hostAttachmentSlotPosition);
									if (targetGUISlot != null){
										targetGUISlot.SetHighlighting(true);
									}
									
									// show the equipOrDrop buttons
									entity.SetEquipOrDropActive(true);
									
									//refresh the item process bar
									entity.HandleSlotBeginDrag(slotType, lootID, hostSlotPosition, slotPosition);
									
									// refresh the storage slots to show which are available for the equipping action
									entity.RefreshStorageSlots();
								}
							}
							else{
								// show drop button only
								GUIEntityInventory entity = GUISystem.Instance.GetEntity<GUIEntityInventory>();
								if (entity != null){
									entity.HandleSlotBeginDrag(slotType, lootID, hostSlotPosition, slotPosition);
									// The second argument appears to allow drop only. It is used
									// both when no gun can take the attachment and for items that
									// are not attachments.
									entity.SetEquipOrDropActive(false, true);
									
									// refresh the storage slots to show which are available for the equipping action
									entity.RefreshStorageSlots();
								}
							}
						}
						else{
							// for non-attachment item, just drop it to ground
							GUIEntityInventory entity = GUISystem.Instance.GetEntity<GUIEntityInventory>();
							if (entity != null){
								entity.HandleSlotBeginDrag(slotType, lootID, hostSlotPosition, slotPosition);
								entity.SetEquipOrDropActive(false, true);
								
								// refresh the storage slots to show which are available for the equipping action
								entity.RefreshStorageSlots();
							}
						}
					}
				}
			}
		}
	}
}
