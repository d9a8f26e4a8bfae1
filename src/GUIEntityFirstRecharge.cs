/*
 * A modal popup for the first-recharge reward. Refresh chooses, from the local player's reward
 * status, whether Recharge or Receive is shown; it runs at the end of Initialise and can be called
 * again. Receive sends a request that carries only its message id. Recharge either opens an
 * external recharge page, or closes the popup and switches the system bar to its Recharge tab.
 */
namespace CS
{
    public class GUIEntityFirstRecharge : GUIEntity
        , GUIEntity.IModal, GUIEntity.IPopup
    {
        protected UnityEngine.GameObject mWindow;
        protected UnityEngine.UI.Button mButtonRecharge;
        protected UnityEngine.UI.Button mButtonReceive;

        public override void Initialise()
        {
            // create
            mWindow = UnityEngine.Object.Instantiate<UnityEngine.GameObject>(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<UnityEngine.GameObject>("FirstRecharge"));
            mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);

            UnityEngine.UI.Button buttonClose = mWindow.transform.Find("Panel/ButtonClose").GetComponent<UnityEngine.UI.Button>();
            buttonClose.gameObject.AddComponent<ButtonSoundHandler>();
            buttonClose.onClick.AddListener(HandleButtonCloseClicked);

            mButtonRecharge = mWindow.transform.Find("Panel/ButtonRecharge").GetComponent<UnityEngine.UI.Button>();
            Utility.AssembleStandardButton(mButtonRecharge, TextDataManager.Instance.GetData(15057));
            mButtonRecharge.onClick.AddListener(() =>
            {
                // Only for this publisher, when the last login channel matches this channel, does
                // it open the generated recharge URL; the popup then stays open.
                if (Defines.PUBLISHER == Publisher.PUB_YQ_UNITED)
                {
                    if (Utility.IsChannel(LocalPlayer.Instance.GetCachedInfo().mLastLoginAccountChannel, Defines.CHANNEL_7k7k))
                    {
                        Environment.Instance.OpenWindow(LocalPlayer.Instance.GenerateRechargeUrl());
                        return;
                    }
                }

                GUISystem.Instance.RemoveEntity<GUIEntityFirstRecharge>();

                // The system bar may not exist. In that case the popup simply closes and no tab is
                // selected.
                GUIEntitySystemBar entity = GUISystem.Instance.GetEntity<GUIEntitySystemBar>();
                if (entity != null)
                {
                    entity.SetTab(GUIEntitySystemBar.Tab.Recharge);
                }
            });

            mButtonReceive = mWindow.transform.Find("Panel/ButtonReceive").GetComponent<UnityEngine.UI.Button>();
            Utility.AssembleStandardButton(mButtonReceive, TextDataManager.Instance.GetData(TextDefines.TEXT_RECEIVE));
            mButtonReceive.onClick.AddListener(() => {
                // Clicking Receive does not change the buttons; they change only when Refresh is
                // called again.
                RequestFirstRechargeBonusReceive();
            });

            Refresh();
        }

        public override void Destroy()
        {
            UnityEngine.Object.Destroy(mWindow);
        }

        #region Events
        protected void HandleButtonCloseClicked()
        {
            GUISystem.Instance.RemoveEntity<GUIEntityFirstRecharge>();
        }
        #endregion

        public void Refresh() 
        {
            // Any status besides unreceivable or receivable hides both buttons, leaving only Close.
            if (LocalPlayer.Instance.GetFirstRechargeRewardStatus() == RewardStatus.RTS_UNRECEIVABLE)
            {
                mButtonRecharge.gameObject.SetActive(true);
                mButtonReceive.gameObject.SetActive(false);
            }
            else if (LocalPlayer.Instance.GetFirstRechargeRewardStatus() == RewardStatus.RTS_RECEIVABLE)
            {
                mButtonRecharge.gameObject.SetActive(false);
                mButtonReceive.gameObject.SetActive(true);
            }
            else
            {
                mButtonRecharge.gameObject.SetActive(false);
                mButtonReceive.gameObject.SetActive(false);
            }
        }

        #region Requests
        /// <summary>
        /// The payload is the message id alone; the server knows the player from the connection.
        /// </summary>
        public static void RequestFirstRechargeBonusReceive()
        {
            NetPacket packet = new NetPacket();

            packet.Push((ushort)NetMessage.MSG_FIRST_RECHARGE_BONUS_RECEIVE);
            packet.UpdateHeader();

            // send to world-server
            ServerProxyManager.Instance.GetWorldServerProxy().Send(packet.Base);
        }
        #endregion
    }
}
