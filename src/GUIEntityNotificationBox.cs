/*
 * Pops up a single notification as a titled message with accept and cancel buttons, and hides
 * itself after ShowTime. Pop replaces the current notification and shows the box. Remove hides the
 * box only if the given notification is the one being shown. Every Show(true) rebuilds the text
 * and restarts a linear tween whose completion hides the box again. Initialise must run first, and
 * it leaves the box hidden.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace CS
{
	public class GUIEntityNotificationBox : GUIEntity
	{
		public GUIEntityNotificationBox()
		{
		}

		public override void Initialise()
		{
			// Setup window
			mWindow = (GameObject)Object.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("NotificationBox"));
			mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);
			// Setup controls
			mTitle = mWindow.transform.Find("Title").GetComponent<Text>();
			mMessage = mWindow.transform.Find("Notification").GetComponent<Text>();
			// One runner is kept for the box's whole life and initialised with the title Text, so
			// each new pop's timer goes through the same runner.
			mStopWatchRunner = new TweenRunner<EaseTween>();
			mStopWatchRunner.Init(mTitle);
			Button buttonOK = mWindow.transform.Find("ButtonOK").GetComponent<Button>();
			Utility.AssembleStandardButton(buttonOK, TextDataManager.Instance.GetData(TextDefines.TEXT_ACCEPT));
			buttonOK.onClick.AddListener(HandleButtonOKClicked);
			Button buttonCancel = mWindow.transform.Find("ButtonCancel").GetComponent<Button>();
			Utility.AssembleStandardButton(buttonCancel, TextDataManager.Instance.GetData(TextDefines.TEXT_CANCEL));
			buttonCancel.onClick.AddListener(HandleButtonCancelClicked);

			Show(false);
		}

		public override void Destroy()
		{
			Object.Destroy(mWindow);
		}

		public override void Update(float deltaTime)
		{
		}

		public void Pop(Notification notification)
		{
			mNotification = notification;

			Show(true);
		}

		public void Remove(Notification notification)
		{
			// Reference comparison: any notification other than the one shown leaves the box as it
			// is.
			if (mNotification == notification)
				Show(false);
		}


		protected void Show(bool visible)
		{
			// Hiding leaves mNotification set, so the buttons still refer to the last
			// notification.
			mWindow.SetActive(visible);

			if (visible)
			{
				// Always on top
				mWindow.transform.SetAsLastSibling();

				// Refresh display
				string title = string.Empty;
				string message = string.Empty;
				if (mNotification is NotificationFriendApply)
				{
					title = (mNotification as NotificationFriendApply).mPlayerName;
					message = TextDataManager.Instance.GetData(10218);
				}
				else if (mNotification is NotificationPartyInvite)
				{
					title = (mNotification as NotificationPartyInvite).mPlayerStats.mName;
					message = TextDataManager.Instance.GetData(10219);
				}
				mTitle.text = title;
				mMessage.text = message;

				// Auto completion
				EaseTween stopWatch = new EaseTween();
				// ShowTime is read on each pop, so changing the static value affects later pops
				// only; at 15, an untouched box hides after a 15-unit tween.
				stopWatch.duration = ShowTime;
				stopWatch.ease = Ease.Linear;

				stopWatch.AddOnCompleteCallback(delegate()
				{
					Show(false);
				});
				// Starting the timer stops the one of an earlier notification.
				mStopWatchRunner.StartTween(stopWatch);
			}
		}

		/// <summary>
		/// The buttons act on the notification but do not hide the box; it closes through Remove,
		/// the timer, or by being replaced on the next Pop.
		/// </summary>
		protected void HandleButtonOKClicked()
		{
			mNotification.Affirmative();
		}

		protected void HandleButtonCancelClicked()
		{
			mNotification.Negative();
		}


		protected GameObject mWindow;
		protected Text mTitle;
		protected Text mMessage;

		protected Notification mNotification;
		private TweenRunner<EaseTween> mStopWatchRunner;


		/// <summary>
		/// Static, so it is shared by every instance and used as the tween duration before
		/// auto-hide.
		/// </summary>
		public static float ShowTime = 15.0f;
	}
}
