/*
 * Runs the tutorial panels for a tutorial battle. Initialise finds Panel0 to Panel10, fills each
 * text from consecutive text ids, wires any Click button to HandlePanelClicked and shows Welcome.
 * SetPanel shows one panel and, for panels with a Click child, starts a typewriter routine in
 * mStateMachine, which Update advances every frame. Clicks advance the BattleTutorial step and
 * send step messages to the server. The IsBlock methods tell callers which input the current panel
 * blocks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace CS
{
	public class GUIEntityBattleTutorial : GUIEntity
	{
		public enum Panel
		{
			Welcome			= 0,
			Move			= 1,
			OpenDoor		= 2,
			WaitOpenDoor	= 3,
			Loot			= 4,
			WaitLoot		= 5,
			LootEnd			= 6,
			SafeZone		= 7,
			SafeZoneEnd		= 8,
			Enemy			= 9,
			Congratulation	= 10,
			Count			= 11,

		}

		protected GameObject		mWindow;
		protected Panel				mPanel;
		/// <summary>
		/// One GameObject per Panel value, indexed by the enum's integer, with Count setting the
		/// array size.
		/// </summary>
		protected GameObject[]		mPanels					= new GameObject[(int)Panel.Count];
		protected StateMachine		mStateMachine			= new StateMachine();

		public override void Initialise()
		{
			mWindow						= GameObject.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("BattleTutorial"));
			mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);

			for (int i = 0; i < (int)Panel.Count; i++)
			{
				mPanels[i]					= mWindow.transform.Find("Panel" + i).gameObject;

				Text ctrlText				= mPanels[i].transform.Find("Background/Text").GetComponent<Text>();
				// Panel i uses text id 15072 + i, so Congratulation (10) uses 15082; SetPanel
				// reuses the same formula.
				ctrlText.text				= TextDataManager.Instance.GetData((uint)(15072 + i));

				Transform click				= mPanels[i].transform.Find("Click");
				if (click != null)
				{
					click.GetComponent<Button>().onClick.AddListener(HandlePanelClicked);
					Text ctrlContinue		= click.Find("Text").GetComponent<Text>();
					ctrlContinue.text		= TextDataManager.Instance.GetData(15083);
				}
			}

			SetPanel(Panel.Welcome);
		}

		public override void Destroy()
		{
			GameObject.Destroy(mWindow);
		}

		public override void Update(float deltaTime)
		{
			mStateMachine.Update();
		}

		public void SetPanel(Panel panel)
		{
			mPanel						= panel;
			for (int i = 0; i < (int)Panel.Count; i++)
			{
				mPanels[i].SetActive(i == (int)panel);
			}

			if (mStateMachine.Idle() == false)
			{
				// Clearing drops any typewriter still running from the previous panel before a new
				// one is pushed.
				mStateMachine.Clear();
			}

			Transform click				= mPanels[(int)panel].transform.Find("Click");
			if (click != null)
			{
				// The continue button stays hidden until PanelShow finishes typing and shows it
				// again.
				click.gameObject.SetActive(false);

				if (mPanel == Panel.Congratulation)
				{
					// Congratulation is hidden and blanked, and DelayShow re-activates it after 1
					// second.
					mPanels[(int)panel].SetActive(false);
					Text ctrlText		= mPanels[(int)panel].transform.Find("Background/Text").GetComponent<Text>();
					ctrlText.text		= string.Empty;
					mStateMachine.PushState(DelayShow(mPanels[(int)panel], 1.0f));
				}

				mStateMachine.PushState(PanelShow(mPanels[(int)panel].transform.Find("Background/Text").GetComponent<Text>(), TextDataManager.Instance.GetData((uint)(15072 + (int)panel)), click.gameObject));
			}
		}

		protected IEnumerable DelayShow(GameObject gameobject, float delay)
		{
			yield return UtilityStates.Delay(delay);

			gameobject.SetActive(true);

			yield return StateMachine.InnerState.OnExit;
		}

		protected IEnumerable PanelShow(Text control, string message, GameObject clickObj)
		{
			bool						colored				= false;
			// Typewriter loop: each 0.03 s step reveals one more character, but a '<' reveals its
			// whole tag at once. While inside an opened tag, "</color>" is appended to keep the
			// markup closed. For "a<color=red>b</color>", the steps show "a", then
			// "a<color=red></color>", then "a<color=red>b</color>", and finally the real closing
			// tag.
			for (int i = 0; i < message.Length; i++)
			{
				if (message[i] == '<')
				{
					bool closing				= (message[i + 1] == '/');
					colored						= !closing;
					// i jumps to the tag's '>', and the loop's increment moves on to the next
					// character after it.
					i							= message.IndexOf('>', i);
					control.text				= message.Substring(0, i + 1);
					if (colored)
					{
						control.text				+= "</color>";
					}
				}
				else
				{
					control.text				= message.Substring(0, i + 1);
					if (colored)
					{
						control.text				+= "</color>";
					}
				}

				yield return UtilityStates.Delay(0.03f);
			}

			clickObj.gameObject.SetActive(true);

			Text ctrlText				= clickObj.transform.Find("Text").GetComponent<Text>();
			ctrlText.color				= new Color(ctrlText.color.r, ctrlText.color.g, ctrlText.color.b, 0.0f);
			TweenRunner<EaseTween> tweenRunner2 = new TweenRunner<EaseTween>();
			tweenRunner2.Init(ctrlText);
			EaseTween tween2			= new EaseTween();
			tween2.duration				= 0.8f;
			tween2.startValue			= 0.0f;
			tween2.targetValue			= 1.0f;
			tween2.ease					= Ease.EaseOutCirc;
			// Pingpong loops the continue text's alpha between 0 and 1 over 0.8 s each way, so it
			// pulses.
			tween2.loopStyle			= LoopStyle.Pingpong;

			tween2.AddOnChangedCallback(delegate (float a)
			{
				ctrlText.color = new Color(ctrlText.color.r, ctrlText.color.g, ctrlText.color.b, a);
			});

			tweenRunner2.StartTween(tween2);

			yield return StateMachine.InnerState.OnExit;
		}

		protected void HandlePanelClicked()
		{
			// Clicks are ignored unless the current stage is a StageBattle.
			StageBattle stage				= StageManager.Instance.GetCurrentStage() as StageBattle;
			if (stage == null)
			{
				return;
			}

			// Clicks act only on Welcome, OpenDoor, Loot, LootEnd, SafeZoneEnd and Congratulation,
			// the same panels that IsBlockAll reports.
			if (mPanel == Panel.Welcome)
			{
				BattleTutorial battleTutorial	= stage.GetBattle() as BattleTutorial;
				battleTutorial.SetStep(BattleTutorial.Step.STEP_MOVE_TO_DOOR);
			}
			else if (mPanel == Panel.OpenDoor)
			{
				// OpenDoor and Loot only switch to their waiting panels and leave the battle step
				// unchanged.
				SetPanel(Panel.WaitOpenDoor);
			}
			else if (mPanel == Panel.Loot)
			{
				SetPanel(Panel.WaitLoot);
			}
			else if(mPanel == Panel.LootEnd)
			{
				// The step number sent equals the panel's enum value: LootEnd 6, SafeZoneEnd 8,
				// Congratulation 10.
				GUIEntityBattleTutorial.RequestTutorialStep(6);

				BattleTutorial battleTutorial	= stage.GetBattle() as BattleTutorial;
				battleTutorial.SetStep(BattleTutorial.Step.STEP_SAFE_ZONE);
			}
			else if (mPanel == Panel.SafeZoneEnd)
			{
				GUIEntityBattleTutorial.RequestTutorialStep(8);

				BattleTutorial battleTutorial	= stage.GetBattle() as BattleTutorial;
				battleTutorial.SetStep(BattleTutorial.Step.STEP_ENEMY);
			}
			else if (mPanel == Panel.Congratulation)
			{
				GUIEntityBattleTutorial.RequestTutorialStep(10);

				mPanels[(int)Panel.Congratulation].SetActive(false);

				BattleTutorial battleTutorial	= stage.GetBattle() as BattleTutorial;
				battleTutorial.SetStep(BattleTutorial.Step.STEP_END);
			}
		}

		public static void RequestTutorialStep(ushort step)
		{
			NetPacket request				= new NetPacket();
			// The message id comes first, then the step, with the header updated after the
			// payload; this goes over the battle TCP proxy, while RequestTutorialMark goes to the
			// world server.
			request.Push((ushort)NetMessage.MSG_TUTORIAL_STEP);
			request.Push(step);
			request.UpdateHeader();
			ServerProxyManager.Instance.GetBattleTcpServerProxy().Send(request.Base);
        }

		public static void RequestTutorialMark(ushort step)
		{
			NetPacket request				= new NetPacket();
			request.Push((ushort)NetMessage.MSG_TUTORIAL_MARK);
			request.Push(step);
			request.UpdateHeader();
			ServerProxyManager.Instance.GetWorldServerProxy().Send(request.Base);
        }

		public bool IsBlockAll()
		{
			if (mPanel == Panel.Welcome || mPanel == Panel.OpenDoor || mPanel == Panel.Loot || mPanel == Panel.LootEnd || mPanel == Panel.SafeZoneEnd || mPanel == Panel.Congratulation)
			{
				return true;
			}

			return false;
		}

		public bool IsBlockMove()
		{
			if (mPanel == Panel.WaitOpenDoor || mPanel == Panel.WaitLoot)
			{
				return true;
			}

			return false;
		}

		public bool IsBlockLoot()
		{
			// Looting is blocked on every panel except WaitLoot.
			if (mPanel != Panel.WaitLoot)
			{
				return true;
			}

			return false;
		}
	}
}
