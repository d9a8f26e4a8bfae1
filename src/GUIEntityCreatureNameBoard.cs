/*
 * Keeps one floating health board per creature in a dictionary keyed by creature, and pops damage
 * numbers over creatures hit by the local unit. Setup fills the map from the battle's creatures,
 * HandleCreatureSpawn and HandleCreatureExpire add and remove entries later, and Update forwards
 * each frame to every Item. Each Item projects its creature through the local controller's camera
 * into the GUI root, sizes two bars from the health fraction and drives its own CombatTextManager.
 * The hit handlers differ in who counts as the attacker and in the text style they choose.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace CS
{
	public class GUIEntityCreatureNameBoard : GUIEntity
	{
		public class Item
		{
			/// <summary>
			/// Added to the projected point in GUI-root local units, placing the board above the
			/// creature.
			/// </summary>
			public static Vector2 Offset = new Vector2(0.0f, 100.0f);
			/// <summary>
			/// Fraction of the full bar per second that the trailing bar moves; a drop from 1.0 to
			/// 0.4 takes 2 seconds to catch up.
			/// </summary>
			public static float HealthDeltaMoveSpeed = 0.3f;

			protected GameObject mWindow;
			protected GameObject mGroup;
			protected GameObject mEffectGroup;
			protected GameObject mHealthBarGroup;
			protected Image mHealthBackground;
			protected Image mHealthDeltaBar;
			protected Image mHealthBar;
			protected float mHealthBarWidth;
			protected Text mHealthText;
			protected Text mName;

			protected CombatTextManager mCombatText;

			/// <summary>
			/// Starts full, so a creature that first appears damaged shows the trailing bar
			/// shrinking down from full.
			/// </summary>
			protected float mHealthDelta = 1.0f;
			protected Creature mCreature;

			public Item()
			{
			}

			public void Setup(Creature creature)
			{
				mCreature = creature;

				mWindow = GameObject.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("CreatureNameBoard"));
				mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);
				// The sibling index sets draw order among the GUI root's children.
				mWindow.transform.SetSiblingIndex(Defines.BattleGUILayerBack);

				mGroup = mWindow.transform.Find("Group").gameObject;

				mEffectGroup = mWindow.transform.Find("EffectGroup").gameObject;

				mHealthBarGroup = mGroup.transform.Find("HealthBar").gameObject;
				mHealthBackground = mHealthBarGroup.transform.Find("HealthBackground").GetComponent<Image>();
				mHealthDeltaBar = mHealthBarGroup.transform.Find("HealthDelta").GetComponent<Image>();
				mHealthBar = mHealthBarGroup.transform.Find("Health").GetComponent<Image>();
				// Full bar width taken from the prefab; both bars are scaled from it.
				mHealthBarWidth = mHealthBar.rectTransform.sizeDelta.x;
				mHealthText = mHealthBarGroup.transform.Find("HealthText").GetComponent<Text>();
				// The numeric health text is enabled only when the publisher constant equals
				// PUB_YQ_DEBUG.
				mHealthText.enabled = (Defines.PUBLISHER == Publisher.PUB_YQ_DEBUG);
				mName = mGroup.transform.Find("Name").GetComponent<Text>();

				mCombatText = new CombatTextManager();
				mCombatText.Initialise(mEffectGroup.transform);

				Refresh();
			}

			public void Destroy()
			{
				mCombatText.Destroy();
				GameObject.Destroy(mWindow);
			}

			public void Update(float deltaTime)
			{
				float healthPercent = mCreature.GetHealth() / mCreature.GetMaxHealth();
				// The trailing fraction moves at most deltaTime * speed toward current health, so
				// it lags behind health changes in either direction.
				mHealthDelta = Mathf.MoveTowards(mHealthDelta, healthPercent, deltaTime * HealthDeltaMoveSpeed);

				Vector2 position;
				RectTransform rootParent = mWindow.transform.parent as RectTransform;
				Vector3 screenPoint = ((StageBattle)StageManager.Instance.GetCurrentStage()).GetLocalController().GetCameraController().GetCamera().WorldToScreenPoint(mCreature.GetVisual().GetPosition());
				// The board moves only when the conversion succeeds; otherwise it keeps its last
				// position.
				if(RectTransformUtility.ScreenPointToLocalPointInRectangle(rootParent, screenPoint, GUISystem.Instance.GetGUIRoot().worldCamera, out position))
				{
					RectTransform rt = mWindow.transform as RectTransform;
					rt.localPosition = position + Offset;
				}

				// Hidden at full health, when dead and behind the camera; only damaged living
				// creatures in front show a bar.
				bool active = (screenPoint.z > 0.0f && mCreature.IsAlive() && ! Mathf.Approximately(healthPercent, 1.0f));
				if(mGroup.activeSelf != active)
				{
					mGroup.SetActive(active);
				}

				// Bar sizes are set only while visible, but mHealthDelta above keeps advancing
				// while hidden.
				if(mGroup.activeSelf)
				{
					// With width 100, health 0.25 and trailing 0.6, the bars are 25 and 60 wide,
					// exposing the recently lost 35.
					mHealthDeltaBar.rectTransform.sizeDelta = new Vector2(mHealthBarWidth * mHealthDelta, mHealthDeltaBar.rectTransform.sizeDelta.y);
					mHealthBar.rectTransform.sizeDelta = new Vector2(mHealthBarWidth * healthPercent, mHealthBar.rectTransform.sizeDelta.y);
					mHealthText.text = mCreature.GetHealth().ToString("N0") + "/" + mCreature.GetMaxHealth().ToString("N0");
				}

				// Combat text keeps animating even when the health group is hidden.
				mCombatText.Update(deltaTime);
			}

			public CombatTextManager GetCombatText()
			{
				return mCombatText;
			}

			protected void Refresh()
			{
				mHealthBar.color = Utility.GetFactionColor(mCreature);

				mName.text = string.Empty;
			}
		}

		/// <summary>
		/// At most one Item per creature; GetItem returns null for creatures with no board.
		/// </summary>
		protected Dictionary<Creature, Item> mItems = new Dictionary<Creature, Item>();

		public GUIEntityCreatureNameBoard()
		{
		}

		public override void Initialise()
		{
		}

		public override void Destroy()
		{
			foreach(var item in mItems)
			{
				item.Value.Destroy();
			}

			mItems.Clear();
		}

		public override void Update(float deltaTime)
		{
			foreach(var item in mItems)
			{
				item.Value.Update(deltaTime);
			}
		}

		public void Setup(Battle battle)
		{
			// Add throws if a creature is already present, so Setup expects an empty map.
			foreach(var creature in battle.GetCreatures())
			{
				Item item = new Item();
				item.Setup(creature);

				mItems.Add(creature, item);
			}
		}

		public void HandleMeleeHitCreature(Unit attacker, Creature victim, float damage)
		{
			// Numbers are shown only for hits made by the local unit.
			if(attacker == attacker.GetBattle().GetLocalUnit())
			{
				Item item = GetItem(victim);
				if(item != null)
				{
					item.GetCombatText().Pop(damage.ToString("N0"), Defines.ColorDamageNormal, CombatText.Style.Fall);
				}
			}
		}

		public void HandleBulletHitCreature(Unit attacker, uint gunKind, Creature victim, DamageFlags damageFlags, float damage)
		{
			// Fall is always added. A critical hit adds Pop and the critical color, and a gun with
			// more than one shot adds Spread, so a critical multi-shot hit gets Fall|Pop|Spread.
			bool critical = (damageFlags & DamageFlags.DF_CRITICAL) != 0;

			CombatText.Style style = CombatText.Style.None;
			if(critical)
			{
				style |= CombatText.Style.Pop;
			}

			GunData gunData = GunDataManager.Instance.GetData(gunKind);
			// An unknown gun kind gives null data and simply gets no Spread.
			if(gunData != null && gunData.mShotSize > 1)
			{
				style |= CombatText.Style.Spread;
			}

			if(attacker == attacker.GetBattle().GetLocalUnit())
			{
				Item item = GetItem(victim);
				if(item != null)
				{
					Color color = critical ? Defines.ColorDamageCritical : Defines.ColorDamageNormal;
					item.GetCombatText().Pop(damage.ToString("N0"), color, CombatText.Style.Fall | style);
				}
			}
		}

		public void HandleBulletExplosionHitCreature(Bullet bullet, Creature creature, float damage)
		{
			Unit attacker = bullet.GetShooter();
			// Explosions are credited to the bullet's shooter, which may be absent.
			if(attacker != null && attacker == attacker.GetBattle().GetLocalUnit())
			{
				Item item = GetItem(creature);
				if(item != null)
				{
					item.GetCombatText().Pop(damage.ToString("N0"), Defines.ColorDamageNormal, CombatText.Style.Fall);
				}
			}
		}

		public void HandleThrowableExplosionHitCreature(Throwable throwable, Creature creature, float damage)
		{
			Unit attacker = throwable.GetThrower();
			if(attacker != null && attacker == attacker.GetBattle().GetLocalUnit())
			{
				Item item = GetItem(creature);
				if(item != null)
				{
					item.GetCombatText().Pop(damage.ToString("N0"), Defines.ColorDamageNormal, CombatText.Style.Fall);
				}
			}
		}

		public void HandleThrowableIncendiaryHitCreature(Throwable throwable, Creature creature, float damage)
		{
			Unit attacker = throwable.GetThrower();
			if(attacker != null && attacker == attacker.GetBattle().GetLocalUnit())
			{
				Item item = GetItem(creature);
				if(item != null)
				{
					item.GetCombatText().Pop(damage.ToString("N0"), Defines.ColorDamageNormal, CombatText.Style.Fall);
				}
			}
		}

		public void HandleVehicleHitCreature(Vehicle vehicle, Creature creature, float damage)
		{
			// Vehicle impacts are credited to the driver, and vehicle explosions below to the
			// destroyer.
			Unit driver = vehicle.GetDriver();
			if(driver != null && driver == driver.GetBattle().GetLocalUnit())
			{
				Item item = GetItem(creature);
				if(item != null)
				{
					item.GetCombatText().Pop(damage.ToString("N0"), Defines.ColorDamageNormal, CombatText.Style.Fall);
				}
			}
		}

		public void HandleVehicleExplosionHitCreature(Vehicle vehicle, Creature creature, float damage)
		{
			Unit destroyer = vehicle.GetDestroyer();
			if(destroyer != null && destroyer == destroyer.GetBattle().GetLocalUnit())
			{
				Item item = GetItem(creature);
				if(item != null)
				{
					item.GetCombatText().Pop(damage.ToString("N0"), Defines.ColorDamageNormal, CombatText.Style.Fall);
				}
			}
		}

		public void HandleCreatureSpawn(Creature creature)
		{
			// Spawning an already tracked creature is ignored rather than throwing.
			if(GetItem(creature) == null)
			{
				Item item = new Item();
				item.Setup(creature);

				mItems.Add(creature, item);
			}
		}

		public void HandleCreatureExpire(Creature creature)
		{
			// The GUI objects are destroyed before the entry is dropped; unknown creatures are
			// ignored.
			Item item = GetItem(creature);
			if(item != null)
			{
				item.Destroy();
				mItems.Remove(creature);
			}
		}

		protected Item GetItem(Creature creature)
		{
			Item item = null;
			if(mItems.TryGetValue(creature, out item))
			{
				return item;
			}

			return null;
		}
	}
}
