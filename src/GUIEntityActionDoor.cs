/*
 * Shows an open or close door button for the focused doorway, plus a toggle for automatic door
 * opening. SetFocused stores the doorway and calls Refresh, which sets the icons from the door's
 * state. While the static GUIEntityBattleSetting.AutoOpenDoor flag is set, Refresh also opens a
 * closed door itself. That flag is shared with other code and is changed here both by the toggle
 * and by a manual close.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace CS
{
    // action buttom model
    public class GUIEntityActionDoor : GUIEntity
    {
        protected GameObject mWindow;
        protected Doorway mDoorway;
        protected LocalController mLocal;


        protected Image mIconOpenDoor;
        protected Image mIconCloseDoor;
        protected Image mIconbackmask;

        /// <summary>
        /// Holds the button's GameObject, not the Button component.
        /// </summary>
        protected GameObject m_ButtonAutoOpenDoor;

        protected Text mAutoOpenText;

        public override void Initialise()
        {
            mWindow = UnityEngine.Object.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("ActionDoor"));
            mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);

            mIconOpenDoor = mWindow.transform.Find("backmask/open").GetComponent<Image>();
            mIconCloseDoor = mWindow.transform.Find("backmask/close").GetComponent<Image>();
            mIconbackmask = mWindow.transform.Find("backmask").GetComponent<Image>();

            m_ButtonAutoOpenDoor = mWindow.transform.Find("AutoOpenDoor").GetComponent<Button>().gameObject;
            mAutoOpenText = mWindow.transform.Find("AutoOpenDoor/Text").GetComponent<Text>();

            // Everything stays hidden until a doorway is focused.
            mIconOpenDoor.enabled = false;
            mIconCloseDoor.enabled = false;
            m_ButtonAutoOpenDoor.SetActive(false);

            // The open and close icons share one handler, which flips the door.
            mIconOpenDoor.gameObject.AddComponent<PointerUpHandler>().handler.AddListener(HandlePointerUp);
            mIconCloseDoor.gameObject.AddComponent<PointerUpHandler>().handler.AddListener(HandlePointerUp);

            m_ButtonAutoOpenDoor.AddComponent<PointerUpHandler>().handler.AddListener(HandlePointerUpAutoOpenDoor);
        }

        protected void HandlePointerUpAutoOpenDoor(PointerEventData eventData)
        {
            ToggleAutoOpenDoor();
        }

        /// <summary>
        /// A manual close also turns auto-open off; otherwise the next Refresh would reopen the
        /// door at once. A null doorway does nothing.
        /// </summary>
        protected void HandlePointerUp(PointerEventData eventData)
        {
            if (mDoorway == null)
                return;

            if (mDoorway.IsOpen())
            {
                mDoorway.Close();
                GUIEntityBattleSetting.AutoOpenDoor = false;
            }
            else
                mDoorway.Open();

            Refresh();
        }

        public void SetLocal(LocalController controller)
        {
            mLocal = controller;
            Refresh();
        }

        /// <summary>
        /// With no doorway, every element is hidden. An open door shows the close icon and leaves
        /// the auto button as it was. A closed door shows the open icon and the auto button. If
        /// auto-open is on, the door is opened during this call, but the icons keep the closed
        /// layout until the next Refresh.
        /// </summary>
        public void Refresh()
        {
            if (mDoorway == null)
            {
                mIconOpenDoor.enabled = false;
                mIconCloseDoor.enabled = false;
                m_ButtonAutoOpenDoor.SetActive(false);
                mIconbackmask.enabled = false;
                return;
            }

            if (mDoorway.IsOpen())
            {
                mIconOpenDoor.enabled = false;
                mIconbackmask.enabled = true;
                mIconCloseDoor.enabled = true;
            }
            else
            {
                m_ButtonAutoOpenDoor.SetActive(true);
                mIconOpenDoor.enabled = true;
                mIconCloseDoor.enabled = false;
                mIconbackmask.enabled = true;
                if (GUIEntityBattleSetting.AutoOpenDoor)
                {
                    mDoorway.Open();
                    // The label names the mode a press would switch to: the manual text while auto
                    // is on, the automatic text while it is off.
                    mAutoOpenText.text = "手动";
                }
                else
                {
                    mAutoOpenText.text = "自动";
                }
            }
        }

        public void SetFocused(Doorway doorway)
        {
            mDoorway = doorway;
            Refresh();
        }

        /// <summary>
        /// Turning auto-open on also flips the focused door (closes an open one, opens a closed
        /// one). Turning it off leaves the door alone. Neither case refreshes the icons.
        /// </summary>
        public void ToggleAutoOpenDoor()
        {
            if (GUIEntityBattleSetting.AutoOpenDoor)
            {
                GUIEntityBattleSetting.AutoOpenDoor = false;
                mAutoOpenText.text = "自动";
            }
            else
            {
                GUIEntityBattleSetting.AutoOpenDoor = true;
                mAutoOpenText.text = "手动";
                if (mDoorway == null)
                    return;

                if (mDoorway.IsOpen())
                    mDoorway.Close();
                else
                    mDoorway.Open();
            }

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
