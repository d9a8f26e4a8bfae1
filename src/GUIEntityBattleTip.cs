/*
 * Shows short tip banners stacked down the battle screen. Pop creates a tip of a chosen subclass,
 * appends it to mItems and recomputes every tip's target slot, snapping the new one into place.
 * Each tip runs its own fade-in, hold and fade-out tweens, then marks itself dead. Update slides
 * live tips toward their slots and destroys dead ones, restacking the survivors so they move up.
 * Initialise creates a holder object whose EmptyBehaviour hosts the tweens started in Setup.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace CS
{
	public class GUIEntityBattleTip : GUIEntity
	{
		/// <summary>
		/// One banner; each subclass supplies the prefab in PreSetup and the text in PostSetup.
		/// </summary>
		public class Item
		{
			protected GameObject		mWindow;
			protected CanvasGroup		mGroup;
			protected Text				mText;
			/// <summary>
			/// Starts true and is cleared only through SetAlive, which the exit tween's completion
			/// calls.
			/// </summary>
			protected bool				mAlive				= true;
			protected Vector2			mDestination		= Vector2.zero;

			public void Setup()
			{
				// PreSetup must assign mWindow, since every following line dereferences it.
				PreSetup();

				mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);
				// Places the banner at a fixed sibling index under the GUI root, which sets its
				// draw order among the other GUI children.
				mWindow.transform.SetSiblingIndex(Defines.BattleGUILayerBack);
				mGroup						= mWindow.GetComponent<CanvasGroup>();
				mText						= mWindow.transform.Find("Text").GetComponent<Text>();

				// Three chained tweens run on the text component: a 0.2 s fade in, a 30 s hold,
				// then a 1 s fade out, after which the item is marked dead, about 31.2 s in all.
				TweenRunner<EaseTween> tweenEnter = new TweenRunner<EaseTween>();
				tweenEnter.Init(mText);
				EaseTween tweenEnter1 = new EaseTween();
				tweenEnter1.duration = 0.2f;
				tweenEnter1.startValue = 0f;
				tweenEnter1.targetValue = 1f;
				tweenEnter1.ease = Ease.Linear;
				tweenEnter1.AddOnChangedCallback(delegate (float a)
				{
					mGroup.alpha = a;
				});

				tweenEnter1.AddOnCompleteCallback(delegate ()
				{
					TweenRunner<EaseTween> tweenStay = new TweenRunner<EaseTween>();
					tweenStay.Init(mText);
					EaseTween tweenStay1 = new EaseTween();
					// The hold tween has no change callback, so it serves only as a 30 second wait
					// before the exit tween starts.
					tweenStay1.duration = 30f;
					tweenStay1.startValue = 0f;
					tweenStay1.targetValue = 1f;
					tweenStay1.ease = Ease.Linear;

					tweenStay1.AddOnCompleteCallback(delegate ()
					{
						TweenRunner<EaseTween> tweenExit = new TweenRunner<EaseTween>();
						tweenExit.Init(mText);
						EaseTween tweenExit1 = new EaseTween();
						tweenExit1.duration = 1f;
						tweenExit1.startValue = 1f;
						tweenExit1.targetValue = 0f;
						tweenExit1.ease = Ease.Linear;

						tweenExit1.AddOnChangedCallback(delegate (float a)
						{
							mGroup.alpha = a;
						});

						tweenExit1.AddOnCompleteCallback(delegate ()
						{
							SetAlive(false);
						});

						tweenExit.StartTween(tweenExit1);
					});

					tweenStay.StartTween(tweenStay1);
				});

				tweenEnter.StartTween(tweenEnter1);

				// PostSetup runs after mText has been found, so subclasses can fill in the text.
				PostSetup();
			}

			public void Destroy()
			{
				GameObject.Destroy(mWindow);
			}

			public void Update(float deltaTime)
			{
				RectTransform rectTransform	= mWindow.transform as RectTransform;
				// Slides at 200 units per second toward the target, so a 55-unit step up takes
				// about 0.275 s.
				rectTransform.anchoredPosition = Vector2.MoveTowards(rectTransform.anchoredPosition, mDestination, 200 * deltaTime);
			}

			public bool IsAlive()
			{
				return mAlive;
			}

			public void SetAlive(bool alive)
			{
				mAlive						= alive;
			}

			public void SetLocation(Vector2 location)
			{
				mDestination				= location;
			}

			/// <summary>
			/// Used for a newly popped tip so it appears in its slot instead of sliding there from
			/// the prefab's position.
			/// </summary>
			public void LocateImmediately()
			{
				RectTransform rectTransform	= mWindow.transform as RectTransform;
				rectTransform.anchoredPosition = mDestination;
			}

			protected virtual void PreSetup()
			{

			}

			protected virtual void PostSetup()
			{

			}
		}

		public class ItemMove : Item
		{
			protected override void PreSetup()
			{
				mWindow						= GameObject.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("BattleTip_0"));
			}

			protected override void PostSetup()
			{
				mText.text					= TextDataManager.Instance.GetData(10171);
			}
		}

		public class ItemAttack : Item
		{
			protected override void PreSetup()
			{
				mWindow						= GameObject.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("BattleTip_1"));
			}

			protected override void PostSetup()
			{
				mText.text					= TextDataManager.Instance.GetData(10172);
            }
		}

		public class ItemInventory : Item
		{
			protected override void PreSetup()
			{
				mWindow						= GameObject.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("BattleTip_2"));
			}

			protected override void PostSetup()
			{
				mText.text					= TextDataManager.Instance.GetData(10173);
			}
		}

		public class ItemSnipe : Item
		{
			protected override void PreSetup()
			{
				mWindow						= GameObject.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("BattleTip_3"));
			}

			protected override void PostSetup()
			{
				mText.text					= TextDataManager.Instance.GetData(15185);
			}
		}

		/// <summary>
		/// Oldest tips come first, and each item's index in this list decides its vertical slot.
		/// </summary>
		protected List<Item>		mItems					= new List<Item>();

		protected GameObject		mTimer;
		/// <summary>
		/// Host component for the tweens created in Setup; it lives on mTimer and is destroyed with
		/// it.
		/// </summary>
		protected EmptyBehaviour	mTimeRunner;

		public override void Initialise()
		{
			mTimer						= new GameObject("BattleTipTimer");
			mTimeRunner					= mTimer.AddComponent<EmptyBehaviour>();
		}

		public override void Destroy()
		{
			GameObject.Destroy(mTimer);
			foreach (Item it in mItems)
			{
				it.Destroy();
			}
			mItems.Clear();
		}

		public override void Update(float deltaTime)
		{
			bool removed				= false;
			// Iterating backwards keeps RemoveAt from shifting items that have not been visited
			// yet.
			for (int i = mItems.Count - 1; i >= 0; i--)
			{
				Item item = mItems[i];
				if (item.IsAlive())
				{
					item.Update(deltaTime);
				}
				else
				{
					item.Destroy();
					mItems.RemoveAt(i);
					removed						= true;
				}
			}

			// Restacking only after a removal lets the remaining tips slide up to fill the gap.
			if (removed)
			{
				AdjustItems();
			}
		}

		public void Setup(Battle battle)
		{
			float time				= 3.0f;

			if (battle is BattleTutorial == false)
			{
				TweenRunner<EaseTween> tweenRunnerMove = new TweenRunner<EaseTween>();
				tweenRunnerMove.Init(mTimeRunner);
				EaseTween tweenMove = new EaseTween();
				tweenMove.duration = time;
				tweenMove.startValue = 0f;
				tweenMove.targetValue = 1f;
				tweenMove.ease = Ease.Linear;

				tweenMove.AddOnCompleteCallback(delegate ()
				{
				});

				tweenRunnerMove.StartTween(tweenMove);

				time += 20.0f;

				TweenRunner<EaseTween> tweenRunnerAttack = new TweenRunner<EaseTween>();
				tweenRunnerAttack.Init(mTimeRunner);
				EaseTween tweenAttack = new EaseTween();
				tweenAttack.duration = time;
				tweenAttack.startValue = 0f;
				tweenAttack.targetValue = 1f;
				tweenAttack.ease = Ease.Linear;

				tweenAttack.AddOnCompleteCallback(delegate ()
				{
				});

				tweenRunnerAttack.StartTween(tweenAttack);

				time += 20.0f;

				if (battle is BattleDeathmatch == false)
				{
					TweenRunner<EaseTween> tweenRunnerInventory = new TweenRunner<EaseTween>();
					tweenRunnerInventory.Init(mTimeRunner);
					EaseTween tweenInventory = new EaseTween();
					tweenInventory.duration = time;
					tweenInventory.startValue = 0f;
					tweenInventory.targetValue = 1f;
					tweenInventory.ease = Ease.Linear;

					tweenInventory.AddOnCompleteCallback(delegate ()
					{
					});

					tweenRunnerInventory.StartTween(tweenInventory);

					time += 20.0f;
				}

				TweenRunner<EaseTween> tweenRunnerSnipe = new TweenRunner<EaseTween>();
				tweenRunnerSnipe.Init(mTimeRunner);
				EaseTween tweenSnipe = new EaseTween();
				tweenSnipe.duration = time;
				tweenSnipe.startValue = 0f;
				tweenSnipe.targetValue = 1f;
				tweenSnipe.ease = Ease.Linear;

				tweenSnipe.AddOnCompleteCallback(delegate ()
				{
				});

				tweenRunnerSnipe.StartTween(tweenSnipe);

				time += 20.0f;
			}
		}

		public void Pop<T>() where T : Item, new()
		{
			// Setup runs before the item is added, so its window exists when AdjustItems and
			// LocateImmediately touch it.
			T item						= new T();
			item.Setup();
			mItems.Add(item);
			AdjustItems();
			item.LocateImmediately();
		}

		protected void AdjustItems()
		{
			float accHeight					= 0.0f;
			foreach (Item it in mItems)
			{
				// X stays at 20 and each later tip sits 55 units lower, so the third tip targets
				// (20, -110).
				it.SetLocation(new Vector2(20.0f, accHeight));
				accHeight					-= 55.0f;
			}
		}
	}
}
