// Stand-in for the game's battle server, the modes (no server code exists here). Every battle: full health for each
// unit, bots (ServerSettings.BattleBots) as targets in survival (a team each) and deathmatch (one opposing team).
// Survival: a safe zone over the map that stays steady, then shrinks towards a smaller circle inside it, over and over
// (MSG_SAFE_ZONE_SPAWN/SHRINK/STEADY/STOP, phases an eighth of the battle's duration); every second the units outside
// it lose health (MSG_UNITS_POISION, harder each phase). Deathmatch: no knockdown; a death scores a point for every
// other team and the unit comes back after the respawn time (MSG_UNIT_RESPAWN); the first team to the goal wins
// (rank 1, the others 2). Zombie: waves of creatures (MSG_ZOMBIE_WAVE_PREPARING, _PREPARED, _COUNTDOWN, then
// MSG_CREATURE_SPAWN) that chase the nearest standing unit and strike it in reach; a wave is cleared when its creatures
// are dead; the rank is the waves cleared, and clearing the last wave ends the battle. Tutorial: on the map the
// tutorial is drawn for, without a time limit; the client's steps (MSG_TUTORIAL_STEP) 6 spawn a safe zone that
// shrinks onto the tutorial's safe spot (its poison leaves 1 health), 8 an enemy bot, 10 (the enemy dead) the end.
using System.Collections.Generic;
using System.Linq;
using CS;
using UnityEngine;
using SafeZone = CS.BattleSurvival.SafeZone;

namespace GameServer
{
    public sealed class BattleCreature
    {
        public readonly uint Id;
        public readonly CreatureData Data;
        public Vector3 Position;
        public float Health;
        public BattleUnit Target;
        public float Cooldown;

        public BattleCreature(uint id, CreatureData data, Vector3 position)
        {
            Id = id;
            Data = data;
            Position = position;
            Health = data.mMaxHealth;
        }
    }

    public sealed partial class ServerBattle
    {
        /// <summary>Survival and tutorial: the zone a phase starts from and the one it shrinks to, the phase (0 = no zone
        /// yet), whether it is shrinking, when its phase began (PhaseClock seconds) and how long the shrink takes.</summary>
        public SafeZone ZoneFrom, ZoneTo;
        public int ZonePhase;
        public bool ZoneShrinking;
        public float ZoneSince, ZoneShrinkTime;
        /// <summary>Deathmatch: each team's points.</summary>
        public readonly Dictionary<ushort, uint> TeamScore = new Dictionary<ushort, uint>();
        /// <summary>Zombie: waves cleared; the creatures of the current wave.</summary>
        public ushort Wave;
        public readonly List<BattleCreature> Creatures = new List<BattleCreature>();
        /// <summary>Tutorial: the last step the client asked for; its enemy.</summary>
        public ushort TutorialStep;
        public BattleBot TutorialEnemy;

        /// <summary>The zone now: during a shrink, between the two circles by the time gone.</summary>
        public SafeZone ZoneNow
        {
            get
            {
                if (!ZoneShrinking) return ZoneFrom;
                float t = Mathf.Clamp01((PhaseTime - ZoneSince) / ZoneShrinkTime);
                return new SafeZone { mCenter = Vector3.Lerp(ZoneFrom.mCenter, ZoneTo.mCenter, t), mRadius = Mathf.Lerp(ZoneFrom.mRadius, ZoneTo.mRadius, t) };
            }
        }
    }

    public sealed partial class BattleServer
    {
        /// <summary>The tutorial's map (its door, loot and safe spot are at its height, 15).</summary>
        public const uint TUTORIAL_MAP = 1;
        public static readonly Vector3 TutorialStart = new Vector3(180f, 15f, 212f);
        /// <summary>Poison damage a second in each survival zone phase.</summary>
        static readonly float[] Poison = { 1f, 2f, 4f, 8f, 16f };
        const float TICK = 0.2f;

