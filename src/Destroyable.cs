/*
 * Base for objects that carry health and die once it is used up. Health starts at the info's
 * value. Subclasses react to hits and death by overriding the virtual hooks, which do nothing
 * here.
 */
using UnityEngine;

namespace CS
{
	public abstract class Destroyable
	{
		public static float BulletHitForce = 300F;
		public static float ExplosionHitForce = 500F;
		protected CS.DestroyableInfo mInfo;
		protected float mHealth;
		protected bool mAlive = true;

		public Destroyable(CS.DestroyableInfo info)
		{
			this.mInfo = info;
			this.mHealth = this.mInfo.mHealth;
			return;
		}

		public bool HasFlag(CS.ObstacleFlags flag)
		{
			return (this.mInfo.mFlags & flag) != 0;
		}

		public bool IsAlive()
		{
			return this.mAlive;
		}

		public void SetDeath()
		{
			this.mAlive = false;
			this.HandleDeath();
			return;
		}

		public float GetHealth()
		{
			return this.mHealth;
		}

		public void TakeDamage(float damage)
		{
			// Health is clamped at zero, so 30 health taking 50 damage becomes 0 and SetDeath
			// runs.
			this.mHealth = Mathf.Max(0F, (this.mHealth - damage));
			if (this.mHealth <= 0F)
			{
				this.SetDeath();
			}
		}

		public virtual void HitByBullet(CS.Unit attacker, UnityEngine.Vector3 point)
		{
			return;
		}

		public virtual void HitByExplosion(UnityEngine.Vector3 point, float range)
		{
			return;
		}

		protected virtual void HandleDeath()
		{
			return;
		}
	}
}
