/*
 * Shows the battle's countdown as minutes and seconds. Setup hands it the battle, and each Update
 * rewrites the text from the battle's state, its configured duration and the time spent in the
 * current state. Until Setup runs the text stays empty, and once the state passes RUNNING the last
 * value stays on screen.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace CS
{
	public class GUIEntityBattleTimer : GUIEntity
	{
		/// <summary>
		/// Remaining seconds at or below which the timer turns red; it is static, so one value
		/// applies to every instance.
		/// </summary>
		public static float			AlarmTime				= 30.0f;

		protected GameObject		mWindow;
		protected Text				mTimer;
		protected Battle			mBattle;

		public override void Initialise()
		{
			mWindow						= GameObject.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("BattleTimer"));
			mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);
			mTimer						= mWindow.transform.Find("Timer").GetComponent<Text>();
			mTimer.text					= string.Empty;
		}

		public override void Destroy()
		{
			GameObject.Destroy(mWindow);
		}

		public override void Update(float deltaTime)
		{
			UpdateTimer(deltaTime);
		}

		public void Setup(Battle battle)
		{
			mBattle						= battle;
        }

		protected void UpdateTimer(float deltaTime)
		{
			if (mBattle != null)
			{
				// Only states up to and including RUNNING refresh the text.
				if (mBattle.GetState() <= Battle.State.RUNNING)
				{
					float seconds				= 0.0f;
					// Before the battle runs, the full duration is shown.
					if (mBattle.GetState() < Battle.State.RUNNING)
					{
						seconds						= mBattle.GetInfo().mDuration;
					}
					else if (mBattle.GetState() == Battle.State.RUNNING)
					{
						seconds						= mBattle.GetInfo().mDuration - mBattle.GetStateDelta();
					}

					if (seconds > GUIEntityBattleTimer.AlarmTime)
					{
						mTimer.color				= Color.white;
					}
					else
					{
						mTimer.color				= Color.red;
					}

					// Negative time is clamped to zero and rounded up, so 0.2 s still reads 0:01
					// and 89.3 s becomes 90 s, shown as "1:30".
					seconds						= Mathf.Max(seconds, 0.0f);
					TimeSpan span				= TimeSpan.FromSeconds(Mathf.CeilToInt(seconds));
					mTimer.text					= span.Minutes.ToString("D") + ":" + span.Seconds.ToString("D2");
				}
			}
		}
	}
}
