/*
 * Drives the on-screen form of one battle unit. It owns a UnitEntity built from the unit's data
 * and skin, and it turns gameplay events into animator parameters, hit and muzzle effects, and
 * positional sounds. Load does nothing until the battle stage is loaded. Once it is, Load applies
 * the entity, dresses weapons and equipment, and snaps the entity to the unit's transform. Each
 * Update then advances the entity, re-initialises occlusion and highlight materials after any
 * avatar change, and eases the entity toward the unit. Item changes go through the Apply methods,
 * which are skipped while equipment is locked. Aura visuals are cached per aura type.
 */
using System.Collections.Generic;
using UnityEngine;
using OccludedSystem;
using HighlightingSystem;

namespace CS
{
    public class UnitVisual
    {
        protected Unit mUnit;
        protected UnitEntity mEntity;
        /// <summary>
        /// While true, ApplyWeapons, ApplyEquipments and ApplyArmedWeapon do nothing. HandleRespawn
        /// clears it.
        /// </summary>
        protected bool mEquipmentsLocked = false;
        /// <summary>
        /// Flips on every HandleMelee call, so successive swings send Fire_Odd as false, true,
        /// false and so on.
        /// </summary>
        protected bool mAnimatiorFireOdd = false;
        protected Occluded mOccluded;
        protected Highlighter mHighlighting;
        /// <summary>
        /// Holds at most one AuraVisual per aura type. Entries are created on first insert, only
        /// disabled on removal, and destroyed by ClearAuraVisuals.
        /// </summary>
        protected List<AuraVisual> mAuraVisualCache = new List<AuraVisual>();
        /// <summary>
        /// Starts true, so the first Update re-initialises materials. HandleAvatarChanged sets it
        /// again after every change.
        /// </summary>
        protected bool mRenderersDirty = true;

        public UnitVisual(Unit unit)
        {
            mUnit = unit;
            mEntity = new UnitEntity();
            // This only hands the data and skin to the entity. Load later calls ApplyUnit on it.
            mEntity.SetUnit(mUnit.GetData(), mUnit.GetSkin(), false);
        }

        public void Prepare()
        {

        }

        /// <summary>
        /// If the stage is not loaded yet, Load returns with nothing applied, and it has to be
        /// called again later. ApplyUnit comes first because GetBody's object receives the
        /// UnitStepHandler. SyncImmediately comes last, so the entity starts at the unit's
        /// transform instead of gliding there through UpdateInterpolation.
        /// </summary>
        public void Load()
        {
            if (!StageBattle.IsLoaded())
                return;
            mEntity.ApplyUnit();
            mEntity.GetBody().GetEntity().AddComponent<UnitStepHandler>().unit = this;
            ApplyArmedWeapon();
            ApplyWeapons();
            ApplyEquipments();
            SyncImmediately();
        }

        public void Destroy()
        {
            // Aura visuals are destroyed and the cache emptied before the entity itself is
            // destroyed.
            ClearAuraVisuals();
            mEntity.Destroy();
        }

        public void Update(float deltaTime)
        {
            UpdateEntity(deltaTime);
            UpdateRenderersDirty(deltaTime);
            UpdateInterpolation(deltaTime);
        }

        public UnitEntity GetEntity()
        {
            return mEntity;
        }

        public Vector3 GetFirePosition()
        {
            // The fire height is rotated with the entity. For example, with mFireHeight 1.5 and no
            // rotation, the result is the position plus (0, 1.5, 0).
            return mEntity.GetPosition() + mEntity.GetRotation() * new Vector3(0f, mUnit.GetData().mFireHeight, 0f);
        }

        public void SyncImmediately()
        {
            mEntity.SetPosition(mUnit.GetPosition());
            mEntity.SetRotation(mUnit.GetRotation());
            mEntity.ResetParticles();
        }

        public void SetEquipmentsLocked(bool locked)
        {
            mEquipmentsLocked = locked;
        }

        public void SetOccludedColor(Color color)
        {
            if (mOccluded != null)
                mOccluded.ConstantParams(color);
        }

