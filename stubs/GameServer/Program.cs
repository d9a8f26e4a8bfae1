// Stand-in for the game's server executables (no server code exists here): hosts the login and world servers of
// one GameServer.Server until the process is killed.
//   GameServer [--login-port N] [--world-port N] [--battle-port N] [--capacity N] [--data DIR] [--battle-mode MODE]
//              [--bots N]   (MODE: a BattleMode such as deathmatch or tutorial, BM_ optional: every battle gets it)
using System;
using System.Threading;

namespace GameServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            ServerSettings settings = new ServerSettings();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                string v = args[i + 1];
                switch (args[i])
                {
                    case "--login-port": settings.LoginPort = int.Parse(v); break;
                    case "--world-port": settings.WorldPort = int.Parse(v); break;
                    case "--battle-port": settings.BattlePort = int.Parse(v); settings.BattleUdpPort = settings.BattlePort + 1; break;
                    case "--capacity": settings.Capacity = int.Parse(v); break;
                    case "--data": settings.DataDir = v; break;
                    case "--battle-mode": settings.BattleMode = Enum.Parse<CS.BattleMode>(v.StartsWith("BM_", StringComparison.OrdinalIgnoreCase) ? v : "BM_" + v, true); break;
                    case "--bots": settings.BattleBots = int.Parse(v); break;
                    default: Console.Error.WriteLine("unknown option " + args[i]); return 2;
                }
            }
            Server server = new Server(settings);
            server.Start();
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
