// Stand-in for the game's battle server, movement (no server code exists here): a client moves its unit itself and
// reports it: MSG_MOVE (angle + status) when it starts or turns, MSG_MOVE_STOP (status), and its status every 0.1 s
// over UDP (MSG_SYNC_STATUS). The server keeps the status as the unit's (the log shows the positions it receives),
// counts the distance travelled into the score and relays moves and positions to the other players.
using CS;
using UnityEngine;

namespace GameServer
{
    public sealed partial class BattleServer
    {
        /// <summary>The unit status a client writes (x, y, z, face yaw in degrees, aim distance), taken as the unit's
        /// while it stands; the distance moved on the ground is added to the player's travelled distance.</summary>
        static void ReadStatus(BattlePlayer p, Reader r)
        {
            Vector3 pos = new Vector3(r.F32("x"), r.F32("y"), r.F32("z"));
            float face = r.F32("face"), aim = r.F32("aim");
            BattleUnit u = p?.Unit;
            if (u == null || u.Dead || p.Battle.Phase == BattlePhase.Ended) return;
            if (p.Battle.Phase == BattlePhase.Running)
                p.Score.mTraveled += Vector2.Distance(new Vector2(pos.x, pos.z), new Vector2(u.Position.x, u.Position.z));
            u.Position = pos;
            u.Face = face;
            u.Aim = aim;
        }

        [Handler(NetMessage.MSG_MOVE)]
        void HandleMove(Session s, Reader r)
        {
            BattlePlayer p = PlayerOf(s);
            float angle = r.F32("angle");
            ReadStatus(p, r);
            if (p != null && !p.Unit.Dead)
                Broadcast(p.Battle, new Packet(NetMessage.MSG_MOVE).U32(p.Unit.Id, "unit").F32(angle, "yaw").Bool(true).Status(p.Unit), p);
        }

        [Handler(NetMessage.MSG_MOVE_STOP)]
        void HandleMoveStop(Session s, Reader r)
        {
            BattlePlayer p = PlayerOf(s);
            ReadStatus(p, r);
            if (p != null && !p.Unit.Dead)
                Broadcast(p.Battle, new Packet(NetMessage.MSG_MOVE_STOP).U32(p.Unit.Id, "unit").Bool(true).Status(p.Unit), p);
        }

        /// <summary>UDP, every 0.1 s: the position goes on to the others as MSG_PLAYERS_STATUS over UDP, at most twice a
        /// second.</summary>
        [Handler(NetMessage.MSG_SYNC_STATUS)]
        void HandleSyncStatus(Session s, Reader r)
        {
            BattlePlayer p = PlayerOf(s);
            ReadStatus(p, r);
            if (p == null || p.Unit.Dead || System.Environment.TickCount64 < p.StatusRelayed + 500) return;
            p.StatusRelayed = System.Environment.TickCount64;
            Broadcast(p.Battle, new Packet(NetMessage.MSG_PLAYERS_STATUS).U16(1).U32(p.Id, "player").Status(p.Unit), p, true);
        }
    }

    public sealed partial class BattlePlayer
    {
        /// <summary>When the position was last relayed (Environment.TickCount64).</summary>
        internal long StatusRelayed;
    }
}
