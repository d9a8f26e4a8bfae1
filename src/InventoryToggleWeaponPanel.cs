/*
 * Clicking a panel toggle calls HandleToggleWeapon12 when its panel id is 0, and
 * HandleToggleWeapon34 for any other id.
 */
namespace CS
{
	using UnityEngine;
	using CS;
	using UnityEngine.UI;
	using UnityEngine.EventSystems;

	public class InventoryToggleWeaponPanel : MonoBehaviour, IPointerClickHandler {
		
		/// <summary>
		/// Starts at 0, so a toggle acts on the first pair until SetPanelId gives it another id.
		/// </summary>
		protected int mPanelId = 0;

		public void SetPanelId(int id)
		{
			mPanelId = id;
		}

		public void Click(int panelType){
			GUIEntityInventory entity = GUISystem.Instance.GetEntity<GUIEntityInventory>();
			if (entity != null){
				if (mPanelId == 0){
					entity.HandleToggleWeapon12();
				}else{
					entity.HandleToggleWeapon34();
				}
			}
		}

		public void OnPointerClick(PointerEventData eventData){
			Click(mPanelId);
		}
	}
}
