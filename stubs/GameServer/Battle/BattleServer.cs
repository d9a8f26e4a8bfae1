// Stand-in for the game's battle server (no server code exists here): the core that every battle area builds on.
// TCP (the Host's framing and [Handler] table) and UDP on ports of its own; a UDP packet carries the client's header
// (u32 battle, u16 duidMain, u32 duidSub, u32 token) and then goes to the same [Handler] method of the Host's table as
// over TCP, with the sender's TCP session, as the client accepts any battle message on either link (unhandled UDP
// messages are dropped unlogged). Areas are further files of this partial class (BattleServer.Join.cs, ...). A
// battle's life: Create (world assignment) -> players join and load -> Begin -> End (duration over, or no one left to
// fight) -> Close.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using CS;
using UnityEngine;

namespace GameServer
{
    public sealed partial class BattleServer : Host
    {
        public readonly Dictionary<uint, ServerBattle> Battles = new Dictionary<uint, ServerBattle>();
        public int UdpPort { get; private set; }

        readonly Dictionary<Session, BattlePlayer> mPlayers = new Dictionary<Session, BattlePlayer>();
        readonly System.Random mRandom = new System.Random();
        Socket mUdp;
        uint mNextBattle;

        public BattleServer(Server server) : base(server, "B") { }

        public void Start(int tcpPort, int udpPort)
        {
            Start(tcpPort);
            mUdp = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            mUdp.Bind(new IPEndPoint(IPAddress.TryParse(Server.Settings.Host, out IPAddress ip) ? ip : IPAddress.Any, udpPort));
            UdpPort = ((IPEndPoint)mUdp.LocalEndPoint).Port;
            new Thread(ReceiveUdp) { IsBackground = true, Name = "B udp" }.Start();
            lock (Server.Lock) Server.Log("battle server on " + Server.Settings.Host + ":" + Port + " (udp " + UdpPort + ")");
        }

        public new void Stop()
        {
            base.Stop();
            mUdp?.Close();
        }

        /// <summary>The battle player on a battle link (null before its MSG_JOIN_BATTLE).</summary>
        public BattlePlayer PlayerOf(Session s) => s != null && mPlayers.TryGetValue(s, out BattlePlayer p) ? p : null;

        /// <summary>A new battle of the mode for the given teams of players, on a random map of MapData; its players
        /// are admitted by MSG_JOIN_BATTLE with its id and their DUID. Players who are not in by the client's loading
        /// time are left out.</summary>
        public ServerBattle Create(BattleMode mode, IList<IList<ServerPlayer>> teams)
        {
            if (Server.Settings.BattleMode != BattleMode.BM_NONE) mode = Server.Settings.BattleMode;
            MapData[] maps = MapDataManager.Instance.GetDataList().Values.ToArray();
            MapData map = mode == BattleMode.BM_TUTORIAL ? MapDataManager.Instance.GetData(TUTORIAL_MAP) : maps[mRandom.Next(maps.Length)];
            BattleInfo info = new BattleInfo { mMode = (ushort)mode, mDuration = Server.Settings.BattleDuration, mMap = map.mKind };
            ServerBattle b = new ServerBattle(++mNextBattle, info, map, (ushort)teams.Count);
            for (int t = 0; t < teams.Count; t++)
                foreach (ServerPlayer p in teams[t])
                {
                    CharacterInstance character = p.GetCharacter(p.Info.mCharacter);
                    uint skin = character != null ? character.mSkin : Defines.INVALID_KIND;
                    if (skin == Defines.INVALID_KIND) skin = UnitDataManager.Instance.GetData(p.Info.mCharacter).mDefaultSkin;
                    BattleUnit unit = new BattleUnit(b.NewId(), p.Info.mCharacter, skin, (ushort)(t + 1));
                    // Spawn points on a circle of 5 m around the map's centre, on the map plane.
                    float angle = b.Units.Count * 0.7f;
                    unit.Position = new Vector3(map.mCenter.x + 5f * Mathf.Cos(angle), map.mHeight, map.mCenter.y + 5f * Mathf.Sin(angle));
                    foreach (SkinApply a in p.SkinApplies)
                    {
                        SkinInstance s = a.mCharacter == unit.Kind ? p.Skins.Find(x => x.mID == a.mSkin) : null;
                        if (s != null) unit.Skins.Add(s.mStats);
                    }
                    b.Units.Add(unit);
                    b.Players.Add(new BattlePlayer(b, p, b.NewId(), (uint)mRandom.Next(1, int.MaxValue), unit));
                }
            Created(b);
            Battles[b.Id] = b;
            Server.Log("battle " + b.Id + " created: " + mode + " on map " + map.mKind + ", " + string.Join(", ", b.Players.Select(p => p.Player.Name)));
            Server.After(CS.Battle.LoadingTime, () => LoadingOver(b));
            return b;
        }

        /// <summary>A message to one player: over UDP once its endpoint is known and udp is asked for, else over TCP.</summary>
        public void Send(BattlePlayer p, Packet pk, bool udp = false)
        {
            if (p.Session == null || p.Session.Closed) return;
            if (!udp || p.Udp == null) { p.Session.Send(pk); return; }
            Server.Log(p.Session + " -> (udp) " + pk.Id + " " + pk.Fields);
            try { mUdp.SendTo(pk.ToBytes(), p.Udp); }
            catch (Exception) { }
        }

        /// <summary>A message to every connected player of a battle (but one).</summary>
        public void Broadcast(ServerBattle b, Packet pk, BattlePlayer except = null, bool udp = false)
        {
            foreach (BattlePlayer p in b.Connected.ToArray())
                if (p != except) Send(p, pk, udp);
        }

