/*
 * A destroyable part of a doorway, built from a scene marker whose flags and health seed its base
 * state. The constructor disables the marker and finds the battle obstacle with the same marker
 * ID, then registers itself as that obstacle's destroyable. Open and Close move the obstacle to
 * its target pose at once while a coroutine on the marker moves the visible model over 90 frames.
 * Death destroys the highlighter and kills the obstacle.
 */
using System.Collections;
using HighlightingSystem;
using UnityEngine;

namespace CS
{
	public class Door : CS.Destroyable
	{
		public static float MoveSpeed = 10F;
		protected CS.Doorway mDoorway;
		protected CS.DoorMarker mMarker;
		protected CS.Obstacle mObstacle;
		protected HighlightingSystem.Highlighter mHighlighting;

		public Door(CS.Doorway doorway, CS.DoorMarker marker) : base(new CS.DestroyableInfo() { mFlags = (CS.ObstacleFlags)marker.flags, mHealth = marker.health })
		{
			this.mDoorway = doorway;
			this.mMarker = marker;
			this.mMarker.enabled = false;
			// The marker's GameObject must also carry an ObstacleMarker, whose id selects the
			// obstacle in the battle.
			this.mObstacle = doorway.GetBattle().GetObstacle(this.mMarker.gameObject.GetComponent<CS.ObstacleMarker>().id);
			this.mObstacle.SetDestroyable(this);
			return;
		}

		public void Load()
		{
			return;
		}

		public System.Collections.IEnumerator ClosingDoor()
		{
			// Each of the 90 frames moves the visual a fraction of the remaining gap equal to
			// 0.165 × MoveSpeed. At the default speed of 10 that is 1.65, which Lerp and Slerp
			// clamp to 1, so the target is reached on the first step. At MoveSpeed 2 the fraction
			// is 0.33 of the gap per frame.
			for (int i = 0; i < 90; i++)
			{
				yield return null;
				this.mMarker.visual.transform.position = Vector3.Lerp(this.mMarker.visual.transform.position, this.mMarker.visualClosePosition, (0.165F * CS.Door.MoveSpeed));
				this.mMarker.visual.transform.rotation = Quaternion.Slerp(this.mMarker.visual.transform.rotation, Quaternion.Euler(this.mMarker.visualCloseRotation), (0.165F * CS.Door.MoveSpeed));
			}
		}

		public System.Collections.IEnumerator OpeningDoor()
		{
			for (int i = 0; i < 90; i++)
			{
				yield return null;
				this.mMarker.visual.transform.position = Vector3.Lerp(this.mMarker.visual.transform.position, this.mMarker.visualOpenPosition, (0.165F * CS.Door.MoveSpeed));
				this.mMarker.visual.transform.rotation = Quaternion.Slerp(this.mMarker.visual.transform.rotation, Quaternion.Euler(this.mMarker.visualOpenRotation), (0.165F * CS.Door.MoveSpeed));
			}
		}

		public CS.Doorway GetDoorway()
		{
			return this.mDoorway;
		}

		public CS.DoorMarker GetMarker()
		{
			return this.mMarker;
		}

		public CS.Obstacle GetObstacle()
		{
			return this.mObstacle;
		}

		public void Open()
		{
			// A dead door neither moves its obstacle nor animates.
			if (this.IsAlive())
			{
				this.mObstacle.SetPosition(this.mMarker.openPosition);
				this.mObstacle.SetRotation(Quaternion.Euler(this.mMarker.openRotation));
				this.mMarker.StartCoroutine(this.OpeningDoor());
			}
		}

		public void Close()
		{
			if (this.IsAlive())
			{
				this.mObstacle.SetPosition(this.mMarker.closePosition);
				this.mObstacle.SetRotation(Quaternion.Euler(this.mMarker.closeRotation));
				this.mMarker.StartCoroutine(this.ClosingDoor());
			}
		}

		public void SetHighlighting(bool highlighting)
		{
			if (this.mHighlighting != null)
			{
				if (highlighting)
				{
					this.mHighlighting.ConstantOnImmediate();
				}
				else
				{
					this.mHighlighting.ConstantOffImmediate();
				}
			}
		}

		public override void HitByBullet(CS.Unit attacker, UnityEngine.Vector3 point)
		{
			// Hits are passed to the obstacle only after the door has died; a living door ignores
			// them here.
			if (!this.IsAlive())
			{
				this.mObstacle.HitByBullet(attacker, point);
			}
		}

		public override void HitByExplosion(UnityEngine.Vector3 point, float range)
		{
			if (!this.IsAlive())
			{
				this.mObstacle.HitByExplosion(point, range);
			}
		}

		protected override void HandleDeath()
		{
			UnityEngine.Object.Destroy(this.mHighlighting);
			this.mObstacle.SetDeath();
			return;
		}
	}
}
