/*
 * Shows a window with the local player's online and offline time, which is recomputed every frame
 * from the account info and the world server's clock. The title, status text and OK label depend
 * on whether the account's mIdentified flag equals 1. When that flag is 1, OK may open a
 * publisher- or channel-specific page and then shows a message box. Both buttons end by removing
 * this entity from the GUI system, which then calls Destroy to free the window.
 */
using UnityEngine;

using UnityEngine.UI;
using UnityEngine.Events;

namespace CS
{
    public class GUIEntityAntiAddiction : GUIEntity
    {
        public GUIEntityAntiAddiction()
            : base()
        {
        }

        public override void Initialise()
        {
            mWindow = Object.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("AntiAddiction"));
            mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);

            // StateText is only written during setup, so it is kept local; the fields hold only
            // what Refresh and the click handlers touch later.
            Text StateText = mWindow.transform.Find("Panel/Title0").GetComponent<Text>();
            mTitle = mWindow.transform.Find("Panel/Title").GetComponent<Text>();
            mTime = mWindow.transform.Find("Panel/Time").GetComponent<Text>();
            Text rule = mWindow.transform.Find("Panel/Rule").GetComponent<Text>();
            rule.text = TextDataManager.Instance.GetData(15097);
            mButtonOK = mWindow.transform.Find("Panel/ButtonOK").GetComponent<Button>();
            Utility.AssembleStandardButton(mButtonOK, TextDataManager.Instance.GetData(TextDefines.TEXT_OK));
            mButtonOK.onClick.AddListener(HandleButtonOKClicked);
            mButtonCancel = mWindow.transform.Find("Panel/ButtonCancel").GetComponent<Button>();
            Utility.AssembleStandardButton(mButtonCancel, TextDataManager.Instance.GetData(TextDefines.TEXT_CANCEL));
            mButtonCancel.onClick.AddListener(HandleButtonCancelClicked);

            // Only the exact value 1 counts as identified; any other value selects the second
            // title text.
            uint textID = (LocalPlayer.Instance.GetAccountInfo().mIdentified == 1) ? (uint)15098 : (uint)15099;
            mTitle.text = TextDataManager.Instance.GetData(textID);
            if (LocalPlayer.Instance.GetAccountInfo().mIdentified == 1)
            {
                StateText.text = TextDataManager.Instance.GetData(10279);
                // The standard button label set above is overwritten here, so identified accounts
                // see a different OK caption.
                mButtonOK.transform.Find("Text").GetComponent<Text>().text = TextDataManager.Instance.GetData(10280);
            }
            else
            {
                StateText.text = TextDataManager.Instance.GetData(15100);
            }

            // Called once here so the time text is filled before the first Update.
            Refresh();
        }

        public override void Destroy()
        {
            Object.Destroy(mWindow);
        }

        public override void Update(float deltaTime)
        {
            Refresh();
        }

        protected void Refresh()
        {
            long onlineTime = LocalPlayer.Instance.GetAccountInfo().mOnlineTime;
            long offlineTime = LocalPlayer.Instance.GetAccountInfo().mOfflineTime;

            WorldServerProxy serverProxy = ServerProxyManager.Instance.GetWorldServerProxy();

            if (serverProxy != null)
            {
                // The session time is the server's current time minus the last login time, added
                // to the stored online total. For example, a stored 3600 with real time 5000 and
                // last login 4000 gives 4600.
                long updateTime = serverProxy.GetRealTime() - LocalPlayer.Instance.GetAccountInfo().mLastLoginTime;

                // If the server clock reads earlier than the login time, the difference is clamped
                // to zero so the total never drops below the stored value.
                if (updateTime < 0)
                {
                    updateTime = 0;
                }

                onlineTime += updateTime;
            }
            mTime.text = string.Format(TextDataManager.Instance.GetData(15096), Utility.GetTimeString(onlineTime), Utility.GetTimeString(offlineTime));
        }

        protected void HandleButtonOKClicked()
        {
            if (LocalPlayer.Instance.GetAccountInfo().mIdentified == 1)
            {
                if (Utility.IsQQGamePublisher(Defines.PUBLISHER))
                {
                    Environment.Instance.OpenWindow(Defines.ACCOUNT_IDENTIFIED_URL_QQGAME);
                }
                else if (Defines.PUBLISHER == Publisher.PUB_YQ_UNITED)
                {
                    if (Utility.IsChannel(LocalPlayer.Instance.GetCachedInfo().mLastLoginAccountChannel, Defines.CHANNEL_4399))
                    {
                        Environment.Instance.OpenWindow(Defines.ACCOUNT_IDENTIFIED_URL_4399);
                    }
                }
                
                // Shown for identified accounts whether or not a page was opened above.
                Messagebox msg = MessageboxManager.Instance.Show(TextDataManager.Instance.GetData(15091), Messagebox.Buttons.OK);
            }

            GUISystem.Instance.RemoveEntity<GUIEntityAntiAddiction>();
        }

        protected void HandleButtonCancelClicked()
        {
            GUISystem.Instance.RemoveEntity<GUIEntityAntiAddiction>();
        }

        protected GameObject mWindow;
        protected Text mTitle;
        protected Text mTime;
        protected Button mButtonOK;
        protected Button mButtonCancel;
    }
}
