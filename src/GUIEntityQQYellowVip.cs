/*
 * Builds a reward window with four entries (beginner, daily, year daily, super daily), each
 * showing a money reward and a receive button, plus a purchase button and a clickable website
 * text. Initialise instantiates the prefab from the GUI asset bundle, fills every label from
 * TextDataManager, wires the click handlers and ends with Refresh. Refresh reads LocalPlayer to
 * hide the receive button of each entry already received and to recompute the daily amount from
 * the player's level. Each receive handler checks the matching receivable flag locally and either
 * shows a message box or sends a request carrying only a message ID to the world server. No
 * handler calls Refresh after sending, so the window changes only when Refresh is called again.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CS
{
	public class GUIEntityQQYellowVip : GUIEntity
	{
		/// <summary>
		/// Root of the instantiated prefab; every transform and component field below points inside
		/// it, so destroying it in Destroy takes them all with it.
		/// </summary>
		protected GameObject mWindow = null;

		/// <summary>
		/// Each entry keeps its transform, the RewardItem placed inside it and its receive button;
		/// Refresh uses only the four buttons and the daily RewardItem.
		/// </summary>
		protected Transform mItemBeginner = null;
		protected RewardItem mItemBeginnerReward = null;
		protected Button mItemBeginnerButtonReceive = null;

		protected Transform mItemDaily = null;
		protected RewardItem mItemDailyReward = null;
		protected Button mItemDailyButtonReceive = null;

		protected Transform mItemYearDaily = null;
		protected RewardItem mItemYearDailyReward = null;
		protected Button mItemYearDailyButtonReceive = null;

		protected Transform mItemSuperDaily = null;
		protected RewardItem mItemSuperDailyReward = null;
		protected Button mItemSuperDailyButtonReceive = null;

		public GUIEntityQQYellowVip() : base()
		{
		}

		public override void Initialise()
		{
			mWindow = GameObject.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("QQYellowVip"));
			// Passing false keeps the prefab's local position, scale and anchors instead of
			// preserving its world placement, so the panel is laid out relative to the GUI root.
			mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);

			Button buttonClose = mWindow.transform.Find("Panel/ButtonClose").GetComponent<Button>();
			buttonClose.onClick.AddListener(HandleButtonCloseClicked);

			Text title = mWindow.transform.Find("Panel/TitleBG/Title").GetComponent<Text>();
			title.text = TextDataManager.Instance.GetData(15110u, true);

			// Fills the six tip labels Text_0 to Text_5 with consecutive text IDs: i = 0 reads
			// 15112 and i = 5 reads 15117, so adding a tip needs both a Text_6 child and a bound
			// of 7.
			for(int i = 0; i<6; ++i)
			{
				Text text = mWindow.transform.Find("Panel/TipBG/Text_" + i.ToString()).GetComponent<Text>();
				text.text = TextDataManager.Instance.GetData((uint)(15112 + i), true);
			}

			mItemBeginner = mWindow.transform.Find("Panel/Scroll View/Viewport/Content/ItemBeginner");
			Text beginnerTitle = mItemBeginner.Find("Title").GetComponent<Text>();
			beginnerTitle.text = TextDataManager.Instance.GetData(15118u, true);
			Text beginnerReceivedText = mItemBeginner.Find("ReceivedBG/Text").GetComponent<Text>();
			beginnerReceivedText.text = TextDataManager.Instance.GetData(TextDefines.TEXT_RECEIVED, true);
			mItemBeginnerReward = new RewardItem();
			// The reward icon is created under the entry at a fixed offset of (265, -10); all four
			// entries use the same offset, so they depend on the prefab giving each entry the same
			// layout.
			mItemBeginnerReward.Setup(mItemBeginner, new Vector2(265.0f, -10.0f), "RewardItem");
			// The reward array holds 0 followed by the amount, the same shape every entry passes
			// with RT_MOENY.
			mItemBeginnerReward.SetReward(RewardType.RT_MOENY, new uint[]{ 0, (uint)Defines.QQ_YELLOW_VIP_REWARD_BEGINNER });
			mItemBeginnerButtonReceive = mItemBeginner.Find("ButtonReceive").GetComponent<Button>();
			mItemBeginnerButtonReceive.onClick.AddListener(HandleButtonBeginnerReceiveClicked);
			Text beginnerButtonReceiveText = mItemBeginnerButtonReceive.transform.Find("Text").GetComponent<Text>();
			beginnerButtonReceiveText.text = TextDataManager.Instance.GetData(TextDefines.TEXT_RECEIVE, true);

			mItemDaily = mWindow.transform.Find("Panel/Scroll View/Viewport/Content/ItemDaily");
			Text dailyTitle = mItemDaily.Find("Title").GetComponent<Text>();
			dailyTitle.text = TextDataManager.Instance.GetData(15119u, true);
			Text dailyDescription = mItemDaily.Find("Description").GetComponent<Text>();
			dailyDescription.text = TextDataManager.Instance.GetData(15124u, true);
			Text dailyReceivedText = mItemDaily.Find("ReceivedBG/Text").GetComponent<Text>();
			dailyReceivedText.text = TextDataManager.Instance.GetData(TextDefines.TEXT_RECEIVED, true);
			mItemDailyReward = new RewardItem();
			mItemDailyReward.Setup(mItemDaily, new Vector2(265.0f, -10.0f), "RewardItem");
			// This base amount is shown only until the Refresh call at the end of Initialise
			// overwrites it with the level-scaled value.
			mItemDailyReward.SetReward(RewardType.RT_MOENY, new uint[]{ 0, (uint)Defines.QQ_YELLOW_VIP_REWARD_DAILY_BASE });
			mItemDailyButtonReceive = mItemDaily.Find("ButtonReceive").GetComponent<Button>();
			mItemDailyButtonReceive.onClick.AddListener(HandleButtonDailyReceiveClicked);
			Text dailyButtonReceiveText = mItemDailyButtonReceive.transform.Find("Text").GetComponent<Text>();
			dailyButtonReceiveText.text = TextDataManager.Instance.GetData(TextDefines.TEXT_RECEIVE, true);

			mItemYearDaily = mWindow.transform.Find("Panel/Scroll View/Viewport/Content/ItemYearDaily");
			Text yearDailyTitle = mItemYearDaily.Find("Title").GetComponent<Text>();
			yearDailyTitle.text = TextDataManager.Instance.GetData(15121u, true);
			Text yearDailyReceivedText = mItemYearDaily.Find("ReceivedBG/Text").GetComponent<Text>();
			yearDailyReceivedText.text = TextDataManager.Instance.GetData(TextDefines.TEXT_RECEIVED, true);
			mItemYearDailyReward = new RewardItem();
			mItemYearDailyReward.Setup(mItemYearDaily, new Vector2(265.0f, -10.0f), "RewardItem");
			mItemYearDailyReward.SetReward(RewardType.RT_MOENY, new uint[]{ 0, (uint)Defines.QQ_YELLOW_VIP_REWARD_YEAR_DAILY });
			mItemYearDailyButtonReceive = mItemYearDaily.Find("ButtonReceive").GetComponent<Button>();
			mItemYearDailyButtonReceive.onClick.AddListener(HandleButtonYearDailyReceiveClicked);
			Text yearDailyButtonReceiveText = mItemYearDailyButtonReceive.transform.Find("Text").GetComponent<Text>();
			yearDailyButtonReceiveText.text = TextDataManager.Instance.GetData(TextDefines.TEXT_RECEIVE, true);

			mItemSuperDaily = mWindow.transform.Find("Panel/Scroll View/Viewport/Content/ItemSuperDaily");
			Text superDailyTitle = mItemSuperDaily.Find("Title").GetComponent<Text>();
			superDailyTitle.text = TextDataManager.Instance.GetData(15120u, true);
			Text superDailyReceivedText = mItemSuperDaily.Find("ReceivedBG/Text").GetComponent<Text>();
			superDailyReceivedText.text = TextDataManager.Instance.GetData(TextDefines.TEXT_RECEIVED, true);
			mItemSuperDailyReward = new RewardItem();
			mItemSuperDailyReward.Setup(mItemSuperDaily, new Vector2(265.0f, -10.0f), "RewardItem");
			mItemSuperDailyReward.SetReward(RewardType.RT_MOENY, new uint[]{ 0, (uint)Defines.QQ_YELLOW_VIP_REWARD_SUPER_DAILY });
			mItemSuperDailyButtonReceive = mItemSuperDaily.Find("ButtonReceive").GetComponent<Button>();
			mItemSuperDailyButtonReceive.onClick.AddListener(HandleButtonSuperDailyReceiveClicked);
			Text superDailyButtonReceiveText = mItemSuperDailyButtonReceive.transform.Find("Text").GetComponent<Text>();
			superDailyButtonReceiveText.text = TextDataManager.Instance.GetData(TextDefines.TEXT_RECEIVE, true);

			Button buttonPurchase = mWindow.transform.Find("Panel/ButtonPurchase").GetComponent<Button>();
			buttonPurchase.onClick.AddListener(HandleButtonPurchaseClicked);
			Text purchaseText = buttonPurchase.transform.Find("Text").GetComponent<Text>();
			purchaseText.text = TextDataManager.Instance.GetData(15122u, true);

			Text website = mWindow.transform.Find("Panel/Website").GetComponent<Text>();
			website.text = TextDataManager.Instance.GetData(15123u, true);
			// PointerClickHandler is added at runtime because a UI Text has no click event of its
			// own; the pointer event it passes is ignored by HandleTextLinkClicked.
			website.gameObject.AddComponent<PointerClickHandler>().handler.AddListener(HandleTextLinkClicked);

			// Must stay last: it uses the receive buttons and the daily RewardItem assigned above.
			Refresh();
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
			// A received reward hides its button entirely rather than disabling it, so it can no
			// longer be pressed.
			mItemBeginnerButtonReceive.gameObject.SetActive(!LocalPlayer.Instance.IsQQYellowVipRewardBeginnerReceived());

			// The level is clamped to the allowed range before scaling: with a base of 10, an
			// extra of 5 and level 3 inside the range, the entry shows 10 + 5 × 3 = 25, and any
			// level above the maximum pays as the maximum. The sum is held in a long and cast to
			// uint for the reward array.
			long dailyCount = Defines.QQ_YELLOW_VIP_REWARD_DAILY_BASE + Defines.QQ_YELLOW_VIP_REWARD_DAILY_EXTRA * Mathf.Clamp((int)LocalPlayer.Instance.GetQQYellowVipInfo().mLevel, (int)Defines.QQ_YELLOW_VIP_LEVEL_MIN, (int)Defines.QQ_YELLOW_VIP_LEVEL_MAX);
			mItemDailyReward.SetReward(RewardType.RT_MOENY, new uint[]{ 0, (uint)dailyCount });
			mItemDailyButtonReceive.gameObject.SetActive(!LocalPlayer.Instance.IsQQYellowVipRewardDailyReceived());

			mItemYearDailyButtonReceive.gameObject.SetActive(!LocalPlayer.Instance.IsQQYellowVipRewardYearDailyReceived());

			mItemSuperDailyButtonReceive.gameObject.SetActive(!LocalPlayer.Instance.IsQQYellowVipRewardSuperDailyReceived());
		}

		protected void HandleButtonCloseClicked()
		{
			GUISystem.Instance.RemoveEntity<GUIEntityQQYellowVip>();
		}

		/// <summary>
		/// All four receive handlers share this pattern: the local receivable check only decides
		/// whether a request is sent; when it fails, text 10160 is shown in a message box with no
		/// buttons and nothing is sent.
		/// </summary>
		protected void HandleButtonBeginnerReceiveClicked()
		{
			if(!LocalPlayer.Instance.IsQQYellowVipRewardBeginnerReceivable())
			{
				MessageboxManager.Instance.Show(TextDataManager.Instance.GetData(10160u, true), Messagebox.Buttons.None);
			}
			else
			{
				RequestReceiveBeginnerReward();
			}
		}

		protected void HandleButtonDailyReceiveClicked()
		{
			if(!LocalPlayer.Instance.IsQQYellowVipRewardDailyReceivable())
			{
				MessageboxManager.Instance.Show(TextDataManager.Instance.GetData(10160u, true), Messagebox.Buttons.None);
			}
			else
			{
				RequestReceiveDailyReward();
			}
		}

		protected void HandleButtonYearDailyReceiveClicked()
		{
			if(!LocalPlayer.Instance.IsQQYellowVipRewardYearDailyReceivable())
			{
				MessageboxManager.Instance.Show(TextDataManager.Instance.GetData(10160u, true), Messagebox.Buttons.None);
			}
			else
			{
				RequestReceiveYearDailyReward();
			}
		}

		protected void HandleButtonSuperDailyReceiveClicked()
		{
			if(!LocalPlayer.Instance.IsQQYellowVipRewardSuperDailyReceivable())
			{
				MessageboxManager.Instance.Show(TextDataManager.Instance.GetData(10160u, true), Messagebox.Buttons.None);
			}
			else
			{
				RequestReceiveSuperDailyReward();
			}
		}

		/// <summary>
		/// Both link handlers pass a URL constant from Defines to Environment.OpenWindow; the
		/// website handler ignores its pointer event data.
		/// </summary>
		protected void HandleButtonPurchaseClicked()
		{
			Environment.Instance.OpenWindow(Defines.YELLOW_VIP_PURCHASE_URL);
		}

		protected void HandleTextLinkClicked(UnityEngine.EventSystems.PointerEventData eventData)
		{
			Environment.Instance.OpenWindow(Defines.YELLOW_VIP_WEBSITE_URL);
		}

		/// <summary>
		/// Each reward request packet carries only the message ID; UpdateHeader comes after the
		/// pushes and before Send, so any field added later is pushed before it.
		/// </summary>
		public static void RequestReceiveBeginnerReward()
		{
			NetPacket packet = new NetPacket();
			packet.Push((ushort)NetMessage.MSG_QQ_YELLOW_VIP_REWARD_BEGINNER_RECEIVE);
			packet.UpdateHeader();

			// Being static, these requests need no window instance; the packet's Base is what goes
			// to the world server proxy.
			ServerProxyManager.Instance.GetWorldServerProxy().Send(packet.Base);
		}

		public static void RequestReceiveDailyReward()
		{
			NetPacket packet = new NetPacket();
			packet.Push((ushort)NetMessage.MSG_QQ_YELLOW_VIP_REWARD_DAILY_RECEIVE);
			packet.UpdateHeader();

			ServerProxyManager.Instance.GetWorldServerProxy().Send(packet.Base);
		}

		public static void RequestReceiveYearDailyReward()
		{
			NetPacket packet = new NetPacket();
			packet.Push((ushort)NetMessage.MSG_QQ_YELLOW_VIP_REWARD_YEAR_DAILY_RECEIVE);
			packet.UpdateHeader();

			ServerProxyManager.Instance.GetWorldServerProxy().Send(packet.Base);
		}

		public static void RequestReceiveSuperDailyReward()
		{
			NetPacket packet = new NetPacket();
			packet.Push((ushort)NetMessage.MSG_QQ_YELLOW_VIP_REWARD_SUPER_DAILY_RECEIVE);
			packet.UpdateHeader();

			ServerProxyManager.Instance.GetWorldServerProxy().Send(packet.Base);
		}
	}
}
