// Stand-in for the game's battle server, entering a battle (no server code exists here): the admission
// (MSG_JOIN_BATTLE with the battle id and the DUID the world assigned), the snapshot of the battle
// (MSG_PLAYERS_BATTLE_INFO), the players' loading progress, and the begin (MSG_BATTLE_LOADED, MSG_BATTLE_BEGIN) once
// every player has loaded; a UDP MSG_NULL tells the server the client's UDP endpoint.
using System.Linq;
using CS;

namespace GameServer
{
    public sealed partial class BattleServer
    {
        /// <summary>Sections every unit record carries after MSG_BATTLE_LOADED: equipment and attachments stay.</summary>
        public const InventorySlotFlags LOADED_ITEMS = ~(InventorySlotFlags.ISF_EQUIP | InventorySlotFlags.ISF_SCOPE | InventorySlotFlags.ISF_MUZZLE
            | InventorySlotFlags.ISF_MAGAZINE | InventorySlotFlags.ISF_STOCK);

        [Handler(NetMessage.MSG_JOIN_BATTLE)]
        void HandleJoinBattle(Session s, Reader r)
        {
            uint id = r.U32("battle");
            ushort main = r.U16("duidMain");
            uint sub = r.U32("duidSub");
            BattlePlayer p = PlayerOf(s) == null && Battles.TryGetValue(id, out ServerBattle battle) && battle.Phase != BattlePhase.Ended
                ? battle.Players.Find(x => x.DuidMain == main && x.DuidSub == sub) : null;
            if (p == null || p.Session != null || p.Out)
            {
                s.Send(new Packet(NetMessage.MSG_JOIN_BATTLE).Ec(ServerErrors.ERR_BATTLE_ADMIT));
                return;
            }
            ServerBattle b = p.Battle;
            p.Session = s;
            s.Account = p.Player.Account;
            mPlayers[s] = p;
            s.Send(new Packet(NetMessage.MSG_JOIN_BATTLE).Ec(NetErrorCode.ERR_NULL).U32((uint)UdpPort, "udpPort").U32(p.Token, "token").BattleInfo(b.Info));
            s.Send(new Packet(NetMessage.MSG_PLAYERS_BATTLE_INFO).F32(b.Phase == BattlePhase.Loading ? b.PhaseTime : 0f, "stateDelta").BattleSnapshot(b));
        }

        /// <summary>f32 progress; relayed with the player's DUID. A late joiner of a running battle gets the begin
        /// alone.</summary>
        [Handler(NetMessage.MSG_LOADING_PROGRESS)]
        void HandleLoadingProgress(Session s, Reader r)
        {
            float progress = r.F32("progress");
            BattlePlayer p = PlayerOf(s);
            if (p == null || p.Loaded) return;
            ServerBattle b = p.Battle;
            p.Loaded = progress >= 1f;
            Broadcast(b, new Packet(NetMessage.MSG_LOADING_PROGRESS).DUID(p.DuidMain, p.DuidSub).F32(progress, "progress"));
            if (!p.Loaded) return;
            if (b.Phase == BattlePhase.Running) SendBegin(b, p);
            else if (b.Phase == BattlePhase.Loading && b.Alive.All(x => x.Loaded)) Begin(b);
        }

        /// <summary>Empty: the client's first UDP packet, which only makes its endpoint known (DispatchUdp keeps it).</summary>
        [Handler(NetMessage.MSG_NULL)]
        void HandleNull(Session s, Reader r)
        {
        }

        /// <summary>The battle runs: MSG_BATTLE_LOADED and MSG_BATTLE_BEGIN to the loaded players; the mode's course
        /// starts (BeginModes); it ends after the duration of its BattleInfo.</summary>
        void Begin(ServerBattle b)
        {
            b.SetPhase(BattlePhase.Running);
            b.BeginTime = Server.Now;
            foreach (BattlePlayer p in b.Connected.Where(x => x.Loaded).ToArray()) SendBegin(b, p);
            Server.After(b.Info.mDuration, () => End(b));
            BeginModes(b);
        }

        void SendBegin(ServerBattle b, BattlePlayer p)
        {
            Packet loaded = new Packet(NetMessage.MSG_BATTLE_LOADED).U16((ushort)b.Units.Count, "n");
            foreach (BattleUnit u in b.Units) loaded.U32(u.Id, "unit").Status(u).Items(u, LOADED_ITEMS);
            Send(p, loaded);
            Send(p, new Packet(NetMessage.MSG_BATTLE_BEGIN));
            SendWorld(b, p);
        }
    }
}
