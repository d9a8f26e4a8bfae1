/*
 * Builds a reward window with four privilege rows: beginner, daily, year daily and super daily.
 * Each row shows a money reward and a receive button. Initialise fills every text and wires every
 * button, then calls Refresh. Refresh hides the receive button of each reward that LocalPlayer
 * reports as received, and sets the daily amount from the player's level. A click on a receive
 * button first checks LocalPlayer's receivable flag. If the flag is false it shows a message box;
 * otherwise it sends a one-field request packet to the world server. Purchase and website clicks
 * open links through Environment.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace CS {
	public class GUIEntityQQBlueVip : GUIEntity {
		protected GameObject mWindow;

		protected Transform mItemBeginner;
		protected RewardItem mItemBeginnerReward;
		protected Button mItemBeginnerButtonReceive;

		protected Transform mItemDaily;
		protected RewardItem mItemDailyReward;
		protected Button mItemDailyButtonReceive;

		protected Transform mItemYearDaily;
		protected RewardItem mItemYearDailyReward;
		protected Button mItemYearDailyButtonReceive;

		protected Transform mItemSuperDaily;
		protected RewardItem mItemSuperDailyReward;
		protected Button mItemSuperDailyButtonReceive;

		public GUIEntityQQBlueVip() {}

		/// <summary>
		/// Refresh and every click handler use the fields assigned here, so this must run before
		/// any of them.
		/// </summary>
		public override void Initialise() {
			// instantiate window
			GameObject prefab = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("QQBlueVip");
			this.mWindow = UnityEngine.Object.Instantiate<GameObject>(prefab);
			this.mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);

			// register common events
			Button buttonClose = this.mWindow.transform.Find("Panel/ButtonClose").GetComponent<Button>();
			buttonClose.onClick.AddListener(this.HandleButtonCloseClicked);

			// title
			this.mWindow.transform.Find("Panel/TitleBG/Title").GetComponent<Text>().text = TextDataManager.Instance.GetData(10143);

			// Fills six tip lines with consecutive text ids: i = 0 sets Text_0 to 10144, and i = 5
			// sets Text_5 to 10149.
			for (int i = 0; i < 6; ++i)
				this.mWindow.transform.Find("Panel/TipBG/Text_" + i.ToString()).GetComponent<Text>().text = TextDataManager.Instance.GetData((uint)(10144 + i));

			// beginner privilege
			this.mItemBeginner = this.mWindow.transform.Find("Panel/Scroll View/Viewport/Content/ItemBeginner");
			this.mItemBeginner.Find("Title").GetComponent<Text>().text = TextDataManager.Instance.GetData(10150);
			this.mItemBeginner.Find("ReceivedBG/Text").GetComponent<Text>().text = TextDataManager.Instance.GetData(TextDefines.TEXT_RECEIVED);
			this.mItemBeginnerReward = new RewardItem();
			// Each row's reward widget is placed at anchored offset (265, -10) inside its row and
			// named "RewardItem".
			this.mItemBeginnerReward.Setup(this.mItemBeginner, new Vector2(265, -10), "RewardItem");
			this.mItemBeginnerReward.SetReward(RewardType.RT_MOENY, 0, (uint)Defines.QQ_BLUE_VIP_REWARD_BEGINNER);
			this.mItemBeginnerButtonReceive = this.mItemBeginner.Find("ButtonReceive").GetComponent<Button>();
			this.mItemBeginnerButtonReceive.onClick.AddListener(this.HandleButtonBeginnerReceiveClicked);
			this.mItemBeginnerButtonReceive.transform.Find("Text").GetComponent<Text>().text = TextDataManager.Instance.GetData(TextDefines.TEXT_RECEIVE);

			// daily privilege
			this.mItemDaily = this.mWindow.transform.Find("Panel/Scroll View/Viewport/Content/ItemDaily");
			this.mItemDaily.Find("Title").GetComponent<Text>().text = TextDataManager.Instance.GetData(10151);
			this.mItemDaily.Find("Description").GetComponent<Text>().text = TextDataManager.Instance.GetData(10156);
			this.mItemDaily.Find("ReceivedBG/Text").GetComponent<Text>().text = TextDataManager.Instance.GetData(TextDefines.TEXT_RECEIVED);
			this.mItemDailyReward = new RewardItem();
			this.mItemDailyReward.Setup(this.mItemDaily, new Vector2(265, -10), "RewardItem");
			// This base amount is only the starting value. The Refresh call at the end of
			// Initialise replaces it with the level-adjusted amount.
			this.mItemDailyReward.SetReward(RewardType.RT_MOENY, 0, (uint)Defines.QQ_BLUE_VIP_REWARD_DAILY_BASE);
			this.mItemDailyButtonReceive = this.mItemDaily.Find("ButtonReceive").GetComponent<Button>();
			this.mItemDailyButtonReceive.onClick.AddListener(this.HandleButtonDailyReceiveClicked);
			this.mItemDailyButtonReceive.transform.Find("Text").GetComponent<Text>().text = TextDataManager.Instance.GetData(TextDefines.TEXT_RECEIVE);

			// year daily privilege
			this.mItemYearDaily = this.mWindow.transform.Find("Panel/Scroll View/Viewport/Content/ItemYearDaily");
			this.mItemYearDaily.Find("Title").GetComponent<Text>().text = TextDataManager.Instance.GetData(10153);
			this.mItemYearDaily.Find("ReceivedBG/Text").GetComponent<Text>().text = TextDataManager.Instance.GetData(TextDefines.TEXT_RECEIVED);
			this.mItemYearDailyReward = new RewardItem();
			this.mItemYearDailyReward.Setup(this.mItemYearDaily, new Vector2(265, -10), "RewardItem");
			this.mItemYearDailyReward.SetReward(RewardType.RT_MOENY, 0, (uint)Defines.QQ_BLUE_VIP_REWARD_YEAR_DAILY);
			this.mItemYearDailyButtonReceive = this.mItemYearDaily.Find("ButtonReceive").GetComponent<Button>();
			this.mItemYearDailyButtonReceive.onClick.AddListener(this.HandleButtonYearDailyReceiveClicked);
			this.mItemYearDailyButtonReceive.transform.Find("Text").GetComponent<Text>().text = TextDataManager.Instance.GetData(TextDefines.TEXT_RECEIVE);

			// super daily privilege
			this.mItemSuperDaily = this.mWindow.transform.Find("Panel/Scroll View/Viewport/Content/ItemSuperDaily");
			this.mItemSuperDaily.Find("Title").GetComponent<Text>().text = TextDataManager.Instance.GetData(10152);
			this.mItemSuperDaily.Find("ReceivedBG/Text").GetComponent<Text>().text = TextDataManager.Instance.GetData(TextDefines.TEXT_RECEIVED);
			this.mItemSuperDailyReward = new RewardItem();
			this.mItemSuperDailyReward.Setup(this.mItemSuperDaily, new Vector2(265, -10), "RewardItem");
			this.mItemSuperDailyReward.SetReward(RewardType.RT_MOENY, 0, (uint)Defines.QQ_BLUE_VIP_REWARD_SUPER_DAILY);
			this.mItemSuperDailyButtonReceive = this.mItemSuperDaily.Find("ButtonReceive").GetComponent<Button>();
			this.mItemSuperDailyButtonReceive.onClick.AddListener(this.HandleButtonSuperDailyReceiveClicked);
			this.mItemSuperDailyButtonReceive.transform.Find("Text").GetComponent<Text>().text = TextDataManager.Instance.GetData(TextDefines.TEXT_RECEIVE);

			// purchase
			Button buttonPurchase = this.mWindow.transform.Find("Panel/ButtonPurchase").GetComponent<Button>();
			buttonPurchase.onClick.AddListener(this.HandleButtonPurchaseClicked);
			buttonPurchase.transform.Find("Text").GetComponent<Text>().text = TextDataManager.Instance.GetData(10154);

			// goto official website
			Text websiteText = this.mWindow.transform.Find("Panel/Website").GetComponent<Text>();
			websiteText.text = TextDataManager.Instance.GetData(10155);
			// The website label is plain Text with no Button. The added PointerClickHandler is
			// what routes a click on it to HandleTextLinkClicked.
			websiteText.gameObject.AddComponent<PointerClickHandler>().handler.AddListener(this.HandleTextLinkClicked);

			// Refreshing here means the receive buttons match the received flags as soon as the
			// window appears.
			this.Refresh();
		}

		public override void Destroy() {
			UnityEngine.Object.Destroy(this.mWindow);
		}

		public override void Update(float deltaTime) {
		}

		/// <summary>
		/// Hiding a receive button once its reward is received keeps a second request for the same
		/// reward from being sent. Call this again after the received flags change, because nothing
		/// else updates the buttons.
		/// </summary>
		public void Refresh() {
			// refresh beginner privilege
			this.mItemBeginnerButtonReceive.gameObject.SetActive(!LocalPlayer.Instance.IsQQBlueVipRewardBeginnerReceived());

			// refresh daily privilege
			int levelBounded = Mathf.Clamp((int)LocalPlayer.Instance.GetQQBlueVipInfo().mLevel, (int)Defines.QQ_BLUE_VIP_LEVEL_MIN, (int)Defines.QQ_BLUE_VIP_LEVEL_MAX);
			// The level is clamped to the min..max range before use. A level above the maximum
			// pays base + extra × max. If base were 100, extra 10 and the clamped level 3, the row
			// would show 130.
			long reward = Defines.QQ_BLUE_VIP_REWARD_DAILY_BASE + (Defines.QQ_BLUE_VIP_REWARD_DAILY_EXTRA * levelBounded);
			this.mItemDailyReward.SetReward(RewardType.RT_MOENY, 0, (uint)reward);
			this.mItemDailyButtonReceive.gameObject.SetActive(!LocalPlayer.Instance.IsQQBlueVipRewardDailyReceived());

			// refresh year daily privilege
			this.mItemYearDailyButtonReceive.gameObject.SetActive(!LocalPlayer.Instance.IsQQBlueVipRewardYearDailyReceived());

			// refresh super daily privilege
			this.mItemSuperDailyButtonReceive.gameObject.SetActive(!LocalPlayer.Instance.IsQQBlueVipRewardSuperDailyReceived());
		}

		protected void HandleButtonCloseClicked() {
			// Only removes the entity through GUISystem; the window itself is destroyed in
			// Destroy.
			GUISystem.Instance.RemoveEntity<GUIEntityQQBlueVip>();
		}

		/// <summary>
		/// When the reward is not receivable, the player gets message 10160 with no buttons and
		/// nothing is sent. Otherwise the request goes out. The three handlers below follow the
		/// same pattern with their own flags.
		/// </summary>
		protected void HandleButtonBeginnerReceiveClicked() {
			if (!LocalPlayer.Instance.IsQQBlueVipRewardBeginnerReceivable())
				MessageboxManager.Instance.Show(TextDataManager.Instance.GetData(10160), Messagebox.Buttons.None);
			else
				RequestReceiveBeginnerReward();
		}

		protected void HandleButtonDailyReceiveClicked() {
			if (!LocalPlayer.Instance.IsQQBlueVipRewardDailyReceivable())
				MessageboxManager.Instance.Show(TextDataManager.Instance.GetData(10160), Messagebox.Buttons.None);
			else
				RequestReceiveDailyReward();
		}

		protected void HandleButtonYearDailyReceiveClicked() {
			if (!LocalPlayer.Instance.IsQQBlueVipRewardYearDailyReceivable())
				MessageboxManager.Instance.Show(TextDataManager.Instance.GetData(10160), Messagebox.Buttons.None);
			else
				RequestReceiveYearDailyReward();
		}

		protected void HandleButtonSuperDailyReceiveClicked() {
			if (!LocalPlayer.Instance.IsQQBlueVipRewardSuperDailyReceivable())
				MessageboxManager.Instance.Show(TextDataManager.Instance.GetData(10160), Messagebox.Buttons.None);
			else
				RequestReceiveSuperDailyReward();
		}

		protected void HandleButtonPurchaseClicked() {
			// The purchase URL is a format string whose placeholder is filled with the player's
			// cached last login server.
			Environment.Instance.OpenWindowInWebBox(String.Format(Defines.BLUE_VIP_PURCHASE_URL, LocalPlayer.Instance.GetCachedInfo().mLastLoginServer));
		}

		/// <summary>
		/// The pointer data is not read, so any click on the label opens the same fixed website.
		/// </summary>
		protected void HandleTextLinkClicked(PointerEventData eventData) {
			Environment.Instance.OpenWindow(Defines.BLUE_VIP_WEBSITE_URL);
		}

		/// <summary>
		/// The request methods are static, so they can be sent without an open window. Each packet
		/// holds only its message id, pushed before UpdateHeader.
		/// </summary>
		public static void RequestReceiveBeginnerReward() {
			NetPacket packet = new NetPacket();
			packet.Push((ushort)NetMessage.MSG_QQ_BLUE_VIP_REWARD_BEGINNER_RECEIVE);
			packet.UpdateHeader();

			ServerProxyManager.Instance.GetWorldServerProxy().Send(packet.Base);
		}

		public static void RequestReceiveDailyReward() {
			NetPacket packet = new NetPacket();
			packet.Push((ushort)NetMessage.MSG_QQ_BLUE_VIP_REWARD_DAILY_RECEIVE);
			packet.UpdateHeader();

			ServerProxyManager.Instance.GetWorldServerProxy().Send(packet.Base);
		}

		public static void RequestReceiveYearDailyReward() {
			NetPacket packet = new NetPacket();
			packet.Push((ushort)NetMessage.MSG_QQ_BLUE_VIP_REWARD_YEAR_DAILY_RECEIVE);
			packet.UpdateHeader();

			ServerProxyManager.Instance.GetWorldServerProxy().Send(packet.Base);
		}

		public static void RequestReceiveSuperDailyReward() {
			NetPacket packet = new NetPacket();
			packet.Push((ushort)NetMessage.MSG_QQ_BLUE_VIP_REWARD_SUPER_DAILY_RECEIVE);
			packet.UpdateHeader();

			ServerProxyManager.Instance.GetWorldServerProxy().Send(packet.Base);
		}
	}
}
