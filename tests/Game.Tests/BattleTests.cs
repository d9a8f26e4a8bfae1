using System;
using System.Text.RegularExpressions;
using CS;
using GameServer;
using Xunit;

namespace Game.Tests
{
    [Collection("Engine")]
    public class BattleTests
    {
        static GameRun Run(float queueTime = 0.5f, float duration = 3f)
        {
            return new GameRun(configure: s => { s.BattleQueueTime = queueTime; s.BattleDuration = duration; });
        }

        /// <summary>A mode of the hall's other entry (the float bar's), which the mode menu's typed click cannot pick.</summary>
        static void RequestBattle(GameRun run, string mode)
        {
            run.Call("CS.GUIEntityBattleBar", "RequestBattle", Enum.Parse(run.Type("CS.BattleMode"), mode));
        }

        /// <summary>A solo battle of 60 s from the hall's battle button, running.</summary>
        static GameRun SoloBattle()
        {
            GameRun run = Run(duration: 60f);
            run.EnterHall("Hero");
            run.Command("click ButtonBattle");
            run.WaitFor("BattleScore(Clone)/TitleBG/Title: Alive");
            return run;
        }

        /// <summary>Escape asks 10096; OK drops the battle link: back in the hall once the server has taken the leave.</summary>
        static void Leave(GameRun run)
        {
            run.Command("key Escape");
            run.WaitFor("Messagebox(Clone)/Panel/Message: Leave this battle?");
            run.Command("click Messagebox(Clone)/Panel/ButtonOK");
            run.WaitFor("BattleBar(Clone)/ButtonBattle");
            run.Until(() => run.Server.FindPlayer("Hero").Battle == null, "the server took the leave");
        }

        [Fact]
        public void SoloQueueBattleResultAndBackToTheHallWithTheReward()
        {
            using (GameRun run = Run())
            {
                run.EnterHall("Hero");
                run.Command("click BattleBar(Clone)/Mode/Group/ButtonModeMenu");
                run.Command("click BattleBarModeMenuItem(Clone)");
                run.WaitFor("BattleBar(Clone)/Mode/Group/Mode: Solo");
                run.Command("click ButtonBattle");
                run.WaitFor("BattleQueue(Clone)/Panel/Title: Queueing for Solo");
                run.WaitFor("BattleScore(Clone)/TitleBG/Title: Alive");
                string result = run.WaitFor("BattleResult(Clone)/Score: Rank 1 of 4");
                long money = long.Parse(Regex.Match(result, @"Reward/Money: ([\d,]+)").Groups[1].Value.Replace(",", ""));
                Assert.True(money > 0);
                Assert.Contains("Reward/Score_0/Point: " + (money / 2).ToString("N0"), result);
                run.Command("click BattleResult(Clone)/ButtonExit");
                run.Command("click Messagebox(Clone)/Panel/ButtonOK");
                run.WaitFor("SystemBar(Clone)/Money_0/Text: " + (Server.START_SILVER + money).ToString("N0"));
                lock (run.Server.Lock)
                    Assert.Equal(1u, run.Server.FindPlayer("Hero").Info.mBattlesSolo);
            }
        }

        [Fact]
        public void LeavingTheQueueClosesItsWindowAndNoBattleFollows()
        {
            using (GameRun run = Run(queueTime: 2f))
            {
                run.EnterHall("Hero");
                run.Command("click ButtonBattle");
                run.WaitFor("BattleQueue(Clone)/Panel/ButtonLeave");
                run.Command("click BattleQueue(Clone)/Panel/ButtonLeave");
                run.WaitFor("You left the battle queue.");
                run.Frames(2.5);
                Assert.DoesNotContain("BattleQueue(Clone)", run.Show());
                Assert.DoesNotContain("MSG_ASSIGN_BATTLE", run.ServerLog);
            }
        }

        /// <summary>Escape asks 10096; OK drops the battle link, which the server takes as leaving: the battle ends and the
        /// world sends the result.</summary>
        [Fact]
        public void EscapeLeavesTheBattleForTheHall()
        {
            using (GameRun run = Run(duration: 60f))
            {
                run.EnterHall("Hero");
                RequestBattle(run, "BM_ZOMBIE");
                run.WaitFor("BattleScore(Clone)/TitleBG/Title: Wave");
                Leave(run);
                lock (run.Server.Lock)
                {
                    Assert.Null(run.Server.FindPlayer("Hero").Battle);
                    Assert.Equal(BattlePhase.Ended, run.Server.Battle.Battles[1].Phase);
                }
            }
        }

        /// <summary>The client counts zombie battles itself; a count it has not seen yet is refused by the server.</summary>
        [Fact]
        public void AZombieQueueOverTheDailyLimitShowsTheServersRefusal()
        {
            using (GameRun run = Run())
            {
                run.EnterHall("Hero");
                lock (run.Server.Lock)
                {
                    PlayerInfo info = run.Server.FindPlayer("Hero").Info;
                    info.mBattleZombieTimesDaily = Defines.BATTLE_ZOMBIE_TIMES_LIMIT_DAILY;
                    info.mBattleZombieTime = Server.Now;
                }
                RequestBattle(run, "BM_ZOMBIE");
                run.WaitFor("Could not join the queue (ERR_JOIN_BATTLE_QUEUE_DAILY_LIMIT).");
                Assert.DoesNotContain("BattleQueue(Clone)", run.Show());
            }
        }

        /// <summary>The last fighter's death ends the battle: the result, behind the 3 bots still standing, replaces the
        /// postmortem screen.</summary>
        [Fact]
        public void DeathOfTheLastFighterEndsTheBattleWithItsResult()
        {
            using (GameRun run = SoloBattle())
            {
                lock (run.Server.Lock)
                    run.Server.Battle.Kill(run.Server.Battle.Battles[1].Units[0]);
                string screen = run.WaitFor("BattleResult(Clone)/Score: Rank 4 of 4");
                Assert.DoesNotContain("Postmortem(Clone)", screen);
                Assert.Contains("MSG_UNIT_DIE", run.ServerLog);
            }
        }

        /// <summary>A solo battle left at once: the 3 bots are still in it, so the player is last of 4 (no win).</summary>
        [Fact]
        public void LeavingASoloBattleAtOnceRanksThePlayerBehindTheBots()
        {
            using (GameRun run = SoloBattle())
            {
                Leave(run);
                lock (run.Server.Lock)
                {
                    Assert.Equal(4, run.Server.Battle.Battles[1].Players[0].Score.mRank);
                    Assert.Equal(4, run.Server.Battle.Battles[1].NumTeams);
                    Assert.Equal(0u, run.Server.FindPlayer("Hero").Info.mWinsSolo);
                }
            }
        }

        /// <summary>The player kills every bot: one team is left, so the battle ends at once with the player first.</summary>
        [Fact]
        public void KillingEveryBotWinsTheBattleAtOnce()
        {
            using (GameRun run = SoloBattle())
            {
                lock (run.Server.Lock)
                    foreach (BattleBot bot in run.Server.Battle.Battles[1].Bots) run.Server.Battle.Kill(bot.Unit);
                run.WaitFor("BattleResult(Clone)/Score: Rank 1 of 4");
                lock (run.Server.Lock) Assert.Equal(1u, run.Server.FindPlayer("Hero").Info.mWinsSolo);
            }
        }
    }
}
