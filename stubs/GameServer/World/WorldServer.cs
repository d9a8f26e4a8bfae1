// Stand-in for the game's world server (no server code exists here): the core that every area file builds on.
// Areas are further files of this partial class (WorldServer.Login.cs, ...): each marks its handlers with
// [Handler(NetMessage.X)] (method `void M(Session s, Reader r)`) and may mark a parameterless method [Setup] to
// subscribe to the events below; neither needs an edit here.
using System;
using System.Collections.Generic;
using System.Linq;
using CS;

namespace GameServer
{
    public sealed partial class WorldServer : Host
    {
        public WorldServer(Server server) : base(server, "W") { }

        /// <summary>Every random draw of the world's areas: chest loot, skin attributes, badges, the raffle (a test may
        /// put in one that draws as it needs).</summary>
        public Random LootRandom = new Random();

        /// <summary>A player was just made by MSG_PLAYER_CREATE, before its reply and load (grant starting things here).</summary>
        public event Action<Session> PlayerCreated;
        /// <summary>A created player's load: after the standard lists, before MSG_PLAYER_LOADED (push more state here).</summary>
        public event Action<Session> PlayerLoading;
        /// <summary>A logged-in link (queued or online, see Session.State) is closing; Account still set.</summary>
        public event Action<Session> SessionClosed;

        public int OnlineCount => Sessions.Count(x => x.State == SessionState.Online);

        /// <summary>Only MSG_PLAYER_LOGIN before the login is admitted; then handlers marked NeedsPlayer need a created player.</summary>
        protected override bool Accepts(Session s, HandlerAttribute h) =>
            h.Id == NetMessage.MSG_PLAYER_LOGIN || (s.State == SessionState.Online && (!h.NeedsPlayer || s.Player != null));

        protected override void OnClosed(Session s)
        {
            if (s.Account == null || s.Account.Session != s) return;
            SessionClosed?.Invoke(s);
            s.Account.Session = null;
        }

        /// <summary>Sends a push to a player if online (dropped otherwise).</summary>
        public void Send(ServerPlayer p, Packet pk) => p.Session?.Send(pk);

        /// <summary>Sends to every online session.</summary>
        public void Broadcast(Packet pk)
        {
            foreach (Session s in Sessions.ToArray())
                if (s.State == SessionState.Online) s.Send(pk);
        }

        /// <summary>A list message: u32 count + records; batched lists carry u32 NetPacketBatchFlags first and are split
        /// into packets of at most 64 records (HEAD on the first, TAIL on the last).</summary>
        public void SendList<T>(Session s, NetMessage id, IList<T> items, Func<Packet, T, Packet> write, bool batched)
        {
            const int Batch = 64;
            int i = 0;
            do
            {
                int n = batched ? Math.Min(Batch, items.Count - i) : items.Count;
                Packet p = new Packet(id);
                if (batched)
                    p.U32((uint)((i == 0 ? NetPacketBatchFlags.NPBF_HEAD : 0) | (i + n >= items.Count ? NetPacketBatchFlags.NPBF_TAIL : 0)), "flags");
                p.U32((uint)n, "n");
                for (int k = 0; k < n; k++) write(p, items[i + k]);
                s.Send(p);
                i += n;
            }
            while (i < items.Count);
        }

        /// <summary>One of the entries, drawn by its chance.</summary>
        T Draw<T>(IList<T> entries, Func<T, double> chance)
        {
            double roll = LootRandom.NextDouble() * entries.Sum(chance);
            foreach (T e in entries)
                if ((roll -= chance(e)) < 0) return e;
            return entries[entries.Count - 1];
        }

        /// <summary>A request that gets no reply is logged as refused, and why.</summary>
        void Refuse(Session s, string why) => Server.Log(s + " refused: " + why);

        // ---- Money: gold (CRT_GOLD) is on the account, the other currencies in PlayerInfo.mMoney[type]. ----

        public static bool IsCurrency(CurrencyType t) => t < CurrencyType.CRT_COUNT || t == CurrencyType.CRT_GOLD;

        public long GetMoney(ServerPlayer p, CurrencyType t) =>
            t == CurrencyType.CRT_GOLD ? p.Account.Info.mMoney : t < CurrencyType.CRT_COUNT ? p.Info.mMoney[(int)t] : 0;

        /// <summary>Changes a player's money and pushes MSG_MONEY_MODIFY (u16 type, i64 delta) if online.</summary>
        public void ModifyMoney(ServerPlayer p, CurrencyType t, long delta)
        {
            if (!IsCurrency(t) || delta == 0) return;
            if (t == CurrencyType.CRT_GOLD) p.Account.Info.mMoney += delta;
            else p.Info.mMoney[(int)t] += delta;
            Send(p, new Packet(NetMessage.MSG_MONEY_MODIFY).U16((ushort)t, "type").I64(delta, "delta"));
        }

        /// <summary>Takes a price if the player has it (false and no change otherwise).</summary>
        public bool Charge(ServerPlayer p, CurrencyType t, long amount)
        {
            if (!IsCurrency(t) || amount < 0 || GetMoney(p, t) < amount) return false;
            ModifyMoney(p, t, -amount);
            return true;
        }
    }
}