        /// <summary>A unit dies (MSG_UNIT_DIE); then the mode's rule (Killed): its player is out of the fight, or it
        /// comes back.</summary>
        public void Kill(BattleUnit u)
        {
            if (u.Dead) return;
            u.Dead = true;
            Broadcast(u.Battle, new Packet(NetMessage.MSG_UNIT_DIE).U32(u.Id, "unit"));
            Killed(u);
        }

        /// <summary>A player is out of the fight before the end (dead, left, never came): ranked behind the teams still
        /// fighting; the battle ends when one team (or none) is left.</summary>
        public void Out(BattlePlayer p)
        {
            ServerBattle b = p.Battle;
            if (p.Out || b.Phase == BattlePhase.Ended) return;
            Finish(p, b.Mode == BattleMode.BM_ZOMBIE ? b.Wave : (ushort)(b.AliveTeams(p.Unit.Team) + 1));
            EndIfDecided(b);
        }

        /// <summary>The player is out of the fight with its rank and the seconds it survived since the begin.</summary>
        static void Finish(BattlePlayer p, ushort rank)
        {
            p.Out = true;
            p.Score.mRank = rank;
            if (p.Battle.BeginTime > 0) p.Score.mTimeSurvived = Server.Now - p.Battle.BeginTime;
        }

        /// <summary>The battle ends when one team (or none) is left, or no team of players.</summary>
        void EndIfDecided(ServerBattle b)
        {
            if (b.AliveTeams() <= (b.NumTeams > 1 ? 1 : 0) || b.AlivePlayerTeams == 0) End(b);
        }

        /// <summary>MSG_BATTLE_END to the connected players; those still fighting take the mode's final rank (survivors 1);
        /// every result not sent yet is sent; the close follows after the settings' close time.</summary>
        public void End(ServerBattle b)
        {
            if (b.Phase == BattlePhase.Ended) return;
            foreach (BattlePlayer p in b.Alive) Finish(p, FinalRank(p));
            b.SetPhase(BattlePhase.Ended);
            Broadcast(b, new Packet(NetMessage.MSG_BATTLE_END));
            foreach (BattlePlayer p in b.Players) Result(p);
            Server.After(Server.Settings.BattleCloseTime, () => Close(b));
        }

        /// <summary>The world sends the player's result, once.</summary>
        void Result(BattlePlayer p)
        {
            if (p.ResultSent) return;
            p.ResultSent = true;
            Server.World.SendBattleResult(p);
        }

        /// <summary>MSG_BATTLE_CLOSE: the clients go back to the hall; the battle is gone.</summary>
        void Close(ServerBattle b)
        {
            Broadcast(b, new Packet(NetMessage.MSG_BATTLE_CLOSE));
            Battles.Remove(b.Id);
            Server.Log("battle " + b.Id + " closed");
        }

        /// <summary>The client's loading time is over: who has not joined is out; the battle begins with the others.</summary>
        void LoadingOver(ServerBattle b)
        {
            if (b.Phase != BattlePhase.Loading) return;
            foreach (BattlePlayer p in b.Players.Where(p => p.Session == null).ToArray())
            {
                Out(p);
                Result(p);
            }
            if (b.Phase == BattlePhase.Loading) Begin(b);
        }

        /// <summary>A closed battle link: the player has left (the client sends nothing else when it leaves).</summary>
        protected override void OnClosed(Session s)
        {
            BattlePlayer p = PlayerOf(s);
            if (p == null) return;
            mPlayers.Remove(s);
            Out(p);
            Result(p);
        }

        void ReceiveUdp()
        {
            byte[] buffer = new byte[65536];
            EndPoint from = new IPEndPoint(IPAddress.Any, 0);
            while (true)
            {
                int n;
                try { n = mUdp.ReceiveFrom(buffer, ref from); }
                catch (ObjectDisposedException) { return; }
                catch (SocketException) { if (mUdp.SafeHandle.IsClosed) return; continue; }
                lock (Server.Lock)
                    for (int at = 0; at + 4 <= n;)
                    {
                        int len = BitConverter.ToUInt16(buffer, at);
                        if (len < 4 || at + len > n) break;
                        byte[] packet = new byte[len];
                        Buffer.BlockCopy(buffer, at, packet, 0, len);
                        at += len;
                        DispatchUdp(packet, (IPEndPoint)from);
                    }
            }
        }

        void DispatchUdp(byte[] packet, IPEndPoint from)
        {
            NetMessage id = (NetMessage)BitConverter.ToUInt16(packet, 2);
            Reader r = new Reader(packet);
            BattlePlayer p = null;
            try
            {
                uint battle = r.U32();
                ushort main = r.U16();
                uint sub = r.U32();
                uint token = r.U32();
                p = Battles.TryGetValue(battle, out ServerBattle b) ? b.Players.Find(x => x.DuidMain == main && x.DuidSub == sub && x.Token == token) : null;
            }
            catch (Exception) { }
            if (p == null || p.Session == null)
            {
                Server.Log("B <- (udp) " + id + " from " + from + " (ignored: no such player)");
                return;
            }
            p.Udp = from;
            if (!Handlers.TryGetValue(id, out var h)) return;
            try { h.Run(p.Session, r); }
            catch (Exception e) { Server.Log(p.Session + " error in " + id + " handler: " + e); }
            // Sent many times a second: logged when its fields differ from the player's last one of the same id.
            if (!p.LastUdp.TryGetValue(id, out string last) || last != r.Fields)
                Server.Log(p.Session + " <- (udp) " + id + " " + r.Fields);
            p.LastUdp[id] = r.Fields;
        }
    }
}
