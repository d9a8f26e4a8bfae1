/*
 * Builds a two-tab switcher window over the friend list and the notification list. Initialise
 * creates the window, wires the Friend, Notification and Fold buttons, then calls ToggleEntity for
 * GUIEntitySocial and GUIEntityNotification. Destroy removes both of them again, so both panels
 * share this entity's lifetime. Each tab handler restyles both tab buttons, shows its own panel
 * and hides the other one.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;


namespace CS
{
    public class GUIEntitySocialSwitch : GUIEntity
    {
        protected GameObject mWindow;
        /// <summary>
        /// Shown only when the notification manager holds notifications. It is set only in
        /// RefreshNotification, so callers must invoke that method after the notification list
        /// changes.
        /// </summary>
        protected Image mNotificationBadge;


        public GUIEntitySocialSwitch()
        {
        }


        public override void Initialise()
        {
            // window
            mWindow = GameObject.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("SocialSwitch")) as GameObject;
            mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);

            Button buttonFriend = mWindow.transform.Find("Friend").GetComponent<Button>();
            buttonFriend.gameObject.AddComponent<ButtonSoundHandler>();
            buttonFriend.onClick.AddListener(HandleButtonFriendClicked);

            Button buttonNotification = mWindow.transform.Find("Notification").GetComponent<Button>();
            buttonNotification.gameObject.AddComponent<ButtonSoundHandler>();
            buttonNotification.onClick.AddListener(HandleButtonNotificationClicked);

            Button buttonFold = mWindow.transform.Find("ButtonFold").GetComponent<Button>();
            buttonFold.gameObject.AddComponent<ButtonSoundHandler>();
            buttonFold.onClick.AddListener(HandleButtonFoldClicked);
            
            mNotificationBadge = mWindow.transform.Find("NotificationBadge").GetComponent<Image>();

            // others
            GUISystem.Instance.ToggleEntity<GUIEntitySocial>();
            GUISystem.Instance.ToggleEntity<GUIEntityNotification>();

            // This must come after both ToggleEntity calls, because the handler finds the panels
            // through GetEntity. It starts the window on the friend tab, with the notification
            // panel hidden.
            HandleButtonFriendClicked();
            // Syncs the badge with the current notification count, so it does not keep whatever
            // state the prefab had.
            RefreshNotification();
        }


        public override void Destroy()
        {
            GameObject.Destroy(mWindow);
            // Both close paths go through RemoveEntity of this type: the Fold button and the
            // social window's close button. Either way they reach this point and tear down both
            // panels.
            GUISystem.Instance.RemoveEntity<GUIEntitySocial>();
            GUISystem.Instance.RemoveEntity<GUIEntityNotification>();
        }


        protected void HandleButtonFriendClicked()
        {
            // The selected tab gets the highlight sprite with black text and icon, and the other
            // tab gets the normal sprite with white. HandleButtonNotificationClicked mirrors this
            // exactly, so any styling change has to be made in both handlers.
            mWindow.transform.Find("Friend").gameObject.GetComponent<Image>().sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>("CS_UI_Inventory_ButtonHighlight");
            mWindow.transform.Find("Notification").gameObject.GetComponent<Image>().sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>("CS_UI_Inventory_ButtonNormal");

            mWindow.transform.Find("Friend/Text").gameObject.GetComponent<Text>().color = new Color32(0, 0, 0, 255);
            mWindow.transform.Find("Notification/Text").gameObject.GetComponent<Text>().color = new Color32(255, 255, 255, 255);

            mWindow.transform.Find("Friend/Icon").gameObject.GetComponent<Image>().color = new Color32(0, 0, 0, 255);
            mWindow.transform.Find("Notification/Icon").gameObject.GetComponent<Image>().color = new Color32(255, 255, 255, 255);

            // This handler shows the friend panel and hides the notification panel. If GetEntity
            // returns null for either one, that step is skipped and the tab styling still changes.
            GUIEntitySocial entity = GUISystem.Instance.GetEntity<GUIEntitySocial>();
            if (entity != null)
            {
                entity.Show(true);
            }

            GUIEntityNotification entityNotification = GUISystem.Instance.GetEntity<GUIEntityNotification>();
            if (entityNotification != null)
            {
                entityNotification.Show(false);
            }
        }


        protected void HandleButtonNotificationClicked()
        {
            mWindow.transform.Find("Friend").gameObject.GetComponent<Image>().sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>("CS_UI_Inventory_ButtonNormal");
            mWindow.transform.Find("Notification").gameObject.GetComponent<Image>().sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>("CS_UI_Inventory_ButtonHighlight");

            mWindow.transform.Find("Friend/Text").gameObject.GetComponent<Text>().color = new Color32(255, 255, 255, 255);
            mWindow.transform.Find("Notification/Text").gameObject.GetComponent<Text>().color = new Color32(0, 0, 0, 255);

            mWindow.transform.Find("Friend/Icon").gameObject.GetComponent<Image>().color = new Color32(255, 255, 255, 255);
            mWindow.transform.Find("Notification/Icon").gameObject.GetComponent<Image>().color = new Color32(0, 0, 0, 255);

            GUIEntitySocial entity = GUISystem.Instance.GetEntity<GUIEntitySocial>();
            if (entity != null)
            {
                entity.Show(false);
            }

            GUIEntityNotification entityNotification = GUISystem.Instance.GetEntity<GUIEntityNotification>();
            if (entityNotification != null)
            {
                entityNotification.Show(true);
            }
        }


        /// <summary>
        /// Removing this entity runs Destroy, which also removes the friend and notification
        /// panels.
        /// </summary>
        protected void HandleButtonFoldClicked()
        {
            GUISystem.Instance.RemoveEntity<GUIEntitySocialSwitch>();
        }


        /// <summary>
        /// This lets other entities pick a tab without a click. For example, the social bar calls
        /// ActiveFriendUI right after toggling this entity.
        /// </summary>
        public void ActiveFriendUI()
        {
            HandleButtonFriendClicked();
        }


        public void ActiveNotificationUI()
        {
            HandleButtonNotificationClicked();
        }


        public void RefreshNotification()
        {
            // The badge is shown when the count is above zero: with zero notifications it is
            // hidden, and with three it is visible.
            mNotificationBadge.enabled = LocalPlayer.Instance.GetNotificationManager().GetNotifications().Count > 0;
        }
    }
}