        /// <summary>A new battle's units: full health; the mode's bots; the tutorial's start.</summary>
        void Created(ServerBattle b)
        {
            foreach (BattleUnit u in b.Units)
            {
                u.Battle = b;
                u.Heal();
            }
            if (b.Mode == BattleMode.BM_TUTORIAL)
            {
                b.Info.mDuration = 24 * 3600f;
                foreach (BattleUnit u in b.Units) u.Position = TutorialStart;
            }
            uint[] kinds = UnitDataManager.Instance.GetDataList().Keys.ToArray();
            if (b.Mode == BattleMode.BM_SURVIVAL_SOLO || b.Mode == BattleMode.BM_SURVIVAL_DUO || b.Mode == BattleMode.BM_SURVIVAL_SQUAD
                || b.Mode == BattleMode.BM_DEATHMATCH)
                for (int i = 0; i < Server.Settings.BattleBots; i++)
                {
                    float angle = i * 2f * Mathf.PI / Server.Settings.BattleBots;
                    AddBot(b, kinds[i % kinds.Length], (ushort)(b.NumTeams + 1 + (b.Mode == BattleMode.BM_DEATHMATCH ? 0 : i)),
                        new Vector3(b.Map.mCenter.x + 12f * Mathf.Cos(angle), b.Map.mHeight, b.Map.mCenter.y + 12f * Mathf.Sin(angle)));
                }
            b.NumTeams = (ushort)b.Units.Select(u => u.Team).Distinct().Count();
        }

        /// <summary>The battle begins: the survival zone, deathmatch's scores, zombie's first wave; the tick.</summary>
        void BeginModes(ServerBattle b)
        {
            switch (b.Mode)
            {
                case BattleMode.BM_SURVIVAL_SOLO:
                case BattleMode.BM_SURVIVAL_DUO:
                case BattleMode.BM_SURVIVAL_SQUAD:
                    float r = b.Map.mSize.magnitude * 0.5f;
                    SpawnZone(b, new SafeZone { mCenter = new Vector3(b.Map.mCenter.x, b.Map.mHeight, b.Map.mCenter.y), mRadius = r }, b.Info.mDuration / 8f);
                    break;
                case BattleMode.BM_DEATHMATCH:
                    foreach (BattleUnit u in b.Units) b.TeamScore[u.Team] = 0;
                    break;
                case BattleMode.BM_ZOMBIE:
                    PrepareWave(b);
                    break;
            }
            Server.After(TICK, () => Tick(b, 1));
        }

        void Tick(ServerBattle b, int n)
        {
            if (b.Phase != BattlePhase.Running) return;
            if (n % 5 == 0 && b.ZonePhase > 0) PoisonOutside(b);
            if (b.Creatures.Count > 0) MoveCreatures(b, n % 5 == 0);
            Server.After(TICK, () => Tick(b, n + 1));
        }

        /// <summary>The mode's rule after a death: deathmatch scores and respawns; otherwise the unit's items fall where
        /// it lies and the player is out (a bot's death may leave one team).</summary>
        void Killed(BattleUnit u)
        {
            ServerBattle b = u.Battle;
            StopRevive(u.Reviving, NetMessage.MSG_REVIVE_INTERRUPT);
            if (u.Mount != null) Unmount(u);
            if (b.Mode == BattleMode.BM_DEATHMATCH)
            {
                foreach (ushort team in b.TeamScore.Keys.ToArray())
                    if (team != u.Team) b.TeamScore[team]++;
                if (b.TeamScore.Values.Any(v => v >= b.Goal)) End(b);
                else Server.After(b.RespawnTime, () => Respawn(u));
                return;
            }
            DropAll(u);
            // The last standing member's death takes the downed ones of its team with it.
            if (!b.Units.Any(x => x.Team == u.Team && x.Standing))
                foreach (BattleUnit down in b.Units.Where(x => x.Team == u.Team && x.Down && !x.Dead).ToArray()) Kill(down);
            if (u.Owner != null) Out(u.Owner);
            else if (b.Phase == BattlePhase.Running) EndIfDecided(b);
        }

