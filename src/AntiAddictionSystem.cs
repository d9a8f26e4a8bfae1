/*
 * Enforces a play-time limit for identified accounts. Startup arms it once and opens the
 * anti-addiction window. Each Update then adds the session time measured by the world server to
 * the stored online time, shows a popup whenever the hour count changes, and shows a quit prompt
 * once the total exceeds Defines.MAX_ANTI_ADDICTION_TIME. Update does nothing until Startup has
 * set mRuning.
 */
using UnityEngine;

namespace  CS
{
	public class AntiAddictionSystem
	{
		private static readonly AntiAddictionSystem instance = new AntiAddictionSystem();

		/// <summary>
		/// mEntered keeps Startup's body to a single run; clearing mRuning after the limit popup
		/// keeps that popup from repeating.
		/// </summary>
		protected bool mEntered;
		protected bool mRuning;
		protected long mLastNotifyHour;

		private AntiAddictionSystem()
		{
		}

		public static AntiAddictionSystem Instance
		{
			get
			{
				return instance;
			}
		}

		public void Startup()
		{
			if (mEntered)
				return;

			if (LocalPlayer.Instance.GetAccountInfo().mIdentified != 0)
			{
				GUIEntityAntiAddiction entity = GUISystem.Instance.OpenEntity<GUIEntityAntiAddiction>();
				// Seeding the current hour stops Update from announcing the hour the player
				// already had at login; e.g. mOnlineTime 7200 gives 2, so the first popup comes at
				// hour 3.
				mLastNotifyHour = LocalPlayer.Instance.GetAccountInfo().mOnlineTime / 3600;
				mRuning = true;
				mEntered = true;
			}
		}

		public void Update()
		{
			if (LocalPlayer.Instance.GetAccountInfo().mIdentified != 0 && mRuning)
			{
				WorldServerProxy serverProxy = ServerProxyManager.Instance.GetWorldServerProxy();
				if (serverProxy != null)
				{
					if ((serverProxy.GetRealTime() - LocalPlayer.Instance.GetAccountInfo().mLastLoginTime + LocalPlayer.Instance.GetAccountInfo().mOnlineTime) > Defines.MAX_ANTI_ADDICTION_TIME)
					{
						Messagebox mb = MessageboxManager.Instance.Show(TextDataManager.Instance.GetData(15092u, true), Messagebox.Buttons.OK);
						// Any button result quits the application.
						mb.HandleResult += delegate(Messagebox.Result res, object data)
						{
							UnityEngine.Application.Quit();
						};
						mRuning = false;
					}
					else
					{
						long onlineHour = (serverProxy.GetRealTime() - LocalPlayer.Instance.GetAccountInfo().mLastLoginTime + LocalPlayer.Instance.GetAccountInfo().mOnlineTime) / 3600;
						if (this.mLastNotifyHour != onlineHour)
						{
							Messagebox mb = MessageboxManager.Instance.Show(string.Format(TextDataManager.Instance.GetData(15095u, true), Utility.GetTimeString(onlineHour * 3600)), Messagebox.Buttons.OK);

							this.mLastNotifyHour = onlineHour;
						}
					}
				}
			}
		}

	}
}
