// Stand-in for the game's battle server, combat (no server code exists here): MSG_OPERATE / MSG_OPERATE_STOP are
// echoed to everyone (the client starts its operator only on the echo; its predicted bullets are visual; a consumable
// or throwable in hand is the items' part, OperateHeld). The server fires the gun in hand along the face of the status
// it received (an automatic gun again every recovery time while operating) or swings the melee weapon (fists without
// one), and hits the first hostile unit or creature on the line within range (melee: all within reach and the swing's
// angles). A hit names the weapon's kind and item id (the client's messages take the kind, its abilities the item).
// Damage lowers the health the server holds; at 0 a unit is knocked down while a teammate still stands (not in
// deathmatch), else it dies; a downed unit bleeds out unless a teammate revives it (MSG_REVIVE_BEGIN 128, _CANCEL 130;
// _END after the revive time). Bots are units of the server's own that stand still; a team's bots keep it in the fight,
// and a team of bots alone is a team like any other for the ranks and the end. The dead may watch a living teammate (MSG_SPECTATE 144).
using System;
using System.Collections.Generic;
using System.Linq;
using CS;
using UnityEngine;

namespace GameServer
{
    public sealed partial class ServerBattle
    {
        public readonly List<BattleBot> Bots = new List<BattleBot>();
    }

    /// <summary>A bot: a unit of the server's own, named by a TextData id.</summary>
    public sealed class BattleBot
    {
        public readonly uint Id;
        public readonly BattleUnit Unit;
        public uint Name = BattleServer.BOT_NAME;

        public BattleBot(uint id, BattleUnit unit)
        {
            Id = id;
            Unit = unit;
        }
    }

    public sealed partial class BattleUnit
    {
        public ServerBattle Battle;
        public float Health, MaxHealth;
        /// <summary>Knocked down (bleeding, waiting for a revive), and by whom; knockdowns so far.</summary>
        public bool Down;
        public int Downs;
        public BattleUnit DownBy;
        /// <summary>The teammate reviving this downed unit, or the one this unit revives.</summary>
        public BattleUnit Reviver, Reviving;
        /// <summary>Operating a gun or melee weapon (between MSG_OPERATE and MSG_OPERATE_STOP), which operation, and
        /// when (Environment.TickCount64) the weapon can strike again.</summary>
        public bool Firing;
        internal int Operation;
        internal long Ready;

        public UnitData Data => UnitDataManager.Instance.GetData(Kind);
        public bool Standing => !Dead && !Down;

        /// <summary>Full health, standing (battle start, respawn).</summary>
        public void Heal()
        {
            Health = MaxHealth = Data.mMaxHealth;
            Dead = Down = false;
            DownBy = Reviver = Reviving = null;
        }
    }

    public sealed partial class BattleServer
    {
        /// <summary>TextData id of the name bots are shown with.</summary>
        public const uint BOT_NAME = 16052;

        /// <summary>A bot of the given character for a team, standing at a position; sent to the battle's players when
        /// it is running (MSG_BOT_SPAWN), else in the snapshot.</summary>
        public BattleBot AddBot(ServerBattle b, uint kind, ushort team, Vector3 position)
        {
            BattleUnit u = new BattleUnit(b.NewId(), kind, UnitDataManager.Instance.GetData(kind).mDefaultSkin, team) { Battle = b, Position = position };
            u.Heal();
            BattleBot bot = new BattleBot(b.NewId(), u);
            b.Units.Add(u);
            b.Bots.Add(bot);
            if (b.Phase != BattlePhase.Loading)
                Broadcast(b, new Packet(NetMessage.MSG_BOT_SPAWN).Unit(u).BotInfo(bot));
            return bot;
        }

        [Handler(NetMessage.MSG_OPERATE)]
        void HandleOperate(Session s, Reader r)
        {
            BattlePlayer p = PlayerOf(s);
            ReadStatus(p, r);
            BattleUnit u = p?.Unit;
            if (u == null || !u.Standing || u.Reviving != null || u.Mount != null || p.Battle.Phase != BattlePhase.Running) return;
            Broadcast(p.Battle, new Packet(NetMessage.MSG_OPERATE).U32(u.Id, "unit").Bool(true).Status(u));
            if (OperateHeld(u)) return;
            u.Firing = true;
            int op = ++u.Operation;
            Strike(u, op);
        }

