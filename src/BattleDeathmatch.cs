/*
 * Keeps per-team kill scores for a team deathmatch on top of the base battle. ReadInfo reads the
 * goal and respawn time after the base info, and HandleBegin gives each team found among the units
 * a zero score. Each kill during the running state gives one point to every other team, and the
 * kill also refreshes the deathmatch HUD. At pre-end, CalcWinner picks the top-scoring team, and
 * players and bots get rank 1 or 2.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

namespace CS
{
	public class BattleDeathmatch : Battle
	{
		protected uint mGoal = 0;
		protected float mRespawnTime = 0f;

		/// <summary>
		/// Keys are the teams seen in HandleBegin. Before that the dictionary is empty, so score
		/// lookups return 0.
		/// </summary>
		protected Dictionary<ushort, uint> mTeamScore = new Dictionary<ushort, uint>();

		public BattleDeathmatch(uint id, BattleInfo info) : base(id, info)
		{
			SetLootExpireEnabled(true);
			SetAmmoConsumable(false);
			SetKnockdownEnabled(false);
			SetVehicleExpireEnabled(true);
			SetSpectateEnabled(false);
		}

		public uint GetGoal()
		{
			return mGoal;
		}

		public float GetRespawnTime()
		{
			return mRespawnTime;
		}

		public uint GetScore(ushort team)
		{
			uint score = 0;
			foreach (KeyValuePair<ushort, uint> item in mTeamScore) {
				if (item.Key == team) {
					score = item.Value;
					break;
				}
			}
			return score;
		}

		/// <summary>
		/// Returns the value of the first key, in enumeration order, that differs from the given
		/// team. With two teams that is the other team's score; it is 0 when there is no other
		/// team.
		/// </summary>
		public uint GetOppositeScore(ushort team)
		{
			uint score = 0;
			foreach (KeyValuePair<ushort, uint> item in mTeamScore) {
				if (item.Key != team) {
					score = item.Value;
					break;
				}
			}
			return score;
		}

		protected override void HandleSceneLoaded()
		{
			GameObject terrain = new GameObject("Terrain_Collider");
			terrain.transform.position = new Vector3(0f, mMap.mHeight, 0f);
			Utility.SetGameObjectLayer(terrain, LayerMask.NameToLayer(CollideLayer.CL_TERRAIN));
			mTerrain = terrain.AddComponent<BoxCollider>();
			// A 10000 by 1 by 10000 box centred at local y -0.5 puts its top face exactly at the
			// map height. For example, a height of 3 gives a box spanning y 2 to 3.
			mTerrain.size = new Vector3(10000f, 1f, 10000f);
			mTerrain.center = new Vector3(0f, -0.5f, 0f);

			base.HandleSceneLoaded();
		}

		protected override void HandleBegin()
		{
			base.HandleBegin();

			foreach (Unit unit in mUnits) {
				mTeamScore[unit.GetTeam()] = 0;
			}
		}

		protected override void HandlePreEnd()
		{
			List<Combatant> players = new List<Combatant>();
			players.AddRange(mPlayers.ToArray());
			players.AddRange(mBots.ToArray());

			KeyValuePair<ushort, uint> winner = CalcWinner();
			foreach (Combatant player in players) {
				player.GetBattleScore().mRank = (ushort)(player.GetUnit().GetTeam() != winner.Key ? 2 : 1);
			}
		}

		protected override void HandleUnitKilled(Unit u)
		{
			if (mState == State.RUNNING) {
				ushort team = u.GetTeam();
				// The keys are copied first because assigning through the indexer while
				// enumerating Keys would make the enumerator throw.
				List<ushort> teams = new List<ushort>(mTeamScore.Keys);
				foreach (ushort t in teams) {
					if (t != team) {
						// For example, with teams {1,2,3}, a kill of a team 1 unit gives teams 2
						// and 3 one point each.
						mTeamScore[t] += 1;
					}
				}
			}

			if (u == GetLocalUnit()) {
				GUIEntityRespawn respawn = GUISystem.Instance.OpenEntity<GUIEntityRespawn>();
				if (respawn != null) {
					respawn.SetPlayer(GetLocalPlayer());
				}
			}

			GUIEntityBattleDeathmatch deathmatch = GUISystem.Instance.GetEntity<GUIEntityBattleDeathmatch>();
			if (deathmatch != null) {
				deathmatch.Refresh();
			}
		}

		protected override void ReadInfo(BinaryReader br)
		{
			base.ReadInfo(br);

			mGoal = br.ReadUInt32();
			mRespawnTime = br.ReadSingle();
		}

		protected KeyValuePair<ushort, uint> CalcWinner()
		{
			// The strict > keeps the earlier team on ties. If every score is 0, the result stays
			// key 0, value 0, so only team 0 players get rank 1.
			KeyValuePair<ushort, uint> winner = new KeyValuePair<ushort, uint>(0, 0);
			foreach (KeyValuePair<ushort, uint> item in mTeamScore) {
				if (item.Value > winner.Value) {
					winner = item;
				}
			}
			return winner;
		}
	}
}