        /// <summary>The rank a player ends with: zombie the waves cleared; deathmatch 1 for the team with the most points
        /// (the first of equals), 2 for the others; else 1 (survivors).</summary>
        ushort FinalRank(BattlePlayer p)
        {
            ServerBattle b = p.Battle;
            if (b.Mode == BattleMode.BM_ZOMBIE) return b.Wave;
            if (b.Mode != BattleMode.BM_DEATHMATCH || b.TeamScore.Count == 0) return 1;
            return (ushort)(b.TeamScore.First(t => t.Value == b.TeamScore.Values.Max()).Key == p.Unit.Team ? 1 : 2);
        }

        void Respawn(BattleUnit u)
        {
            ServerBattle b = u.Battle;
            if (b.Phase != BattlePhase.Running || u.Owner != null && u.Owner.Out) return;
            u.Heal();
            b.Loadout(u);
            float angle = (float)mRandom.NextDouble() * 2f * Mathf.PI;
            u.Position = new Vector3(b.Map.mCenter.x + 10f * Mathf.Cos(angle), b.Map.mHeight, b.Map.mCenter.y + 10f * Mathf.Sin(angle));
            Broadcast(b, new Packet(NetMessage.MSG_UNIT_RESPAWN).U32(u.Id, "unit").Status(u).Items(u, LOADED_ITEMS));
        }

        // ---- Safe zone ----

        /// <summary>A zone phase: steady at `from` for the steady time, then shrinking to a circle of half the radius
        /// inside it (survival; the tutorial gives its own) for as long; after the last phase it stops.</summary>
        void SpawnZone(ServerBattle b, SafeZone from, float steady, SafeZone? to = null)
        {
            b.ZoneFrom = from;
            b.ZoneTo = to ?? Inner(from);
            b.ZonePhase = 1;
            Broadcast(b, new Packet(NetMessage.MSG_SAFE_ZONE_SPAWN).Zone(b.ZoneFrom).Zone(b.ZoneTo).F32(steady, "steady"));
            Server.After(steady, () => ShrinkZone(b, steady));
        }

        SafeZone Inner(SafeZone z)
        {
            float r = z.mRadius * 0.5f, angle = (float)mRandom.NextDouble() * 2f * Mathf.PI, off = (float)mRandom.NextDouble() * (z.mRadius - r);
            return new SafeZone { mCenter = z.mCenter + new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * off, mRadius = r };
        }

        void ShrinkZone(ServerBattle b, float time)
        {
            if (b.Phase != BattlePhase.Running) return;
            b.ZoneShrinking = true;
            b.ZoneSince = b.PhaseTime;
            b.ZoneShrinkTime = time;
            Broadcast(b, new Packet(NetMessage.MSG_SAFE_ZONE_SHRINK).F32(time, "shrink"));
            Server.After(time, () =>
            {
                if (b.Phase != BattlePhase.Running) return;
                b.ZoneShrinking = false;
                b.ZoneFrom = b.ZoneTo;
                if (b.Mode == BattleMode.BM_TUTORIAL || b.ZonePhase == Poison.Length)
                {
                    Broadcast(b, new Packet(NetMessage.MSG_SAFE_ZONE_STOP));
                    return;
                }
                b.ZonePhase++;
                b.ZoneTo = Inner(b.ZoneFrom);
                Broadcast(b, new Packet(NetMessage.MSG_SAFE_ZONE_STEADY).Zone(b.ZoneTo).F32(time, "steady"));
                Server.After(time, () => ShrinkZone(b, time));
            });
        }

