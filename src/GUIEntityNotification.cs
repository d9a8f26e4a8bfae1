/*
 * Lists the player's pending notifications in a scrolling window, one Item per entry with accept
 * and cancel buttons. Refresh destroys every existing Item and creates new ones in the
 * notification manager's order. It then positions them at fixed 165-unit steps and sizes the
 * content rect to match. Each button forwards to the notification's own Affirmative or Negative
 * method and does not rebuild the list, so Refresh must run again to show changes. Show hides or
 * reveals the window without rebuilding it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace CS
{
	public class GUIEntityNotification : GUIEntity
	{
		public class Item
		{
			public void Setup(RectTransform parent, Notification notification)
			{
				mNotification = notification;
				// Instantiate prefab
				mGroup = (GameObject)Object.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("NotificationItem"));
				mGroup.transform.SetParent(parent, false);
				// Setup display
				mMessage = mGroup.transform.Find("Notification").GetComponent<Text>();
				Button buttonOK = mGroup.transform.Find("ButtonOK").GetComponent<Button>();
				Utility.AssembleStandardButton(buttonOK, TextDataManager.Instance.GetData(TextDefines.TEXT_ACCEPT));
				buttonOK.onClick.AddListener(HandleButtonOKClicked);
				Button buttonCancel = mGroup.transform.Find("ButtonCancel").GetComponent<Button>();
				Utility.AssembleStandardButton(buttonCancel, TextDataManager.Instance.GetData(TextDefines.TEXT_CANCEL));
				buttonCancel.onClick.AddListener(HandleButtonCancelClicked);
				// Refresh display
				Refresh();
			}

			public void Destroy()
			{
				Object.Destroy(mGroup);
			}

			public void SetLocation(Vector2 location)
			{
				(mGroup.transform as RectTransform).anchoredPosition = location;
			}

			protected void Refresh()
			{
				string message = string.Empty;
				// Only friend applications and party invites get text; any other Notification type
				// leaves the message empty, though its buttons still forward.
				if (mNotification is NotificationFriendApply)
					message = (mNotification as NotificationFriendApply).mPlayerName + TextDataManager.Instance.GetData(10218);
				else if (mNotification is NotificationPartyInvite)
					message = (mNotification as NotificationPartyInvite).mPlayerStats.mName + TextDataManager.Instance.GetData(10219);

				mMessage.text = message;
			}

			/// <summary>
			/// What accepting does is decided by the Notification subclass.
			/// </summary>
			protected void HandleButtonOKClicked()
			{
				mNotification.Affirmative();
			}

			protected void HandleButtonCancelClicked()
			{
				mNotification.Negative();
			}


			protected GameObject mGroup;
			protected Text mMessage;

			protected Notification mNotification;
		}


		public GUIEntityNotification()
		{
		}

		public override void Initialise()
		{
			// Setup window
			mWindow = (GameObject)Object.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("Notification"));
			mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);
			// Setup controls
			mWindow.transform.Find("Panel/Title").GetComponent<Text>().text = TextDataManager.Instance.GetData(10198);
			Button buttonClose = mWindow.transform.Find("Panel/ButtonClose/Button").GetComponent<Button>();
			buttonClose.gameObject.AddComponent<ButtonSoundHandler>();
			buttonClose.onClick.AddListener(HandleButtonCloseClicked);

			mItemGroup = mWindow.transform.Find("Panel/Scroll View/Viewport/Content") as RectTransform;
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
			foreach (Item i in mItems)
				i.Destroy();
			mItems.Clear();

			// Items are created in this pass and positioned in the next.
			foreach (Notification i in LocalPlayer.Instance.GetNotificationManager().GetNotifications())
			{
				// Create item
				Item item = new Item();
				item.Setup(mItemGroup, i);
				mItems.Add(item);
			}

			// Reset positions
			float location = 0.0f;
			foreach (Item i in mItems)
			{
				// Advance position
				i.SetLocation(new Vector2(6.0f, location));
				location -= 165.0f;
			}

			// location ends one step past the last item, so three items give a content height of
			// 495 and an empty list gives 0.
			mItemGroup.sizeDelta = new Vector2(mItemGroup.sizeDelta.x, Mathf.Abs(location));
		}


		protected void HandleButtonCloseClicked()
		{
		}


		/// <summary>
		/// Only toggles visibility; the Items stay as last built.
		/// </summary>
		public void Show(bool show)
		{
			mWindow.SetActive(show);
		}


		protected GameObject mWindow;
		protected RectTransform mItemGroup;

		protected List<Item> mItems = new List<Item>();
	}
}
