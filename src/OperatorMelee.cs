/*
 * Melee operator that strikes repeatedly while operating, at most once per cooldown. A unit
 * without a melee weapon falls back to the punch data, with a new stats object carrying that
 * data's damage.
 */
using UnityEngine;

namespace CS
{
  public class OperatorMelee : Operator
  {
    protected MeleeData mData;
    protected SkinData mSkin;
    protected MeleeStats mStats;

    protected float mMeleeDelta;

    public OperatorMelee(Unit unit, float transition)
      : base(unit, transition)
    {
      ItemMelee melee = mUnit.GetWeapon() as ItemMelee;
      if (melee != null)
      {
        mData = melee.GetData();
        mSkin = melee.GetSkinData();
        mStats = melee.GetStats();
      }
      else
      {
        mData = MeleeDataManager.Instance.GetData(Defines.MELEE_PUNCH_KIND);
        mSkin = null;
        mStats = new MeleeStats();
        mStats.mDamage = mData.mDamage;
      }
      // Because the delta starts at the cooldown, the first operating update with a positive delta
      // strikes immediately.
      mMeleeDelta = mData.mCooldown;
    }

    protected override void HandleUpdate(float deltaTime)
    {
      // The delta keeps growing outside OPERATING, so resuming after a pause at least as long as
      // the cooldown strikes at once.
      mMeleeDelta += deltaTime;

      if (IsOperating())
      {
        if (mMeleeDelta > mData.mCooldown)
        {
          mUnit.Melee(mData);

          mMeleeDelta = 0.0f;
        }
      }
    }
  }
}