        /// <summary>A second's poison for the units (not dead) outside the zone now: one message, then each one's fall.
        /// In the tutorial it leaves 1 health.</summary>
        void PoisonOutside(ServerBattle b)
        {
            SafeZone z = b.ZoneNow;
            BattleUnit[] victims = b.Units.Where(u => !u.Dead && Vector3.Distance(u.Position, z.mCenter) > z.mRadius).ToArray();
            if (victims.Length == 0) return;
            float damage = Poison[b.ZonePhase - 1];
            Packet p = new Packet(NetMessage.MSG_UNITS_POISION).F32(damage, "damage").U16((ushort)victims.Length, "n");
            foreach (BattleUnit u in victims)
            {
                p.U32(u.Id, "unit").F32(u.Health, "health");
                u.Health = Mathf.Max(b.Mode == BattleMode.BM_TUTORIAL ? Mathf.Min(u.Health, 1f) : 0f, u.Health - damage);
            }
            Broadcast(b, p);
            foreach (BattleUnit u in victims) Fall(u, null);
        }

        // ---- Zombie ----

        void PrepareWave(ServerBattle b)
        {
            float prepare = Mathf.Min(5f, b.Info.mDuration / 10f);
            Broadcast(b, new Packet(NetMessage.MSG_ZOMBIE_WAVE_PREPARING).F32(prepare, "seconds"));
            Server.After(prepare, () =>
            {
                if (b.Phase != BattlePhase.Running) return;
                Broadcast(b, new Packet(NetMessage.MSG_ZOMBIE_WAVE_PREPARED));
                Broadcast(b, new Packet(NetMessage.MSG_ZOMBIE_WAVE_COUNTDOWN).U16(b.Wave, "wave"));
                // Wave w brings w + 2 creatures; every third wave's last one is the larger kind.
                Vector3 center = new Vector3(b.Map.mCenter.x, b.Map.mHeight, b.Map.mCenter.y);
                for (int i = 0, n = b.Wave + 2; i < n; i++)
                {
                    float angle = i * 2f * Mathf.PI / n;
                    CreatureData data = CreatureDataManager.Instance.GetData(b.Wave % 3 == 2 && i == n - 1 ? 2u : 1u);
                    BattleCreature c = new BattleCreature(b.NewId(), data, center + new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * 20f);
                    c.Target = NearestStanding(b, c.Position);
                    b.Creatures.Add(c);
                    Broadcast(b, new Packet(NetMessage.MSG_CREATURE_SPAWN).U32(c.Id, "creature").U32(data.mKind, "kind").F32(data.mMaxHealth, "health")
                        .F32(c.Position.x).F32(c.Position.y).F32(c.Position.z).F32(1f).F32(0f).F32(0f).F32(0f).U32(c.Target?.Id ?? 0, "target"));
                }
            });
        }

        static BattleUnit NearestStanding(ServerBattle b, Vector3 from) =>
            b.Units.Where(u => u.Standing && u.Owner != null).OrderBy(u => Vector3.Distance(u.Position, from)).FirstOrDefault();

        /// <summary>Each creature turns to the nearest standing player, walks to it at its speed until they touch, and in
        /// reach strikes it after its cast time, then waits its cooldown. Positions go out once a second.</summary>
        void MoveCreatures(ServerBattle b, bool sync)
        {
            foreach (BattleCreature c in b.Creatures.Where(c => c.Health > 0f).ToArray())
            {
                BattleUnit target = NearestStanding(b, c.Position);
                if (target != c.Target)
                {
                    c.Target = target;
                    Broadcast(b, new Packet(NetMessage.MSG_CREATURE_TARGET).U32(c.Id, "creature").U32(target?.Id ?? 0, "target"));
                }
                c.Cooldown -= TICK;
                if (target == null) continue;
                float gap = Vector3.Distance(c.Position, target.Position), touch = c.Data.mRadius + target.Data.mRadius;
                if (gap > touch) c.Position = Vector3.MoveTowards(c.Position, target.Position, Mathf.Min(c.Data.mSpeed * TICK, gap - touch));
                if (gap > c.Data.mMeleeRange + target.Data.mRadius || c.Cooldown > 0f) continue;
                c.Cooldown = c.Data.mMeleeCooldown;
                Broadcast(b, new Packet(NetMessage.MSG_CREATURE_MELEE).U32(c.Id, "creature"));
                Server.After(c.Data.mMeleeCastTime, () =>
                {
                    if (c.Health > 0f && target.Standing && Vector3.Distance(c.Position, target.Position) <= c.Data.mMeleeRange + target.Data.mRadius + 0.5f)
                        Damage(target, c.Data.mMeleeDamage, null, before => new Packet(NetMessage.MSG_CREATURE_MELEE_HIT_UNIT).U32(c.Id, "creature").U32(0)
                            .U32(target.Id, "victim").F32(before, "health").F32(c.Data.mMeleeDamage, "damage").F32(0f));
                });
            }
            if (!sync) return;
            Packet p = new Packet(NetMessage.MSG_CREATURES_STATUS).U16((ushort)b.Creatures.Count, "n");
            foreach (BattleCreature c in b.Creatures) p.U32(c.Id).F32(c.Position.x).F32(c.Position.y).F32(c.Position.z).I32(0);
            Broadcast(b, p);
        }

