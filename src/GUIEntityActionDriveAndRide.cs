/*
 * Provides one icon button that mounts the local unit into its focused seat, or unmounts it when
 * already mounted. Update sets the icon's label while mounted. The static ShowDriveInterface swaps
 * between the driving controls and the other action bars held on StageBattle.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace CS
{
    //驾驶与换座按钮
    public class GUIEntityActionDriveAndRide : GUIEntity
    {
        protected GameObject mWindow;
        /// <summary>
        /// Only stored by SetFocused; nothing in this class reads it.
        /// </summary>
        protected Doorway mDoorway;

        protected Image mIconDriveOrRide;

        public Text mAutoDOrR;

        public override void Initialise()
        {
            mWindow = UnityEngine.Object.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("ActionDriveAndRide"));
            mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);

            mIconDriveOrRide = mWindow.transform.Find("Icon").GetComponent<Image>();

            mIconDriveOrRide.gameObject.AddComponent<PointerUpHandler>().handler.AddListener(HandlePointerUp);

            mAutoDOrR = mWindow.transform.Find("Icon/rideordrive").GetComponent<Text>();
        }

        /// <summary>
        /// Each press looks up the battle stage's controller. An unmounted unit mounts into the
        /// focused seat only if the seat key is non-null. A mounted unit unmounts. A null unit does
        /// nothing. Outside a battle stage only Refresh runs.
        /// </summary>
        protected void HandlePointerUp(PointerEventData eventData)
        {
            StageBattle battleStage = StageManager.Instance.GetCurrentStage() as StageBattle;
            if (battleStage != null)
            {
                LocalController tempLocal = (battleStage as StageBattle).GetLocalController();
                if (tempLocal.mUnit != null && !tempLocal.mUnit.IsMounted())
                {
                    if (tempLocal.mFocusedSeat.Key != null)
                        tempLocal.Mount(tempLocal.mFocusedSeat.Key, tempLocal.mFocusedSeat.Value);
                }
                else if (tempLocal.mUnit != null)
                {
                    tempLocal.Unmount();
                }
            }
            Refresh();
        }

        /// <summary>
        /// One flag shows the driving set and hides the other three bars, or the reverse.
        /// </summary>
        public static void ShowDriveInterface( bool _active)
        {
            StageBattle.acdrive.SetWindowActive(_active);
            StageBattle.abGUI.SetWindowActive(!_active);
            StageBattle.wbGUI.SetWindowActive(!_active);
            StageBattle.actionWeapon.SetWindowActive(!_active);
        }

        /// <summary>
        /// Sets the label every frame while mounted. When not mounted, the label keeps whatever
        /// text it last had.
        /// </summary>
        public override void Update(float deltaTime)
        {
            StageBattle battleStage = StageManager.Instance.GetCurrentStage() as StageBattle;
            if (battleStage != null)
            {
                LocalController tempLocal = (battleStage as StageBattle).GetLocalController();
                if (tempLocal.mUnit != null && tempLocal.mUnit.IsMounted())
                {
                    SetTipText("下车");
                }
            }
        }

        public void SetTipText(string txt)
        {
            mAutoDOrR.text = txt;
        }
        public void SetLocal()
        {
            Refresh();
        }

        /// <summary>
        /// Empty, so the SetLocal and SetFocused calls to it change nothing on screen.
        /// </summary>
        public void Refresh()
        {
        }

        public void SetFocused(Doorway doorway)
        {
            mDoorway = doorway;
            Refresh();
        }

        public override void Destroy()
        {
            UnityEngine.Object.Destroy(mWindow);
        }


    }
}
