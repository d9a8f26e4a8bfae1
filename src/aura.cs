/*
 * Holds one timed aura: its type, its total and remaining duration, and a type-specific amount in
 * misc, set by the constructor or read from a binary stream. ApplyModifier adds or removes that
 * amount on the unit's speed modifier and recalculates speed. Update counts the remaining time
 * down, and IsExpired reports once it is negative. A max duration of zero or less makes the aura
 * permanent.
 */
using System.IO;
using UnityEngine;

namespace CS
{
  public class Aura
  {
    protected AuraType mType;
    protected float mMaxDuration;
    protected float mDuration;
    protected float mMisc;

    //---------
    // METHODS
    //---------

    //-- Constructors -------------
    public Aura()
    {
    }

    public Aura(AuraType type, float duration, float misc)
    {
      this.mType = type;
      this.mMaxDuration = duration;
      this.mDuration = duration;
      this.mMisc = misc;
    }

    //-----------------------------
    // Reader

    public void Read(BinaryReader br)
    {
      // The stream must hold a 32-bit type followed by three 4-byte floats, in this order: max
      // duration, remaining duration, misc.
      this.mType = (AuraType) br.ReadUInt32();
      this.mMaxDuration = br.ReadSingle();
      this.mDuration = br.ReadSingle();
      this.mMisc = br.ReadSingle();
    }

    //-- Commands -------------
    public AuraType GetAuraType()
    {
      return this.mType;
    }

    public float GetMaxDuration()
    {
      return this.mMaxDuration;
    }

    public float GetDuration()
    {
      return this.mDuration;
    }

    public bool IsExpired()
    {
      // Example: with max 5, a remaining time of -0.1 is expired, but exactly 0 is not yet
      // expired.
      return this.mMaxDuration > 0.0f && this.mDuration < 0.0f;
    }

    public float GetMisc()
    {
      return this.mMisc;
    }

    public void SetMisc(float misc)
    {
      this.mMisc = misc;
    }

    //-- Modifier -----------
    public void ApplyModifier(Unit unit, bool apply)
    {
      // The sign lets a later call with apply false undo an earlier apply, but only if misc has
      // not changed in between. Example: ART_4 with misc 2 lowers speed by 2, and removing it
      // raises speed by 2.
      float num = !apply ? -1f : 1f;
      if (this.mType == AuraType.ART_1)
      {
      }
      else if (this.mType == AuraType.ART_2)
      {
        unit.GetStatsModifier().mSpeed += this.mMisc * num;
        unit.CalcSpeed();
      }
      else if (this.mType == AuraType.ART_3)
      {
        unit.GetStatsModifier().mSpeed += this.mMisc * num;
        unit.CalcSpeed();
      }
      else if (this.mType == AuraType.ART_4)
      {
        unit.GetStatsModifier().mSpeed -= this.mMisc * num;
        unit.CalcSpeed();
      }
    }

    //-- Update -----------
    public void Update(float deltaTime)
    {
      // Stops counting once below zero, so a single large delta can leave the value negative
      // and expired.
      if (this.mMaxDuration <= 0.0f || this.mDuration < 0.0f)
        return;
      this.mDuration -= deltaTime;
    }
  }
}
