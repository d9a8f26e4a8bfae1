/*
 * Runs a survival round around a safe zone that the server drives by messages. Spawn, shrink,
 * steady and stop messages each update the source, destination and live circles, then call
 * SetSafeZoneState, which resets the elapsed timer and tells the fog visual and the minimap. While
 * the zone shrinks, Update interpolates the live circle and re-checks every living unit. In other
 * zone states, units are checked only as they move. Units outside the circle go into a victim set.
 * Poison messages apply health and damage given by the server, and ranks are set as teams are
 * wiped out.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

namespace CS
{
	public class BattleSurvival : Battle
	{
		/// <summary>
		/// This is a struct, so assigning one zone to another copies its values, and a later Read
		/// into one does not change the other.
		/// </summary>
		public struct SafeZone
		{
			public Vector3 mCenter;
			public float mRadius;

			/// <summary>
			/// Wire layout is four 32-bit floats in this order: x, y, z, then radius.
			/// </summary>
			public void Read(BinaryReader br)
			{
				float x = br.ReadSingle();
				float y = br.ReadSingle();
				float z = br.ReadSingle();
				mCenter = new Vector3(x, y, z);
				mRadius = br.ReadSingle();
			}
		}

		public enum SafeZoneState : int
		{
			SZ_NONE = 0,
			SZ_SPAWN = 1,
			SZ_SHRINK,
			SZ_STEADY,
			SZ_STOP
		}

		protected SafeZoneState mSafeZoneState = SafeZoneState.SZ_NONE;
		/// <summary>
		/// Seconds since the last state change. SetSafeZoneState resets it to 0 and Update advances
		/// it; while shrinking it is the progress numerator.
		/// </summary>
		protected float mSafeZoneDelta = 0f;
		protected float mSafeZoneSteadyTime = 0f;
		protected ushort mSafeZoneShrinkTimes = 0;
		protected float mSafeZoneShrinkTime = 0f;
		/// <summary>
		/// The live circle, which is interpolated from the source circle (start of the current
		/// segment) to the destination circle (end of the segment).
		/// </summary>
		protected SafeZone mSafeZone = new SafeZone();
		protected SafeZone mSafeZoneSource = new SafeZone();
		protected SafeZone mSafeZoneDest = new SafeZone();

		protected BattleVisualSurvival mVisualSurvival;

		/// <summary>
		/// Units currently outside the live circle. CheckVictim maintains the set, and a unit's
		/// death removes it.
		/// </summary>
		protected HashSet<Unit> mVictims = new HashSet<Unit>();

		public BattleSurvival(uint id, BattleInfo info) : base(id, info)
		{
		}

		public override void Setup()
		{
			// Both fields point to one object. SetSafeZoneState calls mVisualSurvival, so Setup
			// must run before any safe-zone message.
			mVisual = mVisualSurvival = new BattleVisualSurvival(this);
		}

		public SafeZoneState GetSafeZoneState()
		{
			return mSafeZoneState;
		}

		public float getSafeZoneDelta()
		{
			return mSafeZoneDelta;
		}

		public void SetSafeZoneState(SafeZoneState state)
		{
			mSafeZoneState = state;
			mSafeZoneDelta = 0f;
			mVisualSurvival.HandleSafeZoneChanged();

			GUIEntityMinimap minimap = GUISystem.Instance.GetEntity<GUIEntityMinimap>();
			if (minimap != null) {
				minimap.HandleSafeZoneChanged();
			}
		}

		public float GetSafeZoneSteadyTime()
		{
			return mSafeZoneSteadyTime;
		}

		public float GetSafeZoneShrinkTime()
		{
			return mSafeZoneShrinkTime;
		}

		public SafeZone GetSafeZone()
		{
			return mSafeZone;
		}

		public SafeZone GetSafeZoneSource()
		{
			return mSafeZoneSource;
		}

		public SafeZone GetSafeZoneDest()
		{
			return mSafeZoneDest;
		}

		public bool IsVictim(Unit u)
		{
			return mVictims.Contains(u);
		}

		public override bool NeedPreload()
		{
			return mPlayers.Count > 1;
		}

		public override void HandleMessages(NetMessage msg, BinaryReader br)
		{
			base.HandleMessages(msg, br);

			switch (msg) {
			case NetMessage.MSG_SAFE_ZONE_SPAWN:
				HandleSafeZoneSpawn(br);
				break;
			case NetMessage.MSG_SAFE_ZONE_SHRINK:
				HandleSafeZoneShrink(br);
				break;
			case NetMessage.MSG_SAFE_ZONE_STEADY:
				HandleSafeZoneSteady(br);
				break;
			case NetMessage.MSG_SAFE_ZONE_STOP:
				HandleSafeZoneStop(br);
				break;
			case NetMessage.MSG_UNITS_POISION:
				HandleUnitsPoison(br);
				break;
			}
		}

		public override void Update(float deltaTime)
		{
			base.Update(deltaTime);

			// The timer advances before UpdateSafeZone, so this frame's progress already includes
			// deltaTime.
			mSafeZoneDelta += deltaTime;
			UpdateSafeZone(deltaTime);
		}

		public override void HandleUnitMoved(Unit u)
		{
			base.HandleUnitMoved(u);

			// While shrinking, UpdateSafeZone already checks every living unit each frame. In
			// SZ_NONE there is no zone to test against.
			if (mSafeZoneState != SafeZoneState.SZ_NONE && mSafeZoneState != SafeZoneState.SZ_SHRINK) {
				CheckVictim(u);
			}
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

		protected override void HandlePreEnd()
		{
			// Only the surviving team is ranked here. Eliminated teams got their ranks in
			// HandleUnitKilled.
			ushort team = GetSurvivedTeam();
			foreach (Unit unit in mUnits) {
				if (unit.GetTeam() == team) {
					unit.GetCombatant().GetBattleScore().mRank = 1;
				}
			}
		}

		protected override void HandleUnitKilled(Unit u)
		{
			// Victim need remove
			if (mVictims.Contains(u)) {
				mVictims.Remove(u);
			}

			if (GetTeamSurvivors(u.GetTeam()) <= 0) {
				// Ranks the wiped-out team behind the teams still alive. For example, if
				// GetSurvivedTeams returns 3, every unit of this team gets rank 4.
				ushort rank = (ushort)(GetSurvivedTeams() + 1);
				foreach (Unit unit in mUnits) {
					if (unit.GetTeam() == u.GetTeam()) {
						unit.GetCombatant().GetBattleScore().mRank = rank;
					}
				}
			}

			base.HandleUnitKilled(u);
		}

		protected override void HandleBattlePreloaded(BinaryReader br)
		{
			base.HandleBattlePreloaded(br);

			GUIEntityBattleTransition transition = GUISystem.Instance.AddEntity<GUIEntityBattleTransition>();
			if (transition != null) {
				transition.Setup(this);
				transition.HandleBattlePreload();
			}
		}

		protected void UpdateSafeZone(float deltaTime)
		{
			if (mSafeZoneState == SafeZoneState.SZ_SHRINK) {
				// Progress is elapsed time over shrink time, clamped to [0,1]. For example, with a
				// shrink time of 60, after 15 seconds progress is 0.25, and a radius shrinking
				// from 400 to 200 is 350.
				float delta = Mathf.Clamp01(mSafeZoneDelta / mSafeZoneShrinkTime);
				mSafeZone.mCenter = Vector3.Lerp(mSafeZoneSource.mCenter, mSafeZoneDest.mCenter, delta);
				mSafeZone.mRadius = Mathf.Lerp(mSafeZoneSource.mRadius, mSafeZoneDest.mRadius, delta);
				for (int i = 0; i < mUnits.Count; i++) {
					Unit unit = mUnits[i];
					if (!unit.IsDead()) {
						CheckVictim(unit);
					}
				}
			}
		}

		protected void HandleSafeZoneSpawn(BinaryReader br)
		{
			mSafeZoneSource.Read(br);
			mSafeZoneDest.Read(br);
			// The live circle starts at the source; the destination is held for the next shrink.
			mSafeZone = mSafeZoneSource;

			// The steady time follows both circles in the stream. Message and notify treat a spawn
			// like a steady phase, while the minimap gets its own spawn call.
			mSafeZoneSteadyTime = br.ReadSingle();

			SetSafeZoneState(SafeZoneState.SZ_SPAWN);

			GUIEntityBattleMessage message = GUISystem.Instance.GetEntity<GUIEntityBattleMessage>();
			if (message != null) {
				message.HandleSafeZoneSteady(mSafeZoneSteadyTime);
			}

			GUIEntityBattleNotify notify = GUISystem.Instance.GetEntity<GUIEntityBattleNotify>();
			if (notify != null) {
				notify.HandleSafeZoneSteady(mSafeZoneSteadyTime);
			}

			GUIEntityMinimap minimap = GUISystem.Instance.GetEntity<GUIEntityMinimap>();
			if (minimap != null) {
				minimap.HandleSafeZoneSpawn(mSafeZoneSteadyTime);
			}
		}

		protected void HandleSafeZoneShrink(BinaryReader br)
		{
			mSafeZoneShrinkTime = br.ReadSingle();
			++mSafeZoneShrinkTimes;

			// The state is set after the shrink time is read, so the reset timer starts this
			// shrink at progress 0.
			SetSafeZoneState(SafeZoneState.SZ_SHRINK);

			GUIEntityBattleMessage message = GUISystem.Instance.GetEntity<GUIEntityBattleMessage>();
			if (message != null) {
				message.HandleSafeZoneShrink();
			}

			GUIEntityBattleNotify notify = GUISystem.Instance.GetEntity<GUIEntityBattleNotify>();
			if (notify != null) {
				notify.HandleSafeZoneShrink();
			}

			GUIEntityMinimap minimap = GUISystem.Instance.GetEntity<GUIEntityMinimap>();
			if (minimap != null) {
				minimap.HandleSafeZoneShrink(mSafeZoneShrinkTime);
			}
		}

		protected void HandleSafeZoneSteady(BinaryReader br)
		{
			// The circle just reached becomes the new source before the next destination is read
			// over mSafeZoneDest. In the reverse order the reached circle would be lost.
			mSafeZoneSource = mSafeZoneDest;
			mSafeZoneDest.Read(br);
			mSafeZone = mSafeZoneSource;

			mSafeZoneSteadyTime = br.ReadSingle();

			SetSafeZoneState(SafeZoneState.SZ_STEADY);

			GUIEntityBattleMessage message = GUISystem.Instance.GetEntity<GUIEntityBattleMessage>();
			if (message != null) {
				message.HandleSafeZoneSteady(mSafeZoneSteadyTime);
			}

			GUIEntityBattleNotify notify = GUISystem.Instance.GetEntity<GUIEntityBattleNotify>();
			if (notify != null) {
				notify.HandleSafeZoneSteady(mSafeZoneSteadyTime);
			}

			GUIEntityMinimap minimap = GUISystem.Instance.GetEntity<GUIEntityMinimap>();
			if (minimap != null) {
				minimap.HandleSafeZoneSteady(mSafeZoneSteadyTime);
			}
		}

		protected void HandleSafeZoneStop(BinaryReader br)
		{
			// Snaps the live circle to the final destination; this message carries no further
			// data.
			mSafeZoneSource = mSafeZoneDest;
			mSafeZone = mSafeZoneSource;

			SetSafeZoneState(SafeZoneState.SZ_STOP);
		}

		protected void HandleUnitsPoison(BinaryReader br)
		{
			// Layout: float damage, ushort count, then count pairs of uint unit id and float
			// health.
			float damage = br.ReadSingle();

			ushort count = br.ReadUInt16();
			for (ushort i = 0; i < count; ++i) {
				uint id = br.ReadUInt32();
				// Id and health are read before the lookup, so the stream stays aligned even when
				// the unit is unknown.
				float health = br.ReadSingle();

				Unit u = GetUnit(id);
				if (u != null) {
					// Health is set to the server value before the damage is applied locally. The
					// attacker is null because poison has no source unit.
					u.SetHealth(health);

					bool isDown = u.TakeDamage(damage, 0f, false);
					HandleUnitDamaged(null, u, damage, isDown);

					GUIEntityNameBoard nameBoard = GUISystem.Instance.GetEntity<GUIEntityNameBoard>();
					if (nameBoard != null) {
						nameBoard.HandleUnitPoison(u, damage);
					}

					if (isDown) {
						// When TakeDamage returns true, the unit's resulting state decides whether
						// the down or the kill announcements are sent.
						if (u.IsDown()) {
							GUIEntityBattleMessage message = GUISystem.Instance.GetEntity<GUIEntityBattleMessage>();
							if (message != null) {
								message.HandlePoisonDownUnit(u);
							}

							GUIEntityBattleNotify notify = GUISystem.Instance.GetEntity<GUIEntityBattleNotify>();
							if (notify != null) {
								notify.HandlePoisonDownUnit(u);
							}
						}
						else if (u.IsDead()) {
							GUIEntityBattleMessage message = GUISystem.Instance.GetEntity<GUIEntityBattleMessage>();
							if (message != null) {
								message.HandlePoisonKillUnit(u);
							}

							GUIEntityBattleNotify notify = GUISystem.Instance.GetEntity<GUIEntityBattleNotify>();
							if (notify != null) {
								notify.HandlePoisonKillUnit(u, u.GetKiller());
							}
						}
					}
                }
			}
		}

		protected void CheckVictim(Unit u)
		{
			// Uses full 3D distance, height included. A unit exactly on the edge counts as inside.
			float distance = Vector3.Distance(u.GetPosition(), mSafeZone.mCenter);
			if (distance > mSafeZone.mRadius) {
				if (!mVictims.Contains(u)) {
					mVictims.Add(u);
				}
			}
			else {
				if (mVictims.Contains(u)) {
					mVictims.Remove(u);
				}
			}
		}
	}

	public class BattleVisualSurvival : BattleVisual
	{
		/// <summary>
		/// The fog's scale is the zone diameter divided by this size. For example, a radius of 300
		/// gives a scale of 3 on x and z, while y stays 1.
		/// </summary>
		public static float SafeZoneEffectSize = 200f;

		protected BattleSurvival mBattleSurvival;
		protected GameObject mSafeZone;

		public BattleVisualSurvival(BattleSurvival battle) : base(battle)
		{
			mBattleSurvival = battle;
		}

		public override void Load()
		{
			base.Load();

			// The fog starts hidden; HandleSafeZoneChanged shows it for every state except
			// SZ_NONE.
			mSafeZone = GameObject.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.Effect).GetAsset<GameObject>("CS_Effect_Poison_Fog"));
			mSafeZone.SetActive(false);
			NcUvAnimation animation = mSafeZone.transform.Find("Part_1/zhu_2").GetComponent<NcUvAnimation>();
			animation.OnUpdateToolData();
			animation.SetFixedTileSize(true);
		}

		public override void Destroy()
		{
			Object.Destroy(mSafeZone);

			base.Destroy();
		}

		public override void Update(float deltaTime)
		{
			base.Update(deltaTime);

			// The fog is moved and rescaled only while it is shown, following the live circle each
			// frame.
			if (mSafeZone.activeSelf) {
				Vector3 position = mBattleSurvival.GetSafeZone().mCenter;
				mSafeZone.transform.position = position;
				float scale = mBattleSurvival.GetSafeZone().mRadius * 2f / SafeZoneEffectSize;
				mSafeZone.transform.localScale = new Vector3(scale, 1f, scale);
			}
		}

		public void HandleSafeZoneChanged()
		{
			BattleSurvival.SafeZoneState state = mBattleSurvival.GetSafeZoneState();
			mSafeZone.SetActive(state != BattleSurvival.SafeZoneState.SZ_NONE);
		}
	}
}
