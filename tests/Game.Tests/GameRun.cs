using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Text;
using System.Threading;
using GameServer;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// One run of the game as the player program starts it (stubs/UnityPlayer: boot scene, frames on the real clock,
    /// typed commands), in a load context of its own so that every run starts from fresh statics. Runs share the
    /// console and the current directory, so they go one at a time. With a server, the run's directory is a copy of
    /// Data/ (linked) whose ServerData points at that server's login port, and holds the web box stand-in (linked).
    /// </summary>
    public sealed class GameRun : IDisposable
    {
        static readonly string BinDirectory = Path.GetDirectoryName(typeof(GameRun).Assembly.Location);
        static readonly string[] Isolated = { "Game", "UnityEngine", "Plugins", "UnityPlayer" };

        public static readonly string RepositoryRoot = FindRoot();

        readonly Context mContext = new Context();
        readonly StringWriter mLog = new StringWriter();
        readonly TextWriter mConsole = Console.Out;
        readonly MethodInfo mExecute, mRunFor, mFrame;

        class Context : AssemblyLoadContext
        {
            public Context() : base("game run", true) { }

            protected override Assembly Load(AssemblyName name)
            {
                return Isolated.Contains(name.Name) ? LoadFromAssemblyPath(Path.Combine(BinDirectory, name.Name + ".dll")) : null;
            }
        }

        static string FindRoot([System.Runtime.CompilerServices.CallerFilePath] string thisFile = "")
        {
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(thisFile), "..", ".."));
        }

        public readonly Server Server;
        readonly StringWriter mServerLog = new StringWriter();

        /// <summary>A stand-in server on free ports, with the repository's data, logging into the run's log.</summary>
        public static Server StartServer(Action<ServerSettings> configure = null, TextWriter log = null)
        {
            ServerSettings settings = new ServerSettings { LoginPort = 0, WorldPort = 0, BattlePort = 0, BattleUdpPort = 0, QQPort = 0,
                DataDir = Path.Combine(RepositoryRoot, "Data"), Log = log };
            if (configure != null) configure(settings);
            Server server = new Server(settings);
            server.Start();
            return server;
        }

        /// <summary>Boots the game against a new stand-in server (withServer) or none; setup runs first, in the run's
        /// context (e.g. to set Defines.PUBLISHER).</summary>
        public GameRun(bool withServer = true, Action<GameRun> setup = null, Action<ServerSettings> configure = null)
            : this(withServer ? -1 : 0, setup, configure)
        {
        }

        /// <summary>Boots the game against the login server on loginPort (one the test listens on itself).</summary>
        public GameRun(int loginPort, Action<GameRun> setup = null, Action<ServerSettings> configure = null)
        {
            if (loginPort < 0)
            {
                Server = StartServer(configure, TextWriter.Synchronized(mServerLog));
                loginPort = Server.Login.Port;
            }
            // The sign-in stand-in's account: "player" unless a test names another after boot.
            System.Environment.SetEnvironmentVariable("QUICKSDK_ACCOUNT", null);
            System.Environment.CurrentDirectory = loginPort == 0 ? RepositoryRoot : RunDirectory(loginPort);
            Console.SetOut(TextWriter.Synchronized(mLog));
            Type program = Type("UnityPlayer.Program");
            mExecute = program.GetMethod("Execute");
            mRunFor = program.GetMethod("RunFor");
            mFrame = program.GetMethod("Frame");
            if (setup != null) setup(this);
            program.GetMethod("Boot").Invoke(null, null);
        }

        static string RunDirectory(int loginPort)
        {
            string dir = Path.Combine(Path.GetTempPath(), "gamerun-" + loginPort);
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
            Directory.CreateDirectory(Path.Combine(dir, "Data", "config"));
            foreach (string bundle in Directory.GetDirectories(Path.Combine(RepositoryRoot, "Data")))
                if (Path.GetFileName(bundle) != "config")
                    Directory.CreateSymbolicLink(Path.Combine(dir, "Data", Path.GetFileName(bundle)), bundle);
            File.WriteAllText(Path.Combine(dir, "Data", "config", "ServerData.txt"), "1\t127.0.0.1\t" + loginPort + "\n");
            File.CreateSymbolicLink(Path.Combine(dir, "WebBox.exe"), Path.Combine(RepositoryRoot, "WebBox.exe"));
            return dir;
        }

        public Type Type(string fullName)
        {
            return Isolated.Select(n => mContext.LoadFromAssemblyName(new AssemblyName(n)).GetType(fullName)).First(t => t != null);
        }

        public void SetStatic(string typeName, string field, object value)
        {
            Type type = Type(typeName);
            FieldInfo info = type.GetField(field);
            info.SetValue(null, value is string && info.FieldType.IsEnum ? Enum.Parse(info.FieldType, (string)value) : value);
        }

        public object Call(string typeName, string method, params object[] args)
        {
            return Type(typeName).GetMethod(method).Invoke(null, args);
        }

        public string Log { get { return mLog.ToString(); } }

        public string ServerLog { get { return mServerLog.ToString(); } }

        /// <summary>A typed command of the player (click, type, key, wait, quit), then a frame, as the player runs
        /// them; false when it ends the run.</summary>
        public bool Command(string line)
        {
            bool go = (bool)mExecute.Invoke(null, new object[] { line });
            if (go) mFrame.Invoke(null, null);
            return go;
        }

        public void Frames(double seconds)
        {
            mRunFor.Invoke(null, new object[] { seconds });
        }

        /// <summary>What the player's `show` prints now.</summary>
        public string Show()
        {
            int start = mLog.GetStringBuilder().Length;
            Command("show");
            string text = mLog.ToString().Substring(start);
            int begin = text.IndexOf("--- show ---", StringComparison.Ordinal);
            return begin < 0 ? text : text.Substring(begin);
        }

        /// <summary>Runs frames until `show` lists the text; fails the test with the run's log if it never does.</summary>
        public string WaitFor(string text, double seconds = 15)
        {
            return WaitFor(screen => screen.Contains(text), text, seconds);
        }

        /// <summary>Runs frames until what `show` prints meets the condition (e.g. a text is gone); fails the test with
        /// the run's log if it never does.</summary>
        public string WaitFor(Func<string, bool> condition, string what, double seconds = 15)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(seconds);
            string screen;
            while (!condition(screen = Show()))
            {
                if (DateTime.UtcNow > end || QuitRequested)
                    Assert.Fail("never shown: " + what + "\n" + Tail(screen + "\n--- log ---\n" + Log) + "\n--- server ---\n" + Tail(ServerLog));
                Frames(0.1);
            }
            return screen;
        }

        /// <summary>Logs in with the login button (a new account), creates the player and waits for the hall.</summary>
        public string EnterHall(string name = "Hero")
        {
            WaitFor("ButtonLogin");
            Command("click ButtonLogin");
            WaitFor("ButtonCreate");
            Command("type InputField " + name);
            Command("click ButtonCreate");
            return WaitFor("SystemBar(Clone)/Name/Text: " + name);
        }

        /// <summary>Runs frames until the condition holds, read under the server's lock; fails the test with the logs
        /// if it never does.</summary>
        public void Until(Func<bool> condition, string what, double seconds = 15)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(seconds);
            while (true)
            {
                lock (Server.Lock) if (condition()) return;
                if (DateTime.UtcNow > end) Assert.Fail("never: " + what + "\n--- server ---\n" + Tail(ServerLog) + "\n--- log ---\n" + Tail(Log));
                Frames(0.1);
            }
        }

        public bool QuitRequested
        {
            get { return (bool)Type("UnityEngine.EngineLoop").GetProperty("QuitRequested").GetValue(null); }
        }

        static string Tail(string text)
        {
            return text.Length > 6000 ? text.Substring(text.Length - 6000) : text;
        }

        public void Dispose()
        {
            // As the player does at its end: every object is destroyed, so Main.OnDestroy shuts the game down.
            Type("UnityEngine.EngineLoop").GetMethod("Reset").Invoke(null, null);
            Console.SetOut(mConsole);
            if (Server != null) Server.Stop();
            mContext.Unload();
        }
    }
}