        public void SetHighlighting(bool highlighting)
        {
            if (mHighlighting != null)
            {
                if (highlighting)
                    mHighlighting.ConstantOnImmediate();
                else
                    mHighlighting.ConstantOffImmediate();
            }
        }

        /// <summary>
        /// Casts a ray from the attacker's fire position along the direction from the attacker's
        /// entity to this unit, against this unit's collider, to find the surface point. The hit
        /// effect faces back along the ray toward the attacker and is destroyed after
        /// BattleEffectDuration. The Wound trigger fires even when there is no entity or the ray
        /// misses.
        /// </summary>
        public void HandleHitByMelee(Unit attacker)
        {
            if (mEntity.GetEntity() != null)
            {
                Vector3 attackerWorldPos = attacker.GetVisual().GetFirePosition();
                Vector3 UnitToattacker = mUnit.GetPosition() - attacker.GetVisual().GetEntity().GetPosition();
                Ray ray = new Ray(attackerWorldPos, UnitToattacker.normalized);
                RaycastHit hit;
                if (mUnit.GetCollider().Raycast(ray, out hit, float.MaxValue))
                {
                    if (mUnit.GetBattle().IsInformativeEffectPlayable(hit.point))
                    {
                        GameObject effect = GameObject.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.Effect).GetAsset<GameObject>("CS_Effect_Bullet_Hit_Unit_Pistol_White"));
                        effect.transform.position = hit.point;
                        effect.transform.forward = -ray.direction;
                        GameObject.Destroy(effect, Defines.BattleEffectDuration);
                    }
                }
            }