        [Handler(NetMessage.MSG_OPERATE_STOP)]
        void HandleOperateStop(Session s, Reader r)
        {
            BattlePlayer p = PlayerOf(s);
            ReadStatus(p, r);
            BattleUnit u = p?.Unit;
            if (u == null || u.Dead) return;
            u.Firing = false;
            Broadcast(p.Battle, new Packet(NetMessage.MSG_OPERATE_STOP).U32(u.Id, "unit").Bool(true).Status(u));
            StopOperateHeld(u);
        }

        /// <summary>The held gun's special function (the sniper scope) toggles on every client.</summary>
        [Handler(NetMessage.MSG_SPECIAL_OPERATE)]
        void HandleSpecialOperate(Session s, Reader r)
        {
            BattlePlayer p = PlayerOf(s);
            if (p != null && p.Unit.Standing)
                Broadcast(p.Battle, new Packet(NetMessage.MSG_SPECIAL_OPERATE).U32(p.Unit.Id, "unit"));
        }

        /// <summary>One shot of the gun in hand (a round of its magazine; none when empty), its pellets all on the first
        /// hostile on the line, or one swing, once the weapon is ready; an automatic gun fires again after its recovery
        /// time while the unit still operates.</summary>
        void Strike(BattleUnit u, int op)
        {
            ServerBattle b = u.Battle;
            if (!u.Firing || u.Operation != op || !u.Standing || b.Phase != BattlePhase.Running) return;
            long now = System.Environment.TickCount64;
            if (now < u.Ready)
            {
                Server.After((u.Ready - now) / 1000.0, () => Strike(u, op));
                return;
            }
            ItemGun held = u.Weapon as ItemGun;
            if (held == null)
            {
                Swing(u, op);
                return;
            }
            if (held.GetAmmo() == 0) return;
            held.ConsumeAmmo();
            GunStats gun = held.GetStats();
            float damage = gun.mDamage * gun.mShotSize;
            u.Ready = now + (long)(gun.mFireRecoveryTime * 1000f);
            Vector3 dir = Quaternion.AngleAxis(u.Face, Vector3.up) * Vector3.forward;
            object target = FirstOnLine(u, dir, gun.mRange);
            if (!held.GetData().mBulletPredict)
            {
                Vector3 origin = u.Position + Vector3.up * u.Data.mFireHeight;
                Broadcast(b, new Packet(NetMessage.MSG_BULLETS_FIRE).U32(u.Id, "unit").U16(1).U32(b.NewId(), "bullet")
                    .F32(origin.x).F32(origin.y).F32(origin.z).F32(dir.x).F32(dir.y).F32(dir.z));
            }
            if (target is BattleUnit victim)
                Damage(victim, damage, u, before => new Packet(NetMessage.MSG_BULLET_HIT_UNIT).U32(u.Id, "shooter").U32(held.GetKind(), "gun")
                    .U32(held.GetID(), "item").U32(0).U32(victim.Id, "victim").F32(before, "health").F32(0f).F32(victim.Data.mFireHeight).F32(0f)
                    .U32(0).F32(damage, "damage").F32(0f));
            else if (target is BattleCreature c)
                DamageCreature(c, damage, u, new Packet(NetMessage.MSG_BULLET_HIT_CREATURE).U32(u.Id, "shooter").U32(held.GetKind(), "gun")
                    .U32(held.GetID(), "item").U32(0).U32(c.Id, "victim").F32(0f).F32(c.Data.mFireHeight).F32(0f).U32(0).F32(damage, "damage"));
            if (held.GetData().mFireMode != (ushort)FireMode.Single)
                Server.After(gun.mFireRecoveryTime, () => Strike(u, op));
        }

