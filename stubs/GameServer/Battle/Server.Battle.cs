// Stand-in for the game's battle server process (no server code exists here): the battle server starts and stops
// with the login and world servers of the same Server, and timed steps (queue, battle end, close) run under its lock.
using System;
using System.Collections.Generic;
using System.Threading;

namespace GameServer
{
    public sealed partial class Server
    {
        public BattleServer Battle { get; private set; }

        readonly HashSet<Timer> mTimers = new HashSet<Timer>();

        partial void OnStart()
        {
            Battle = new BattleServer(this);
            Battle.Start(Settings.BattlePort, Settings.BattleUdpPort);
        }

        partial void OnStop()
        {
            Battle?.Stop();
            lock (Lock)
            {
                foreach (Timer t in mTimers) t.Dispose();
                mTimers.Clear();
            }
        }

        /// <summary>Runs an action once, after the given seconds, under the lock (call under the lock).</summary>
        public void After(double seconds, Action action)
        {
            Timer timer = null;
            timer = new Timer(_ =>
            {
                lock (Lock)
                {
                    if (!mTimers.Remove(timer)) return;   // stopped
                    timer.Dispose();
                    try { action(); }
                    catch (Exception e) { Log("error in a timed step: " + e); }
                }
            });
            mTimers.Add(timer);
            timer.Change(TimeSpan.FromSeconds(Math.Max(0, seconds)), Timeout.InfiniteTimeSpan);
        }
    }
}