        /// <summary>Damage to a living creature (the hit message as given); a kill counts for the attacker's player, the
        /// body goes after 3 s, and the wave is cleared with its last creature.</summary>
        void DamageCreature(BattleCreature c, float damage, BattleUnit by, Packet message)
        {
            ServerBattle b = by.Battle;
            c.Health -= damage;
            if (by.Owner != null) by.Owner.Score.mDamage += damage;
            Broadcast(b, message);
            if (c.Health > 0f) return;
            if (by.Owner != null) by.Owner.Score.mKills++;
            Server.After(3f, () =>
            {
                b.Creatures.Remove(c);
                Broadcast(b, new Packet(NetMessage.MSG_CREATURE_EXPIRE).U32(c.Id, "creature"));
            });
            if (b.Creatures.Any(x => x.Health > 0f)) return;
            b.Wave++;
            if (b.Wave >= b.MaxWave) End(b);
            else PrepareWave(b);
        }

        // ---- Tutorial ----

        /// <summary>u16 step: 6 after the loot (the zone), 8 after the zone (the enemy), 10 after the enemy (the end).</summary>
        [Handler(NetMessage.MSG_TUTORIAL_STEP)]
        void HandleTutorialStep(Session s, Reader r)
        {
            ushort step = r.U16("step");
            BattlePlayer p = PlayerOf(s);
            ServerBattle b = p?.Battle;
            if (b == null || b.Mode != BattleMode.BM_TUTORIAL || b.Phase != BattlePhase.Running) return;
            Vector3 safe = BattleTutorial.SafePosition;
            if (step == (ushort)BattleTutorial.Step.STEP_SAFE_ZONE && b.TutorialStep == 0)
                SpawnZone(b, new SafeZone { mCenter = safe, mRadius = Vector3.Distance(p.Unit.Position, safe) + 20f }, 3f, new SafeZone { mCenter = safe, mRadius = 3f });
            else if (step == (ushort)BattleTutorial.Step.STEP_ENEMY && b.TutorialStep == (ushort)BattleTutorial.Step.STEP_SAFE_ZONE)
                b.TutorialEnemy = AddBot(b, p.Unit.Kind, (ushort)(p.Unit.Team + 1), p.Unit.Position + new Vector3(0f, 0f, 8f));
            else if (step == (ushort)BattleTutorial.Step.STEP_END && b.TutorialEnemy != null && b.TutorialEnemy.Unit.Dead)
                End(b);
            else
                return;
            b.TutorialStep = step;
        }
    }

    public static class BattleModeRecords
    {
        /// <summary>SafeZone: vec3 centre, f32 radius.</summary>
        public static Packet Zone(this Packet p, SafeZone z) =>
            p.Begin("Zone", z.mCenter.x.ToString("0.#") + "," + z.mCenter.z.ToString("0.#") + " r" + z.mRadius.ToString("0.#"))
                .F32(z.mCenter.x).F32(z.mCenter.y).F32(z.mCenter.z).F32(z.mRadius).End();
    }
}