        /// <summary>A swing of the held melee weapon (fists without one) hits every hostile in reach and within the swing's
        /// angles of the face; again after its cooldown while operating.</summary>
        void Swing(BattleUnit u, int op)
        {
            ItemMelee held = u.Weapon as ItemMelee;
            MeleeData melee = held?.GetData() ?? MeleeDataManager.Instance.GetData(Defines.MELEE_PUNCH_KIND);
            float damage = held?.GetStats().mDamage ?? melee.mDamage;
            uint item = held?.GetID() ?? Defines.INVALID_ID;
            u.Ready = System.Environment.TickCount64 + (long)(melee.mCooldown * 1000f);
            foreach (object target in Hostiles(u))
            {
                Vector3 to = PositionOf(target) - u.Position;
                to.y = 0f;
                float angle = Mathf.DeltaAngle(u.Face, Mathf.Atan2(to.x, to.z) * Mathf.Rad2Deg);
                if (to.magnitude > melee.mRange + RadiusOf(target) || angle < melee.mStartAngle || angle > melee.mEndAngle) continue;
                if (target is BattleUnit victim)
                    Damage(victim, damage, u, before => new Packet(NetMessage.MSG_MELEE_HIT_UNIT).U32(u.Id, "attacker").U32(melee.mKind, "melee")
                        .U32(item, "item").U32(0).U32(victim.Id, "victim").F32(before, "health").F32(damage, "damage"));
                else if (target is BattleCreature c)
                    DamageCreature(c, damage, u, new Packet(NetMessage.MSG_MELEE_HIT_CREATURE).U32(u.Id, "attacker").U32(melee.mKind, "melee")
                        .U32(item, "item").U32(0).U32(c.Id, "victim").F32(damage, "damage"));
            }
            Server.After(melee.mCooldown, () => Strike(u, op));
        }

        /// <summary>Units hostile to u that are not dead, and the living creatures.</summary>
        static IEnumerable<object> Hostiles(BattleUnit u) =>
            u.Battle.Units.Where(x => x.Team != u.Team && !x.Dead).Cast<object>().Concat(u.Battle.Creatures.Where(c => c.Health > 0f));

        static Vector3 PositionOf(object target) => target is BattleUnit u ? u.Position : ((BattleCreature)target).Position;
        static float RadiusOf(object target) => target is BattleUnit u ? u.Data.mRadius : ((BattleCreature)target).Data.mRadius;

        /// <summary>The nearest hostile whose body the ground line from the shooter crosses within range, or null.</summary>
        static object FirstOnLine(BattleUnit u, Vector3 dir, float along)
        {
            object first = null;
            foreach (object target in Hostiles(u))
            {
                Vector3 to = PositionOf(target) - u.Position;
                to.y = 0f;
                float t = Vector3.Dot(to, dir);
                if (t < 0f || t > along || (to - dir * t).magnitude > RadiusOf(target)) continue;
                first = target;
                along = t;
            }
            return first;
        }

        /// <summary>Damage to a unit that is not dead: the hit message (made with the health before the hit, which the
        /// client sets before taking the damage itself) goes to everyone, then what the fall does. Damage by a hostile
        /// counts in its player's score.</summary>
        public void Damage(BattleUnit victim, float damage, BattleUnit by, Func<float, Packet> message)
        {
            ServerBattle b = victim.Battle;
            if (victim.Dead || b.Phase != BattlePhase.Running) return;
            float before = victim.Health;
            victim.Health = Mathf.Max(0f, before - damage);
            if (by?.Owner != null && by.Team != victim.Team) by.Owner.Score.mDamage += before - victim.Health;
            Broadcast(b, message(before));
            Fall(victim, by);
        }

        /// <summary>At 0 health, as the client reckons it: a standing unit is knocked down if knockdown is on (not in
        /// deathmatch) and a teammate still stands, else it dies; a downed unit dies. The kill counts for the hostile
        /// that knocked it down, else for the one that dealt the blow.</summary>
        void Fall(BattleUnit victim, BattleUnit by)
        {
            ServerBattle b = victim.Battle;
            if (victim.Health > 0f || victim.Dead) return;
            if (!victim.Down && b.Mode != BattleMode.BM_DEATHMATCH && b.Units.Count(x => x.Team == victim.Team && x.Standing) > 1)
            {
                StopRevive(victim.Reviving, NetMessage.MSG_REVIVE_INTERRUPT);
                victim.Down = true;
                victim.DownBy = by;
                if (victim.Mount != null) Unmount(victim);
                victim.Firing = false;
                victim.Health = victim.Data.mMaxDownHealth;
                int down = ++victim.Downs;
                Server.After(1f, () => Bleed(victim, down));
                return;
            }
            BattleUnit killer = victim.Down && victim.DownBy != null ? victim.DownBy : by;
            if (killer?.Owner != null && killer.Team != victim.Team) killer.Owner.Score.mKills++;
            Kill(victim);
        }

