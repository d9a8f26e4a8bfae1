/*
 * Builds and shows the battle notification banner, a prefab with two text slots that fade in, hold
 * and fade out each time a message is popped. Initialise instantiates the prefab under the GUI
 * root and binds a Text, CanvasGroup and TweenRunner to each slot, so it must run before any
 * handler. Each battle event handler decides whether the local unit is involved, builds a
 * localized message from format strings and faction colours, and hands it to Pop. Pop chains three
 * tweens on that slot's runner, driving the CanvasGroup alpha. Kill messages where the local unit
 * killed a hostile unit also get the local kill count appended.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace CS {
	/// <summary>
	/// Arrays indexed by NotifyType are filled once in Initialise and shared by Pop and every
	/// handler; the object owns the instantiated window until Destroy is called.
	/// </summary>
	public class GUIEntityBattleNotify : GUIEntity {
		/// <summary>
		/// Each value except Count selects a slot in the three arrays and the "Notify_" child with
		/// the same number; Count sizes the arrays and is not a slot, so passing it to Pop would
		/// index past the end. Adding a value needs a matching child in the prefab.
		/// </summary>
		public enum NotifyType {
			Normal = 0,
			Kill,
			Count
		}

		/// <summary>
		/// Instance of the "BattleNotify" prefab made in Initialise; the Text and CanvasGroup
		/// references below point into it and die with it.
		/// </summary>
		protected GameObject mWindow = null;	// 창
		/// <summary>
		/// One Text per slot, found by child name in Initialise; Pop overwrites its text on every
		/// call.
		/// </summary>
		protected Text[] mNotify = new Text[(int)NotifyType.Count];	// 정보

		/// <summary>
		/// Alpha of these groups is the only thing the tweens animate: 0 hides a slot, 1 shows it
		/// fully.
		/// </summary>
		protected CanvasGroup[] mCanvasGroup = new CanvasGroup[(int)NotifyType.Count];	// 캔버스

		// 트위너
		private TweenRunner<EaseTween>[] mTweenRunner = new TweenRunner<EaseTween>[(int)NotifyType.Count];

		public GUIEntityBattleNotify() {
		}

		/// <summary>
		/// Order inside the loop matters: the CanvasGroup is taken from the Text's own GameObject,
		/// and the runner is bound to that Text, so a child lacking either component fails here.
		/// </summary>
		public override void Initialise() {
			mWindow = Object.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("BattleNotify"));
			// Passing false keeps the prefab's local layout relative to the GUI root instead of
			// preserving its world position.
			mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);

			for (int i=0; i<(int)NotifyType.Count; i++) {
				// With Count at 2 this finds "Notify_0" for Normal and "Notify_1" for Kill.
				mNotify[i] = mWindow.transform.Find("Notify_" + i.ToString()).GetComponent<Text>();
				mCanvasGroup[i] = mNotify[i].GetComponent<CanvasGroup>();
				// Slots start hidden until Pop fades one in.
				mCanvasGroup[i].alpha = 0f;

				mTweenRunner[i] = new TweenRunner<EaseTween>();
				// Each slot gets its own runner, so a Normal pop and a Kill pop animate
				// independently.
				mTweenRunner[i].Init(mNotify[i]);
			}
		}

		public override void Destroy() {
			// Destroys the window and with it every Text and CanvasGroup gathered in Initialise;
			// the arrays keep those references, so Pop must not be called afterwards.
			Object.Destroy(mWindow);
		}

		// 갱신
		public override void Update(float deltaTime) {
		}

		// 팝
		public void Pop(NotifyType type, string notify) {
			// Text is replaced at once, before the fade-in starts, so a pop on a slot already
			// showing swaps the message immediately.
			mNotify[(int)type].text = notify;
			// Stage one: alpha goes linearly from 0 to 1 over 0.1 seconds.
			var tween = new EaseTween() {
				duration = 0.1f, startValue = 0f, targetValue = 1f, ease = Ease.Linear
			};
			// The tween value is written straight to this slot's alpha; the lambda captures type,
			// so it always targets the slot Pop was called for.
			tween.AddOnChangedCallback((a) => { mCanvasGroup[(int)type].alpha = a; });
			tween.AddOnCompleteCallback(() => {
				// Stage two is a timer only: it has no changed callback, so alpha stays at 1 for
				// its 5 seconds.
				var tween_hold = new EaseTween() {
					duration = 5f, startValue = 0f, targetValue = 1f, ease = Ease.Linear
				};
				tween_hold.AddOnCompleteCallback(() => {
					// Stage three fades alpha from 1 to 0 over 1 second; worked timing: visible
					// from 0.1 s, fully shown until 5.1 s, gone at 6.1 s after Pop.
					var tween_2 = new EaseTween() {
						duration = 1f, startValue = 1f, targetValue = 0f, ease = Ease.Linear
					};
					tween_2.AddOnChangedCallback((a) => { mCanvasGroup[(int)type].alpha = a; });
					mTweenRunner[(int)type].StartTween(tween_2);
				});
				mTweenRunner[(int)type].StartTween(tween_hold);
			});
			// Only the first stage is started here; each later stage is created and started from
			// the previous stage's completion callback on the same runner.
			mTweenRunner[(int)type].StartTween(tween);
		}

		// 배틀 시작
		public void HandleBattleBegin(Battle battle) {
			// Text entry 15023 is shown unformatted in the Normal slot.
			string notify = TextDataManager.Instance.GetData(15023u);

			Pop(NotifyType.Normal, notify);
		}

		// 세이프 존 안정화 중
		public void HandleSafeZoneSteady(float steadyTime) {
			// steadyTime fills placeholder {0} of text entry 10005.
			string notify = string.Format(TextDataManager.Instance.GetData(10005u), steadyTime);

			Pop(NotifyType.Normal, notify);
		}

		// 세이프 존 축소
		public void HandleSafeZoneShrink() {
			// Formatted with no arguments, so entry 10006 must hold no placeholders; doubled
			// braces in it collapse to single ones.
			string notify = string.Format(TextDataManager.Instance.GetData(10006u));

			Pop(NotifyType.Normal, notify);
		}

		// 유닛 사망
		public void HandleUnitDie(Unit victim, Unit killer) {
			// Local unit is fetched through the victim's battle; victim must be non-null.
			Unit player = victim.GetBattle().GetLocalUnit();

			// Events not involving the local unit as victim or killer are dropped without a
			// message.
			if (victim == player || killer == player) {
				// The local unit is named with the TEXT_YOURSELF entry instead of its combatant
				// name; the colour below still comes from the victim's faction either way.
				string victimName = (victim != player) ? victim.GetCombatant().GetName() : TextDataManager.Instance.GetData(TextDefines.TEXT_YOURSELF);
				string victimColor = Utility.GetHexColor(Utility.GetFactionColor(victim));

				// Entry 10181 takes the colour as {0} and the name as {1}.
				string notify = string.Format(TextDataManager.Instance.GetData(10181u), victimColor, victimName);
				// Kill count is appended only when the local unit is the killer and IsHostile
				// holds for the victim, so a kill of a non-hostile unit shows the message without
				// the count.
				if (killer == player && killer.IsHostile(victim)) {
					notify += GetLocalKills(killer.GetBattle());
				}

				Pop(NotifyType.Kill, notify);
			}
		}

		// 유닛 독 쓰러짐
		public void HandlePoisonDownUnit(Unit victim) {
			// Down variants with no attacker report only the local unit's own fall; other units
			// going down produce nothing.
			Unit player = victim.GetBattle().GetLocalUnit();

			if (victim == player) {
				string victimName = TextDataManager.Instance.GetData(TextDefines.TEXT_YOURSELF);
				// Because the victim is always the local unit here, the fixed friendly colour is
				// used instead of a faction lookup.
				string victimColor = Utility.GetHexColor(Defines.ColorFriendly);

				string notify = string.Format(TextDataManager.Instance.GetData(10174u), victimColor, victimName);

				Pop(NotifyType.Kill, notify);
			}
		}

		// 유닛 독 사망
		public void HandlePoisonKillUnit(Unit victim, Unit killer) {
			// Same filter, naming and kill count rule as HandleUnitDie, with entry 10004 as the
			// template.
			Unit player = victim.GetBattle().GetLocalUnit();

			if (victim == player || killer == player) {
				string victimName = (victim != player) ? victim.GetCombatant().GetName() : TextDataManager.Instance.GetData(TextDefines.TEXT_YOURSELF);
				string victimColor = Utility.GetHexColor(Utility.GetFactionColor(victim));

				string notify = string.Format(TextDataManager.Instance.GetData(10004u), victimColor, victimName);
				if (killer == player && killer.IsHostile(victim)) {
					notify += GetLocalKills(killer.GetBattle());
				}

				Pop(NotifyType.Kill, notify);
			}
		}

		// 유닛 추락 쓰러짐
		public void HandleFallDownUnit(Unit victim) {
			// Same shape as HandlePoisonDownUnit with entry 10175.
			Unit player = victim.GetBattle().GetLocalUnit();

			if (victim == player) {
				string victimName = TextDataManager.Instance.GetData(TextDefines.TEXT_YOURSELF);
				string victimColor = Utility.GetHexColor(Defines.ColorFriendly);

				string notify = string.Format(TextDataManager.Instance.GetData(10175u), victimColor, victimName);

				Pop(NotifyType.Kill, notify);
			}
		}

		// 유닛 추락 사망
		public void HandleFallKillUnit(Unit victim, Unit killer) {
			// Same shape as HandleUnitDie with entry 10036.
			Unit player = victim.GetBattle().GetLocalUnit();

			if (victim == player || killer == player) {
				string victimName = (victim != player) ? victim.GetCombatant().GetName() : TextDataManager.Instance.GetData(TextDefines.TEXT_YOURSELF);
				string victimColor = Utility.GetHexColor(Utility.GetFactionColor(victim));

				string notify = string.Format(TextDataManager.Instance.GetData(10036u), victimColor, victimName);
				if (killer == player && killer.IsHostile(victim)) {
					notify += GetLocalKills(killer.GetBattle());
				}

				Pop(NotifyType.Kill, notify);
			}
		}

		// 유닛 근접 쓰러짐
		public void HandleMeleeDownUnit(Unit attacker, uint kind, uint skin, Unit victim) {
			// Local unit comes from the attacker's battle, so attacker must be non-null here.
			Unit player = attacker.GetBattle().GetLocalUnit();

			// Down events report when the local unit is attacker or victim; there is no killer
			// yet, so no kill count.
			if (attacker == player || victim == player) {
				string attackerName = (attacker != player) ? attacker.GetCombatant().GetName() : TextDataManager.Instance.GetData(TextDefines.TEXT_YOURSELF);
				string attackerColor = Utility.GetHexColor(Utility.GetFactionColor(attacker));
				string victimName = (victim != player) ? victim.GetCombatant().GetName() : TextDataManager.Instance.GetData(TextDefines.TEXT_YOURSELF);
				string victimColor = Utility.GetHexColor(Utility.GetFactionColor(victim));
				// kind and skin id feed the nested GetSkinAppliedName calls that produce the
				// weapon label; the skin id is resolved through SkinDataManager first.
				string meleeName = Utility.GetSkinAppliedName(Utility.GetSkinAppliedName(SkinApplicableType.SAT_MELEE, kind, SkinDataManager.Instance.GetData(skin)));

				// Entry 10176 takes attacker colour {0}, attacker name {1}, weapon {2}, victim
				// colour {3}, victim name {4}; gun, throwable and melee downs all share it.
				string notify = string.Format(TextDataManager.Instance.GetData(10176u), attackerColor, attackerName, meleeName, victimColor, victimName);

				Pop(NotifyType.Kill, notify);
			}
		}

		// 유닛 근접 사망
		public void HandleMeleeKillUnit(Unit attacker, uint kind, uint skin, Unit victim, Unit killer) {
			// Kill variants widen the filter to a third unit, the killer, which may differ from
			// the attacker.
			Unit player = attacker.GetBattle().GetLocalUnit();

			if (attacker == player || victim == player || killer == player) {
				string attackerName = (attacker != player) ? attacker.GetCombatant().GetName() : TextDataManager.Instance.GetData(TextDefines.TEXT_YOURSELF);
				string attackerColor = Utility.GetHexColor(Utility.GetFactionColor(attacker));
				string victimName = (victim != player) ? victim.GetCombatant().GetName() : TextDataManager.Instance.GetData(TextDefines.TEXT_YOURSELF);
				string victimColor = Utility.GetHexColor(Utility.GetFactionColor(victim));
				string meleeName = Utility.GetSkinAppliedName(Utility.GetSkinAppliedName(SkinApplicableType.SAT_MELEE, kind, SkinDataManager.Instance.GetData(skin)));

				// Entry 10003 uses the same five-argument order as 10176 and is shared by melee,
				// gun, bullet explosion and throwable kills.
				string notify = string.Format(TextDataManager.Instance.GetData(10003u), attackerColor, attackerName, meleeName, victimColor, victimName);
				if (killer == player && killer.IsHostile(victim)) {
					notify += GetLocalKills(killer.GetBattle());
				}

				Pop(NotifyType.Kill, notify);
			}
		}

		// 유닛 총탄 쓰러짐
		public void HandleBulletDownUnit(Unit attacker, uint kind, uint skin, Unit victim) {
			// Identical to HandleMeleeDownUnit except the label is resolved with SAT_GUN.
			Unit player = attacker.GetBattle().GetLocalUnit();

			if (attacker == player || victim == player) {
				string attackerName = (attacker != player) ? attacker.GetCombatant().GetName() : TextDataManager.Instance.GetData(TextDefines.TEXT_YOURSELF);
				string attackerColor = Utility.GetHexColor(Utility.GetFactionColor(attacker));
				string victimName = (victim != player) ? victim.GetCombatant().GetName() : TextDataManager.Instance.GetData(TextDefines.TEXT_YOURSELF);
				string victimColor = Utility.GetHexColor(Utility.GetFactionColor(victim));
				string bulletName = Utility.GetSkinAppliedName(Utility.GetSkinAppliedName(SkinApplicableType.SAT_GUN, kind, SkinDataManager.Instance.GetData(skin)));

				string notify = string.Format(TextDataManager.Instance.GetData(10176u), attackerColor, attackerName, bulletName, victimColor, victimName);

				Pop(NotifyType.Kill, notify);
			}
		}

		// 유닛 총탄 사망
		public void HandleBulletKillUnit(Unit attacker, uint kind, uint skin, Unit victim, Unit killer) {
			// Identical to HandleMeleeKillUnit except the label is resolved with SAT_GUN.
			Unit player = attacker.GetBattle().GetLocalUnit();

			if (attacker == player || victim == player || killer == player) {
				string attackerName = (attacker != player) ? attacker.GetCombatant().GetName() : TextDataManager.Instance.GetData(TextDefines.TEXT_YOURSELF);
				string attackerColor = Utility.GetHexColor(Utility.GetFactionColor(attacker));
				string victimName = (victim != player) ? victim.GetCombatant().GetName() : TextDataManager.Instance.GetData(TextDefines.TEXT_YOURSELF);
				string victimColor = Utility.GetHexColor(Utility.GetFactionColor(victim));
				string bulletName = Utility.GetSkinAppliedName(Utility.GetSkinAppliedName(SkinApplicableType.SAT_GUN, kind, SkinDataManager.Instance.GetData(skin)));

				string notify = string.Format(TextDataManager.Instance.GetData(10003u), attackerColor, attackerName, bulletName, victimColor, victimName);
				if (killer == player && killer.IsHostile(victim)) {
					notify += GetLocalKills(killer.GetBattle());
				}

				Pop(NotifyType.Kill, notify);
			}
		}

		// 유닛 총탄 폭발 쓰러짐
		public void HandleBulletExplosionDownUnit(Bullet bullet, Unit victim) {
			// The attacker is the bullet's shooter; player lookup goes through it, so the shooter
			// must be non-null.
			Unit attacker = bullet.GetShooter();
			Unit player = attacker.GetBattle().GetLocalUnit();

			if (attacker == player || victim == player) {
				string attackerName = (attacker != player) ? attacker.GetCombatant().GetName() : TextDataManager.Instance.GetData(TextDefines.TEXT_YOURSELF);
				string attackerColor = Utility.GetHexColor(Utility.GetFactionColor(attacker));
				string victimName = (victim != player) ? victim.GetCombatant().GetName() : TextDataManager.Instance.GetData(TextDefines.TEXT_YOURSELF);
				string victimColor = Utility.GetHexColor(Utility.GetFactionColor(victim));
				// Kind comes from the bullet's data and the skin object from the bullet itself, so
				// no lookup through SkinDataManager is needed.
				string bulletName = Utility.GetSkinAppliedName(Utility.GetSkinAppliedName(SkinApplicableType.SAT_GUN, bullet.GetData().mKind, bullet.GetSkin()));

				string notify = string.Format(TextDataManager.Instance.GetData(10176u), attackerColor, attackerName, bulletName, victimColor, victimName);

				Pop(NotifyType.Kill, notify);
			}
		}

		// 유닛 총탄 폭발 사망
		public void HandleBulletExplosionKillUnit(Bullet bullet, Unit victim, Unit killer) {
			// Same as HandleBulletExplosionDownUnit, with the killer test and kill count added and
			// entry 10003.
			Unit attacker = bullet.GetShooter();
			Unit player = attacker.GetBattle().GetLocalUnit();

			if (attacker == player || victim == player || killer == player) {
				string attackerName = (attacker != player) ? attacker.GetCombatant().GetName() : TextDataManager.Instance.GetData(TextDefines.TEXT_YOURSELF);
				string attackerColor = Utility.GetHexColor(Utility.GetFactionColor(attacker));
				string victimName = (victim != player) ? victim.GetCombatant().GetName() : TextDataManager.Instance.GetData(TextDefines.TEXT_YOURSELF);
				string victimColor = Utility.GetHexColor(Utility.GetFactionColor(victim));
				string bulletName = Utility.GetSkinAppliedName(Utility.GetSkinAppliedName(SkinApplicableType.SAT_GUN, bullet.GetData().mKind, bullet.GetSkin()));

				string notify = string.Format(TextDataManager.Instance.GetData(10003u), attackerColor, attackerName, bulletName, victimColor, victimName);
				if (killer == player && killer.IsHostile(victim)) {
					notify += GetLocalKills(killer.GetBattle());
				}

				Pop(NotifyType.Kill, notify);
			}
		}

		// 유닛 투척류 폭발 쓰러짐
		public void HandleThrowableExplosionDownUnit(Throwable throwable, Unit victim) {
			// The thrower is the attacker and must be non-null for the player lookup.
			Unit attacker = throwable.GetThrower();
			Unit player = attacker.GetBattle().GetLocalUnit();

			if (attacker == player || victim == player) {
				string attackerName = (attacker != player) ? attacker.GetCombatant().GetName() : TextDataManager.Instance.GetData(TextDefines.TEXT_YOURSELF);
				string attackerColor = Utility.GetHexColor(Utility.GetFactionColor(attacker));
				string victimName = (victim != player) ? victim.GetCombatant().GetName() : TextDataManager.Instance.GetData(TextDefines.TEXT_YOURSELF);
				string victimColor = Utility.GetHexColor(Utility.GetFactionColor(victim));
				// Resolved with SAT_THROWABLE from the throwable's own kind and skin.
				string throwableName = Utility.GetSkinAppliedName(Utility.GetSkinAppliedName(SkinApplicableType.SAT_THROWABLE, throwable.GetData().mKind, throwable.GetSkin()));

				string notify = string.Format(TextDataManager.Instance.GetData(10176u), attackerColor, attackerName, throwableName, victimColor, victimName);

				Pop(NotifyType.Kill, notify);
			}
		}

		// 유닛 투척류 폭발 사망
		public void HandleThrowableExplosionKillUnit(Throwable throwable, Unit victim, Unit killer) {
			// Kill variant of the throwable explosion handler, using entry 10003 and the kill
			// count rule.
			Unit attacker = throwable.GetThrower();
			Unit player = attacker.GetBattle().GetLocalUnit();

			if (attacker == player || victim == player || killer == player) {
				string attackerName = (attacker != player) ? attacker.GetCombatant().GetName() : TextDataManager.Instance.GetData(TextDefines.TEXT_YOURSELF);
				string attackerColor = Utility.GetHexColor(Utility.GetFactionColor(attacker));
				string victimName = (victim != player) ? victim.GetCombatant().GetName() : TextDataManager.Instance.GetData(TextDefines.TEXT_YOURSELF);
				string victimColor = Utility.GetHexColor(Utility.GetFactionColor(victim));
				string throwableName = Utility.GetSkinAppliedName(Utility.GetSkinAppliedName(SkinApplicableType.SAT_THROWABLE, throwable.GetData().mKind, throwable.GetSkin()));

				string notify = string.Format(TextDataManager.Instance.GetData(10003u), attackerColor, attackerName, throwableName, victimColor, victimName);
				if (killer == player && killer.IsHostile(victim)) {
					notify += GetLocalKills(killer.GetBattle());
				}

				Pop(NotifyType.Kill, notify);
			}
		}

		// 유닛 투척류 화염 쓰러짐
		public void HandleThrowableIncendiaryDownUnit(Throwable throwable, Unit victim) {
			// Incendiary downs use the same template and argument order as throwable explosion
			// downs.
			Unit attacker = throwable.GetThrower();
			Unit player = attacker.GetBattle().GetLocalUnit();

			if (attacker == player || victim == player) {
				string attackerName = (attacker != player) ? attacker.GetCombatant().GetName() : TextDataManager.Instance.GetData(TextDefines.TEXT_YOURSELF);
				string attackerColor = Utility.GetHexColor(Utility.GetFactionColor(attacker));
				string victimName = (victim != player) ? victim.GetCombatant().GetName() : TextDataManager.Instance.GetData(TextDefines.TEXT_YOURSELF);
				string victimColor = Utility.GetHexColor(Utility.GetFactionColor(victim));
				string throwableName = Utility.GetSkinAppliedName(Utility.GetSkinAppliedName(SkinApplicableType.SAT_THROWABLE, throwable.GetData().mKind, throwable.GetSkin()));

				string notify = string.Format(TextDataManager.Instance.GetData(10176u), attackerColor, attackerName, throwableName, victimColor, victimName);

				Pop(NotifyType.Kill, notify);
			}
		}

		// 유닛 투척류 화염 사망
		public void HandleThrowableIncendiaryKillUnit(Throwable throwable, Unit victim, Unit killer) {
			// Incendiary kills use the same template and argument order as throwable explosion
			// kills.
			Unit attacker = throwable.GetThrower();
			Unit player = attacker.GetBattle().GetLocalUnit();

			if (attacker == player || victim == player || killer == player) {
				string attackerName = (attacker != player) ? attacker.GetCombatant().GetName() : TextDataManager.Instance.GetData(TextDefines.TEXT_YOURSELF);
				string attackerColor = Utility.GetHexColor(Utility.GetFactionColor(attacker));
				string victimName = (victim != player) ? victim.GetCombatant().GetName() : TextDataManager.Instance.GetData(TextDefines.TEXT_YOURSELF);
				string victimColor = Utility.GetHexColor(Utility.GetFactionColor(victim));
				string throwableName = Utility.GetSkinAppliedName(Utility.GetSkinAppliedName(SkinApplicableType.SAT_THROWABLE, throwable.GetData().mKind, throwable.GetSkin()));

				string notify = string.Format(TextDataManager.Instance.GetData(10003u), attackerColor, attackerName, throwableName, victimColor, victimName);
				if (killer == player && killer.IsHostile(victim)) {
					notify += GetLocalKills(killer.GetBattle());
				}

				Pop(NotifyType.Kill, notify);
			}
		}

		// 탈것 쓰러짐
		public void HandleVehicleDownUnit(Vehicle vehicle, Unit victim) {
			// The driver may be null for an empty vehicle, which the branch below handles.
			Unit attacker = vehicle.GetDriver();
			// Player is taken from the victim's battle rather than the attacker's because the
			// driver can be null.
			Unit player = victim.GetBattle().GetLocalUnit();

			if (attacker == player || victim == player) {
				string victimName = (victim != player) ? victim.GetCombatant().GetName() : TextDataManager.Instance.GetData(TextDefines.TEXT_YOURSELF);
				string victimColor = Utility.GetHexColor(Utility.GetFactionColor(victim));
				// Vehicle label resolved with SAT_VEHICLE from the vehicle's kind and skin data.
				string vehicleName = Utility.GetSkinAppliedName(Utility.GetSkinAppliedName(SkinApplicableType.SAT_VEHICLE, vehicle.GetData().mKind, vehicle.GetSkinData()));

				string notify = string.Empty;
				// With a driver, entry 10177 uses the five-argument attacker-first order; without
				// one, entry 10178 takes victim colour {0}, victim name {1} and vehicle {2}.
				if (attacker != null) {
					string attackerName = (attacker != player) ? attacker.GetCombatant().GetName() : TextDataManager.Instance.GetData(TextDefines.TEXT_YOURSELF);
					string attackerColor = Utility.GetHexColor(Utility.GetFactionColor(attacker));

					notify = string.Format(TextDataManager.Instance.GetData(10177u), attackerColor, attackerName, vehicleName, victimColor, victimName);
				} else {
					notify = string.Format(TextDataManager.Instance.GetData(10178u), victimColor, victimName, vehicleName);
				}

				Pop(NotifyType.Kill, notify);
			}
		}

		// 탈것 사망
		public void HandleVehicleKillUnit(Vehicle vehicle, Unit victim, Unit killer) {
			// Kill variant of HandleVehicleDownUnit: entries 10034 and 10035 replace 10177 and
			// 10178, and the kill count rule is applied after either branch.
			Unit attacker = vehicle.GetDriver();
			Unit player = victim.GetBattle().GetLocalUnit();

			if (attacker == player || victim == player || killer == player) {
				string victimName = (victim != player) ? victim.GetCombatant().GetName() : TextDataManager.Instance.GetData(TextDefines.TEXT_YOURSELF);
				string victimColor = Utility.GetHexColor(Utility.GetFactionColor(victim));
				string vehicleName = Utility.GetSkinAppliedName(Utility.GetSkinAppliedName(SkinApplicableType.SAT_VEHICLE, vehicle.GetData().mKind, vehicle.GetSkinData()));

				string notify = string.Empty;
				if (attacker != null) {
					string attackerName = (attacker != player) ? attacker.GetCombatant().GetName() : TextDataManager.Instance.GetData(TextDefines.TEXT_YOURSELF);
					string attackerColor = Utility.GetHexColor(Utility.GetFactionColor(attacker));

					notify = string.Format(TextDataManager.Instance.GetData(10034u), attackerColor, attackerName, vehicleName, victimColor, victimName);
				} else {
					notify = string.Format(TextDataManager.Instance.GetData(10035u), victimColor, victimName, vehicleName);
				}
				// Applied to both the driver and driverless messages.
				if (killer == player && killer.IsHostile(victim)) {
					notify += GetLocalKills(killer.GetBattle());
				}

				Pop(NotifyType.Kill, notify);
			}
		}

		// 유닛 탈것 폭발 쓰러짐
		public void HandleVehicleExplosionDownUnit(Vehicle vehicle, Unit victim) {
			// Attacker here is the unit recorded as destroying the vehicle, which may be null.
			Unit attacker = vehicle.GetDestroyer();
			Unit player = victim.GetBattle().GetLocalUnit();

			if (attacker == player || victim == player) {
				string victimName = (victim != player) ? victim.GetCombatant().GetName() : TextDataManager.Instance.GetData(TextDefines.TEXT_YOURSELF);
				string victimColor = Utility.GetHexColor(Utility.GetFactionColor(victim));
				string vehicleName = Utility.GetSkinAppliedName(Utility.GetSkinAppliedName(SkinApplicableType.SAT_VEHICLE, vehicle.GetData().mKind, vehicle.GetSkinData()));
				
				string notify = string.Empty;
				if (attacker != null) {
					string attackerName = (attacker != player) ? attacker.GetCombatant().GetName() : TextDataManager.Instance.GetData(TextDefines.TEXT_YOURSELF);
					string attackerColor = Utility.GetHexColor(Utility.GetFactionColor(attacker));

					// Argument order differs from the other templates: victim colour {0}, victim
					// name {1}, attacker colour {2}, attacker name {3}, vehicle {4}.
					notify = string.Format(TextDataManager.Instance.GetData(10266u), victimColor, victimName, attackerColor, attackerName, vehicleName);
				} else {
					// No destroyer: entry 10179 takes victim colour, victim name and vehicle only.
					notify = string.Format(TextDataManager.Instance.GetData(10179u), victimColor, victimName, vehicleName);
				}

				Pop(NotifyType.Kill, notify);
			}
		}

		// 유닛 탈것 폭발 사망
		public void HandleVehicleExplosionKillUnit(Vehicle vehicle, Unit victim, Unit killer) {
			// Kill variant of the vehicle explosion handler, using entries 10267 and 10037 with
			// the same argument orders, plus the kill count rule.
			Unit attacker = vehicle.GetDestroyer();
			Unit player = victim.GetBattle().GetLocalUnit();

			if (attacker == player || victim == player || killer == player) {
				string victimName = (victim != player) ? victim.GetCombatant().GetName() : TextDataManager.Instance.GetData(TextDefines.TEXT_YOURSELF);
				string victimColor = Utility.GetHexColor(Utility.GetFactionColor(victim));
				string vehicleName = Utility.GetSkinAppliedName(Utility.GetSkinAppliedName(SkinApplicableType.SAT_VEHICLE, vehicle.GetData().mKind, vehicle.GetSkinData()));

				string notify = string.Empty;
				if (attacker != null) {
					string attackerName = (attacker != player) ? attacker.GetCombatant().GetName() : TextDataManager.Instance.GetData(TextDefines.TEXT_YOURSELF);
					string attackerColor = Utility.GetHexColor(Utility.GetFactionColor(attacker));

					notify = string.Format(TextDataManager.Instance.GetData(10267u), victimColor, victimName, attackerColor, attackerName, vehicleName);
				} else {
					notify = string.Format(TextDataManager.Instance.GetData(10037u), victimColor, victimName, vehicleName);
				}
				if (killer == player && killer.IsHostile(victim)) {
					notify += GetLocalKills(killer.GetBattle());
				}

				Pop(NotifyType.Kill, notify);
			}
		}

		// 킬수 받아오기
		protected string GetLocalKills(Battle battle) {
			// Starts with a newline so the count sits on its own line under the kill message; the
			// count comes from the local player's battle score, fetched through GetLocalPlayer
			// rather than the GetLocalUnit used by the handlers.
			string notify = "\n" + string.Format(TextDataManager.Instance.GetData(10167u), battle.GetLocalPlayer().GetBattleScore().mKills.ToString());

			return notify;
		}
	}
}
