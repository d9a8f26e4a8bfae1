/*
 * Shows a fill bar, remaining seconds and a label while a consumable is used through an
 * OperatorConsumable. Start must come before the first Update, because RefreshProgress reads
 * mOperator. Each frame, progress is recomputed from the operator's elapsed state time, and at
 * full progress the local controller is asked to stop operating. Stop removes this entity from
 * GUISystem and clears the static flag that Start set.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace CS
{
	public class GUIEntityCastingBar : GUIEntity
	{
		protected GameObject mWindow;
		protected Image mBar;
		protected Text mCountdown;
		protected Text mName;

		protected OperatorConsumable mOperator;

		/// <summary>
		/// Static, so it is shared across instances; it is true from Start until Stop.
		/// </summary>
		public static bool mIsInConsumbleProgring  = false;

		public GUIEntityCastingBar()
		{
		}

		public override void Initialise()
		{
			mWindow = GameObject.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("CastingBar"));
			mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);

			mBar = mWindow.transform.Find("BarBG/Bar").GetComponent<Image>();
			mCountdown = mWindow.transform.Find("Countdown").GetComponent<Text>();
			mName = mWindow.transform.Find("Name").GetComponent<Text>();
		}

		public override void Destroy()
		{
			GameObject.Destroy(mWindow);
		}

		public override void Update(float deltaTime)
		{
			RefreshProgress();
		}

		public void Start(OperatorConsumable op)
		{
			mOperator = op;
			// Only health consumables set the label; any other type keeps the prefab's text.
			if(mOperator.GetConsumable().GetData().mStat.mType == (ushort)ConsumableStatType.CST_HEALTH)
			{
				mName.text = TextDataManager.Instance.GetData(10002);
			}

			RefreshProgress();

			mIsInConsumbleProgring = true;
		}

		public void Stop()
		{
			GUISystem.Instance.RemoveEntity<GUIEntityCastingBar>();

			mIsInConsumbleProgring = false;
		}

		protected void RefreshProgress()
		{
			float elapsed = mOperator.GetStateDelta();
			float total = mOperator.GetConsumable().GetData().mCastTime;
			if(mOperator.GetConsumable().GetSubType() == (ushort)Consumable.SubType.Bandage)
			{
				// Bandages are shortened by the unit's mMedic stat: a 4 second cast with mMedic
				// 0.25 takes 3 seconds.
				total *= (1.0f - mOperator.GetUnit().GetStats().mMedic);
			}
			// Both values are clamped. With total 3 and elapsed 3.4, the bar fill is 1 and the
			// countdown text reads "0.0".
			float progress = Mathf.Clamp01(elapsed / total);
			mBar.fillAmount = progress;

			float countdown = Mathf.Max(0.0f, total - elapsed);
			mCountdown.text = countdown.ToString("N1");

			// Exact equality holds because Clamp01 returns exactly 1 once elapsed reaches total.
			if(progress == 1.0f)
			{
				StageBattle stage = StageManager.Instance.GetCurrentStage() as StageBattle;
				if(stage != null)
				{
					LocalController localController = stage.GetLocalController();
					// The stop is requested only for a living local unit whose operations are not
					// blocked.
					if(localController != null && localController.mUnit.IsAlive() && ! localController.mUnit.IsOperationBlocked())
					{	
						localController.RequestStopOperate();
					}
				}
			}
		}
	}
}
