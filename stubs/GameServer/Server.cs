// Stand-in for the game's login, world and battle servers (a game's server is not rebuilt here): one instance hosts
// a login server and a world server on TCP ports of its own, keeps accounts and players in memory for its lifetime and
// computes every reply from the request, its state and the data tables. Several instances may run in one process.
using System;
using System.Collections.Generic;
using System.IO;
using CS;

namespace GameServer
{
    public sealed class ServerSettings
    {
        /// <summary>Login port; -1 = entry 1 of Data/config/ServerData.txt (27001 when that is missing). 0 = any free port.</summary>
        public int LoginPort = -1;
        public int WorldPort = 27002;
        public int BattlePort = 27003;
        public int BattleUdpPort = 27004;
        /// <summary>HTTP port of the QQ OpenAPI stand-in (QQOpenApi; the QQ publisher's profile request).</summary>
        public int QQPort = 27005;
        /// <summary>Address the servers listen on and hand out to the client.</summary>
        public string Host = "127.0.0.1";
        public string DataDir = "Data";
        /// <summary>Players online at once; later logins wait in the login queue. 0 = no limit.</summary>
        public int Capacity = 0;
        /// <summary>Money a new player starts with: silver on the player, gold on the account.</summary>
        public long StartSilver = Server.START_SILVER;
        public long StartGold = Server.START_GOLD;
        /// <summary>Time zone handed to the client, in hours east of UTC.</summary>
        public int TimeZone = (int)TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow).TotalHours;
        /// <summary>Battles: seconds a queued player waits for others before the battle is made; a battle's duration;
        /// seconds from its end to its close (the result screen stays up that long).</summary>
        public float BattleQueueTime = 3f;
        public float BattleDuration = 60f;
        public float BattleCloseTime = 30f;
        /// <summary>The mode every battle is made with whatever was queued for (BM_NONE: the queued one); the way into
        /// modes the hall does not offer (deathmatch, tutorial).</summary>
        public BattleMode BattleMode = BattleMode.BM_NONE;
        /// <summary>Bots a survival or deathmatch battle holds as targets besides its players.</summary>
        public int BattleBots = 3;
        /// <summary>Where the message log goes (null = nowhere).</summary>
        public TextWriter Log = Console.Out;
    }

    /// <summary>Error codes the server needs that NetErrorCode has no member for; the client shows any of them as
    /// "failed (code)".</summary>
    public static class ServerErrors
    {
        public const NetErrorCode ERR_VERSION = (NetErrorCode)1000;          // login: VERSION_SERVER differs
        public const NetErrorCode ERR_ACCOUNT_INVALID = (NetErrorCode)1001;  // login: empty account name
        public const NetErrorCode ERR_LOGIN_TICKET = (NetErrorCode)1002;     // world: uid/idx not issued by login
        public const NetErrorCode ERR_NAME_INVALID = (NetErrorCode)1003;     // create: empty, over-long or blocked name
        public const NetErrorCode ERR_LOGGED_IN_ELSEWHERE = (NetErrorCode)1004; // kick: same account logged in again
        public const NetErrorCode ERR_BATTLE_MODE = (NetErrorCode)1100;       // queue: a mode that cannot be queued for
        public const NetErrorCode ERR_BATTLE_QUEUED = (NetErrorCode)1101;     // queue: already queued or in a battle
        public const NetErrorCode ERR_BATTLE_NOT_QUEUED = (NetErrorCode)1102; // leave queue: not queued (or not the leader)
        public const NetErrorCode ERR_BATTLE_ADMIT = (NetErrorCode)1103;      // battle join: no such battle or player in it
    }

    public sealed partial class Server
    {
        public const long START_SILVER = 10000;
        public const long START_GOLD = 100;
        /// <summary>DUID main handed out at world login (the world server's id).</summary>
        public const ushort DUID_MAIN = 1;

        /// <summary>Every handler and every state change runs under this lock.</summary>
        public readonly object Lock = new object();
        public readonly ServerSettings Settings;
        public readonly LoginServer Login;
        public readonly WorldServer World;
        public readonly QQOpenApi QQ = new QQOpenApi();
        public readonly Dictionary<string, Account> Accounts = new Dictionary<string, Account>();
        public readonly Dictionary<uint, Account> AccountsByUid = new Dictionary<uint, Account>();

        uint mNextUid;
        uint mNextId;
        string mPending;
        Reader mPendingReader;

        public Server(ServerSettings settings = null)
        {
            Settings = settings ?? new ServerSettings();
            Login = new LoginServer(this);
            World = new WorldServer(this);
        }

        public void Start()
        {
            Tables.Load(Settings.DataDir);
            int loginPort = Settings.LoginPort;
            if (loginPort < 0)
            {
                ServerData entry = ServerDataManager.Instance.GetData(1);
                loginPort = entry != null ? entry.mPort : 27001;
            }
            World.Start(Settings.WorldPort);
            Login.Start(loginPort);
            QQ.Start(this);
            OnStart();
            lock (Lock) Log("login server on " + Settings.Host + ":" + Login.Port + ", world server on " + Settings.Host + ":" + World.Port + ", QQ OpenAPI on " + QQ.BaseUrl);
        }

        public void Stop()
        {
            OnStop();
            Login.Stop();
            World.Stop();
            QQ.Stop();
        }

        /// <summary>Hooks for a later part (the battle server) that starts and stops with this one.</summary>
        partial void OnStart();
        partial void OnStop();

        public static long Now => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        /// <summary>A fresh id for an owned instance (character, chest, badge, skin, chip, mail, ...).</summary>
        public uint NewId() => ++mNextId;

        public Account FindAccount(uint uid) => AccountsByUid.TryGetValue(uid, out Account a) ? a : null;

        public Account GetOrCreateAccount(string name)
        {
            if (!Accounts.TryGetValue(name, out Account a))
            {
                a = new Account(++mNextUid, name);
                Accounts[name] = a;
                AccountsByUid[a.Uid] = a;
            }
            return a;
        }

        public ServerPlayer FindPlayer(uint guid) => FindAccount(guid)?.Player;

        public ServerPlayer FindPlayer(string name)
        {
            foreach (Account a in Accounts.Values)
                if (a.Player != null && string.Equals(a.Player.Name, name, StringComparison.OrdinalIgnoreCase)) return a.Player;
            return null;
        }

        /// <summary>Next local midnight (as the client computes it) / first of next month (the game has no function
        /// for it), as unix seconds (leaderboard resets).</summary>
        public long NextDailyReset() => Utility.GetNextDay(Now, Settings.TimeZone);

        public long NextMonthlyReset()
        {
            long zone = Settings.TimeZone * 3600L;
            DateTime local = DateTime.UnixEpoch.AddSeconds(Now + zone);
            DateTime next = new DateTime(local.Year, local.Month, 1).AddMonths(1);
            return (long)(next - DateTime.UnixEpoch).TotalSeconds - zone;
        }

        /// <summary>Writes one log line (under the lock); a received message's line is written before its replies.</summary>
        public void Log(string line)
        {
            if (mPending != null) EndReceive();
            Settings.Log?.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " " + line);
        }

        internal void BeginReceive(string head, Reader r)
        {
            mPending = head;
            mPendingReader = r;
        }

        internal void EndReceive()
        {
            if (mPending == null) return;
            string line = mPending + " " + mPendingReader.Fields;
            mPending = null;
            Log(line);
        }
    }
}
