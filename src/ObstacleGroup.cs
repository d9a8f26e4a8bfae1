/*
 * A destroyable group of obstacles whose flags and health come from its marker. ObstacleGroup
 * overrides hit handling and death. While the group is alive, bullet and explosion hits apply no
 * physics here. Once dead, HandleDeath has moved the object to the doodad layer and given it a
 * Rigidbody, so later hits push it. Death also reparents the group's visual, and plays a
 * destruction effect and sound at the marker position.
 */
using System;
using UnityEngine;

namespace CS
{
  public class ObstacleGroup : Destroyable
  {
    protected Battle mBattle;
    protected ObstacleGroupMarker mMarker;
    protected ObstacleGroupVisual mVisual;

    /// <summary>
    /// The marker's flags are cast through int into ObstacleFlags, and its health becomes the
    /// starting health of the Destroyable.
    /// </summary>
    public ObstacleGroup(Battle battle, ObstacleGroupMarker marker)
      : base(new DestroyableInfo() { mFlags = (ObstacleFlags)(int)marker.flags, mHealth = marker.health })
    {
      mBattle = battle;

      mMarker = marker;
      mMarker.enabled = false;

      mVisual = new ObstacleGroupVisual(this);
    }

    public void Load()
    {
      Utility.SetGameObjectLayer(mMarker.gameObject, LayerMask.NameToLayer(CollideLayer.CL_OBSTACLE));
    }

    public void Destroy()
    {
      mVisual.Destroy();
    }

    public Battle GetBattle()
    {
      return mBattle;
    }

    public uint GetID()
    {
      return mMarker.id;
    }

    public ObstacleGroupMarker GetMarker()
    {
      return mMarker;
    }

    public ObstacleGroupVisual GetVisual()
    {
      return mVisual;
    }

    /// <summary>
    /// Handle the situation when being hit by bullet.
    /// </summary>
    public override void HitByBullet(Unit attacker, Vector3 point)
    {
      // Hits on a living group do nothing in this override, because the base method is not called.
      if (!IsAlive())
      {
        Rigidbody r = mMarker.gameObject.GetComponent<Rigidbody>();
        if (r != null)
        {
          Vector3 direction = (point - attacker.GetVisual().GetFirePosition()).normalized;
          r.AddForceAtPosition(direction * Destroyable.BulletHitForce, point);
        }
      }
    }

    /// <summary>
    /// Handle the situation when being hit by explosion.
    /// </summary>
    public override void HitByExplosion(Vector3 point, float range)
    {
      if (!IsAlive())
      {
        Rigidbody r = mMarker.gameObject.GetComponent<Rigidbody>();
        if (r != null)
        {
          r.AddExplosionForce(Destroyable.ExplosionHitForce, point, range);
        }
      }
    }

    /// <summary>
    /// Handle the death of the obstacle group.
    /// </summary>
    protected override void HandleDeath()
    {
      mVisual.HandleDeath();

      Utility.SetGameObjectLayer(mMarker.gameObject, LayerMask.NameToLayer(CollideLayer.CL_DOODAD));
      Rigidbody r = mMarker.gameObject.AddComponent<Rigidbody>();

      // The effect is spawned only when the battle allows informative effects at this position,
      // and it is destroyed after the battle effect duration; the sound below plays in every case.
      if (mBattle.IsInformativeEffectPlayable(mMarker.transform.position))
      {
        // Effect.
        GameObject gameObject = (GameObject)UnityEngine.Object.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.Effect).GetAsset<GameObject>("CS_Effect_Obstacle_Destroyed"), mMarker.transform.position, Quaternion.identity);
        UnityEngine.Object.Destroy(gameObject, Defines.BattleEffectDuration);
      }

      // Sound.
      SoundSystem.Instance.QuickPlay(SoundType.Sound, AssetBundleManager.Instance.Retrieve(AssetBundleNames.Sound).GetAsset<AudioClip>("CS_Sound_Obstacle_Destroyed"), mMarker.transform.position);
    }
  }
}
