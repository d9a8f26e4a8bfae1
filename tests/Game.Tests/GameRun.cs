using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Text;
using System.Threading;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// One run of the game as the player program starts it (stubs/UnityPlayer: boot scene, frames on the real clock,
    /// typed commands), in a load context of its own so that every run starts from fresh statics. Runs share the
    /// console and the current directory (the repository root, where Data/ is), so they go one at a time.
    /// </summary>
    public sealed class GameRun : IDisposable
    {
        static readonly string BinDirectory = Path.GetDirectoryName(typeof(GameRun).Assembly.Location);
        static readonly string[] Isolated = { "Game", "UnityEngine", "Plugins", "UnityPlayer" };

        public static readonly string RepositoryRoot = FindRoot();

        readonly Context mContext = new Context();
        readonly StringWriter mLog = new StringWriter();
        readonly TextWriter mConsole = Console.Out;
        readonly MethodInfo mExecute, mRunFor;

        class Context : AssemblyLoadContext
        {
            public Context() : base("game run", true) { }

            protected override Assembly Load(AssemblyName name)
            {
                return Isolated.Contains(name.Name) ? LoadFromAssemblyPath(Path.Combine(BinDirectory, name.Name + ".dll")) : null;
            }
        }

        static string FindRoot()
        {
            string dir = BinDirectory;
            while (!File.Exists(Path.Combine(dir, "Game.slnx"))) dir = Path.GetDirectoryName(dir);
            return dir;
        }

        /// <summary>Boots the game; setup runs first, in the run's context (e.g. to set Defines.PUBLISHER).</summary>
        public GameRun(Action<GameRun> setup = null)
        {
            System.Environment.CurrentDirectory = RepositoryRoot;
            Console.SetOut(TextWriter.Synchronized(mLog));
            Type program = Type("UnityPlayer.Program");
            mExecute = program.GetMethod("Execute");
            mRunFor = program.GetMethod("RunFor");
            if (setup != null) setup(this);
            program.GetMethod("Boot").Invoke(null, null);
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

        /// <summary>A typed command of the player (click, type, key, wait, quit); false when it ends the run.</summary>
        public bool Command(string line)
        {
            return (bool)mExecute.Invoke(null, new object[] { line });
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
            DateTime end = DateTime.UtcNow.AddSeconds(seconds);
            string screen;
            while (!(screen = Show()).Contains(text))
            {
                if (DateTime.UtcNow > end || QuitRequested)
                    Assert.Fail("never shown: " + text + "\n" + Tail(screen + "\n--- log ---\n" + Log));
                Frames(0.1);
            }
            return screen;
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
            mContext.Unload();
        }
    }
}
