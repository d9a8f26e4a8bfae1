/*
 * Keeps one floating board per battle unit, each an Item that clones the NameBoard prefab under
 * the GUI root. Every frame an Item hides itself beyond the visible distance from the local unit,
 * projects the unit's position to screen space and resizes its health, shield, down-health and
 * aura bars. Items are created by Setup for every unit already in the battle and by HandleBotSpawn
 * for later bots, are keyed by unit in mItems, and are driven by the board's Update and released
 * by its Destroy. The Handle methods turn combat events into floating numbers, shown only over the
 * local unit or over units it hits.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace CS
{
	public class GUIEntityNameBoard
		: GUIEntity
	{
		/// <summary>
		/// Owns the widgets of one unit's board; Setup must run before Update, since the unit and
		/// every widget field are assigned there.
		/// </summary>
		public class Item
		{
			/// <summary>
			/// World-space lift added to the unit's entity position before projecting, so the board
			/// floats above the unit; it is static, so changing it moves every board.
			/// </summary>
			public static Vector3 Offset = new Vector3( 0.0f, 6.0f, 0.0f );
			/// <summary>
			/// Fraction of the full bar per second that the delta bar may travel: dropping from
			/// full to 40% takes (1.0 - 0.4) / 0.30 = 2 seconds to catch up.
			/// </summary>
			public static float HealthDeltaMoveSpeed = 0.30f;

			protected GameObject mWindow;
			protected GameObject mGroup;
			protected GameObject mEffectGroup;
			protected GameObject mHealthBarGroup;
			protected Image mHealthBackground;
			protected Image mHealthPlate;
			protected Image mHealthDeltaBar;
			protected Image mHealthBar;
            protected Image mShieldBar;
            protected float mHealthBarWidth;
			protected Text mHealthText;
			protected GameObject mDownHealthBarGroup;
			protected Image mDownHealthBarIcon;
			protected Image mDownHealthBar;
			protected GameObject mAuraBarGroup;
			protected Image mAuraBar;
			protected float mAuraBarWidth;
			protected Text mName;
			protected CombatTextManager mCombatText;
			protected Unit mUnit;
			/// <summary>
			/// Last death state seen by Update; when the unit's state differs from it, the delta
			/// bar snaps instead of easing.
			/// </summary>
			protected Unit.DeathState mDeathState;
			/// <summary>
			/// Width fraction of the trailing delta bar; it starts full and eases toward the
			/// current combined ratio.
			/// </summary>
			protected float mHealthDelta = 1.0f;
            /// <summary>
            /// Mirrors the window's active state so the distance check calls SetActive only when
            /// the state changes.
            /// </summary>
            private bool isNameBordeVisible = true;


			public Item()
			{
			}

			/// <summary>
			/// Clones the prefab at the back battle GUI layer, looks up each widget by its child
			/// path, records the full bar widths that later ratios scale, and applies the one-time
			/// look through Refresh.
			/// </summary>
			public void Setup( Unit unit )
			{
				mUnit = unit;

				mWindow = GameObject.Instantiate( AssetBundleManager.Instance.Retrieve( AssetBundleNames.GUI ).GetAsset<GameObject>( "NameBoard" ) );
				mWindow.transform.SetParent( GUISystem.Instance.GetGUIRoot().transform, false );
				mWindow.transform.SetSiblingIndex( Defines.BattleGUILayerBack );

				mGroup = mWindow.transform.Find( "Group" ).gameObject;

				mEffectGroup = mWindow.transform.Find( "EffectGroup" ).gameObject;

				mHealthBarGroup = mGroup.transform.Find( "HealthBar" ).gameObject;
				mHealthBackground = mHealthBarGroup.transform.Find( "HealthBackground" ).GetComponent<Image>();
				mHealthPlate = mHealthBarGroup.transform.Find( "HealthPlate" ).GetComponent<Image>();
				mHealthDeltaBar = mHealthBarGroup.transform.Find( "HealthDelta" ).GetComponent<Image>();
                RectTransform healthBarContainer = mHealthBarGroup.transform.Find("Health") as RectTransform;
                mHealthBar = healthBarContainer.Find("Health").GetComponent<Image>();
                mShieldBar = healthBarContainer.Find("Shield").GetComponent<Image>();
                // Full width of the health container; the health, shield and delta bars are all
                // sized as fractions of this value.
                mHealthBarWidth = healthBarContainer.sizeDelta.x;
                mHealthText = healthBarContainer.Find("HealthText").GetComponent<Text>();
                // The numeric health text is only enabled for the PUB_YQ_DEBUG publisher.
                mHealthText.enabled = (Defines.PUBLISHER == Publisher.PUB_YQ_DEBUG);

                mDownHealthBarGroup = mGroup.transform.Find( "DownHealthBar" ).gameObject;
				mDownHealthBarIcon = mDownHealthBarGroup.transform.Find( "Medical" ).GetComponent<Image>();
				mDownHealthBar = mDownHealthBarGroup.transform.Find( "Health" ).GetComponent<Image>();

				mAuraBarGroup = mGroup.transform.Find( "AuraBar" ).gameObject;
				mAuraBar = mAuraBarGroup.transform.Find( "BarGroup/Bar" ).GetComponent<Image>();
				mAuraBarWidth = mAuraBar.rectTransform.sizeDelta.x;

				mName = mGroup.transform.Find( "Name" ).GetComponent<Text>();

				// Combat numbers spawn under EffectGroup, a sibling of Group, so they keep playing
				// when Group is hidden.
				mCombatText = new CombatTextManager();
				mCombatText.Initialise( mEffectGroup.transform );

				Refresh();
			}

			public void Destroy()
			{
				mCombatText.Destroy();

				GameObject.Destroy( mWindow );
			}

			/// <summary>
			/// Requires the current stage to be a StageBattle with a local controller, since the
			/// stage is cast directly.
			/// </summary>
			public void Update( float deltaTime )
			{
                LocalController localController = ((StageBattle)StageManager.Instance.GetCurrentStage()).GetLocalController();

                // Boards of other units farther than VISIBLE_DISTANCE from the local unit are
                // deactivated and the rest of the update, combat text included, is skipped; the
                // local unit's own board is never culled by distance.
                if (mUnit.GetID() != localController.mUnit.GetID() && Vector3.Distance(mUnit.GetPosition(), localController.mUnit.GetPosition()) > Defines.VISIBLE_DISTANCE)
                {
                    if (isNameBordeVisible)
                    {
                        mWindow.SetActive(false);
                        isNameBordeVisible = false;
                    }
                    return;
                }
                else if (!isNameBordeVisible)
                {
                    mWindow.SetActive(true);
                    isNameBordeVisible = true;
                }

                // Combined health plus shield over the combined maximum, e.g. 60 health and 20
                // shield out of 100 and 50 gives 80 / 150 ≈ 0.53.
                float healthRaito = (mUnit.GetHealth() + mUnit.GetShield()) / (mUnit.GetMaxHealth() + mUnit.GetMaxShield());

				// A change of death state snaps the delta bar to the new ratio rather than
				// animating across the jump.
				if ( mDeathState != mUnit.GetDeathState() )
				{
					mHealthDelta = healthRaito;
					mDeathState = mUnit.GetDeathState();
				}
				else
				{
					// Otherwise the delta bar trails the real ratio at HealthDeltaMoveSpeed,
					// leaving a visible strip showing the recent change.
					mHealthDelta = Mathf.MoveTowards( mHealthDelta, healthRaito, deltaTime * HealthDeltaMoveSpeed );
				}

				Vector2 point;
				RectTransform rootTransform = mWindow.transform.parent as RectTransform;
				// Projects the visual entity's position plus Offset through the local player's
				// camera; z is the depth in front of that camera.
				Vector3 screenPoint = localController.GetCameraController().GetCamera().WorldToScreenPoint( mUnit.GetVisual().GetEntity().GetPosition() + Offset );
				bool isInFrontOfCamera = screenPoint.z > 0.0f;

				// The position is only updated when the point is in front of the camera and the
				// conversion succeeds, so otherwise the board keeps its last position.
				if ( isInFrontOfCamera && RectTransformUtility.ScreenPointToLocalPointInRectangle( rootTransform, screenPoint, GUISystem.Instance.GetGUIRoot().worldCamera, out point ) )
				{
					RectTransform transform = mWindow.transform as RectTransform;
					transform.localPosition = point;
				}

				// Group shows only while the point is in front of the camera, the unit is not dead
				// and its hierarchy is visible; the window itself stays active so combat text can
				// still play.
				bool isHierarchyVisible = isInFrontOfCamera && !mUnit.IsDead() && mUnit.IsHierarchyVisible();
				if ( mGroup.activeSelf != isHierarchyVisible )
					mGroup.SetActive( isHierarchyVisible );

				if ( mGroup.activeSelf )
				{
					// Relies on the ordering of Battle.State: every state at or after PREPARED
					// counts as the battle area being visible.
					bool isBattleAreaVisible = ( mUnit.GetBattle().GetState() >= Battle.State.PREPARED );
					Unit localUnit = mUnit.GetBattle().GetLocalUnit();
					// Enemy health is hidden until the battle reaches PREPARED; friendly health
					// shows from the start.
					bool isHealthBarVisible = mUnit.IsAlive() && ( isBattleAreaVisible || mUnit.IsFriendly( localUnit ) );
					if ( mHealthBarGroup.activeSelf != isHealthBarVisible )
						mHealthBarGroup.SetActive( isHealthBarVisible );

					if ( mHealthBarGroup.activeSelf )
                    {
                        // Health and shield share one scale, max health plus max shield, so with
                        // 60 health and 20 shield out of 100 and 50 the health bar takes 60/150 =
                        // 0.4 of the width, the shield 20/150 ≈ 0.13, and the delta bar behind
                        // them the eased value near 0.53.
                        mHealthDeltaBar.rectTransform.sizeDelta = new Vector2(mHealthBarWidth * mHealthDelta, mHealthDeltaBar.rectTransform.sizeDelta.y);

                        float healthBarRaito = mUnit.GetHealth() / (mUnit.GetMaxHealth() + mUnit.GetMaxShield());
                        mHealthBar.rectTransform.sizeDelta = new Vector2(mHealthBarWidth * healthBarRaito, mHealthBar.rectTransform.sizeDelta.y);

                        float shieldRatio = mUnit.GetShield() / (mUnit.GetMaxHealth() + mUnit.GetMaxShield());
                        mShieldBar.rectTransform.sizeDelta = new Vector2(mHealthBarWidth * shieldRatio, mShieldBar.rectTransform.sizeDelta.y);
                        // Starts the shield bar at the health bar's x plus its new width so the
                        // two segments sit end to end; it must follow the health bar resize above.
                        mShieldBar.rectTransform.anchoredPosition = new Vector2(mHealthBar.rectTransform.anchoredPosition.x + mHealthBar.rectTransform.sizeDelta.x, mShieldBar.rectTransform.anchoredPosition.y);
                        
                        // Shows combined current over combined maximum, with N0 giving thousands
                        // separators and no decimals.
                        mHealthText.text = (mUnit.GetHealth() + mUnit.GetShield()).ToString("N0") + "/" + (mUnit.GetMaxHealth() + mUnit.GetMaxShield()).ToString("N0");
                    }

                    // Shown only while the unit is down and the battle has reached PREPARED; its
                    // fill compares current health with the separate mMaxDownHealth from the unit
                    // data.
                    bool isDownHealthBarVisible = mUnit.IsDown() && isBattleAreaVisible;
					if ( mDownHealthBarGroup.activeSelf != isDownHealthBarVisible )
						mDownHealthBarGroup.SetActive( isDownHealthBarVisible );

					if ( mDownHealthBarGroup.activeSelf )
					{
						mDownHealthBar.fillAmount = mUnit.GetHealth() / mUnit.GetData().mMaxDownHealth;
					}

					// Shown while the unit is alive and has an ART_4 aura; the width is only
					// updated when GetAura returns one.
					bool isAuraBarVisible = mUnit.IsAlive() && mUnit.HasAura( AuraType.ART_4 );
					if ( mAuraBarGroup.activeSelf != isAuraBarVisible )
						mAuraBarGroup.SetActive( isAuraBarVisible );

					if ( mAuraBarGroup.activeSelf )
					{
						Aura aura = mUnit.GetAura( AuraType.ART_4 );
						if ( aura != null )
						{
							// Width is 1 minus the clamped duration ratio, e.g. duration 3 of max
							// 10 gives 0.7 of the full aura width; the clamp keeps the factor
							// within 0 to 1.
							float raito = 1.0f - Mathf.Clamp01( aura.GetDuration() / aura.GetMaxDuration() );
							mAuraBar.rectTransform.sizeDelta = new Vector2( mAuraBarWidth * raito, mAuraBar.rectTransform.sizeDelta.y );
						}
					}

					bool show = false;
					// Names always show in the tutorial, and otherwise only for friendly units on
					// teams larger than one.
					if ( mUnit.GetBattle().GetInfo().mMode == (ushort)BattleMode.BM_TUTORIAL )
					{
						show = true;
					}
					else if ( mUnit.IsFriendly( localUnit ) && mUnit.GetBattle().GetTeamSize( mUnit.GetTeam() ) > 1 )
					{
						show = true;
					}

					show |= !isBattleAreaVisible; // 판정 중 보이지 않으므로 강제 표시
					if ( mName.enabled != show )
						mName.enabled = show;
				}

				// Combat text advances whenever the board passed the distance check, even while
				// Group is hidden.
				mCombatText.Update( deltaTime );
			}

			public CombatTextManager GetCombatText()
			{
				return mCombatText;
			}

			/// <summary>
			/// Applies the parts that depend on the combatant and faction, called once from Setup:
			/// either the plain background or a nameplate sprite, the faction colour on the health
			/// and down bars, and the name.
			/// </summary>
			protected void Refresh()
			{
				Combatant combatant = mUnit.GetCombatant();
				Color color = Utility.GetFactionColor( mUnit );

				if ( combatant.GetNameplate() == (ushort)Nameplate.NP_NONE )
				{
					mHealthBackground.enabled = true;
					mHealthPlate.enabled = false;
				}
				else
				{
					mHealthBackground.enabled = false;
					// The sprite name ends in the nameplate's integer value, so each nameplate
					// value needs a matching sprite in the GUI bundle.
					mHealthPlate.sprite = AssetBundleManager.Instance.Retrieve( AssetBundleNames.GUI ).GetAsset<Sprite>( "CS_UI_Health_Bar_" + ( int )combatant.GetNameplate() );
					mHealthPlate.enabled = true;
				}

				mHealthBar.color = color;

				mDownHealthBarIcon.color = color;
				mDownHealthBar.color = color;

				mName.text = combatant.GetName();
			}
		}

		/// <summary>
		/// One board per unit; units without an entry get no combat text, since GetItem returns
		/// null for them.
		/// </summary>
		protected Dictionary<Unit, Item> mItems = new Dictionary<Unit, Item>();

		public GUIEntityNameBoard()
		{
		}

		public override void Initialise()
		{
		}

		/// <summary>
		/// Destroys every item's widgets, then empties the map so a later Setup starts from
		/// nothing.
		/// </summary>
		public override void Destroy()
		{
			foreach ( KeyValuePair<Unit, Item> pair in mItems )
				pair.Value.Destroy();
			mItems.Clear();
		}

		public override void Update( float deltaTime )
		{
			foreach ( KeyValuePair<Unit, Item> pair in mItems )
				pair.Value.Update( deltaTime );
		}

		/// <summary>
		/// Dictionary.Add throws if a unit already has a board, so this must not run twice for the
		/// same units without Destroy in between.
		/// </summary>
		public void Setup( Battle battle )
		{
			foreach ( Unit unit in battle.GetUnits() )
			{
				Item item = new Item();
				item.Setup( unit );
				mItems.Add( unit, item );
			}
		}

		/// <summary>
		/// Poison damage pops with a minus sign over the local unit only; poison on other units
		/// shows nothing.
		/// </summary>
		public void HandleUnitPoison( Unit unit, float damage )
		{
			if ( unit == unit.GetBattle().GetLocalUnit() )
			{
				Item item = GetItem( unit );

				if ( item != null )
				{
					item.GetCombatText().Pop( "-" + damage.ToString( "N0" ), Defines.ColorWound, CombatText.Style.Fall );
				}
			}
		}

		/// <summary>
		/// Recovery pops with a plus sign in the heal colour, over the local unit only.
		/// </summary>
		public void HandleUnitRecover( Unit unit, float health )
		{
			if ( unit == unit.GetBattle().GetLocalUnit() )
			{
				Item item = GetItem( unit );

				if ( item != null )
				{
					item.GetCombatText().Pop( "+" + health.ToString( "N0" ), Defines.ColorHeal, CombatText.Style.Raise );
				}
			}
		}

        /// <summary>
        /// Same as recovery but in the shield colour.
        /// </summary>
        public void HandleUnitShieldRecover( Unit unit, float shield )
        {
            if ( unit == unit.GetBattle().GetLocalUnit() )
            {
                Item item = GetItem( unit );

                if ( item != null )
                {
                    item.GetCombatText().Pop( "+" + shield.ToString( "N0" ), Defines.ColorShield, CombatText.Style.Raise);
                }
            }
        }

        public void HandleUnitFall( Unit unit, float damage )
		{
			if ( unit == unit.GetBattle().GetLocalUnit() )
			{
				Item item = GetItem( unit );

				if ( item != null )
				{
					item.GetCombatText().Pop( "-" + damage.ToString( "N0" ), Defines.ColorWound, CombatText.Style.Fall );
				}
			}
		}

		public void HandleUnitAddAura( Unit unit, Aura aura )
		{
		}

		public void HandleUnitRemoveAura( Unit unit, AuraType aura )
		{
		}

		/// <summary>
		/// Damage the local unit takes pops with a minus in the wound colour over its own board;
		/// damage it deals pops unsigned in the normal damage colour over the victim. If the local
		/// unit is both, the victim branch wins.
		/// </summary>
		public void HandleMeleeHitUnit( Unit attacker, Unit victim, float damage )
		{
            if (victim == victim.GetBattle().GetLocalUnit())
            {
                Item item = GetItem(victim);

                if (item != null)
                {
                    item.GetCombatText().Pop("-" + damage.ToString("N0"), Defines.ColorWound, CombatText.Style.Fall);
                }
            }
            else if (attacker == attacker.GetBattle().GetLocalUnit())
            {
                Item item = GetItem(victim);

                if (item != null)
                {
                    item.GetCombatText().Pop(damage.ToString("N0"), Defines.ColorDamageNormal, CombatText.Style.Fall);
                }
			} 

		}

		public void HandleBulletHitUnit( Unit attacker, uint gunKind, Unit victim, DamageFlags damageFlags, float damage )
		{
			// Critical hits add the Pop style and, for outgoing damage, the critical colour; guns
			// with a shot size above one add Spread. Extra styles are OR-ed onto Fall.
			bool isCritical = ( damageFlags & DamageFlags.DF_CRITICAL ) != 0;
			CombatText.Style extraStyle = CombatText.Style.None;
			
			if ( isCritical)
			extraStyle |= CombatText.Style.Pop;

			// A gun kind with no data simply skips the Spread style.
			GunData gunData = GunDataManager.Instance.GetData( gunKind );
			if ( gunData != null && gunData.mShotSize > 1 )
				extraStyle |= CombatText.Style.Spread;

			if ( victim == victim.GetBattle().GetLocalUnit() )
			{
				Item item = GetItem( victim );

				if ( item != null )
				{
					string displayString = "-" + damage.ToString( "N0" );
					Color color = Defines.ColorWound;
                    item.GetCombatText().Pop(displayString, color, CombatText.Style.Fall | extraStyle);
				}
			}
			else if ( attacker == attacker.GetBattle().GetLocalUnit() )
			{
				Item item = GetItem( victim );

				if ( item != null )
				{
					string displayString = damage.ToString( "N0" );
					Color color = ( !isCritical ) ? ( Defines.ColorDamageNormal ) : ( Defines.ColorDamageCritical );
                    item.GetCombatText().Pop(displayString, color, CombatText.Style.Fall | extraStyle);
				}
			} 
		}
		
		/// <summary>
		/// Outgoing numbers need a shooter; with a null shooter only the local unit's own damage
		/// can pop.
		/// </summary>
		public void HandleBulletExplosionHitUnit( Bullet bullet, Unit unit, float damage )
		{
			Unit shooter = bullet.GetShooter();

			if ( unit == unit.GetBattle().GetLocalUnit() )
			{
				Item item = GetItem( unit );

				if ( item != null )
				{
					item.GetCombatText().Pop( "-" + damage.ToString( "N0" ), Defines.ColorWound, CombatText.Style.Fall );
				}
			}
			else if ( shooter != null && shooter == shooter.GetBattle().GetLocalUnit() )
			{
				Item item = GetItem( unit );

				if ( item != null )
				{
					item.GetCombatText().Pop( damage.ToString( "N0" ), Defines.ColorDamageNormal, CombatText.Style.Fall );
				}
			}
		}

		/// <summary>
		/// Same pattern as bullet explosions, crediting the thrower for outgoing numbers.
		/// </summary>
		public void HandleThrowableExplosionHitUnit( Throwable throwable, Unit unit, float damage )
		{
			Unit thrower = throwable.GetThrower();

			if ( unit == unit.GetBattle().GetLocalUnit() )
			{
				Item item = GetItem( unit );

				if ( item != null )
				{
					item.GetCombatText().Pop( "-" + damage.ToString( "N0" ), Defines.ColorWound, CombatText.Style.Fall );
				}
			}
			else if ( thrower != null && thrower == thrower.GetBattle().GetLocalUnit() )
			{
				Item item = GetItem( unit );

				if ( item != null )
				{
					item.GetCombatText().Pop( damage.ToString( "N0" ), Defines.ColorDamageNormal, CombatText.Style.Fall );
				}
			}
		}

		/// <summary>
		/// Incendiary hits follow the same rules as throwable explosions.
		/// </summary>
		public void HandleThrowableIncendiaryHitUnit( Throwable throwable, Unit unit, float damage )
		{
			Unit thrower = throwable.GetThrower();

			if ( unit == unit.GetBattle().GetLocalUnit() )
			{
				Item item = GetItem( unit );

				if ( item != null )
				{
					item.GetCombatText().Pop( "-" + damage.ToString( "N0" ), Defines.ColorWound, CombatText.Style.Fall );
				}
			}
			else if ( thrower != null && thrower == thrower.GetBattle().GetLocalUnit() )
			{
				Item item = GetItem( unit );

				if ( item != null )
				{
					item.GetCombatText().Pop( damage.ToString( "N0" ), Defines.ColorDamageNormal, CombatText.Style.Fall );
				}
			}
		}

		/// <summary>
		/// Credits the vehicle's driver for outgoing numbers; with no driver only incoming damage
		/// pops.
		/// </summary>
		public void HandleVehicleHitUnit( Vehicle vehicle, Unit unit, float damage )
		{
			Unit driver = vehicle.GetDriver();

			if ( unit == unit.GetBattle().GetLocalUnit() )
			{
				Item item = GetItem( unit );

				if ( item != null )
				{
					item.GetCombatText().Pop( "-" + damage.ToString( "N0" ), Defines.ColorWound, CombatText.Style.Fall );
				}
			}
			else if ( driver != null && driver == driver.GetBattle().GetLocalUnit() )
			{
				Item item = GetItem( unit );

				if ( item != null )
				{
					item.GetCombatText().Pop( damage.ToString( "N0" ), Defines.ColorDamageNormal, CombatText.Style.Fall );
				}
			}
		}

		/// <summary>
		/// Credits the vehicle's destroyer, not its driver, for outgoing explosion numbers.
		/// </summary>
		public void HandleVehicleExplosionHitUnit( Vehicle vehicle, Unit unit, float damage )
		{
			Unit destroyer = vehicle.GetDestroyer();

			if ( unit == unit.GetBattle().GetLocalUnit() )
			{
				Item item = GetItem( unit );

				if ( item != null )
				{
					item.GetCombatText().Pop( "-" + damage.ToString( "N0" ), Defines.ColorWound, CombatText.Style.Fall );
				}
			}
			else if ( destroyer != null && destroyer == destroyer.GetBattle().GetLocalUnit() )
			{
				Item item = GetItem( unit );

				if ( item != null )
				{
					item.GetCombatText().Pop( damage.ToString( "N0" ), Defines.ColorDamageNormal, CombatText.Style.Fall );
				}
			}
		}

		/// <summary>
		/// Only damage to the local unit pops here; there is no outgoing branch.
		/// </summary>
		public void HandleCreatureMeleeHitUnit( Creature attacker, Unit victim, float damage )
		{
			if ( victim == victim.GetBattle().GetLocalUnit() )
			{
				Item item = GetItem( victim );

				if ( item != null )
				{
					item.GetCombatText().Pop( "-" + damage.ToString( "N0" ), Defines.ColorWound, CombatText.Style.Fall );
				}
			}
		}

		/// <summary>
		/// Same output as HandleUnitRecover: a plus sign in the heal colour over the local unit.
		/// </summary>
		public void HandleUnitHeal( Unit unit, float health )
		{
			if ( unit == unit.GetBattle().GetLocalUnit() )
			{
				Item item = GetItem( unit );

				if ( item != null )
				{
					item.GetCombatText().Pop( "+" + health.ToString( "N0" ), Defines.ColorHeal, CombatText.Style.Raise );
				}
			}
		}

		/// <summary>
		/// Adds a board for a bot's unit; Add throws if that unit already has one.
		/// </summary>
		public void HandleBotSpawn( Bot bot )
		{
			Unit unit = bot.GetUnit();

			Item item = new Item();
			item.Setup( unit );
			mItems.Add( unit, item );
		}

		/// <summary>
		/// Returns null when the unit has no board, which every handler checks before popping text.
		/// </summary>
		protected Item GetItem( Unit unit )
		{
			Item item = null;
			mItems.TryGetValue( unit, out item );
			return item;
		}
	}
}
