/*
 * Shows a stack of timed battle messages on screen, each built from a prefab, faded in, held,
 * faded out and then removed. Event handlers look up a text template, format it with names,
 * faction colours and weapon or vehicle names, and pass the result to Pop. Pop inserts the new
 * Item at the front of mItems and gives every item a new target position, so older messages slide
 * downward. The entity's Update moves live items toward their targets and destroys any item whose
 * fade-out has finished. Chat messages that carry a Chatter become clickable and open a whisper in
 * the battle chat GUI.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CS
{
	public class GUIEntityBattleMessage : GUIEntity
	{
		/// <summary>
		/// One on-screen message: its instantiated window, the fade tweens that run its lifetime,
		/// and the target position it slides toward.
		/// </summary>
		public class Item
		{
			protected GameObject mWindow;
			protected CanvasGroup mGroup;
			protected UnityEngine.UI.Image mPanel;
			protected UnityEngine.UI.Text mText;

			/// <summary>
			/// Optional payload handed to Setup; when it is non-null the window takes clicks, and
			/// HandleClicked acts on it only if it is a ChatCache.Chatter.
			/// </summary>
			protected object mData = null;

			/// <summary>
			/// Stays true until the fade-out tween completes; the owning entity's Update then
			/// destroys the window and drops the item.
			/// </summary>
			protected bool mAlive = true;
			/// <summary>
			/// Target anchored position set by the layout in Pop; Update moves the window toward it
			/// a little each frame.
			/// </summary>
			protected Vector2 mDestination = Vector2.zero;

			public Item()
			{

			}

			/// <summary>
			/// Must run before any other member, because every other method uses mWindow, which is
			/// only created here.
			/// </summary>
			public void Setup(string text, object data)
			{
				mData = data;

				GameObject prefab = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("BattleMessage");

				mWindow = GameObject.Instantiate(prefab) as GameObject;
				// Passing false keeps the prefab's local layout instead of its world position when
				// it is parented under the GUI root.
				mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);
				RectTransform rt = mWindow.transform as RectTransform;
				// Anchoring both corners to (0,1) puts anchoredPosition relative to the top-left
				// of the parent, so the negative y values set in Pop place messages below that
				// corner.
				rt.anchorMin = new Vector2(0.0f, 1.0f);
				rt.anchorMax = new Vector2(0.0f, 1.0f);

				mGroup = mWindow.GetComponent<CanvasGroup>();

				// Only messages with a payload block raycasts; without one the window lets pointer
				// events pass through to whatever lies beneath it.
				if (mData != null)
				{
					mWindow.AddComponent<PointerClickHandler>().handler.AddListener(HandleClicked);
					mGroup.blocksRaycasts = true;
				}
				else
				{
					mGroup.blocksRaycasts = false;
				}

				mPanel = mWindow.transform.Find("Panel").GetComponent<UnityEngine.UI.Image>();

				mText = mPanel.transform.Find("Text").GetComponent<UnityEngine.UI.Text>();
				mText.text = text;

				// Adds 5 units of padding on every side to the text's preferred size; text
				// measuring 200 by 30 gives a panel of 210 by 40.
				mPanel.rectTransform.sizeDelta = new Vector2(mText.preferredWidth, mText.preferredHeight) + new Vector2(5.0f, 5.0f) * 2.0f;

				// Each phase gets its own runner, bound to the panel, and each phase starts the
				// next from its completion callback: fade in over 0.2 s, hold for 5 s, fade out
				// over 1 s. That is about 6.2 s from Pop until removal.
				TweenRunner<EaseTween> runner = new TweenRunner<EaseTween>();
				runner.Init(mPanel);

				EaseTween fadeIn = new EaseTween();
				fadeIn.duration = 0.2f;
				fadeIn.startValue = 0.0f;
				fadeIn.targetValue = 1.0f;
				fadeIn.ease = Ease.Linear;
				// The tween value drives the whole CanvasGroup's alpha, so the panel and its text
				// fade together.
				fadeIn.AddOnChangedCallback((value) => {
					mGroup.alpha = value;
				});
				fadeIn.AddOnCompleteCallback(() => {
					TweenRunner<EaseTween> directorRunner = new TweenRunner<EaseTween>();
					directorRunner.Init(mPanel);

					// The hold tween has no change callback; its value is unused, and it only acts
					// as a 5-second timer before the fade-out begins.
					EaseTween showTime = new EaseTween();
					showTime.duration = 5.0f;
					showTime.startValue = 0.0f;
					showTime.targetValue = 1.0f;
					showTime.ease = Ease.Linear;
					showTime.AddOnCompleteCallback(() =>
					{
						TweenRunner<EaseTween> runner2 = new TweenRunner<EaseTween>();
						runner2.Init(mPanel);

						EaseTween fadeOut = new EaseTween();
						fadeOut.duration = 1.0f;
						fadeOut.startValue = 1.0f;
						fadeOut.targetValue = 0.0f;
						fadeOut.ease = Ease.Linear;
						fadeOut.AddOnChangedCallback((value) =>
						{
							mGroup.alpha = value;
						});
						// Marking the item dead is the only path to removal;
						// GUIEntityBattleMessage.Update destroys the window on its next pass.
						fadeOut.AddOnCompleteCallback(() => {
							SetAlive(false);
						});

						runner2.StartTween(fadeOut);
					});

					directorRunner.StartTween(showTime);
				});

				runner.StartTween(fadeIn);
			}

			/// <summary>
			/// Destroys only the GameObject; the caller must also remove the Item from its list, as
			/// both Update and the entity's Destroy do.
			/// </summary>
			public void Destroy()
			{
				GameObject.Destroy(mWindow);
			}

			/// <summary>
			/// Moves at most 200 units per second toward mDestination without overshooting; at a
			/// deltaTime of 0.016 a step is 3.2 units, so a 45-unit shift takes about 0.23 s.
			/// </summary>
			public void Update(float deltaTime)
			{
				RectTransform rt = mWindow.transform as RectTransform;
				float speed = 200.0f;

				rt.anchoredPosition = Vector2.MoveTowards(rt.anchoredPosition, mDestination, speed * deltaTime);
			}

			public bool IsAlive()
			{
				return mAlive;
			}

			public void SetAlive(bool alive)
			{
				mAlive = alive;
			}

			/// <summary>
			/// Reads the window root's sizeDelta, not the panel size computed in Setup; Pop uses
			/// its height to space the stack.
			/// </summary>
			public Vector2 GetSize()
			{
				RectTransform rt = mWindow.transform as RectTransform;
				return rt.sizeDelta;
			}

			public void SetLocation(Vector2 location)
			{
				mDestination = location;
			}

			/// <summary>
			/// Skips the slide so a new message appears at its slot instead of moving there from
			/// where it was instantiated.
			/// </summary>
			public void LocateImmediately()
			{
				RectTransform rt = mWindow.transform as RectTransform;
				rt.anchoredPosition = mDestination;
			}

			/// <summary>
			/// Only a Chatter payload does anything: it asks the battle chat GUI to whisper to that
			/// chatter, and nothing happens when StageBattle.bcGUI is null.
			/// </summary>
			protected void HandleClicked(UnityEngine.EventSystems.PointerEventData eventData)
			{
				if (mData is ChatCache.Chatter)
				{
					GUIEntityBattleChat gui = StageBattle.bcGUI;
					if (gui != null)
					{
						gui.Whisper(mData as ChatCache.Chatter);
					}
				}
			}
		};

		/// <summary>
		/// Newest message first; index 0 is the top slot in the layout built by Pop.
		/// </summary>
		protected List<Item> mItems = new List<Item>();

		public GUIEntityBattleMessage()
		{
		}

		public override void Initialise()
		{
		}

		/// <summary>
		/// Destroys every window immediately, including messages still fading, and then empties the
		/// list.
		/// </summary>
		public override void Destroy()
		{
			foreach (Item item in mItems)
			{
				item.Destroy();
			}

			mItems.Clear();
		}

		public override void Update(float deltaTime)
		{
			// Walks backward so that RemoveAt(i) shifts only entries that have already been
			// visited, and no live item is skipped in this pass.
			for (int i = mItems.Count - 1; i >= 0; --i)
			{
				Item item = mItems[i];

				if (item.IsAlive() == false)
				{
					item.Destroy();
					mItems.RemoveAt(i);
				}
				else
				{
					item.Update(deltaTime);
				}
			}
		}

		/// <summary>
		/// Entry point for every message; data is forwarded to Item.Setup and makes the message
		/// clickable when non-null.
		/// </summary>
		public void Pop(string text, object data = null)
		{
			Item item = new Item();
			// Setup must come before the layout loop, because GetSize needs the window that Setup
			// instantiates.
			item.Setup(text, data);

			mItems.Insert(0, item);

			// Restacks all items from y = -300 downward, at x = 10. With a new 40-high item and an
			// older 30-high one, the new item goes to -300 and the older one to -345 (300 + 40 +
			// 5).
			float previousY = -300.0f;
			float spacing = 5.0f;
			foreach (Item i in mItems)
			{
				i.SetLocation(new Vector2(10.0f, previousY));
				previousY -= i.GetSize().y;
				previousY -= spacing;
			}

			// Only the new item jumps into place; the older ones keep their current position and
			// slide to their new targets in Item.Update.
			item.LocateImmediately();
		}

		public void HandleSafeZoneSteady(float steadyTime)
		{
			string text = TextDataManager.Instance.GetData(10005, true);
			// The steady time is the only argument filled into the template.
			string summary = string.Format(text, steadyTime);

			Pop(summary);
		}

		public void HandleSafeZoneShrink()
		{
			string text = TextDataManager.Instance.GetData(10006, true);
			// The template is formatted with no arguments.
			string summary = string.Format((string)text);

			Pop(summary);
		}

		public void HandleUnitDie(Unit victim)
		{
			// Victim-only handlers format the template with {0} as the victim's hex faction colour
			// and {1} as the name. Poison and fall each use separate text IDs for the down and
			// kill cases.
			string victimName = victim.GetCombatant().GetName();
			string victimColor = Utility.GetHexColor((Color32)Utility.GetFactionColor(victim));
			string text = TextDataManager.Instance.GetData(10181, true);
			string summary = string.Format((string)text, victimColor, victimName);

			Pop(summary);
		}

		public void HandlePoisonDownUnit(Unit victim)
		{
			string victimName = victim.GetCombatant().GetName();
			string victimColor = Utility.GetHexColor((Color32)Utility.GetFactionColor(victim));
			string text = TextDataManager.Instance.GetData(10174, true);
			string summary = string.Format(text, victimColor, victimName);

			Pop(summary);
		}

		public void HandlePoisonKillUnit(Unit victim)
		{
			string victimName = victim.GetCombatant().GetName();
			string victimColor = Utility.GetHexColor((Color32)Utility.GetFactionColor(victim));
			string text = TextDataManager.Instance.GetData(10004, true);
			string summary = string.Format(text, victimColor, victimName);

			Pop(summary);
		}

		public void HandleFallDownUnit(Unit victim)
		{
			string victimName = victim.GetCombatant().GetName();
			string victimColor = Utility.GetHexColor((Color32)Utility.GetFactionColor(victim));
			string text = TextDataManager.Instance.GetData(10175, true);
			string summary = string.Format(text, victimColor, victimName);

			Pop(summary);
		}

		public void HandleFallKillUnit(Unit victim)
		{
			string victimName = victim.GetCombatant().GetName();
			string victimColor = Utility.GetHexColor((Color32)Utility.GetFactionColor(victim));
			string text = TextDataManager.Instance.GetData(10036, true);
			string summary = string.Format(text, victimColor, victimName);

			Pop(summary);
		}

		/// <summary>
		/// Attacker handlers format the template with attacker colour and name, then the weapon
		/// name, then victim colour and name, as {0} to {4}.
		/// </summary>
		public void HandleMeleeDownUnit(Unit attacker, uint kind, uint skin, Unit victim)
		{
			string attackerName = attacker.GetCombatant().GetName();
			string attackerColor = Utility.GetHexColor(Utility.GetFactionColor(attacker));
			string victimName = victim.GetCombatant().GetName();
			string victimColor = Utility.GetHexColor(Utility.GetFactionColor(victim));
			string weaponName = Utility.GetSkinAppliedName(Utility.GetSkinAppliedName(SkinApplicableType.SAT_MELEE, kind, SkinDataManager.Instance.GetData(skin)));
			// The same text entry serves the bullet, explosion and throwable down handlers; only
			// the weapon name differs.
			string text = TextDataManager.Instance.GetData(10176, true);
			string summary = string.Format(text, attackerColor, attackerName, weaponName, victimColor, victimName);

			Pop(summary);
		}

		public void HandleMeleeKillUnit(Unit attacker, uint kind, uint skin, Unit victim)
		{
			string attackerName = attacker.GetCombatant().GetName();
			string attackerColor = Utility.GetHexColor(Utility.GetFactionColor(attacker));
			string victimName = victim.GetCombatant().GetName();
			string victimColor = Utility.GetHexColor(Utility.GetFactionColor(victim));
			string weaponName = Utility.GetSkinAppliedName(Utility.GetSkinAppliedName(SkinApplicableType.SAT_MELEE, kind, SkinDataManager.Instance.GetData(skin)));
			string text = TextDataManager.Instance.GetData(10003, true);
			string summary = string.Format(text, attackerColor, attackerName, weaponName, victimColor, victimName);

			Pop(summary);
		}

		/// <summary>
		/// Identical to the melee handler except that the weapon name is resolved with SAT_GUN
		/// instead of SAT_MELEE.
		/// </summary>
		public void HandleBulletDownUnit(Unit attacker, uint kind, uint skin, Unit victim)
		{
			string attackerName = attacker.GetCombatant().GetName();
			string attackerColor = Utility.GetHexColor((Color32)Utility.GetFactionColor(attacker));
			string victimName = victim.GetCombatant().GetName();
			string victimColor = Utility.GetHexColor((Color32)Utility.GetFactionColor(victim));
			string weaponName = Utility.GetSkinAppliedName(Utility.GetSkinAppliedName(SkinApplicableType.SAT_GUN, kind, SkinDataManager.Instance.GetData(skin)));
			string text = TextDataManager.Instance.GetData(10176, true);
			string summary = string.Format(text, attackerColor, attackerName, weaponName, victimColor, victimName);

			Pop(summary);
		}

		public void HandleBulletKillUnit(Unit attacker, uint kind, uint skin, Unit victim)
		{
			string attackerName = attacker.GetCombatant().GetName();
			string attackerColor = Utility.GetHexColor((Color32)Utility.GetFactionColor(attacker));
			string victimName = victim.GetCombatant().GetName();
			string victimColor = Utility.GetHexColor((Color32)Utility.GetFactionColor(victim));
			string weaponName = Utility.GetSkinAppliedName(Utility.GetSkinAppliedName(SkinApplicableType.SAT_GUN, kind, SkinDataManager.Instance.GetData(skin)));
			string text = TextDataManager.Instance.GetData(10003, true);
			string summary = string.Format(text, attackerColor, attackerName, weaponName, victimColor, victimName);

			Pop(summary);
		}

		public void HandleBulletExplosionDownUnit(Bullet bullet, Unit victim)
		{
			// The attacker comes from the bullet's shooter, and the weapon name uses the bullet's
			// own data kind and skin instead of passed-in kind and skin IDs.
			Unit attacker = bullet.GetShooter();
			string attackerName = attacker.GetCombatant().GetName();
			string attackerColor = Utility.GetHexColor(Utility.GetFactionColor(attacker));
			string victimName = victim.GetCombatant().GetName();
			string victimColor = Utility.GetHexColor(Utility.GetFactionColor(victim));
			string weaponName = Utility.GetSkinAppliedName(Utility.GetSkinAppliedName(SkinApplicableType.SAT_GUN, bullet.GetData().mKind, bullet.GetSkin()));

			string text = TextDataManager.Instance.GetData(10176, true);
			string summary = string.Format(text, attackerColor, attackerName, weaponName, victimColor, victimName);

			Pop(summary);
		}

		public void HandleBulletExplosionKillUnit(Bullet bullet, Unit victim)
		{
			Unit attacker = bullet.GetShooter();
			string attackerName = attacker.GetCombatant().GetName();
			string attackerColor = Utility.GetHexColor(Utility.GetFactionColor(attacker));
			string victimName = victim.GetCombatant().GetName();
			string victimColor = Utility.GetHexColor(Utility.GetFactionColor(victim));
			string weaponName = Utility.GetSkinAppliedName(Utility.GetSkinAppliedName(SkinApplicableType.SAT_GUN, bullet.GetData().mKind, bullet.GetSkin()));

			string text = TextDataManager.Instance.GetData(10003, true);
			string summary = string.Format(text, attackerColor, attackerName, weaponName, victimColor, victimName);

			Pop(summary);
		}

		public void HandleThrowableExplosionDownUnit(Throwable throwable, Unit victim)
		{
			// The attacker is the throwable's thrower, and the name is resolved with
			// SAT_THROWABLE.
			Unit attacker = throwable.GetThrower();
			string attackerName = attacker.GetCombatant().GetName();
			string attackerColor = Utility.GetHexColor(Utility.GetFactionColor(attacker));
			string victimName = victim.GetCombatant().GetName();
			string victimColor = Utility.GetHexColor(Utility.GetFactionColor(victim));
			string weaponName = Utility.GetSkinAppliedName(Utility.GetSkinAppliedName(SkinApplicableType.SAT_THROWABLE, throwable.GetData().mKind, throwable.GetSkin()));

			string text = TextDataManager.Instance.GetData(10176, true);
			string summary = string.Format(text, attackerColor, attackerName, weaponName, victimColor, victimName);

			Pop(summary);
		}

		public void HandleThrowableExplosionKillUnit(Throwable throwable, Unit victim)
		{
			Unit attacker = throwable.GetThrower();
			string attackerName = attacker.GetCombatant().GetName();
			string attackerColor = Utility.GetHexColor(Utility.GetFactionColor(attacker));
			string victimName = victim.GetCombatant().GetName();
			string victimColor = Utility.GetHexColor(Utility.GetFactionColor(victim));
			string weaponName = Utility.GetSkinAppliedName(Utility.GetSkinAppliedName(SkinApplicableType.SAT_THROWABLE, throwable.GetData().mKind, throwable.GetSkin()));

			string text = TextDataManager.Instance.GetData(10003, true);
			string summary = string.Format(text, attackerColor, attackerName, weaponName, victimColor, victimName);

			Pop(summary);
		}

		/// <summary>
		/// Formats its message the same way as the explosion handler above; only the caller's event
		/// differs.
		/// </summary>
		public void HandleThrowableIncendiaryDownUnit(Throwable throwable, Unit victim)
		{
			Unit attacker = throwable.GetThrower();
			string attackerName = attacker.GetCombatant().GetName();
			string attackerColor = Utility.GetHexColor(Utility.GetFactionColor(attacker));
			string victimName = victim.GetCombatant().GetName();
			string victimColor = Utility.GetHexColor(Utility.GetFactionColor(victim));
			string weaponName = Utility.GetSkinAppliedName(Utility.GetSkinAppliedName(SkinApplicableType.SAT_THROWABLE, throwable.GetData().mKind, throwable.GetSkin()));

			string text = TextDataManager.Instance.GetData(10176, true);
			string summary = string.Format(text, attackerColor, attackerName, weaponName, victimColor, victimName);

			Pop(summary);
		}

		public void HandleThrowableIncendiaryKillUnit(Throwable throwable, Unit victim)
		{
			Unit attacker = throwable.GetThrower();
			string attackerName = attacker.GetCombatant().GetName();
			string attackerColor = Utility.GetHexColor(Utility.GetFactionColor(attacker));
			string victimName = victim.GetCombatant().GetName();
			string victimColor = Utility.GetHexColor(Utility.GetFactionColor(victim));
			string weaponName = Utility.GetSkinAppliedName(Utility.GetSkinAppliedName(SkinApplicableType.SAT_THROWABLE, throwable.GetData().mKind, throwable.GetSkin()));

			string text = TextDataManager.Instance.GetData(10003, true);
			string summary = string.Format(text, attackerColor, attackerName, weaponName, victimColor, victimName);

			Pop(summary);
		}

		/// <summary>
		/// When the vehicle has a driver, the template gets driver colour and name, the vehicle
		/// name, then victim colour and name. When it has none, a second template takes only victim
		/// colour, victim name and vehicle name.
		/// </summary>
		public void HandleVehicleDownUnit(Vehicle vehicle, Unit victim)
		{
			Unit driver = vehicle.GetDriver();
			string victimName = victim.GetCombatant().GetName();
			string victimColor = Utility.GetHexColor((Color32)Utility.GetFactionColor(victim));
			string vehicleName = Utility.GetSkinAppliedName(Utility.GetSkinAppliedName(SkinApplicableType.SAT_VEHICLE, vehicle.GetData().mKind, vehicle.GetSkinData()));

			// Always replaced by one of the two branches before Pop is called.
			string summary = string.Empty;

			if (driver != null)
			{
				string driverName = driver.GetCombatant().GetName();
				string driverColor = Utility.GetHexColor((Color32)Utility.GetFactionColor(driver));
				string text = TextDataManager.Instance.GetData(10177, true);
				summary = string.Format(text, driverColor, driverName, vehicleName, victimColor, victimName);
			}
			else
			{
				string text = TextDataManager.Instance.GetData(10178, true);
				summary = string.Format(text, victimColor, victimName, vehicleName);
			}

			Pop(summary);
		}

		/// <summary>
		/// Same branching as HandleVehicleDownUnit, with a different pair of text entries for the
		/// kill case.
		/// </summary>
		public void HandleVehicleKillUnit(Vehicle vehicle, Unit victim)
		{
			Unit driver = vehicle.GetDriver();
			string victimName = victim.GetCombatant().GetName();
			string victimColor = Utility.GetHexColor((Color32)Utility.GetFactionColor(victim));
			string vehicleName = Utility.GetSkinAppliedName(Utility.GetSkinAppliedName(SkinApplicableType.SAT_VEHICLE, vehicle.GetData().mKind, vehicle.GetSkinData()));

			string summary = string.Empty;

			if (driver != null)
			{
				string driverName = driver.GetCombatant().GetName();
				string driverColor = Utility.GetHexColor((Color32)Utility.GetFactionColor(driver));
				string text = TextDataManager.Instance.GetData(10034, true);
				summary = string.Format(text, driverColor, driverName, vehicleName, victimColor, victimName);
			}
			else
			{
				string text = TextDataManager.Instance.GetData(10035, true);
				summary = string.Format(text, victimColor, victimName, vehicleName);
			}

			Pop(summary);
		}

		public void HandleVehicleExplosionDownUnit(Vehicle vehicle, Unit victim)
		{
			// The attacker is whoever destroyed the vehicle and may be null, which selects the
			// shorter three-argument template.
			Unit attacker = vehicle.GetDestroyer();
			string victimName = victim.GetCombatant().GetName();
			string victimColor = Utility.GetHexColor((Color32)Utility.GetFactionColor(victim));
			string vehicleName = Utility.GetSkinAppliedName(Utility.GetSkinAppliedName(SkinApplicableType.SAT_VEHICLE, vehicle.GetData().mKind, vehicle.GetSkinData()));

			string summary = string.Empty;

			if (attacker != null)
			{
				string attackerName = attacker.GetCombatant().GetName();
				string attackerColor = Utility.GetHexColor((Color32)Utility.GetFactionColor(attacker));
				string text = TextDataManager.Instance.GetData(10266, true);
				// Unlike the other two-party templates, the victim comes first here: {0} and {1}
				// are the victim, {2} and {3} the attacker, and {4} the vehicle.
				summary = string.Format(text, victimColor, victimName, attackerColor, attackerName, vehicleName);
			}
			else
			{
				string text = TextDataManager.Instance.GetData(10179, true);
				summary = string.Format(text, victimColor, victimName, vehicleName);
			}

			Pop(summary);
		}

		/// <summary>
		/// Mirrors HandleVehicleExplosionDownUnit, with the same argument order and a different
		/// pair of text entries.
		/// </summary>
		public void HandleVehicleExplosionKillUnit(Vehicle vehicle, Unit victim)
		{
			Unit attacker = vehicle.GetDestroyer();
			string victimName = victim.GetCombatant().GetName();
			string victimColor = Utility.GetHexColor((Color32)Utility.GetFactionColor(victim));
			string vehicleName = Utility.GetSkinAppliedName(Utility.GetSkinAppliedName(SkinApplicableType.SAT_VEHICLE, vehicle.GetData().mKind, vehicle.GetSkinData()));

			string summary = string.Empty;

			if (attacker != null)
			{
				string attackerName = attacker.GetCombatant().GetName();
				string attackerColor = Utility.GetHexColor((Color32)Utility.GetFactionColor(attacker));
				string text = TextDataManager.Instance.GetData(10267, true);
				summary = string.Format(text, victimColor, victimName, attackerColor, attackerName, vehicleName);
			}
			else
			{
				string text = TextDataManager.Instance.GetData(10037, true);
				summary = string.Format(text, victimColor, victimName, vehicleName);
			}

			Pop(summary);
		}

		public void HandleBattleChat(Player sender, BattleChatChannel channel, string msg)
		{
			// The raw message is filtered through the blocked-text list before it reaches the
			// display.
			msg = BlockedTextDataManager.Instance.Filter(msg);

			string name = sender.GetBattleInfo().mName;
			string text = TextDataManager.Instance.GetData(10011, true);
			// Template arguments, in order: the faction colour of the sender's unit, the localised
			// channel name, the sender's battle name, and the filtered message.
			string summary = string.Format((string)text, Utility.GetHexColor((Color32)Utility.GetFactionColor(sender.GetUnit())), TextDataManager.Instance.GetData(Utility.GetBattleChatChannelName(channel), true), name, msg);

			Pop(summary);
		}

		public void HandleSystemMessage(string text)
		{
			// Wraps the text in the fixed system colour; no template lookup is involved.
			Pop(Utility.GetColoredText((Color32)Defines.SystemMessageNormal, text));
		}

		/// <summary>
		/// Handles only party and whisper chats; any other channel produces no message.
		/// </summary>
		public void HandleChat(ChatCache.Chat chat)
		{
			if (chat.mChannel == ChatChannel.CC_PARTY)
			{
				// Builds a party line from the channel format, the sender's name, a colon and the
				// filtered message, then colours all of it with the party colour.
				string message = TextDataManager.Instance.GetData(TextDefines.TEXT_CHAT_CHANNEL_FORMAT, true);
				string effectedMessage = string.Format(message, TextDataManager.Instance.GetData(Utility.GetChatChannelName(chat.mChannel), true));
				effectedMessage += chat.mSender.mStats.mName;
				effectedMessage += TextDataManager.Instance.GetData(TextDefines.TEXT_COLON, true);
				string filteredMessage = BlockedTextDataManager.Instance.Filter(chat.mMessage);
				effectedMessage += filteredMessage;

				Pop(Utility.GetColoredText((Color32)Defines.ColorParty, effectedMessage));
			}
			else if (chat.mChannel == ChatChannel.CC_WHISPER)
			{
				// A whisper message is clickable, and its payload is the other participant, so a
				// click replies to that person.
				string effectedMessage = string.Empty;
				ChatCache.Chatter whisperAble = null;
				// If the receiver's GUID matches the sub part of the local player's DUID, the
				// local player received the whisper: the line starts with the sender's name.
				// Otherwise the line starts with the "whisper to" text followed by the receiver's
				// name.
				if (chat.mReceiver.mGUID == LocalPlayer.Instance.GetDUID().GetSub())
				{
					effectedMessage += chat.mSender.mStats.mName;
					effectedMessage += TextDataManager.Instance.GetData(TextDefines.TEXT_WHISPER_TO_LOCAL, true);
					whisperAble = chat.mSender;
				}
				else
				{
					effectedMessage += TextDataManager.Instance.GetData(TextDefines.TEXT_WHISPER_TO, true);
					effectedMessage += chat.mReceiver.mStats.mName;
					whisperAble = chat.mReceiver;
				}
				effectedMessage += TextDataManager.Instance.GetData(TextDefines.TEXT_COLON, true);
				string filteredMessage = BlockedTextDataManager.Instance.Filter(chat.mMessage);
				effectedMessage += filteredMessage;

				// Passing whisperAble as data makes Item.Setup register the click handler and
				// enable raycasts for this message.
				Pop(Utility.GetColoredText((Color32)Defines.ColorWhisper, effectedMessage), whisperAble);
			}
		}
	}
}
