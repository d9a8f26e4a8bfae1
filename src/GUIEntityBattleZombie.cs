/*
 * Shows the zombie-mode wave number in a score item and a notice text that fades in and out around
 * each wave. SetBattle must come first, because RefreshWave and WaveCountdown read the wave from
 * mBattle. WavePreparing starts a countdown that Update rewrites every frame until mPrepareTime
 * runs out, and WavePrepared can end it early. WaveCountdown announces the wave for five seconds.
 * Every state change goes through SetWaveNotifyState, which resets the shared timer, and every
 * fade goes through the one tween runner bound to the notice text.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CS
{
	public class GUIEntityBattleZombie : GUIEntity
	{
		/// <summary>
		/// Update acts only on PREPARING and COUNTDOWN, each with its own timeout; in NONE the
		/// notice keeps whatever alpha its last fade left.
		/// </summary>
		protected enum WaveNotifyState
		{
			NONE,
			PREPARING,
			COUNTDOWN,
		}

		protected GUIEntityBattleScore.Item mWave;

		protected GameObject mWaveNotify;
		protected Text mWaveNotifyText;
		protected CanvasGroup mWaveNotifyCanvasGroup;
		TweenRunner<EaseTween> mWaveNotifyTweenRunner;

		protected WaveNotifyState mWaveNotifyState;
		/// <summary>
		/// Seconds spent in the current notice state; SetWaveNotifyState resets it to zero.
		/// </summary>
		protected float mWaveNotifyStateDelta;

		protected BattleZombie mBattle;

		protected float mPrepareTime;

		public GUIEntityBattleZombie()
		{
		}

		public override void Initialise()
		{
			mWave = new GUIEntityBattleScore.Item();
			mWave.Setup();
			mWave.SetTitle(TextDataManager.Instance.GetData(10305));

			mWaveNotify = GameObject.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("ZombieWave"));
			mWaveNotify.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);

			mWaveNotifyText = mWaveNotify.transform.Find("Text").GetComponent<Text>();
			mWaveNotifyText.text = string.Empty;
			// The CanvasGroup sits on the Text object itself, so fading it affects only the text.
			// Starting at alpha 0 keeps the notice hidden until the first fade-in.
			mWaveNotifyCanvasGroup = mWaveNotifyText.GetComponent<CanvasGroup>();
			mWaveNotifyCanvasGroup.alpha = 0.0f;

			mWaveNotifyTweenRunner = new TweenRunner<EaseTween>();
			mWaveNotifyTweenRunner.Init(mWaveNotifyText);
		}

		public override void Destroy()
		{
			mWave.Destroy();

			GameObject.Destroy(mWaveNotify);
		}

		public override void Update(float deltaTime)
		{
			mWaveNotifyStateDelta += deltaTime;
			if(mWaveNotifyState == WaveNotifyState.PREPARING)
			{
				if(mWaveNotifyStateDelta < mPrepareTime)
				{
					// Remaining time is rounded up. With mPrepareTime 10 and 3.2 seconds elapsed,
					// 6.8 is left and 7 is shown, so the number never reaches 0 before the notice
					// fades.
					float preparing = mPrepareTime - mWaveNotifyStateDelta;
					SetWaveNotify(string.Format(TextDataManager.Instance.GetData(10304), Mathf.CeilToInt(preparing).ToString("N0")));
				}
				else
				{
					SetWaveNotifyState(WaveNotifyState.NONE);
					WaveNotifyFadeOut(0.5f);
				}
			}
			else if(mWaveNotifyState == WaveNotifyState.COUNTDOWN)
			{
				// The wave announcement stays for 5 seconds and then fades out over 1 second.
				if(mWaveNotifyStateDelta > 5.0f)
				{
					SetWaveNotifyState(WaveNotifyState.NONE);
					WaveNotifyFadeOut(1.0f);
				}
			}
		}

		public void SetBattle(BattleZombie battle)
		{
			mBattle = battle;
			RefreshWave();
		}

		public void WavePreparing(float time)
		{
			mPrepareTime = time;

			SetWaveNotifyState(WaveNotifyState.PREPARING);
			WaveNotifyFadeIn();
		}

		public void WavePrepared()
		{
			// Only a preparing notice is cut short; a wave announcement already showing is left
			// alone.
			if(mWaveNotifyState == WaveNotifyState.PREPARING)
			{
				SetWaveNotifyState(WaveNotifyState.NONE);
				WaveNotifyFadeOut(0.5f);
			}
		}

		public void WaveCountdown()
		{
			RefreshWave();

			SetWaveNotifyState(WaveNotifyState.COUNTDOWN);
			// The wave is shown one-based: GetWave() 0 is displayed as 1, matching RefreshWave.
			SetWaveNotify(string.Format(TextDataManager.Instance.GetData(10303), (mBattle.GetWave() + 1)));
			WaveNotifyFadeIn();
		}

		protected void RefreshWave()
		{
			mWave.SetScore((mBattle.GetWave() + 1).ToString());
			mWave.AdjustSize();
		}

		protected void SetWaveNotify(string notify)
		{
			mWaveNotifyText.text = notify;
		}

		protected void WaveNotifyFadeIn()
		{
			// A fade-in always restarts from alpha 0 over 0.1 seconds, whatever alpha the notice
			// currently has.
			EaseTween ease = new EaseTween();
			ease.duration = 0.1f;
			ease.startValue = 0.0f;
			ease.targetValue = 1.0f;
			ease.ease = Ease.Linear;
			ease.AddOnChangedCallback((float alpha) => 
			{
				mWaveNotifyCanvasGroup.alpha = alpha;
			});
			mWaveNotifyTweenRunner.StartTween(ease);
		}

		protected void WaveNotifyFadeOut(float time)
		{
			EaseTween ease = new EaseTween();
			ease.duration = time;
			ease.startValue = 1.0f;
			ease.targetValue = 0.0f;
			ease.ease = Ease.Linear;
			ease.AddOnChangedCallback((float alpha) => 
			{
				mWaveNotifyCanvasGroup.alpha = alpha;
			});
			mWaveNotifyTweenRunner.StartTween(ease);
		}

		protected void SetWaveNotifyState(WaveNotifyState state)
		{
			mWaveNotifyState = state;
			mWaveNotifyStateDelta = 0.0f;
		}
	}
}