            mEntity.SetAnimatorTrigger(UnitAnimatorParam.Wound);
        }

        public void HandleHitByBullet(Unit attacker, Vector3 point)
        {
            if (mEntity.GetEntity() != null)
            {
                // The point arrives in the entity's local space and is converted to world space
                // here, before the effect is placed and aimed at the attacker's fire position.
                Vector3 worldPos = mEntity.GetEntity().transform.TransformPoint(point);
                Vector3 dir = (attacker.GetVisual().GetFirePosition() - worldPos).normalized;
                if (mUnit.GetBattle().IsInformativeEffectPlayable(worldPos))
                {
                    GameObject effect = GameObject.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.Effect).GetAsset<GameObject>("CS_Effect_Bullet_Hit_Unit_Pistol_White"));
                    effect.transform.position = worldPos;
                    effect.transform.forward = dir;
                    GameObject.Destroy(effect, Defines.BattleEffectDuration);
                }
            }

            mEntity.SetAnimatorTrigger(UnitAnimatorParam.Wound);
        }

        public void HandleHitByVehicle(Vehicle attacker)
        {
            mEntity.SetAnimatorTrigger(UnitAnimatorParam.Wound);
        }

        /// <summary>
        /// Same steps as HandleHitByMelee, but the ray direction comes from the creature visual's
        /// position.
        /// </summary>
        public void HandleHitByCreatureMelee(Creature attacker)
        {
            if (mEntity.GetEntity() != null)
            {
                Vector3 attackerWorldPos = attacker.GetVisual().GetFirePosition();
                Vector3 UnitToattacker = mUnit.GetPosition() - attacker.GetVisual().GetPosition();
                Ray ray = new Ray(attackerWorldPos, UnitToattacker.normalized);
                RaycastHit hit;
                if (mUnit.GetCollider().Raycast(ray, out hit, float.MaxValue))
                {
                    if (mUnit.GetBattle().IsInformativeEffectPlayable(hit.point))
                    {
                        GameObject effect = GameObject.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.Effect).GetAsset<GameObject>("CS_Effect_Bullet_Hit_Unit_Pistol_White"));
                        effect.transform.position = hit.point;
                        effect.transform.forward = -ray.direction;
                        GameObject.Destroy(effect, Defines.BattleEffectDuration);
                    }
                }
            }

            mEntity.SetAnimatorTrigger(UnitAnimatorParam.Wound);
        }

        public void HandleDown()
        {
            mEntity.SetAnimatorBool(UnitAnimatorParam.Down, true);
        }

        public void HandleRevived()
        {
            mEntity.SetAnimatorBool(UnitAnimatorParam.Down, false);
        }

        /// <summary>
        /// Occlusion is switched off on death and switched back on in HandleRespawn.
        /// </summary>
        public void HandleDeath()
        {
            mEntity.SetAnimatorBool(UnitAnimatorParam.Dead, true);

            if (mOccluded != null)
                mOccluded.ConstantOffImmediate();
        }

        public void HandleRespawn()
        {
            // Unlocks equipment first, so item changes after respawn reach the entity again.
            SetEquipmentsLocked(false);
            mEntity.SetAnimatorBool(UnitAnimatorParam.Dead, false);

            if (mOccluded != null)
                mOccluded.ConstantOnImmediate();
        }

        public void HandleReviveBegin()
        {
            mEntity.SetAnimatorBool(UnitAnimatorParam.Revive, true);
        }

        /// <summary>
        /// HandleReviveInterrupt, HandleReviveCancel and HandleReviveEnd all have the same effect:
        /// they clear the Revive bool.
        /// </summary>
        public void HandleReviveInterrupt()
        {
            mEntity.SetAnimatorBool(UnitAnimatorParam.Revive, false);
        }

        public void HandleReviveCancel()
        {
            mEntity.SetAnimatorBool(UnitAnimatorParam.Revive, false);
        }

        public void HandleReviveEnd()
        {
            mEntity.SetAnimatorBool(UnitAnimatorParam.Revive, false);
        }

        public void HandleShieldChanged()
        {

        }

        /// <summary>
        /// A cached visual for the aura type is reused if there is one; otherwise a new one is
        /// added. It is enabled only if the unit is visible in the hierarchy. The name board, if it
        /// exists, is told about the aura as well.
        /// </summary>
        public void HandleInsertAura(Aura aura)
        {
            AuraVisual auraVisual = GetAuraVisual(aura.GetAuraType());
            if (auraVisual == null)
            {
                auraVisual = new AuraVisual(mUnit, aura.GetAuraType());
                mAuraVisualCache.Add(auraVisual);
            }
            auraVisual.SetEnabled(mUnit.IsHierarchyVisible());
            GUIEntityNameBoard nameBoard = GUISystem.Instance.GetEntity<GUIEntityNameBoard>();
            if (nameBoard != null)
                nameBoard.HandleUnitAddAura(mUnit, aura);
        }

        /// <summary>
        /// The visual stays in the cache, disabled, so a later insert of the same type reuses it.
        /// </summary>
        public void HandleRemoveAura(AuraType aura)
        {
            AuraVisual auraVisual = GetAuraVisual(aura);
            if (auraVisual != null)
                auraVisual.SetEnabled(false);
            GUIEntityNameBoard nameBoard = GUISystem.Instance.GetEntity<GUIEntityNameBoard>();
            if (nameBoard != null)
                nameBoard.HandleUnitRemoveAura(mUnit, aura);
        }

        public void HandleMove()
        {
            mEntity.SetAnimatorBool(UnitAnimatorParam.Run, true);
        }

        public void HandleStopMove()
        {
            mEntity.SetAnimatorBool(UnitAnimatorParam.Run, false);
        }

        public void HandleStep()
        {
            // Plays only when the entity exists and the unit is both visible and alive.
            if (mEntity.GetEntity() != null && mUnit.IsHierarchyVisible() && mUnit.IsAlive())
            {
                // The integer Random.Range excludes its upper bound, so the clip suffix is 0, 1 or
                // 2.
                int randval = Random.Range(0, 3);
                string randfoot = "CS_Sound_Footstep_" + randval.ToString();
                SoundSystem.Instance.QuickPlay(SoundType.Sound, AssetBundleManager.Instance.Retrieve(AssetBundleNames.Sound).GetAsset<AudioClip>(randfoot), GetEntity().GetPosition());
            }
        }

        public void HandleVisibilityChanged()
        {
            mEntity.SetVisible(mUnit.IsHierarchyVisible());
            // Visibility alone does not enable aura visuals. SetAuraVisualsVisible also requires
            // the unit to still have each aura.
            SetAuraVisualsVisible(mUnit.IsHierarchyVisible());
        }

        public void HandleItemsChanged()
        {
            ApplyWeapons();
            ApplyEquipments();
        }

        public void HandleWeaponSwitched()
        {
            // ApplyWeapons runs before ApplyArmedWeapon and skips the held weapon, so the held
            // weapon is not also shown in its holster slot.
            ApplyWeapons();
            ApplyArmedWeapon();

            if (mEntity.GetEntity() != null && mUnit.IsHierarchyVisible())
            {
                string soundfile = string.Empty;
                Item weapon = mUnit.GetWeapon();
                if (weapon != null)
                {
                    if (weapon is ItemMelee)
                    {
                        ItemMelee weaponMelee = weapon as ItemMelee;
                        soundfile = weaponMelee.GetData().mEquipSound;
                    }
                    else if (weapon is ItemGun)
                    {
                        ItemGun weaponGun = weapon as ItemGun;
                        soundfile = weaponGun.GetData().mEquipSound;
                    }
                    else if (weapon is ItemThrowable)
                    {
                        ItemThrowable weaponThrowable = weapon as ItemThrowable;
                        soundfile = weaponThrowable.GetData().mEquipSound;
                    }
                    else if (weapon is ItemConsumable)
                    {
                        ItemConsumable weaponConsumable = weapon as ItemConsumable;
                        soundfile = weaponConsumable.GetData().mEquipSound;
                    }
                }
                else
                {
                    // With no weapon held, the punch melee data provides the equip sound.
                    MeleeData punchData = MeleeDataManager.Instance.GetData(Defines.MELEE_PUNCH_KIND);
                    soundfile = punchData.mEquipSound;
                }

                if (!Utility.IsStringNull(soundfile))
                {
                    SoundSystem.Instance.QuickPlay(SoundType.Sound, AssetBundleManager.Instance.Retrieve(AssetBundleNames.Sound).GetAsset<AudioClip>(soundfile), GetEntity().GetPosition());
                }
            }
        }

        public void HandleOperatorSwitch()
        {

        }

        public void HandleOperatorSwitched()
        {

        }

        public void HandleMelee()
        {
            // Fire_Odd is set before the Fire trigger, so the animator sees the new value when the
            // trigger fires.
            mEntity.SetAnimatorBool(UnitAnimatorParam.Fire_Odd, mAnimatiorFireOdd);
            mEntity.SetAnimatorTrigger(UnitAnimatorParam.Fire);
            mAnimatiorFireOdd = !mAnimatiorFireOdd;

            if (mEntity.GetEntity() != null)
            {
                string soundfile = string.Empty;
                Item weapon = mUnit.GetWeapon();
                // Only a melee weapon or bare hands give a slash sound. Any other held item leaves
                // soundfile empty, and nothing plays.
                if (weapon != null)
                {
                    if (weapon is ItemMelee)
                    {
                        ItemMelee weaponMelee = weapon as ItemMelee;
                        soundfile = weaponMelee.GetData().mSlashSound;
                    }
                }
                else
                {
                    MeleeData punchData = MeleeDataManager.Instance.GetData(Defines.MELEE_PUNCH_KIND);
                    soundfile = punchData.mSlashSound;
                }

                if (!Utility.IsStringNull(soundfile))
                {
                    SoundSystem.Instance.QuickPlay(SoundType.Sound, AssetBundleManager.Instance.Retrieve(AssetBundleNames.Sound).GetAsset<AudioClip>(soundfile), GetEntity().GetPosition());
                }
            }
        }

        public void HandleSnipeBegin()
        {
            mEntity.SetAnimatorBool(UnitAnimatorParam.Snipe, true);

            if (mEntity.GetEntity() != null && mUnit.IsHierarchyVisible())
            {
                SoundSystem.Instance.QuickPlay(SoundType.Sound, AssetBundleManager.Instance.Retrieve(AssetBundleNames.Sound).GetAsset<AudioClip>("CS_Sound_Sight_Zoom"), GetEntity().GetPosition());
            }
        }

        public void HandleSnipeEnd()
        {
            mEntity.SetAnimatorBool(UnitAnimatorParam.Snipe, false);

            if (mEntity.GetEntity() != null && mUnit.IsHierarchyVisible())
            {
                SoundSystem.Instance.QuickPlay(SoundType.Sound, AssetBundleManager.Instance.Retrieve(AssetBundleNames.Sound).GetAsset<AudioClip>("CS_Sound_Sight_Zoom"), GetEntity().GetPosition());
            }
        }

        public void HandleFire()
        {
            mEntity.SetAnimatorTrigger(UnitAnimatorParam.Fire);
            // Refreshing right after the trigger updates the ammo model shown on subtype 4 guns.
            RefreshArmedGunAmmo();

            UnitSubEntity armedWeaponEntity = mEntity.GetArmedWeaponEntity();
            if (armedWeaponEntity != null)
            {
                // The muzzle flash is parented to the weapon's first dummy, so it follows the
                // weapon. OccludedBlocker is added to it.
                GameObject muzzle = Utility.FindGameObjectByName(armedWeaponEntity.GetEntity(), Defines.ItemDummyNames[0], false);
                if (muzzle != null)
                {
                    if (mUnit.GetBattle().IsInformativeEffectPlayable(muzzle.transform.position))
                    {
                        GameObject fireEffect = GameObject.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.Effect).GetAsset<GameObject>("CS_Effect_Fire"));
                        fireEffect.transform.SetParent(muzzle.transform, false);
                        fireEffect.AddComponent<OccludedBlocker>();
                        GameObject.Destroy(fireEffect, Defines.BattleEffectDuration);
                    }
                }
            }

            if (mEntity.GetEntity() != null)
            {
                ItemGun gun = mUnit.GetWeapon() as ItemGun;
                if (gun != null)
                {
                    // Subtypes 5 and 4 also spawn a FireStorm effect at the entity's position and
                    // rotation. Only the effect depends on IsInformativeEffectPlayable; the fire
                    // sound below plays for any gun.
                    if (gun.GetSubType() == 5 || gun.GetSubType() == 4)
                    {
                        if (mUnit.GetBattle().IsInformativeEffectPlayable(mEntity.GetPosition()))
                        {
                            GameObject fireStormEffect = GameObject.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.Effect).GetAsset<GameObject>("CS_Effect_FireStorm"), mEntity.GetPosition(), mEntity.GetRotation());
                            GameObject.Destroy(fireStormEffect, Defines.BattleEffectDuration);
                        }
                    }

                    SoundSystem.Instance.QuickPlay(SoundType.Sound, AssetBundleManager.Instance.Retrieve(AssetBundleNames.Sound).GetAsset<AudioClip>(gun.GetData().mFireSound), mEntity.GetPosition());
                }
            }
        }

        public void HandleReload()
        {
            mEntity.SetAnimatorBool(UnitAnimatorParam.Reloading, true);
        }

        public void HandleReloadStop()
        {
            mEntity.SetAnimatorBool(UnitAnimatorParam.Reloading, false);
        }

        public void HandleReloaded()
        {
            mEntity.SetAnimatorBool(UnitAnimatorParam.Reloading, false);
            // Refreshing here puts the ammo model back on subtype 4 guns after a reload.
            RefreshArmedGunAmmo();

            if (mEntity.GetEntity() != null && mUnit.IsHierarchyVisible())
            {
                ItemGun gun = mUnit.GetWeapon() as ItemGun;
                if (gun != null)
                {
                    SoundSystem.Instance.QuickPlay(SoundType.Sound, AssetBundleManager.Instance.Retrieve(AssetBundleNames.Sound).GetAsset<AudioClip>(gun.GetData().mReloadSound), GetEntity().GetPosition());
                }
            }
        }

        public void HandlePrepareToss()
        {
            mEntity.SetAnimatorBool(UnitAnimatorParam.Prepare, true);
            // Only subtype 1 throwables get the fuse effect on their dummy. HandleCancelToss
            // removes it.
            RefreshArmedGrenadePrepare(true);

            if (mEntity.GetEntity() != null && mUnit.IsHierarchyVisible())
            {
                ItemThrowable prethrow = mUnit.GetWeapon() as ItemThrowable;
                if (prethrow != null)
                {
                    SoundSystem.Instance.QuickPlay(SoundType.Sound, AssetBundleManager.Instance.Retrieve(AssetBundleNames.Sound).GetAsset<AudioClip>(prethrow.GetData().mThrowPrepareSound), GetEntity().GetPosition());
                }
            }
        }

        public void HandleBeginToss()
        {
            mEntity.SetAnimatorTrigger(UnitAnimatorParam.Fire);

            if (mEntity.GetEntity() != null && mUnit.IsHierarchyVisible())
            {
                ItemThrowable prethrow = mUnit.GetWeapon() as ItemThrowable;
                if (prethrow != null)
                {
                    SoundSystem.Instance.QuickPlay(SoundType.Sound, AssetBundleManager.Instance.Retrieve(AssetBundleNames.Sound).GetAsset<AudioClip>(prethrow.GetData().mThrowTossSound), GetEntity().GetPosition());
                }
            }
        }

        public void HandleToss()
        {
            // The thrown item's weapon entity is destroyed. HandleAvatarChanged then resets the
            // layer and marks the renderers dirty.
            mEntity.DestroyArmedWeaponEntity();
            HandleAvatarChanged();
        }

        public void HandleCancelToss()
        {
            mEntity.SetAnimatorBool(UnitAnimatorParam.Prepare, false);
            RefreshArmedGrenadePrepare(false);
        }

        /// <summary>
        /// Unlike HandleCancelToss, this leaves the grenade dummy's children in place.
        /// </summary>
        public void HandleExitToss()
        {
            mEntity.SetAnimatorBool(UnitAnimatorParam.Prepare, false);
        }

        public void HandleCast()
        {
            mEntity.SetAnimatorBool(UnitAnimatorParam.Casting, true);
        }

        public void HandleCastStop()
        {
            mEntity.SetAnimatorBool(UnitAnimatorParam.Casting, false);
        }

        public void HandleMount()
        {
            // Re-applies entity and aura visibility from IsHierarchyVisible. The mount sound below
            // does not check visibility.
            HandleVisibilityChanged();

            if (mEntity.GetEntity() != null)
            {
                SoundSystem.Instance.QuickPlay(SoundType.Sound, AssetBundleManager.Instance.Retrieve(AssetBundleNames.Sound).GetAsset<AudioClip>("CS_Sound_Vehicle_Mount"), GetEntity().GetPosition());
            }
        }

        public void HandleUnmount()
        {
            HandleVisibilityChanged();

            if (mEntity.GetEntity() != null)
            {
                SoundSystem.Instance.QuickPlay(SoundType.Sound, AssetBundleManager.Instance.Retrieve(AssetBundleNames.Sound).GetAsset<AudioClip>("CS_Sound_Vehicle_Unmount"), GetEntity().GetPosition());
            }
        }

        protected void UpdateEntity(float deltaTime)
        {
            mEntity.Update(deltaTime);
        }

        /// <summary>
        /// Runs once after each avatar change, so occlusion and highlighting rebuild their
        /// materials to include newly attached parts.
        /// </summary>
        protected void UpdateRenderersDirty(float deltaTime)
        {
            if (mRenderersDirty)
            {
                if (mOccluded != null)
                    mOccluded.ReinitMaterials(true);

                if (mHighlighting != null)
                    mHighlighting.ReinitMaterials(true);

                mRenderersDirty = false;
            }
        }

        protected void UpdateInterpolation(float deltaTime)
        {
            // The blend factor is deltaTime × 30. At 60 fps that is 0.5, which closes half the gap
            // each frame. From about 1/30 s per frame upward the factor reaches 1, and Lerp and
            // Slerp clamp it there, so the entity snaps straight to the unit.
            mEntity.SetPosition(Vector3.Lerp(mEntity.GetPosition(), mUnit.GetPosition(), deltaTime * 30f));
            mEntity.SetRotation(Quaternion.Slerp(mEntity.GetRotation(), mUnit.GetRotation(), deltaTime * 30f));
        }

        protected void HandleAvatarChanged()
        {
            // Every avatar change moves the entity onto the Entity layer and queues a material
            // refresh for the next Update.
            Utility.SetGameObjectLayer(mEntity.GetEntity(), LayerMask.NameToLayer(RenderLayer.Entity));
            mRenderersDirty = true;
        }

        protected void ApplyWeapons()
        {
            // Each Apply method pushes the slot assignments to the entity with ApplyItems, then
            // marks the avatar changed.
            if (!mEquipmentsLocked)
            {
                ApplyWeapons(mUnit, mEntity);
                mEntity.ApplyItems();
                HandleAvatarChanged();
            }
        }

        protected void ApplyEquipments()
        {
            if (!mEquipmentsLocked)
            {
                ApplyEquipments(mUnit, mEntity);
                mEntity.ApplyItems();
                HandleAvatarChanged();
            }
        }

        protected void ApplyArmedWeapon()
        {
            if (!mEquipmentsLocked)
            {
                ApplyArmedWeapon(mUnit, mEntity);
                mEntity.ApplyItems();
                HandleAvatarChanged();
                // Runs after ApplyItems so the ammo model matches the ammo count on the weapon
                // just applied.
                RefreshArmedGunAmmo();
            }
        }

        protected void RefreshArmedGunAmmo()
        {
            ItemGun gun = mUnit.GetWeapon() as ItemGun;
            if (gun != null)
            {
                // Only subtype 4 guns show an ammo model on their first dummy.
                if (gun.GetSubType() == 4)
                {
                    UnitSubEntity armedWeaponEntity = mEntity.GetArmedWeaponEntity();
                    if (armedWeaponEntity != null)
                    {
                        GameObject ammoObject = Utility.FindGameObjectByName(armedWeaponEntity.GetEntity(), Defines.ItemDummyNames[0], false);
                        if (ammoObject != null)
                        {
                            // The old model is removed first. A new one is added only if ammo is
                            // above 0, so firing the last round leaves the dummy empty.
                            foreach (Transform child in ammoObject.transform)
                            {
                                GameObject.Destroy(child.gameObject);
                            }
                            if (gun.GetAmmo() > 0)
                            {
                                AmmunitionData ammo = AmmunitionDataManager.Instance.GetData(gun.GetData().mAmmunition);
                                GameObject ammoModel = GameObject.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.Item).GetAsset<GameObject>(ammo.mModel));
                                ammoModel.transform.SetParent(ammoObject.transform, false);
                            }
                            // The renderer cache is rebuilt and visibility re-applied, so the ammo
                            // model follows the entity's visibility.
                            armedWeaponEntity.CacheRenderers();
                            armedWeaponEntity.ApplyVisibility(mEntity.IsVisible());
                            HandleAvatarChanged();
                        }
                    }
                }
            }
        }

        protected void RefreshArmedGrenadePrepare(bool prepare)
        {
            ItemThrowable grenade = mUnit.GetWeapon() as ItemThrowable;
            if (grenade != null)
            {
                if (grenade.GetSubType() == 1)
                {
                    UnitSubEntity armedWeaponEntity = mEntity.GetArmedWeaponEntity();
                    if (armedWeaponEntity != null)
                    {
                        GameObject grenadeLayoutObject = Utility.FindGameObjectByName(armedWeaponEntity.GetEntity(), Defines.ItemDummyNames[0], false);
                        if (grenadeLayoutObject != null)
                        {
                            if (prepare)
                            {
                                GameObject fuse = GameObject.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.Effect).GetAsset<GameObject>("CS_Effect_Incendiary_Grenade_Fuse"));
                                fuse.transform.SetParent(grenadeLayoutObject.transform, false);
                                fuse.AddComponent<OccludedBlocker>();
                            }
                            else
                            {
                                foreach (Transform child in grenadeLayoutObject.transform)
                                {
                                    GameObject.Destroy(child.gameObject);
                                }
                            }
                        }
                    }
                }
            }
        }

        public static void ApplyWeapons(Unit unit, UnitEntity entity)
        {
            // Every slot from WS_BEGIN to WS_END inclusive is cleared first, then refilled. Empty
            // slots and the held weapon's slot stay cleared.
            for (int i = (int)WeaponSlot.WS_BEGIN; i <= (int)WeaponSlot.WS_END; ++i)
            {
                entity.EquipWeapon((WeaponSlot)i, null);
                ItemSlot slot = unit.GetInventory().GetWeaponSlot((ushort)i);
                if (slot == null)
                    continue;
                Item item = slot.GetItem();
                if (item == null)
                    continue;
                if (item == unit.GetWeapon())
                    continue;
                SkinData skin = null;
                if (item is ItemSkinnable)
                {
                    ItemSkinnable asset = item as ItemSkinnable;
                    skin = asset.GetSkinData();
                }
                // A non-skinnable item is equipped with a null skin, the same call that clears the
                // slot.
                entity.EquipWeapon((WeaponSlot)i, skin);
            }
        }

        public static void ApplyEquipments(Unit unit, UnitEntity entity)
        {
            // Slots are cleared and refilled just as in ApplyWeapons, from ES_BEGIN to ES_END
            // inclusive.
            for (int i = (int)EquipmentSlot.ES_BEGIN; i <= (int)EquipmentSlot.ES_END; ++i)
            {
                entity.EquipEquipment((EquipmentSlot)i, null);
                ItemSlot slot = unit.GetInventory().GetEquipmentSlot((ushort)i);
                if (slot == null)
                    continue;
                Item item = slot.GetItem();
                if (item == null)
                    continue;
                // Each item in an equipment slot must be an ItemEquipment, because the cast result
                // is used without a check.
                ItemEquipment asset = item as ItemEquipment;
                SkinData skin = asset.GetSkinData();
                entity.EquipEquipment((EquipmentSlot)i, skin);
            }
        }

        public static void ApplyArmedWeapon(Unit unit, UnitEntity entity)
        {
            // The skin stays null when the unit holds nothing or holds a non-skinnable item.
            SkinData skin = null;
            Item weapon = unit.GetWeapon();
            if (weapon != null && weapon is ItemSkinnable)
            {
                ItemSkinnable asset = weapon as ItemSkinnable;
                skin = asset.GetSkinData();
            }
            entity.ArmWeapon(skin);
        }

        protected void ClearAuraVisuals()
        {
            foreach (AuraVisual auraVisual in mAuraVisualCache)
            {
                auraVisual.Destroy();
            }
            mAuraVisualCache.Clear();
        }

        protected AuraVisual GetAuraVisual(AuraType aura)
        {
            // Linear search that returns the first cached visual of the type, or null if there is
            // none.
            AuraVisual res = null;
            foreach (AuraVisual auraVisual in mAuraVisualCache)
            {
                if (auraVisual.GetAura() == aura)
                {
                    res = auraVisual;
                    break;
                }
            }
            return res;
        }

        protected void SetAuraVisualsVisible(bool visible)
        {
            foreach (AuraVisual auraVisual in mAuraVisualCache)
            {
                // A visual is enabled only when the unit is visible and still has its aura. This
                // keeps removed auras hidden when visibility comes back.
                auraVisual.SetEnabled(visible && mUnit.HasAura(auraVisual.GetAura()));
            }
        }
    }
}
