/*
 * Groups the doors listed by its scene marker, building one Door per door marker. It opens, closes
 * or highlights them together and plays a sound at its own position. It counts as alive while any
 * door lives. It keeps its own open flag, which is set even when every door is dead and ignores
 * the call.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CS
{
	public class Doorway
	{
		protected CS.Battle mBattle;
		protected CS.DoorwayMarker mMarker;
		protected UnityEngine.Vector3 mPosition;
		protected List<CS.Door> mDoors = new List<CS.Door>();
		protected bool mOpen;

		public Doorway(CS.Battle battle, CS.DoorwayMarker marker)
		{
			this.mBattle = battle;
			this.mMarker = marker;
			this.mMarker.enabled = false;
			this.mPosition = this.mMarker.position;
			// World height is the marker's y plus the map height; for example, marker y 2 on a map
			// of height 10 gives 12.
			this.mPosition.y = this.mPosition.y + battle.GetMap().mHeight;
			foreach (CS.DoorMarker doorMarker in this.mMarker.doors)
			{
				this.mDoors.Add(new CS.Door(this, doorMarker));
			}
		}

		public void Load()
		{
			foreach (CS.Door door in this.mDoors)
			{
				door.Load();
			}
		}

		public void Update(float deltaTime)
		{
			return;
		}

		public CS.Battle GetBattle()
		{
			return this.mBattle;
		}

		public uint GetID()
		{
			return this.mMarker.id;
		}

		public UnityEngine.Vector3 GetPosition()
		{
			return this.mPosition;
		}

		/// <summary>
		/// Stops at the first living door; a doorway with no doors counts as dead.
		/// </summary>
		public bool IsAlive()
		{
			bool alive = false;
			foreach (CS.Door door in this.mDoors)
			{
				if (door.IsAlive())
				{
					alive = true;
					break;
				}
			}
			return alive;
		}

		public bool IsOpen()
		{
			return this.mOpen;
		}

		public void Open()
		{
			// The flag and the sound do not depend on whether any door actually moved.
			this.mOpen = true;
			foreach (CS.Door door in this.mDoors)
			{
				door.Open();
			}
			CS.SoundSystem.Instance.QuickPlay(CS.SoundType.Sound, CS.AssetBundleManager.Instance.Retrieve(CS.AssetBundleNames.Sound).GetAsset<UnityEngine.AudioClip>("CS_Sound_Door_Open"), this.mPosition);
			return;
		}

		public void Close()
		{
			this.mOpen = false;
			foreach (CS.Door door in this.mDoors)
			{
				door.Close();
			}
			CS.SoundSystem.Instance.QuickPlay(CS.SoundType.Sound, CS.AssetBundleManager.Instance.Retrieve(CS.AssetBundleNames.Sound).GetAsset<UnityEngine.AudioClip>("CS_Sound_Door_Close"), this.mPosition);
			return;
		}

		public void SetHighlighting(bool highlighting)
		{
			foreach (CS.Door door in this.mDoors)
			{
				door.SetHighlighting(highlighting);
			}
		}
	}
}
