/*
 * Lets a slot inside a scroll view either scroll the list or start an item drag, deciding from how
 * far the pointer has travelled. Begin and drag events go to the ScrollRect until the pointer has
 * moved more than 60 pixels sideways while staying under 150 pixels vertically. At that point a
 * slot drag starts on the inventory GUI entity, and later moves go only to that entity. Ending the
 * gesture closes any slot drag first and then always ends the scroll.
 */
using UnityEngine;

namespace CS
{
	using UnityEngine.UI;
	using UnityEngine.EventSystems;

	public class InventoryScrollViewSlotDraggable : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler {

		/// <summary>
		/// One of the inventory slot wrapper objects; any class that DragBegin does not test for is
		/// reported with type IST_NONE.
		/// </summary>
		public object mSlot;
		public ScrollRect mScrollRect;

		/// <summary>
		/// True once the threshold has been crossed in the current gesture; cleared at begin and at
		/// end so every gesture decides again.
		/// </summary>
		private bool mIsDragBegin = false;
		/// <summary>
		/// Screen-pixel limits compared against Input.mousePosition. For example, 80 right and 40
		/// up starts an item drag, but 80 right and 200 up keeps scrolling.
		/// </summary>
		protected float mHorizontalThresher = 60.0f;
		protected float mVerticalThresher = 150.0f;
		private Vector2 mTouchPoint = new Vector2();

		public void OnBeginDrag(PointerEventData eventData){
			if (mScrollRect != null){
				mScrollRect.OnBeginDrag(eventData);
			}
			// The start point comes from Input.mousePosition, in the same space that OnDrag reads.
			mTouchPoint = Input.mousePosition;
			mIsDragBegin = false;
		}
		
		public void OnDrag(PointerEventData eventData){
			if (!mIsDragBegin){
				Vector2 touchPoint = Input.mousePosition;
				float deltaX = Mathf.Abs(touchPoint.x - mTouchPoint.x);
				float deltaY = Mathf.Abs(touchPoint.y - mTouchPoint.y);
				
				// Both limits must hold: a mostly sideways move picks up the item, while a steep
				// move is left to the list.
				if (deltaX > mHorizontalThresher && deltaY < mVerticalThresher){
					mIsDragBegin = true;					
					DragBegin();
				}
				
				// This runs even on the move that crosses the threshold, so the ScrollRect sees
				// one last drag step.
				if (mScrollRect != null){
					mScrollRect.OnDrag(eventData);
				}
			}
			else{
				// From here until the end, the ScrollRect receives no OnDrag calls and the slot
				// drag gets every move.
				Drag(eventData);
			}
		}
		
		public void OnEndDrag(PointerEventData eventData){
			if (mIsDragBegin){
				DragEnd();
				mIsDragBegin = false;
			}
			
			// The ScrollRect gets its end event even when item dragging took over, pairing the
			// OnBeginDrag it received.
			if (mScrollRect != null){
				mScrollRect.OnEndDrag(eventData);
			}
		}
		
		/// <summary>
		/// Converts mSlot into a slot type, loot ID, host position and slot position; the first
		/// matching class test wins, and unset values stay 0.
		/// </summary>
		private void DragBegin()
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
				// Only attachments set a host position: the position of the weapon slot that holds
				// the attachment.
				hostSlotPosition = slot.GetHostSlot().GetPosition();
				slotPosition = slot.GetSlot().GetPosition();
			}
			
			GUIEntityInventory entity = GUISystem.Instance.GetEntity<GUIEntityInventory>();
			if (entity != null){
				entity.HandleSlotBeginDrag(slotType, lootID, hostSlotPosition, slotPosition);
			}
		}
		
		private void Drag(PointerEventData eventData)
		{
			GUIEntityInventory entity = GUISystem.Instance.GetEntity<GUIEntityInventory>();
			
			if (entity != null){
				entity.HandleSlotDrag(eventData);
			}
		}
		
		private void DragEnd()
		{
			GUIEntityInventory entity = GUISystem.Instance.GetEntity<GUIEntityInventory>();
			
			if (entity != null){
				entity.HandleSlotEndDrag();
				
				// Only storage slots hide the equip and drop controls and redraw the storage slots
				// after the drag.
				if (mSlot is GUIEntityInventory.StorageSlot){
					entity.SetEquipOrDropActive(false);
					entity.RefreshStorageSlots();
				}
			}
			
			// The action bag refresh runs even when no inventory entity is open.
			if (StageBattle.actionBag != null){
				StageBattle.actionBag.RefreshBagProcess();
			}
		}
	}
}
