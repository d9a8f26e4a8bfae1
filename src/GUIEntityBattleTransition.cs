/*
 * Covers the screen with a fading background and a notice while a battle loads. Setup stores the
 * battle, and HandleBattlePreload starts the sequence only if the battle is still far enough from
 * RUNNING. Update then waits PreFadeInTime, fades in, holds until the battle reaches RUNNING, and
 * fades out. At the end it tells GUIEntityBattleNotify that the battle began and removes itself
 * from the GUI system. In state None each Update only advances mStateDelta.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CS
{
	public class GUIEntityBattleTransition : GUIEntity
	{
		public static float			PreFadeInTime			= 1.0f;
		public static float			FadeInTime				= 1.5f;
		public static float			FadeOutTime				= 0.5f;

		protected enum State
		{
			None									= 0,
			PreFadeIn								= 1,
			FadeIn									= 2,
			Stay									= 3,
			FadeOut									= 4,
			PostFadeOut								= 5,
		}

		protected GameObject		mWindow;
		protected Image				mBackground;
		protected Text				mNotice;
		protected Battle			mBattle;
		protected State				mState;
		protected float				mStateDelta;
		/// <summary>
		/// Alpha captured on entering a state, so each fade starts from the alpha that was actually
		/// showing.
		/// </summary>
		protected float				mStateAlpha;

		public override void Initialise()
		{
			mWindow						= GameObject.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("BattleTransition"));
			mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);
			mBackground					= mWindow.GetComponent<Image>();
			mNotice						= mWindow.transform.Find("Notice").GetComponent<Text>();
			mNotice.text				= TextDataManager.Instance.GetData(17007) + "...";
			mNotice.enabled				= false;

			SetAlpha(0.0f);
		}

		public override void Destroy()
		{
			GameObject.Destroy(mWindow);
		}

		public override void Update(float deltaTime)
		{
			mStateDelta					+= deltaTime;
			if (mState == State.PreFadeIn)
			{
				if (mStateDelta > PreFadeInTime)
				{
					SetState(State.FadeIn);

					mNotice.enabled			= true;
				}
			}
			else if (mState == State.FadeIn)
			{
				// With FadeInTime 1.5 and 0.75 s elapsed from alpha 0, the alpha is 0.5; the clamp
				// holds it at 1 once time runs past the end.
				SetAlpha(Mathf.Lerp(mStateAlpha, 1.0f, Mathf.Clamp01(mStateDelta / FadeInTime)));
				if (mStateDelta > FadeInTime)
				{
					SetState(State.Stay);
				}
			}
			else if (mState == State.Stay)
			{
				// This state reads mBattle, so Setup must have been called before the sequence
				// gets here.
				if (mBattle.GetState() >= Battle.State.RUNNING)
				{
					SetState(State.FadeOut);
				}
			}
			else if (mState == State.FadeOut)
			{
				SetAlpha(Mathf.Lerp(mStateAlpha, 0.0f, Mathf.Clamp01(mStateDelta / FadeOutTime)));
				if (mStateDelta > FadeOutTime)
				{
					SetState(State.PostFadeOut);
				}
			}
			else if (mState == State.PostFadeOut)
			{
				GUIEntityBattleNotify notify	= GUISystem.Instance.GetEntity<GUIEntityBattleNotify>();
				if (notify != null)
				{
					notify.HandleBattleBegin(mBattle);
				}
				GUISystem.Instance.RemoveEntity<GUIEntityBattleTransition>();
			}
		}

		public void Setup(Battle battle)
		{
			mBattle						= battle;
        }

		public void HandleBattlePreload()
		{
			// Subtracting one from RUNNING means the sequence starts only when the battle is at
			// least two enum values before RUNNING.
			if (mBattle.GetState() < Battle.State.RUNNING - 1)
			{
				SetState(State.PreFadeIn);
			}
		}

		protected void SetState(State state)
		{
			mState						= state;
			// Resetting the timer gives each state its own timing from zero.
			mStateDelta					= 0.0f;
			mStateAlpha					= GetAlpha();
		}

		protected float GetAlpha()
		{
			return mBackground.color.a;
		}

		protected void SetAlpha(float alpha)
		{
			// The background and the notice share one alpha and fade together.
			mBackground.color			= new Color(mBackground.color.r, mBackground.color.g, mBackground.color.b, alpha);
			mNotice.color				= new Color(mNotice.color.r, mNotice.color.g, mNotice.color.b, alpha);
		}
	}
}
