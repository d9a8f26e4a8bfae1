/*
 * Wraps a scene obstacle marker for one battle. The marker supplies the id, transform and
 * collider, and an ObstacleVisual handles presentation. Load moves the marker's object onto the
 * obstacle collision layer and caches its BoxCollider, so GetCollider returns null until Load has
 * run. Bullet and explosion hits only push the object when it has a Rigidbody. SetDeath moves the
 * object to the doodad layer and adds a Rigidbody, so hits after death start moving it. An
 * optional Destroyable can be linked through SetDestroyable.
 */
using UnityEngine;

namespace CS
{
  public class Obstacle
  {
    protected Battle mBattle;
    protected ObstacleMarker mMarker;
    protected Destroyable mDestroyable;
    protected BoxCollider mCollider;
    protected ObstacleVisual mVisual;

    public Obstacle(Battle battle, ObstacleMarker marker)
    {
      mBattle = battle;

      mMarker = marker;
      // Once the marker is wrapped, its component is disabled.
      mMarker.enabled = false;

      mVisual = new ObstacleVisual(this);
    }

    public void Load()
    {
      Utility.SetGameObjectLayer(mMarker.gameObject, LayerMask.NameToLayer(CollideLayer.CL_OBSTACLE));

      mCollider = mMarker.gameObject.GetComponent<BoxCollider>();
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

    public ObstacleMarker GetMarker()
    {
      return mMarker;
    }

    public Destroyable GetDestroyable()
    {
      return mDestroyable;
    }

    public void SetDestroyable(Destroyable destroyable)
    {
      mDestroyable = destroyable;
    }

    public void SetPosition(Vector3 pos)
    {
      mMarker.transform.position = pos;
    }

    public BoxCollider GetCollider()
    {
      return mCollider;
    }

    public void SetRotation(Quaternion rot)
    {
      mMarker.transform.rotation = rot;
    }

    /// <summary>
    /// Handle the situation when being hit by bullet.
    /// </summary>
    public void HitByBullet(Unit attacker, Vector3 point)
    {
      // If there is no Rigidbody, the hit has no effect.
      Rigidbody r = mMarker.gameObject.GetComponent<Rigidbody>();
      if (r != null)
      {
        // The force points from the attacker's fire position toward the impact point and is scaled
        // by the shared bullet-hit force.
        Vector3 direction = (point - attacker.GetVisual().GetFirePosition()).normalized;
        r.AddForceAtPosition(direction * Destroyable.BulletHitForce, point);
      }
    }

    /// <summary>
    /// Handle the situation when being hit by explosion.
    /// </summary>
    public void HitByExplosion(Vector3 point, float range)
    {
      Rigidbody r = mMarker.gameObject.GetComponent<Rigidbody>();
      if (r != null)
      {
        r.AddExplosionForce(Destroyable.ExplosionHitForce, point, range);
      }
    }

    /// <summary>
    /// Handle the death of the obstacle.
    /// </summary>
    public void SetDeath()
    {
      mVisual.HandleDeath();

      Utility.SetGameObjectLayer(mMarker.gameObject, LayerMask.NameToLayer(CollideLayer.CL_DOODAD));
      Rigidbody r = mMarker.gameObject.AddComponent<Rigidbody>();
    }

    public ObstacleVisual GetVisual()
    {
      return mVisual;
    }
  }
}
