/*
 * Switches the local player's weapon when a weapon-bar slot is pressed, choosing by the slot's
 * hotkey label text. Labels 1 to 3 select weapons, 4 melee, 5 throwable and 6 consumable. Nothing
 * happens outside a battle stage, without a local controller, or for any other label.
 */
namespace CS
{
	using UnityEngine;
	using CS;
	using UnityEngine.UI;
	using UnityEngine.EventSystems;

	public class InventorySwithWeaponClickable : MonoBehaviour, IPointerDownHandler {
		
		public GUIEntityWeaponBar.Slot mSlot;

		public void OnPointerDown(PointerEventData eventData){
			StageBattle actionStage = StageManager.Instance.GetCurrentStage() as StageBattle;
			if (actionStage != null){
				LocalController lc = actionStage.GetLocalController();
				if (lc != null){
					// The tests are independent ifs, but at most one can match because the label
					// has a single value.
					if (mSlot.mHotkey.text == "1"){
						lc.SwitchWeapon(ArmType.AT_WEAPON_1);
					}
					
					if (mSlot.mHotkey.text == "2"){
						lc.SwitchWeapon(ArmType.AT_WEAPON_2);
					}
					
					if (mSlot.mHotkey.text == "3"){
						lc.SwitchWeapon(ArmType.AT_WEAPON_3);
					}
					
					if (mSlot.mHotkey.text == "4"){
						lc.SwitchWeapon(ArmType.AT_MELEE);
					}
					
					if (mSlot.mHotkey.text == "5"){
						lc.SwitchWeapon(ArmType.AT_THROWABLE);
					}
					
					if (mSlot.mHotkey.text == "6"){
						lc.SwitchWeapon(ArmType.AT_CONSUMABLE);
					}
				}
			}
		}
	}
}
