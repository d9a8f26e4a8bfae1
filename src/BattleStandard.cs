/*
 * Battle mode with no rules of its own: before the base scene handling it only adds a flat
 * 10000-square terrain-layer box collider whose top face sits at the map height.
 */
using UnityEngine;

namespace CS
{
	public class BattleStandard : Battle
	{
		public BattleStandard(uint id, BattleInfo info) : base(id, info)
		{
		}

		protected override void HandleSceneLoaded()
		{
			GameObject terrain = new GameObject("Terrain_Collider");
			terrain.transform.position = new Vector3(0f, mMap.mHeight, 0f);
			Utility.SetGameObjectLayer(terrain, LayerMask.NameToLayer(CollideLayer.CL_TERRAIN));
			mTerrain = terrain.AddComponent<BoxCollider>();
			mTerrain.size = new Vector3(10000f, 1f, 10000f);
			mTerrain.center = new Vector3(0f, -0.5f, 0f);

			base.HandleSceneLoaded();
		}
	}
}
