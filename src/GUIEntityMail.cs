/*
 * Shows the local player's mail as a vertical list with the newest first, each entry an Item that
 * lays out one Attachment per non-empty reward. Refresh destroys all Items and rebuilds them from
 * the mail manager, so it can be called again whenever mail changes. With no mail it hides the
 * scroll view and shows a notice text instead. Items stack downwards by their own computed
 * heights, and the content rect is then sized to fit them. The receive button and the static
 * request methods only send packets to the world server; local mail state is not changed here.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace CS
{
	public class GUIEntityMail : GUIEntity, GUIEntity.IModal, GUIEntity.IPopup
	{
		/// <summary>
		/// One reward shown as an icon and a counted name inside a mail item; Setup places its own
		/// prefab instance under the given parent at the given position.
		/// </summary>
		public class Attachment
		{
			public void Setup(Reward reward, Transform parent, Vector2 location)
			{
				mReward = reward;
				// Instantiate prefab
				mGroup = (GameObject)Object.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("MailAttachment"));
				mGroup.transform.SetParent(parent, false);
				(mGroup.transform as RectTransform).anchoredPosition = location;
				// Setup display
				mIcon = mGroup.transform.Find("Icon") as RectTransform;
				mName = mGroup.transform.Find("Name").GetComponent<Text>();
				// Refresh display
				Refresh();
			}

			public void Destroy()
			{
				Object.Destroy(mGroup);
			}


			/// <summary>
			/// Called only from Setup, so the icon and text show the reward as it was at Setup
			/// time.
			/// </summary>
			protected void Refresh()
			{
				// Icon
				Utility.ApplyRewardIcon(mIcon, mReward, true);
				// Count
				mName.text = Utility.GetRewardCountedName(mReward);
			}


			protected GameObject mGroup;
			protected RectTransform mIcon;
			protected Text mName;

			protected Reward mReward;
		}

		/// <summary>
		/// One mail entry. Refresh stretches its prefab height to fit the content text and
		/// attachment row, and GetHeight reports that stretched height to the list layout.
		/// </summary>
		public class Item
		{
			public void Setup(MailInstance mail, Transform parent, Vector2 location)
			{
				mMail = mail;
				// Instantiate prefab
				mGroup = (GameObject)Object.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("MailItem"));
				mGroup.transform.SetParent(parent, false);
				(mGroup.transform as RectTransform).anchoredPosition = location;
				// Setup display
				mIcon = mGroup.transform.Find("Icon").GetComponent<Image>();
				mTime = mGroup.transform.Find("Time").GetComponent<Text>();
				mSubject = mGroup.transform.Find("Subject").GetComponent<Text>();
				mContent = mGroup.transform.Find("Content").GetComponent<Text>();
				mAttachmentGroup = mGroup.transform.Find("AttachmentGroup") as RectTransform;
				mButtonReceive = mAttachmentGroup.Find("ButtonReceive").GetComponent<Button>();
				Utility.AssembleStandardButton(mButtonReceive, TextDataManager.Instance.GetData(10141));
				mButtonReceive.onClick.AddListener(HandleButtonReceiveClicked);
				// Refresh display
				Refresh();
			}

			public void Destroy()
			{
				Object.Destroy(mGroup);
			}

			public MailInstance GetMail()
			{
				return mMail;
			}

			/// <summary>
			/// Returns the sizeDelta.y that Refresh set during Setup, so the value is only
			/// meaningful after Setup.
			/// </summary>
			public float GetHeight()
			{
				return (mGroup.transform as RectTransform).sizeDelta.y;
			}


			protected void Refresh()
			{
				// Time
				WorldServerProxy wsProxy = ServerProxyManager.Instance.GetWorldServerProxy();
				// With no world server proxy the time text keeps the prefab's default. Elapsed
				// time is server real time minus the mail's mTime.
				if (wsProxy != null)
					mTime.text = string.Format(TextDataManager.Instance.GetData(10323), Utility.GetRoughTimeString(wsProxy.GetRealTime() - mMail.mTime));
				// Subject
				mSubject.text = mMail.mSubject;
				// Content
				mContent.text = mMail.mContent;
				// Attachment
				float width = 0.0f;
				// Attachments of type RT_NONE are skipped and take no space, so the visible ones
				// pack left to right 172 units apart: x 0, then 172, then 344.
				foreach (Reward i in mMail.mAttachments)
				{
					if (i.mType == (ushort)RewardType.RT_NONE)
						continue;

					Attachment attachment = new Attachment();
					attachment.Setup(i, mAttachmentGroup, new Vector2(width, 0.0f));
					mAttachments.Add(attachment);

					width += 172.0f;
				}
				// The attachment row goes 50 units below the bottom of the content text, using the
				// text's preferred height so that long messages push it down. For example, content
				// at y -100 with a preferred height of 80 puts the row at -230.
				mAttachmentGroup.anchoredPosition = new Vector2(mAttachmentGroup.anchoredPosition.x, mContent.rectTransform.anchoredPosition.y - mContent.preferredHeight - 50.0f);
				// Rect
				RectTransform groupRect = mGroup.transform as RectTransform;
				// The item height is the row's absolute y plus 170 for the row itself; continuing
				// the example, -230 gives a height of 400.
				groupRect.sizeDelta = new Vector2(groupRect.sizeDelta.x, (Mathf.Abs(mAttachmentGroup.anchoredPosition.y) + 170.0f));
			}

			/// <summary>
			/// This only sends the request; the attachments shown stay until the window's Refresh
			/// rebuilds the items.
			/// </summary>
			protected void HandleButtonReceiveClicked()
			{
				RequestMailAttachmentsReceive(mMail.mID);
			}


			protected GameObject mGroup;
			protected Image mIcon;
			protected Text mTime;
			protected Text mSubject;
			protected Text mContent;
			protected RectTransform mAttachmentGroup;
			protected Button mButtonReceive;

			protected MailInstance mMail;
			/// <summary>
			/// Holds the Attachments made in Refresh. Their GameObjects are children of mGroup, so
			/// destroying mGroup also destroys them.
			/// </summary>
			protected List<Attachment> mAttachments = new List<Attachment>();
		}


		public GUIEntityMail()
		{
		}

		public override void Initialise()
		{
			// Setup window
			mWindow = (GameObject)Object.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("Mail"));
			mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);
			// Setup controls
			Button buttonClose = mWindow.transform.Find("Background/ButtonClose").GetComponent<Button>();
			buttonClose.gameObject.AddComponent<ButtonSoundHandler>();
			buttonClose.onClick.AddListener(HandleButtonCloseClicked);
			// Money
			Text moneyPremium = mWindow.transform.Find("Background/Money_Premium/Text").GetComponent<Text>();
			// N0 formatting adds group separators and drops decimals; for example, 1234567 shows
			// as 1,234,567 under an English culture. These balances are read once here and are not
			// updated while the window stays open.
			moneyPremium.text = LocalPlayer.Instance.GetMoney(CurrencyType.CRT_GOLD).ToString("N0");

			Text moneySilver = mWindow.transform.Find("Background/Money_0/Text").GetComponent<Text>();
			moneySilver.text = LocalPlayer.Instance.GetMoney(CurrencyType.CRT_SILVER).ToString("N0");

			Button buttonCurrencyExchange = mWindow.transform.Find("Background/Money_0/ButtonCurrencyExchange").GetComponent<Button>();
			buttonCurrencyExchange.gameObject.AddComponent<ButtonSoundHandler>();
			buttonCurrencyExchange.onClick.AddListener(HandleButtonCurrencyExchangeClicked);

			Button buttonRecharge = mWindow.transform.Find("Background/Money_Premium/ButtonRecharge").GetComponent<Button>();
			buttonRecharge.gameObject.AddComponent<ButtonSoundHandler>();
			buttonRecharge.onClick.AddListener(HandleButtonRechargeClicked);

			// Notice
			mNotice = mWindow.transform.Find("Notice").GetComponent<Text>();
			mNotice.text = TextDataManager.Instance.GetData(10321);
			// Item
			mItemPanel = mWindow.transform.Find("Scroll View").gameObject;
			mItemFrame = mItemPanel.GetComponent<ScrollRect>();
			// The scroll content rect; Refresh places Items in it and sets its height.
			mItemGroup = mItemPanel.transform.Find("Viewport/Content") as RectTransform;
			// Refresh display
			Refresh();
		}

		public override void Destroy()
		{
			Object.Destroy(mWindow);
		}

		public override void Update(float deltaTime)
		{
		}

		public void Refresh()
		{
			// Old Items are destroyed first so that repeated Refresh calls do not stack duplicate
			// entries.
			foreach (Item i in mItems)
				i.Destroy();
			mItems.Clear();

			if (LocalPlayer.Instance.GetMailManager().GetNumMails() > 0)
			{
				mItemPanel.SetActive(true);
				mNotice.gameObject.SetActive(false);

				// Sorting a copy leaves the mail manager's own collection in its original order.
				List<MailInstance> mails = new List<MailInstance>(LocalPlayer.Instance.GetMailManager().GetMails());
				mails.Sort(delegate(MailInstance a, MailInstance b)
				{
					// A larger mTime sorts first, so the newest mail is at the top.
					return (int)(b.mTime - a.mTime);
				});

				// Layout runs downward from y 0. Each Item is placed at the current location, then
				// location drops by that Item's height, with a 15-unit gap before every Item
				// except the first. Items of height 400 and 300 land at 0 and -415, leaving
				// location at -715.
				float location = 0.0f;
				foreach (MailInstance i in mails)
				{
					// Spacing
					if (mItems.Count > 0)
						location -= 15.0f;

					// Create item
					Item item = new Item();
					item.Setup(i, mItemGroup, new Vector2(0.0f, location));
					mItems.Add(item);
					// Advance position
					location -= item.GetHeight();
				}

				// The content height becomes the total stacked depth (715 in the example), and the
				// view scrolls back to the top.
				mItemGroup.sizeDelta = new Vector2(mItemGroup.sizeDelta.x, Mathf.Abs(location));
				mItemFrame.verticalNormalizedPosition = 1.0f;
			}
			else
			{
				mItemPanel.SetActive(false);
				mNotice.gameObject.SetActive(true);
			}
		}

		/// <summary>
		/// Pushes the read message id and then the 64-bit mail id. UpdateHeader runs once the
		/// payload is complete, and the packet is sent through the world server proxy.
		/// </summary>
		public static void RequestMailRead(ulong id)
		{
			NetPacket packet = new NetPacket();
			packet.Push((ushort)NetMessage.MSG_MAIL_READ);
			packet.Push(id);
			packet.UpdateHeader();
			ServerProxyManager.Instance.GetWorldServerProxy().Send(packet.Base);
		}

		/// <summary>
		/// Same packet layout as RequestMailRead, but with the attachments-receive message id.
		/// </summary>
		public static void RequestMailAttachmentsReceive(ulong id)
		{
			NetPacket packet = new NetPacket();
			packet.Push((ushort)NetMessage.MSG_MAIL_ATTACHMENTS_RECEIVE);
			packet.Push(id);
			packet.UpdateHeader();
			ServerProxyManager.Instance.GetWorldServerProxy().Send(packet.Base);
		}


		/// <summary>
		/// Removes this window and returns the system bar, if present, to its Home tab.
		/// </summary>
		protected void HandleButtonCloseClicked()
		{
			GUISystem.Instance.RemoveEntity<GUIEntityMail>();

			GUIEntitySystemBar systemBar = GUISystem.Instance.GetEntity<GUIEntitySystemBar>();
			if (systemBar != null)
				systemBar.SetTab(GUIEntitySystemBar.Tab.Home);
		}

		/// <summary>
		/// Moves the system bar to its Recharge tab and an open store to its currency-exchange tab;
		/// either step is skipped when that entity is absent.
		/// </summary>
		protected void HandleButtonCurrencyExchangeClicked()
		{
			GUIEntitySystemBar systemBar = GUISystem.Instance.GetEntity<GUIEntitySystemBar>();
			if (systemBar != null)
				systemBar.SetTab(GUIEntitySystemBar.Tab.Recharge);

			GUIEntityStore store = GUISystem.Instance.GetEntity<GUIEntityStore>();
			if (store != null)
				store.SetTab(GUIEntityStore.Tab.CurrencyExchange);
		}

		protected void HandleButtonRechargeClicked()
		{
			// For this publisher, when the last login channel matches CHANNEL_7k7k, recharge opens
			// the player's generated recharge URL outside the game. Otherwise it goes to the
			// in-game store's recharge tab.
			if (Defines.PUBLISHER == Publisher.PUB_YQ_UNITED && Utility.IsChannel(LocalPlayer.Instance.GetCachedInfo().mLastLoginAccountChannel, Defines.CHANNEL_7k7k))
				Environment.Instance.OpenWindow(LocalPlayer.Instance.GenerateRechargeUrl());
			else
			{
				GUIEntitySystemBar systemBar = GUISystem.Instance.GetEntity<GUIEntitySystemBar>();
				if (systemBar != null)
					systemBar.SetTab(GUIEntitySystemBar.Tab.Recharge);

				GUIEntityStore store = GUISystem.Instance.GetEntity<GUIEntityStore>();
				if (store != null)
					store.SetTab(GUIEntityStore.Tab.Recharge);
			}
		}


		protected GameObject mWindow;
		protected Text mNotice;
		protected GameObject mItemPanel;
		protected ScrollRect mItemFrame;
		protected RectTransform mItemGroup;

		protected List<Item> mItems = new List<Item>();
	}
}
