using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
#if !SERVER
#endif


namespace CS
{
    public class GUIEntitySocialBar : GUIEntity
    {
        protected GameObject mWindow;
        protected Image mNotificationBadge;
        protected Image mSocialBadge;


        public GUIEntitySocialBar()
        {
        }
        
        
        public override void Initialise()
        {
            mWindow = GameObject.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("SocialBar")) as GameObject;
            mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);

            Button buttonSocial = mWindow.transform.Find("ButtonSocial").GetComponent<Button>();
            buttonSocial.gameObject.AddComponent<ButtonSoundHandler>();
            Text textSocialTitle = buttonSocial.transform.Find("Text").GetComponent<Text>();
            textSocialTitle.text = TextDataManager.Instance.GetData(10197);
            buttonSocial.onClick.AddListener(HandleButtonSocialClicked);
            mSocialBadge = buttonSocial.transform.Find("SocialBadge").GetComponent<Image>();
            mSocialBadge.enabled = false;

            Button buttonNotification = mWindow.transform.Find("ButtonNotification").GetComponent<Button>();
            buttonNotification.gameObject.AddComponent<ButtonSoundHandler>();
            Text textNotificationTitle = buttonNotification.transform.Find("Text").GetComponent<Text>();
            textNotificationTitle.text = TextDataManager.Instance.GetData(10198);
            buttonNotification.onClick.AddListener(HandleButtonNotificationClicked);
            mNotificationBadge = buttonNotification.transform.Find("NotificationBadge").GetComponent<Image>();
            mNotificationBadge.enabled = false;

            Refresh();
            RefreshMail();
        }


        public override void Destroy()
        {
            GameObject.Destroy(mWindow);
        }


        public override void Update(float deltaTime)
        {
        }


        public void Refresh()
        {
            mSocialBadge.enabled = LocalPlayer.Instance.GetNotificationManager().GetNotifications().Count > 0;
        }


        public void RefreshMail()
        {
            mNotificationBadge.enabled = LocalPlayer.Instance.GetMailManager().GetNumMails() > 0;
        }


        protected void HandleButtonSocialClicked()
        {
            GUIEntitySocialSwitch entity = GUISystem.Instance.ToggleEntity<GUIEntitySocialSwitch>();
            if (entity != null)
                entity.ActiveFriendUI();
        }


        protected void HandleButtonNotificationClicked()
        {
            GUIEntitySystemBar entity = GUISystem.Instance.GetEntity<GUIEntitySystemBar>();
            if (entity != null)
                entity.SetTab(GUIEntitySystemBar.Tab.Mail);
        }
    }
}
