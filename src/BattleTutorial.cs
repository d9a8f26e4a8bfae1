/*
 * Runs the scripted tutorial battle as a sequence of Steps, advanced by the local unit's movement,
 * a door's state, the loot count and kills. It also tracks a server-driven safe zone that spawns,
 * holds, shrinks and stops. Network messages set the zone's source, destination and timers. Update
 * interpolates the current zone while it shrinks and rechecks which units lie outside it, and
 * HandleUnitMoved makes the same check for each moved unit in the other active states. Every step
 * change goes through SetStep, which moves the target marker of BattleVisualTutorial and switches
 * the tutorial GUI panel. SetStep, SetSafeZoneState and HandleStageLoaded all use mVisualTutorial,
 * which Setup creates.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace CS
{
    public class BattleTutorial : Battle
    {
        /// <summary>
        /// SetStep sends each member's numeric value as a ushort, so reordering members changes
        /// what is reported. This class makes only these moves: open door to move to loot, move to
        /// loot to loot, loot to loot end, safe zone to safe zone end, and enemy to congratulation,
        /// plus move to door to open door. Every other step has to be entered through a public
        /// SetStep call.
        /// </summary>
        public enum Step
        {
            STEP_WELCOME = 0,
            STEP_MOVE_TO_DOOR,
            STEP_OPEN_DOOR,
            STEP_MOVE_TO_LOOT,
            STEP_LOOT,
            STEP_LOOT_END,
            STEP_SAFE_ZONE,
            STEP_SAFE_ZONE_END,
            STEP_ENEMY,
            STEP_CONGRATULATION,
            STEP_END
        }

        /// <summary>
        /// HandleUnitMoved and Update both look up the door with this ID. The three positions are
        /// world coordinates used for the target marker and for the 0.8-unit arrival checks.
        /// </summary>
        public static uint DoorID = 39u;
        public static Vector3 DoorPosition = new Vector3(185.8f, 15f, 212f);
        public static Vector3 LootPosition = new Vector3(198.8f, 15f, 215.4f);

        public static Vector3 SafePosition = new Vector3(202f, 15f, 250f);
        /// <summary>
        /// Seconds since the last safe-zone state change. SetSafeZoneState resets it to 0, and
        /// Update adds each frame's time. During a shrink it is divided by mSafeZoneShrinkTime to
        /// get the interpolation fraction.
        /// </summary>
        protected float mSafeZoneDelta;
        /// <summary>
        /// mSafeZone is the zone that CheckVictim and the fog effect read. mSafeZoneSource and
        /// mSafeZoneDest are the endpoints a shrink moves between.
        /// </summary>
        protected BattleSurvival.SafeZone mSafeZone = new BattleSurvival.SafeZone();
        protected BattleSurvival.SafeZoneState mSafeZoneState;
        protected float mSafeZoneSteadyTime;
        protected float mSafeZoneShrinkTime;
        protected BattleSurvival.SafeZone mSafeZoneSource = new BattleSurvival.SafeZone();
        protected BattleSurvival.SafeZone mSafeZoneDest = new BattleSurvival.SafeZone();
        /// <summary>
        /// Holds the units that CheckVictim last found outside mSafeZone. As a set it holds each
        /// unit at most once, and HandleUnitKilled drops a unit when it dies.
        /// </summary>
        protected HashSet<Unit> mVictims = new HashSet<Unit>();
        protected BattleVisualTutorial mVisualTutorial;
        protected Step mStep;

        public BattleTutorial(uint id, BattleInfo info)
            : base(id, info)
        {
            SetAmmoConsumable(false);
        }

        public override void Setup()
        {
            // Both fields point to one object: the base class sees it as mVisual, and this class
            // keeps the typed reference for tutorial-only calls.
            mVisual = mVisualTutorial = new BattleVisualTutorial(this);
        }

        public void SetStep(Step step)
        {
            // The step is stored before the GUI check. Without a tutorial GUI, progress is still
            // tracked but the marker, panel and mark request are all skipped.
            mStep = step;

            GUIEntityBattleTutorial gui = StageBattle.battleTutorialGUI;
            if (gui == null)
            {
                return;
            }

            // STEP_WELCOME and STEP_END match no branch, so the marker and panel stay as they
            // were. STEP_ENEMY and STEP_CONGRATULATION change only the panel.
            if (step == Step.STEP_MOVE_TO_DOOR)
            {
                mVisualTutorial.SetTarget(DoorPosition);
                gui.SetPanel(GUIEntityBattleTutorial.Panel.Move);
            }
            else if (step == Step.STEP_OPEN_DOOR)
            {
                mVisualTutorial.HideTarget();
                gui.SetPanel(GUIEntityBattleTutorial.Panel.OpenDoor);
            }
            else if (step == Step.STEP_MOVE_TO_LOOT)
            {
                mVisualTutorial.SetTarget(LootPosition);
                gui.SetPanel(GUIEntityBattleTutorial.Panel.Move);
            }
            else if (step == Step.STEP_LOOT)
            {
                mVisualTutorial.HideTarget();
                gui.SetPanel(GUIEntityBattleTutorial.Panel.Loot);
            }
            else if (step == Step.STEP_LOOT_END)
            {
                mVisualTutorial.HideTarget();
                gui.SetPanel(GUIEntityBattleTutorial.Panel.LootEnd);
            }
            else if (step == Step.STEP_SAFE_ZONE)
            {
                mVisualTutorial.SetTarget(SafePosition);
                gui.SetPanel(GUIEntityBattleTutorial.Panel.SafeZone);
            }
            else if (step == Step.STEP_SAFE_ZONE_END)
            {
                mVisualTutorial.HideTarget();
                gui.SetPanel(GUIEntityBattleTutorial.Panel.SafeZoneEnd);
            }
            else if (step == Step.STEP_ENEMY)
            {
                gui.SetPanel(GUIEntityBattleTutorial.Panel.Enemy);
            }
            else if (step == Step.STEP_CONGRATULATION)
            {
                gui.SetPanel(GUIEntityBattleTutorial.Panel.Congratulation);
            }

            // The mark is requested only while the player's info has mTutored false. It carries
            // the step's number; for example, STEP_LOOT sends 4.
            if(!LocalPlayer.Instance.GetPlayerInfo().mTutored)
            {
                GUIEntityBattleTutorial.RequestTutorialMark((ushort)step);
            }
        }

        public BattleSurvival.SafeZoneState GetSafeZoneState()
        {
            return mSafeZoneState;
        }

        public float getSafeZoneDelta()
        {
            return mSafeZoneDelta;
        }

        public void SetSafeZoneState(BattleSurvival.SafeZoneState state)
        {
            mSafeZoneState = state;
            // Resetting the delta restarts the phase clock, so each new SZ_SHRINK interpolates
            // from fraction 0.
            mSafeZoneDelta = 0f;

            // The fog effect is shown for every state except SZ_NONE, and the minimap is told too
            // if it is open.
            mVisualTutorial.HandleSafeZoneChanged();

            GUIEntityMinimap mapGUI = GUISystem.Instance.GetEntity<GUIEntityMinimap>();
            if (mapGUI != null)
            {
                mapGUI.HandleSafeZoneChanged();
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

        public BattleSurvival.SafeZone GetSafeZone()
        {
            return mSafeZone;
        }

        public BattleSurvival.SafeZone GetSafeZoneSource()
        {
            return mSafeZoneSource;
        }

        public BattleSurvival.SafeZone GetSafeZoneDest()
        {
            return mSafeZoneDest;
        }

        public bool IsVictim(Unit u)
        {
            return mVictims.Contains(u);
        }

        public override void HandleMessages(NetMessage msg, BinaryReader br)
        {
            // The base class handles every message first. The cases below add tutorial handling
            // for safe-zone and poison messages, and any other message gets no extra work here.
            base.HandleMessages(msg, br);

            switch (msg)
            {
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

            // The delta grows before UpdateSafeZone runs, so this frame's time already counts
            // toward the shrink fraction.
            mSafeZoneDelta += deltaTime;
            UpdateSafeZone(deltaTime);

            // Step checks run only while a StageBattle is current and the tutorial GUI exists. The
            // safe-zone update above runs either way.
            StageBattle stageBattle = StageManager.Instance.GetCurrentStage() as StageBattle;
            if (stageBattle == null)
            {
                return;
            }

            GUIEntityBattleTutorial gui = StageBattle.battleTutorialGUI;
            if (gui == null)
            {
                return;
            }

            if (mStep == Step.STEP_OPEN_DOOR)
            {
                // GetDoorway's result is used without a null check, so a doorway with DoorID must
                // exist on this map.
                Doorway doorway = GetDoorway(DoorID);
                if (doorway.IsOpen())
                {
                    SetStep(Step.STEP_MOVE_TO_LOOT);
                }
            }
            else if (mStep == Step.STEP_MOVE_TO_LOOT)
            {
                if (GetLocalPlayer() != null)
                {
                    Unit player = GetLocalUnit();

                    // This is the plain straight-line distance, compared against 0.8 exactly as in
                    // HandleUnitMoved; whichever check runs first moves on to STEP_LOOT.
                    float sqrDistance = Vector3.Distance(player.GetPosition(), LootPosition);
                    if (sqrDistance < 0.8f)
                    {
                        SetStep(Step.STEP_LOOT);
                    }
                }
            }
            else if (mStep == Step.STEP_LOOT)
            {
                // The loot step ends on the first frame that GetLoots() holds no entries.
                if (GetLoots().Count == 0)
                {
                    SetStep(Step.STEP_LOOT_END);
                }
            }
        }

        public override void HandleUnitMoved(Unit u)
        {
            base.HandleUnitMoved(u);

            // Units moving in any state other than SZ_NONE and SZ_SHRINK are rechecked here.
            // During SZ_SHRINK, UpdateSafeZone already checks every living unit each frame.
            if (mSafeZoneState != BattleSurvival.SafeZoneState.SZ_NONE
              && mSafeZoneState != BattleSurvival.SafeZoneState.SZ_SHRINK)
            {
                CheckVictim(u);
            }

            if (mStep == Step.STEP_MOVE_TO_DOOR)
            {
                if (GetLocalPlayer() != null && u == GetLocalUnit())
                {
                    StageBattle stageBattle = StageManager.Instance.GetCurrentStage() as StageBattle;
                    if (stageBattle != null)
                    {
                        Doorway doorway = GetDoorway(DoorID);
                        // Reaching the door is decided by the local controller focusing the
                        // tutorial doorway, not by a distance test.
                        if (doorway == stageBattle.GetLocalController().GetFocusedDoorway())
                        {
                            SetStep(Step.STEP_OPEN_DOOR);
                        }
                    }
                }
            }
            else if (mStep == Step.STEP_MOVE_TO_LOOT)
            {
                if (GetLocalPlayer() != null && u == GetLocalUnit())
                {
                    float sqrDistance = Vector3.Distance(u.GetPosition(), LootPosition);
                    if (sqrDistance < 0.8f)
                    {
                        SetStep(Step.STEP_LOOT);
                    }
                }
            }
            else if (mStep == Step.STEP_SAFE_ZONE)
            {
                if (GetLocalPlayer() != null && u == GetLocalUnit())
                {
                    // The safe-zone step completes when the local unit comes within 0.8 units of
                    // SafePosition.
                    float sqrDistance = Vector3.Distance(u.GetPosition(), SafePosition);
                    if (sqrDistance < 0.8f)
                    {
                        SetStep(Step.STEP_SAFE_ZONE_END);
                    }
                }
            }
        }

        protected override void HandleSceneLoaded()
        {
            // Builds a flat box 10000 by 10000 and 1 unit thick. Its centre offset of -0.5 puts
            // the top face exactly at y = mMap.mHeight. mTerrain is assigned before the base
            // handler runs.
            GameObject go = new GameObject("Terrain_Collider");
            go.transform.position = new Vector3(0f, mMap.mHeight, 0f);
            Utility.SetGameObjectLayer(go, LayerMask.NameToLayer(CollideLayer.CL_TERRAIN));
            mTerrain = go.AddComponent<BoxCollider>();
            mTerrain.size = new Vector3(10000f, 1f, 10000f);
            mTerrain.center = new Vector3(0f, -0.5f, 0f);

            base.HandleSceneLoaded();

            // positions and sizes are paired by index. The first block, for example, is 10.8 wide,
            // 6 high and 1 deep, centred at (169.2, 15, 223).
            Vector3[] positions = new Vector3[]{
                new Vector3(169.2f, 15f, 223f),
                new Vector3(170.3f, 15f, 200.8f),
                new Vector3(207.15f, 15f, 200.3f),
                new Vector3(183f, 15f, 243.3f),
                new Vector3(241.3f, 15f, 246f),
                new Vector3(225.1f, 15f, 269f),
                new Vector3(226.4f, 15f, 223f),
            };

            Vector3[] sizes = new Vector3[]{
                new Vector3(10.8f, 6f, 1f),
                new Vector3(31.5f, 6f, 1f),
                new Vector3(2.6f, 6f, 1f),
                new Vector3(1f, 6f, 40f),
                new Vector3(1f, 6f, 46.5f),
                new Vector3(31.5f, 6f, 1f),
                new Vector3(28.5f, 6f, 1f),
            };

            // The loop bound of 7 has to match the length of both arrays. A BoxCollider's default
            // size is one unit, so localScale alone sets each block's extent.
            for(int i = 0;i < 7; ++i)
            {
                GameObject block = new GameObject("TutorialBlock");
                block.transform.position = positions[i];
                block.transform.localScale = sizes[i];
                BoxCollider collider = block.AddComponent<BoxCollider>();
                Utility.SetGameObjectLayer(block, LayerMask.NameToLayer(CollideLayer.CL_BLOCK));
            }
        }

        protected override void HandleStageLoaded()
        {
            base.HandleStageLoaded();
            // Once the stage loads, the marker starts at the door, before any step is set.
            mVisualTutorial.SetTarget(DoorPosition);
        }

        protected override void HandlePreEnd()
        {
            // Every unit on the surviving team gets rank 1, dead or alive. Ranks of other units
            // are left unchanged.
            ushort survivedTeam = GetSurvivedTeam();
            foreach (Unit u in mUnits)
            {
                if (u.GetTeam() == survivedTeam)
                {
                    u.GetCombatant().GetBattleScore().mRank = 1;
                }
            }
        }

        protected override void HandleUnitKilled(Unit u)
        {
            // The unit leaves the victim set before the base handler runs. A unit that is not in
            // the set is ignored.
            if (mVictims.Contains(u))
            {
                mVictims.Remove(u);
            }

            base.HandleUnitKilled(u);

            if (mStep == Step.STEP_ENEMY)
            {
                // During STEP_ENEMY, the kill of any unit other than the local one completes the
                // step.
                if (GetLocalPlayer() != null && u != GetLocalUnit())
                {
                    SetStep(Step.STEP_CONGRATULATION);
                }
            }
        }

        protected void UpdateSafeZone(float deltaTime)
        {
            if (mSafeZoneState == BattleSurvival.SafeZoneState.SZ_SHRINK)
            {
                // For example, with a 30 s shrink time and 15 s elapsed, alpha is 0.5, so the
                // centre and radius sit halfway between source and destination. Clamp01 holds the
                // zone at the destination once the time runs past.
                float alpha = Mathf.Clamp01(mSafeZoneDelta / mSafeZoneShrinkTime);
                mSafeZone.mCenter = Vector3.Lerp(mSafeZoneSource.mCenter, mSafeZoneDest.mCenter, alpha);
                mSafeZone.mRadius = Mathf.Lerp(mSafeZoneSource.mRadius, mSafeZoneDest.mRadius, alpha);

                foreach (Unit u in mUnits)
                {
                    if (!u.IsDead())
                    {
                        CheckVictim(u);
                    }
                }
            }
        }

        protected void HandleSafeZoneSpawn(BinaryReader br)
        {
            // The spawn message carries the source zone, then the destination zone, then the
            // steady time as a float.
            mSafeZoneSource.Read(br);
            mSafeZoneDest.Read(br);
            // SafeZone is a struct, so mSafeZone starts as a copy of the source zone.
            mSafeZone = mSafeZoneSource;
            mSafeZoneSteadyTime = br.ReadSingle();
            // The state is set after the zone and timer fields are filled, since SetSafeZoneState
            // makes the visual and minimap react at once.
            SetSafeZoneState(BattleSurvival.SafeZoneState.SZ_SPAWN);

            GUIEntityBattleMessage msgGUI = GUISystem.Instance.GetEntity<GUIEntityBattleMessage>();
            if (msgGUI != null)
            {
                // The message and notify GUIs get the spawn as a steady phase with its duration,
                // while the minimap gets its own spawn call.
                msgGUI.HandleSafeZoneSteady(mSafeZoneSteadyTime);
            }

            GUIEntityBattleNotify notifyGUI = GUISystem.Instance.GetEntity<GUIEntityBattleNotify>();
            if (notifyGUI != null)
            {
                notifyGUI.HandleSafeZoneSteady(mSafeZoneSteadyTime);
            }

            GUIEntityMinimap mapGUI = GUISystem.Instance.GetEntity<GUIEntityMinimap>();
            if (mapGUI != null)
            {
                mapGUI.HandleSafeZoneSpawn(mSafeZoneSteadyTime);
            }
        }

        protected void HandleSafeZoneShrink(BinaryReader br)
        {
            // The shrink message carries only the duration. Source and destination come from the
            // spawn or steady message before it.
            mSafeZoneShrinkTime = br.ReadSingle();
            SetSafeZoneState(BattleSurvival.SafeZoneState.SZ_SHRINK);

            GUIEntityBattleMessage msgGUI = GUISystem.Instance.GetEntity<GUIEntityBattleMessage>();
            if (msgGUI != null)
            {
                msgGUI.HandleSafeZoneShrink();
            }

            GUIEntityBattleNotify notifyGUI = GUISystem.Instance.GetEntity<GUIEntityBattleNotify>();
            if (notifyGUI != null)
            {
                notifyGUI.HandleSafeZoneShrink();
            }

            GUIEntityMinimap mapGUI = GUISystem.Instance.GetEntity<GUIEntityMinimap>();
            if (mapGUI != null)
            {
                mapGUI.HandleSafeZoneShrink(mSafeZoneShrinkTime);
            }
        }

        protected void HandleSafeZoneSteady(BinaryReader br)
        {
            // SafeZone is a struct: source takes a copy of the previous dest, the Read below
            // fills dest alone, and the steady phase starts from the source values.
            mSafeZoneSource = mSafeZoneDest;
            mSafeZoneDest.Read(br);
            mSafeZone = mSafeZoneSource;
            // The steady duration follows the new destination zone in the payload.
            mSafeZoneSteadyTime = br.ReadSingle();
            SetSafeZoneState(BattleSurvival.SafeZoneState.SZ_STEADY);

            GUIEntityBattleMessage msgGUI = GUISystem.Instance.GetEntity<GUIEntityBattleMessage>();
            if (msgGUI != null)
            {
                msgGUI.HandleSafeZoneSteady(mSafeZoneSteadyTime);
            }

            GUIEntityBattleNotify notifyGUI = GUISystem.Instance.GetEntity<GUIEntityBattleNotify>();
            if (notifyGUI != null)
            {
                notifyGUI.HandleSafeZoneSteady(mSafeZoneSteadyTime);
            }

            GUIEntityMinimap mapGUI = GUISystem.Instance.GetEntity<GUIEntityMinimap>();
            if (mapGUI != null)
            {
                mapGUI.HandleSafeZoneSteady(mSafeZoneSteadyTime);
            }
        }

        protected void HandleSafeZoneStop(BinaryReader br)
        {
            // A stop reads nothing from br. The current zone takes the last destination's values,
            // and leaving SZ_SHRINK ends the interpolation in UpdateSafeZone.
            mSafeZoneSource = mSafeZoneDest;
            mSafeZone = mSafeZoneSource;
            SetSafeZoneState(BattleSurvival.SafeZoneState.SZ_STOP);
        }

        protected void HandleUnitsPoison(BinaryReader br)
        {
            // The payload holds one damage value shared by all units, a count, then each unit's ID
            // and health. Fields for unknown IDs are still read, so the reader stays aligned with
            // the next entry.
            float damage = br.ReadSingle();
            ushort n = br.ReadUInt16();
            for (ushort i = 0; i < n; ++i)
            {
                uint id = br.ReadUInt32();
                float health = br.ReadSingle();

                Unit u = GetUnit(id);
                if (u != null)
                {
                    // Health is first set to the server's value, then the damage is capped at that
                    // health minus 1; for example, health 5 and damage 8 give damage 4.
                    u.SetHealth(health);
                    if(damage >= u.GetHealth())
                    {
                        damage = u.GetHealth() - 1.0f;
                    }
                    bool down = u.TakeDamage(damage, 0f, false);
                    HandleUnitDamaged(null, u, damage, down);

                    GUIEntityNameBoard nameBoardGUI = GUISystem.Instance.GetEntity<GUIEntityNameBoard>();
                    if (nameBoardGUI != null)
                    {
                        nameBoardGUI.HandleUnitPoison(u, damage);
                    }

                    // The GUIs get different messages depending on whether the unit is down or
                    // dead after the hit.
                    if (down)
                    {
                        if (u.IsDown())
                        {
                            GUIEntityBattleMessage msgGUI = GUISystem.Instance.GetEntity<GUIEntityBattleMessage>();
                            if (msgGUI != null)
                            {
                                msgGUI.HandlePoisonDownUnit(u);
                            }

                            GUIEntityBattleNotify notifyGUI = GUISystem.Instance.GetEntity<GUIEntityBattleNotify>();
                            if (notifyGUI != null)
                            {
                                notifyGUI.HandlePoisonDownUnit(u);
                            }
                        }
                        else if (u.IsDead())
                        {
                            GUIEntityBattleMessage msgGUI = GUISystem.Instance.GetEntity<GUIEntityBattleMessage>();
                            if (msgGUI != null)
                            {
                                msgGUI.HandlePoisonKillUnit(u);
                            }

                            GUIEntityBattleNotify notifyGUI = GUISystem.Instance.GetEntity<GUIEntityBattleNotify>();
                            if (notifyGUI != null)
                            {
                                notifyGUI.HandlePoisonKillUnit(u, u.GetKiller());
                            }
                        }
                    }
                }
            }
        }

        protected void CheckVictim(Unit u)
        {
            // A unit exactly on the radius counts as inside. The Contains checks mean that
            // repeating a call leaves the set unchanged.
            float distance = Vector3.Distance(u.GetPosition(), mSafeZone.mCenter);
            if (distance > mSafeZone.mRadius)
            {
                if (!mVictims.Contains(u))
                {
                    mVictims.Add(u);
                }
            }
            else
            {
                if (mVictims.Contains(u))
                {
                    mVictims.Remove(u);
                }
            }
        }
    }
}
