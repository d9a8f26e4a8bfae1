/*
 * Shows and hides the visual effect for one aura on a unit. The effect object is created only when
 * SetEnabled(true) is called and none exists yet; it is parented to the caster's entity and chosen
 * from the Effect asset bundle by aura type. Aura types with no matching prefab never get an
 * effect, so SetEnabled does nothing for them. Enabling or disabling switches every child
 * renderer, the particles and the animations together, and Destroy releases the effect object.
 */
using UnityEngine;

namespace CS
{
  public class AuraVisual
  {
    protected GameObject mEffect;
    protected Unit mCaster;
    protected AuraType mAura;

    //---------
    // METHODS
    //---------

    //-- Constructors -----------    
    public AuraVisual(Unit unit, AuraType aura)
    {
      this.mCaster = unit;
      this.mAura = aura;
    }

    public void Destroy()
    {
      // Nothing to release if the effect was never created.
      if (this.mEffect == null)
        return;
      Object.Destroy(this.mEffect);
    }

    public AuraType GetAura()
    {
      return this.mAura;
    }

    //-- Command -----------    
    public void SetEnabled(bool enabled)
    {
      // Creation happens only when enabling, so disabling before the first enable leaves no object
      // behind.
      if (enabled && this.mEffect == null)
        this.InstantiateEffect();
      if (this.mEffect == null)
        return;
      Renderer[] componentsInChildren = this.mEffect.GetComponentsInChildren<Renderer>();
      for (int index = 0; index < componentsInChildren.Length; ++index)
        componentsInChildren[index].enabled = enabled;
      // Particles are switched off before being set to the requested state, so enabling always
      // passes through a disabled state first.
      Utility.SetParticleEnabled(this.mEffect, false, false);
      Utility.SetParticleEnabled(this.mEffect, enabled, false);
      Utility.SetAnimationEnabled(this.mEffect, enabled);
    }

    //-- Privates -----------
    protected void InstantiateEffect()
    {
      GameObject entity = this.mCaster.GetVisual().GetEntity().GetEntity();
      // If the caster's entity is missing, mEffect stays null and the next SetEnabled(true) tries
      // again.
      if (entity == null)
        return;

      // ART_2 and ART_3 share the speed-up prefab.
      if (this.mAura == AuraType.ART_2 || this.mAura == AuraType.ART_3)
      {
        this.mEffect = Object.Instantiate<GameObject>(AssetBundleManager.Instance.Retrieve(AssetBundleNames.Effect).GetAsset<GameObject>("CS_Effect_SpeedUp"), entity.transform, false);
      }
      else if (this.mAura == AuraType.ART_4)
      {
        this.mEffect = Object.Instantiate<GameObject>(AssetBundleManager.Instance.Retrieve(AssetBundleNames.Effect).GetAsset<GameObject>("CS_Effect_SpeedDown"), entity.transform, false);
      }
      else if (this.mAura == AuraType.ART_101)
      {
        this.mEffect = Object.Instantiate<GameObject>(AssetBundleManager.Instance.Retrieve(AssetBundleNames.Effect).GetAsset<GameObject>("CS_Effect_Invincible"), entity.transform, false);
      }
      else if (this.mAura == AuraType.ART_102)
      {
        this.mEffect = Object.Instantiate<GameObject>(AssetBundleManager.Instance.Retrieve(AssetBundleNames.Effect).GetAsset<GameObject>("CS_Effect_Recover"), entity.transform, false);
      }

      if (this.mEffect == null)
        return;
      this.mEffect.AddComponent<OccludedSystem.OccludedBlocker>();
    }
  }
}
