/*
 * Shows one icon button; releasing a pointer on it asks the battle stage's local controller to
 * reload.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace CS
{
    public class GUIEntityActionEquipWeapon : GUIEntity
    {
        protected GameObject mWindow;
        protected LocalController mLocal;
        protected Image mIconEWeapon;
        

        public override void Initialise()
        {
            mWindow = UnityEngine.Object.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("EquiptWeapon"));
            mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);

            mIconEWeapon = mWindow.transform.Find("eweapon").GetComponent<Image>();

            mIconEWeapon.gameObject.AddComponent<PointerUpHandler>().handler.AddListener(HandlePointerUp);
        }

        public void SetWindowActive(bool active)
        {
            mWindow.SetActive(active);

        }
    
        /// <summary>
        /// Uses the stage's current controller rather than mLocal, and does nothing outside a
        /// battle stage.
        /// </summary>
        protected void HandlePointerUp(PointerEventData eventData)
        {
            StageBattle battleStage = StageManager.Instance.GetCurrentStage() as StageBattle;
            if (battleStage != null)
            {
                LocalController tempLocal = (battleStage as StageBattle).GetLocalController();
                tempLocal.Reload();
            }
        }


        /// <summary>
        /// The stored controller is not read here, and the Refresh it calls is empty.
        /// </summary>
        public void SetLocal(LocalController controller)
        {
            mLocal = controller;
            Refresh();
        }

        public void Refresh()
        {
        }

        public override void Destroy()
        {
            UnityEngine.Object.Destroy(mWindow);
        }

        public override void Update(float deltaTime)
        {

        }
    }
}
