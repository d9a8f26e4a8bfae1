/*
 * Gun operator that tracks reloading, bullet drift, fire recovery and an optional special function
 * such as sniping. Each update advances reload time, lets drift decay toward its minimum, counts
 * down fire recovery and, for guns with bullet prediction, tries to fire locally while operating.
 * Local firing consumes ammo, rolls a spread from the current drift and fires shot-size bullets.
 * Fire(BinaryReader) applies a fire whose bullets are read from a message instead. Reloaded
 * applies the ammo reported in a message and ends reloading. Badge abilities or talents can
 * shorten reload and recovery times.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace CS
{
  public class OperatorGun : Operator
  {
    protected ItemGun mGun;

    /// <summary>
    /// Reload delta from last time reload is performed.
    /// </summary>
    protected bool mReloading;
    /// <summary>
    /// Time since Reload started; it advances only while mReloading is true.
    /// </summary>
    protected float mReloadDelta;

    protected bool mSpecialFunctionEnabled;

    /// <summary>
    /// Number of shots since the last OperateBegin; single-fire guns use it to allow one shot per
    /// operation.
    /// </summary>
    protected uint mFiresDuringOperation;

    /// <summary>
    /// Current spread, kept between GetDriftMin and the gun's maximum drift.
    /// </summary>
    protected float mDrift;

    /// <summary>
    /// Fire recovery delta from last time fire is performed.
    /// </summary>
    protected bool mFireRecovering;
    /// <summary>
    /// Can carry leftover time from one recovery into the next; see UpdateFire.
    /// </summary>
    protected float mFireRecoveryDelta;

    public OperatorGun(Unit unit, float transition)
      : base(unit, transition)
    {
      mGun = unit.GetWeapon() as ItemGun;
    }

    /// <summary>
    /// Retrieve the gun associating with the operator.
    /// </summary>
    public ItemGun GetGun()
    {
      return mGun;
    }

    /// <summary>
    /// Retrieve sight when sniping.
    /// </summary>
    public float GetSnipeSight()
    {
      float sight = Defines.BATTLE_SIGHT_DEFAULT;

      if (mGun.GetData().mSpecialFunction == (uint)WeaponSpecialFunction.WSF_SNIPE)
      {
        // Snipe guns read their sight from special function data; every other gun uses the battle
        // default.
        sight = mGun.GetStats().mSpecialFunctionData[(uint)SpecialFunctionDataIndex.Snipe_Sight];
      }

      return sight;
    }

    /// <summary>
    /// Retrieve the sight zoom speed.
    /// </summary>
    public float GetSnipeSightZoomSpeed()
    {
      float sightZoomSpeed = Defines.BATTLE_SIGHT_ZOOM_SPEED_DEFAULT;

      if (mGun.GetData().mSpecialFunction == (uint)WeaponSpecialFunction.WSF_SNIPE)
      {
        sightZoomSpeed = mGun.GetStats().mSpecialFunctionData[(uint)SpecialFunctionDataIndex.Snipe_SightSpeed];
      }

      return sightZoomSpeed;
    }

    public bool IsReloading()
    {
      return mReloading;
    }

    public float GetReloadDelta()
    {
      return mReloadDelta;
    }

    /// <summary>
    /// Reload a new magazine.
    /// </summary>
    public void Reload()
    {
      mReloading = true;
      mReloadDelta = 0.0f;

      mUnit.GetVisual().HandleReload();

      if (mUnit == mUnit.GetBattle().GetLocalUnit())
      {
        // GUI Entity.
        GUIEntityReloadingBar reloading = GUISystem.Instance.OpenEntity<GUIEntityReloadingBar>();
        if (reloading != null) reloading.Start(this);
      }
    }

    /// <summary>
    /// Stop reloading a new magazine.
    /// </summary>
    public void StopReload()
    {
      mReloading = false;

      mUnit.GetVisual().HandleReloadStop();

      if (mUnit == mUnit.GetBattle().GetLocalUnit())
      {
        // GUI Entity.
        GUIEntityReloadingBar reloading = GUISystem.Instance.GetEntity<GUIEntityReloadingBar>();
        if (reloading != null) reloading.Stop();
      }
    }

    /// <summary>
    /// Invoked when the operator has been reloaded. The given binary reader contains reload information.
    /// </summary>
    public void Reloaded(BinaryReader br)
    {
      uint ammunitionConsumed = br.ReadUInt32();
      // The consumed count is read before the check whether or not it is applied, which keeps the
      // reader aligned on the ammo field. Inventory is reduced only in battles that consume ammo
      // and only for Player combatants.
      if (mUnit.GetBattle().IsAmmoConsumable() && mUnit.GetCombatant() is Player) mUnit.ConsumeItem(ItemType.IT_AMMUNITION, mGun.GetData().mAmmunition, ammunitionConsumed);

      uint ammo = br.ReadUInt32();
      // The new magazine count is taken from the message, not computed locally.
      mGun.SetAmmo(ammo);

      // Operator.
      mReloading = false;

      // Animation.
      mUnit.GetVisual().HandleReloaded();

      // GUI Entity.
      if (mUnit == mUnit.GetBattle().GetLocalUnit())
      {
        GUIEntityReloadingBar reloading = GUISystem.Instance.GetEntity<GUIEntityReloadingBar>();
        if (reloading != null) reloading.Stop();
      }
    }

    public bool IsSniping()
    {
      return mGun.GetData().mSpecialFunction == (uint)WeaponSpecialFunction.WSF_SNIPE && mSpecialFunctionEnabled;
    }

    public float GetDrift()
    {
      return mDrift;
    }

    public void EffectDrift(float drift)
    {
      mDrift += drift;
      // Drift is clamped after adding. For example, with minimum 1, maximum 5 and drift 4.5, a
      // fire drift of 2 gives 6.5, which is clamped to 5.
      mDrift = Mathf.Clamp(mDrift, GetDriftMin(), mGun.GetStats().mDriftMax);
    }

    /// <summary>
    /// Invoked when the operator has been fired. The given binary reader contains fire information.
    /// </summary>
    public void Fire(BinaryReader br)
    {
      // Fire() handles ammo, shot counting and recovery; the bullets themselves are then rebuilt
      // from the message.
      Fire();

      // Each bullet is stored as a uint id, an origin of three floats and a direction of three
      // floats; the direction is normalized after it is read.
      ushort shotSize = br.ReadUInt16();
      for (ushort i = 0; i < shotSize; ++i)
      {
        uint bulletID = br.ReadUInt32();

        Vector3 origin;
        float x, y, z;
        x = br.ReadSingle();
        y = br.ReadSingle();
        z = br.ReadSingle();
        origin = new Vector3(x, y, z);

        Vector3 direction;
        float dx, dy, dz;
        dx = br.ReadSingle();
        dy = br.ReadSingle();
        dz = br.ReadSingle();
        direction = new Vector3(dx, dy, dz);
        direction.Normalize();

        mUnit.FireBullet(bulletID, origin, direction);
      }

      mUnit.HandleFire();

      // Both fire paths add the fire drift after the bullets are made, so the added drift affects
      // the next shot, not this one.
      EffectDrift(mGun.GetStats().mFireDrift);
    }

    /// <summary>
    /// Invoked when this operator leaves.
    /// </summary>
    protected override void HandleLeft()
    {
      mUnit.GetVisual().HandleReloadStop();

      if (mUnit == mUnit.GetBattle().GetLocalUnit())
      {
        // GUI Entity.
        GUIEntityReloadingBar reloading = GUISystem.Instance.GetEntity<GUIEntityReloadingBar>();
        if (reloading != null) reloading.Stop();
      }

      // Leaving turns off an active special function, which also ends sniping through
      // ToggleSpecialFunction.
      if (mSpecialFunctionEnabled) ToggleSpecialFunction();
    }

    /// <summary>
    /// Invoked when this operator updates.
    /// </summary>
    protected override void HandleUpdate(float deltaTime)
    {
      // The order matters: drift decays before a predicted shot uses it, and recovery advances
      // before ReadyToFire checks it.
      UpdateReloading(deltaTime);
      UpdateDrift(deltaTime);
      UpdateFire(deltaTime);
    }

    /// <summary>
    /// Invoked when this operator is blocked.
    /// </summary>
    protected override void HandleBlock()
    {
      if (mSpecialFunctionEnabled) ToggleSpecialFunction();
    }

    protected override void HandleOperateBegin()
    {
      mFiresDuringOperation = 0;
    }

    protected override void HandleOperateEnd(bool interrupted)
    {
    }

    protected override void HandleSpecialOperate()
    {
      ToggleSpecialFunction();
    }

    public uint GetExtraMagazineSize()
    {
      uint extra = 0;

      // Only assault rifles gain extra magazine size, taken from one data field of a talent the
      // unit has.
      if (mGun.GetData().mSubType == (uint)GunSubType.GST_AR)
      {
        // Extra clip size for assault rifle.
        TalentData talent = mUnit.HasTalent(TalentKind.TK_7);
        if (talent != null)
        {
          extra += (uint)talent.mData[(uint)TalentDataField.TDF_7_1];
        }
      }

      return extra;
    }

    public float GetReloadTime()
    {
      float reloadTime = mGun.GetStats().mReloadTime;
      float modReloadTime = 0.0f;

      // The amount that can be cut comes from the modify data's reload time when modify data
      // exists, otherwise from the gun data's reload time.
      if (mGun.GetModifyData() != null) modReloadTime = mGun.GetModifyData().mReloadTime;
      else modReloadTime = mGun.GetData().mReloadTime;

      float rateAdditional = 0.0f;

      // Each subtype checks its own badge ability; because of the else-if chain, at most one
      // branch adds to the rate.
      if (mGun.GetData().mSubType == (uint)GunSubType.GST_AR)
      {
        KeyValuePair<BadgeAbilityData, float> data = mUnit.HasBadgeAbility(BadgeAbilityKind.BAK_16);
        if (data.Key != null)
				{
          rateAdditional += (float)data.Value;
				}
      }
      else if (mGun.GetData().mSubType == (uint)GunSubType.GST_MG)
      {
        KeyValuePair<BadgeAbilityData, float> data = mUnit.HasBadgeAbility(BadgeAbilityKind.BAK_17);
        if (data.Key != null)
        {
          rateAdditional += (float)data.Value;
        }
      }
      else if (mGun.GetData().mSubType == (uint)GunSubType.GST_SMG)
      {
        KeyValuePair<BadgeAbilityData, float> data = mUnit.HasBadgeAbility(BadgeAbilityKind.BAK_18);
        if (data.Key != null)
        {
          rateAdditional += (float)data.Value;
        }
      }
      else if (mGun.GetData().mSubType == (uint)GunSubType.GST_PISTOL)
      {
        KeyValuePair<BadgeAbilityData, float> data = mUnit.HasBadgeAbility(BadgeAbilityKind.BAK_19);
        if (data.Key != null)
        {
          rateAdditional += (float)data.Value;
        }
      }
      else if (mGun.GetData().mSubType == (uint)GunSubType.GST_MARKSMAN)
      {
        KeyValuePair<BadgeAbilityData, float> data = mUnit.HasBadgeAbility(BadgeAbilityKind.BAK_20);
        if (data.Key != null)
        {
          rateAdditional += (float)data.Value;
        }
      }
      else if (mGun.GetData().mSubType == (uint)GunSubType.GST_SNIPER)
      {
        KeyValuePair<BadgeAbilityData, float> data = mUnit.HasBadgeAbility(BadgeAbilityKind.BAK_21);
        if (data.Key != null)
        {
          rateAdditional += (float)data.Value;
        }
      }
      else if (mGun.GetData().mSubType == (uint)GunSubType.GST_SHOTGUN)
      {
        KeyValuePair<BadgeAbilityData, float> data = mUnit.HasBadgeAbility(BadgeAbilityKind.BAK_22);
        if (data.Key != null)
        {
          rateAdditional += (float)data.Value;
        }
      }

      // The time is cut by base × rate / (1 + rate) and floored at 0. For example, stats 2.0, base
      // 2.0 and rate 1.0 give 2.0 − 2.0 × 0.5 = 1.0; with rate 0 the time stays 2.0.
      reloadTime = Math.Max(0.0f, reloadTime - modReloadTime * (rateAdditional / (1.0f + rateAdditional)));

      return reloadTime;
    }

    protected float GetFireRecoveryTime()
    {
      float recoveryTime = mGun.GetStats().mFireRecoveryTime;
      float modRecoveryTime = 0.0f;

      if (mGun.GetModifyData() != null) modRecoveryTime = mGun.GetModifyData().mFireRecoveryTime;
      else modRecoveryTime = mGun.GetData().mFireRecoveryTime;

      float rateAdditional = 0.0f;

      // Only marksman guns get a recovery bonus, from a talent; the reduction formula is the same
      // as in GetReloadTime.
      if (mGun.GetData().mSubType == (uint)GunSubType.GST_MARKSMAN)
      {
        TalentData talent = mUnit.HasTalent(TalentKind.TK_12);
        if (talent != null)
        {
          rateAdditional += (float)talent.mData[(int)TalentDataField.TDF_12_1];
        }
      }

      recoveryTime = Math.Max(0.0f, recoveryTime - modRecoveryTime * (rateAdditional / (1.0f + rateAdditional)));

      return recoveryTime;
    }

    /// <summary>
    /// Retrieve minimum value for drift. If in snipe mode, use minimum drift from skill data, otherwise use minimum drift from gun data.
    /// </summary>
    protected float GetDriftMin()
    {
      float driftMin = mGun.GetStats().mDriftMin;

      // The snipe minimum applies only while the special function is enabled on a snipe gun.
      if (mSpecialFunctionEnabled && mGun.GetData().mSpecialFunction == (uint)WeaponSpecialFunction.WSF_SNIPE) driftMin = mGun.GetStats().mSpecialFunctionData[(int)SpecialFunctionDataIndex.Snipe_DriftMin];

      return driftMin;
    }

    protected void ToggleSpecialFunction()
    {
      // Guns with no special function never enable it. For snipe guns, the unit is told when
      // sniping begins or ends.
      if (mGun.GetData().mSpecialFunction != (uint)WeaponSpecialFunction.WSF_NONE) mSpecialFunctionEnabled = !mSpecialFunctionEnabled;

      if (mGun.GetData().mSpecialFunction == (uint)WeaponSpecialFunction.WSF_SNIPE)
      {
        if (mSpecialFunctionEnabled) mUnit.HandleSnipeBegin();
        else mUnit.HandleSnipeEnd();
      }
    }

    /// <summary>
    /// Return true if it is allowed to fire.
    /// </summary>
    protected bool ReadyToFire()
    {
      // Firing requires that no reload is in progress, no recovery is pending and ammo is nonzero.
      return !mReloading && !mFireRecovering && mGun.GetAmmo() != 0;
    }

    /// <summary>
    /// Try to fire.
    /// </summary>
    protected void TryToFire()
    {
      if (mGun.GetData().mFireMode == (uint)FireMode.Single)
      {
        // In single-fire mode, only one shot is allowed per OperateBegin.
        if (mFiresDuringOperation > 0) return;
      }

      if (!ReadyToFire()) return;

      // Fire.
      Fire();

      // Compute drift.
      float d = UnityEngine.Random.Range(GetDriftMin(), Mathf.Max(mDrift, GetDriftMin()));

      // Make bullet(s).
      for (uint i = 0; i < mGun.GetStats().mShotSize; ++i)
      {
        // d is drawn between the minimum drift and the current drift (raised to the minimum if it
        // is lower), then each bullet draws its own spread between 0 and d. For example, minimum 1
        // and drift 3 give a d between 1 and 3.
        mUnit.FireBullet(UnityEngine.Random.Range(0.0f, d));
      }

      // Inform unit.
      mUnit.HandleFire();

      EffectDrift(mGun.GetStats().mFireDrift);
    }

    /// <summary>
    /// Invoked when fire is performed.
    /// </summary>
    protected void Fire()
    {
      // Shared by local firing and message-driven firing; setting recovery here blocks ReadyToFire
      // until UpdateFire clears it.
      mFiresDuringOperation++;
      mFireRecovering = true;

      mGun.ConsumeAmmo();
    }

    /// <summary>
    /// Update reloading action.
    /// </summary>
    protected void UpdateReloading(float deltaTime)
    {
      if (mReloading)
      {
        mReloadDelta += deltaTime;
      }
    }

    /// <summary>
    /// Update drift.
    /// </summary>
    protected void UpdateDrift(float deltaTime)
    {
      // Drift.
      mDrift -= mGun.GetStats().mDriftRecoverySpeed * deltaTime;
      mDrift = Mathf.Clamp(mDrift, GetDriftMin(), mGun.GetStats().mDriftMax);
    }

    /// <summary>
    /// Update fire action.
    /// </summary>
    protected void UpdateFire(float deltaTime)
    {
      // Fire recovery.
      if (mFireRecovering)
      {
        mFireRecoveryDelta += deltaTime;

        float rt = GetFireRecoveryTime();
        // Subtracting rt instead of zeroing keeps the overshoot. For example, with rt 0.1, a delta
        // that reaches 0.13 leaves 0.03 to count toward the next recovery.
        if (mFireRecoveryDelta > rt)
        {
          mFireRecovering = false;
          mFireRecoveryDelta -= rt;
        }
      }

      // Within this class, TryToFire is reached only from here, and only for guns with bullet
      // prediction while operating.
      if (mGun.GetData().mBulletPredict == true && IsOperating()) TryToFire();
    }
  }
}
