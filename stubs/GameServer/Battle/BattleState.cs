// Stand-in for the game's battle server state (no server code exists here): a battle, its players and their units,
// kept in memory from the world's assignment to the close. All three classes are partial: an area of the battle
// (movement, items, modes) adds its own state in its own file.
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using CS;
using UnityEngine;

namespace GameServer
{
    public enum BattlePhase { Loading, Running, Ended }

    public sealed partial class ServerBattle
    {
        public readonly uint Id;
        /// <summary>Sent in MSG_JOIN_BATTLE; mMode and mMap pick the client's Battle class and map.</summary>
        public readonly BattleInfo Info;
        public readonly MapData Map;
        public readonly List<BattlePlayer> Players = new List<BattlePlayer>();
        public readonly List<BattleUnit> Units = new List<BattleUnit>();
        /// <summary>Teams the battle began with: the players' teams, and the bots' that Created adds.</summary>
        public ushort NumTeams;
        public BattlePhase Phase { get; private set; }
        /// <summary>Unix time of MSG_BATTLE_BEGIN (0 before).</summary>
        public long BeginTime;
        /// <summary>Mode extras of MSG_PLAYERS_BATTLE_INFO: zombie waves (also the result's data), deathmatch goal and
        /// respawn time.</summary>
        public ushort MaxWave = 10;
        public uint Goal = 20;
        public float RespawnTime = 5f;

        readonly Stopwatch mPhaseClock = Stopwatch.StartNew();
        uint mNextId;

        public ServerBattle(uint id, BattleInfo info, MapData map, ushort numTeams)
        {
            Id = id;
            Info = info;
            Map = map;
            NumTeams = numTeams;
        }

        public BattleMode Mode => (BattleMode)Info.mMode;
        /// <summary>Seconds since the current phase began (the client's state delta).</summary>
        public float PhaseTime => (float)mPhaseClock.Elapsed.TotalSeconds;
        /// <summary>A fresh id inside this battle (units, items, loots, ...).</summary>
        public uint NewId() => ++mNextId;

        public void SetPhase(BattlePhase phase)
        {
            Phase = phase;
            mPhaseClock.Restart();
        }

        public BattleUnit GetUnit(uint id) => Units.Find(u => u.Id == id);
        /// <summary>Players still in the fight: connected or not yet joined, not left, not dead.</summary>
        public IEnumerable<BattlePlayer> Alive => Players.Where(p => !p.Out);
        /// <summary>Players with an open battle link.</summary>
        public IEnumerable<BattlePlayer> Connected => Players.Where(p => p.Session != null && !p.Session.Closed);
        /// <summary>Teams with a player still in the fight or a bot of theirs not dead (teams of bots alone count too).</summary>
        public int AliveTeams(ushort exceptTeam = 0) => Units.Select(u => u.Team).Distinct().Count(t => t != exceptTeam && TeamAlive(t));
        /// <summary>Teams holding a player that are still in the fight.</summary>
        public int AlivePlayerTeams => Players.Select(p => p.Unit.Team).Distinct().Count(TeamAlive);

        bool TeamAlive(ushort t) => Alive.Any(p => p.Unit.Team == t) || Bots.Any(x => x.Unit.Team == t && !x.Unit.Dead);
    }

    public sealed partial class BattlePlayer
    {
        public readonly ServerBattle Battle;
        public readonly ServerPlayer Player;
        /// <summary>The player's id in the battle, and the DUID the client knows itself by (world DUID main, guid).</summary>
        public readonly uint Id;
        public readonly ushort DuidMain;
        public readonly uint DuidSub;
        /// <summary>The session id handed out in MSG_JOIN_BATTLE, carried in every UDP packet header.</summary>
        public readonly uint Token;
        public readonly BattleUnit Unit;
        public readonly PlayerBattleScore Score = new PlayerBattleScore();
        /// <summary>Battle TCP link (null until MSG_JOIN_BATTLE), UDP endpoint (null until its first packet).</summary>
        public Session Session;
        public System.Net.IPEndPoint Udp;
        public bool Loaded;
        /// <summary>Fields of the last UDP message logged, by id (BattleServer.DispatchUdp).</summary>
        internal readonly Dictionary<NetMessage, string> LastUdp = new Dictionary<NetMessage, string>();
        /// <summary>Out of the fight (left, dead, never came, or the end): ranked, no longer counted as alive.</summary>
        public bool Out;
        /// <summary>The world has sent the result (when the player leaves, or at the end).</summary>
        public bool ResultSent;

        public BattlePlayer(ServerBattle battle, ServerPlayer player, uint id, uint token, BattleUnit unit)
        {
            Battle = battle;
            Player = player;
            Id = id;
            DuidMain = Server.DUID_MAIN;
            DuidSub = player.Guid;
            Token = token;
            Unit = unit;
            unit.Owner = this;
            battle.Loadout(unit);
        }
    }

    public sealed partial class BattleUnit
    {
        public readonly uint Id;
        public readonly uint Kind;
        public readonly uint Skin;
        public readonly ushort Team;
        /// <summary>Item skins applied to this unit (the unit record's SkinStats list).</summary>
        public readonly List<SkinStats> Skins = new List<SkinStats>();
        public BattlePlayer Owner;
        /// <summary>Status as the client writes it: position, face yaw in degrees, aim distance.</summary>
        public Vector3 Position;
        public float Face;
        public float Aim;
        public bool Dead;

        public BattleUnit(uint id, uint kind, uint skin, ushort team)
        {
            Id = id;
            Kind = kind;
            Skin = skin;
            Team = team;
        }
    }
}
