/*
 * Provides on-screen driving buttons. A left window holds W and S and a right window holds A and
 * D. Each button sends a start message to mLocal.DriveVehicle on press and the matching end
 * message on release, so holding a button gives one start/end pair. Both windows start hidden and
 * appear only through SetWindowActive. Setup must run before any press, because the handlers use
 * mLocal without a null check.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace CS
{
    public class GUIEntityActionDrive : GUIEntity
    {

        protected GameObject mMotionWindow;
        protected GameObject mMotionWindowRight;
        protected LocalController mLocal;
        protected Image mA;
        protected Image mW;
        protected Image mS;
        protected Image mD;

        public override void Initialise()
        {
            mMotionWindow = UnityEngine.Object.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("CompassDriveLeft"));
            mMotionWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);

            mMotionWindowRight = UnityEngine.Object.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("CompassDriveRight"));
            mMotionWindowRight.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);

            // Every button gets both a PointerUp and a PointerDown handler, so no start message is
            // left without its end message on release.
            mA = mMotionWindowRight.transform.Find("A").GetComponent<Image>();
            mA.gameObject.AddComponent<PointerUpHandler>().handler.AddListener(HandlePointerAUp);
            mA.gameObject.AddComponent<PointerDownHandler>().handler.AddListener(HandlePointerADown);

            mW = mMotionWindow.transform.Find("W").GetComponent<Image>();
            mW.gameObject.AddComponent<PointerUpHandler>().handler.AddListener(HandlePointerWUp);
            mW.gameObject.AddComponent<PointerDownHandler>().handler.AddListener(HandlePointerWDown);

            mS = mMotionWindow.transform.Find("S").GetComponent<Image>();
            mS.gameObject.AddComponent<PointerUpHandler>().handler.AddListener(HandlePointerSUp);
            mS.gameObject.AddComponent<PointerDownHandler>().handler.AddListener(HandlePointerSDown);

            mD = mMotionWindowRight.transform.Find("D").GetComponent<Image>();
            mD.gameObject.AddComponent<PointerUpHandler>().handler.AddListener(HandlePointerDUp);
            mD.gameObject.AddComponent<PointerDownHandler>().handler.AddListener(HandlePointerDDown);

            // Driving controls start hidden.
            mMotionWindow.SetActive(false);
            mMotionWindowRight.SetActive(false);
        }

        public void SetWindowActive(bool active)
        {
            mMotionWindow.SetActive(active);
            mMotionWindowRight.SetActive(active);
        }

        /// <summary>
        /// A maps to left, W to forward, S to back and D to right.
        /// </summary>
        protected void HandlePointerADown(PointerEventData eventData)
        {
            mLocal.DriveVehicle(NetMessage.MSG_DRIVE_LEFT_START);
        }

        protected void HandlePointerAUp(PointerEventData eventData)
        {
            mLocal.DriveVehicle(NetMessage.MSG_DRIVE_LEFT_END);
        }

        protected void HandlePointerWDown(PointerEventData eventData)
        {
            mLocal.DriveVehicle(NetMessage.MSG_DRIVE_FORWARD_START);
        }

        protected void HandlePointerWUp(PointerEventData eventData)
        {
            mLocal.DriveVehicle(NetMessage.MSG_DRIVE_FORWARD_END);
        }

        protected void HandlePointerSDown(PointerEventData eventData)
        {
            mLocal.DriveVehicle(NetMessage.MSG_DRIVE_BACK_START);
        }

        protected void HandlePointerSUp(PointerEventData eventData)
        {
            mLocal.DriveVehicle(NetMessage.MSG_DRIVE_BACK_END);
        }

        protected void HandlePointerDDown(PointerEventData eventData)
        {
            mLocal.DriveVehicle(NetMessage.MSG_DRIVE_RIGHT_START);
        }

        protected void HandlePointerDUp(PointerEventData eventData)
        {
            mLocal.DriveVehicle(NetMessage.MSG_DRIVE_RIGHT_END);
        }

        public override void Destroy()
        {
            UnityEngine.Object.Destroy(mMotionWindow);
            UnityEngine.Object.Destroy(mMotionWindowRight);
        }

        /// <summary>
        /// Only stores the controller; nothing is registered on it.
        /// </summary>
        public void Setup(LocalController local)
        {
            mLocal = local;
        }
    }
}