        /// <summary>A downed unit loses its down health by the second unless it is being revived; at 0 it dies
        /// (MSG_UNIT_DIE).</summary>
        void Bleed(BattleUnit u, int down)
        {
            if (!u.Down || u.Downs != down || u.Dead || u.Battle.Phase != BattlePhase.Running) return;
            if (u.Reviver == null) u.Health = Mathf.Max(0f, u.Health - u.Data.mDownHealthLossSpeed);
            if (u.Health > 0f) Server.After(1f, () => Bleed(u, down));
            else Fall(u, null);
        }

        /// <summary>u32 the downed teammate: a standing unit within reach revives it over the revive time unless it stops
        /// (MSG_REVIVE_CANCEL), is downed, or one of them dies.</summary>
        [Handler(NetMessage.MSG_REVIVE_BEGIN)]
        void HandleReviveBegin(Session s, Reader r)
        {
            uint id = r.U32("unit");
            BattleUnit u = PlayerOf(s)?.Unit, down = u?.Battle.GetUnit(id);
            if (u == null || down == null || !u.Standing || !down.Down || down.Dead || down.Team != u.Team || down.Reviver != null || u.Reviving != null
                || Vector3.Distance(u.Position, down.Position) > Defines.REVIVE_DISTANCE + 0.5f) return;
            u.Reviving = down;
            down.Reviver = u;
            Broadcast(u.Battle, new Packet(NetMessage.MSG_REVIVE_BEGIN).U32(u.Id, "reviver").U32(down.Id, "unit"));
            Server.After(Defines.REVIVE_TIME, () =>
            {
                if (u.Reviving != down || down.Dead || u.Battle.Phase != BattlePhase.Running) return;
                u.Reviving = down.Reviver = null;
                down.Down = false;
                down.DownBy = null;
                down.Health = down.Data.mReviveHealth;
                Broadcast(u.Battle, new Packet(NetMessage.MSG_REVIVE_END).U32(u.Id, "reviver"));
            });
        }

        [Handler(NetMessage.MSG_REVIVE_CANCEL)]
        void HandleReviveCancel(Session s, Reader r) => StopRevive(PlayerOf(s)?.Unit, NetMessage.MSG_REVIVE_CANCEL);

        /// <summary>The reviver stops (cancel) or is stopped (interrupt: it was hit down or died).</summary>
        void StopRevive(BattleUnit reviver, NetMessage why)
        {
            if (reviver?.Reviving == null) return;
            reviver.Reviving.Reviver = null;
            reviver.Reviving = null;
            Broadcast(reviver.Battle, new Packet(why).U32(reviver.Id, "reviver"));
        }

        /// <summary>u32 the unit to watch: a dead player may watch a living teammate, or its own body (MSG_SPECTATE with its
        /// DUID to all).</summary>
        [Handler(NetMessage.MSG_SPECTATE)]
        void HandleSpectate(Session s, Reader r)
        {
            uint id = r.U32("unit");
            BattlePlayer p = PlayerOf(s);
            BattleUnit watched = p?.Battle.GetUnit(id);
            if (p == null || !p.Unit.Dead || watched == null || watched.Dead && watched != p.Unit || watched.Team != p.Unit.Team) return;
            Broadcast(p.Battle, new Packet(NetMessage.MSG_SPECTATE).DUID(p.DuidMain, p.DuidSub).U32(id, "unit"));
        }
    }

    public static class BattleCombatRecords
    {
        /// <summary>u32 bot, BotBattleInfo (u32 name text, u32 character, u16 nameplate).</summary>
        public static Packet BotInfo(this Packet p, BattleBot bot) =>
            p.U32(bot.Id, "bot").BotBattleInfo(new BotBattleInfo { mName = bot.Name, mCharacter = bot.Unit.Kind });
    }
}
