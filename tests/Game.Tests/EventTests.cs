using System;
using GameServer;
using Xunit;

namespace Game.Tests
{
    /// <summary>The hall's daily rewards (jobs B31, B32, B34–B37): sign-in, quests, the event bonuses, the raffle, the QQ
    /// yellow VIP rewards, the anti-addiction notice; each received once.</summary>
    [Collection("Engine")]
    public class EventTests
    {
        /// <summary>
        /// Reads the first money slot, the one the hall shows as Money_0 and the reward notice
        /// names Silver, so tests can compare the server's figure with the screen's.
        /// </summary>
        static long Silver(ServerPlayer p) => p.Info.mMoney[0];

        /// <summary>Runs frames until the server log shows the line (a refusal has no reply to wait for).</summary>
        static void WaitLog(GameRun run, string line)
        {
            // Until reads the condition under the server's lock between frames of 0.1 seconds, and
            // fails the test after 15 seconds with both logs.
            run.Until(() => run.ServerLog.Contains(line), "logged: " + line);
        }

        /// <summary>Opens the events window (if not open) on a tab; a frame lets the panel's items take their state.</summary>
        static string OpenEventTab(GameRun run, int tab, string panel)
        {
            // Clicks the float-bar button only when the window is absent, so a test can call this
            // again with the window open just to switch tabs.
            if (!run.Show().Contains("Event(Clone)/Panel")) run.Command("click FloatBar(Clone)/ButtonEvent");
            // The #n suffix picks one of the several EventTab clones by number, as the tab
            // argument.
            run.Command("click EventTab(Clone)#" + tab);
            run.Frames(0.1);
            // Returns the screen that first shows the panel text, so callers can assert further on
            // it.
            return run.WaitFor(panel);
        }

        /// <summary>The day of the daily rewards (today's online time and recharge) starts at midnight of the server's
        /// time zone, whatever the device's own: at least one of two zones differs from the device's.</summary>
        [Fact]
        public void TheDayStartsAtMidnightOfTheServersTimeZone()
        {
            const long time = 1797191619;
            // Worked for this time: with zone 0, 1797191619 % 86400 is 71619, giving 1797120000;
            // with zone 8, (1797191619 + 28800) % 86400 is 14019, giving 1797177600, which is
            // 28800 seconds before the next zone-0 midnight.
            foreach (int zone in new[] { 0, 8 })
                Assert.Equal(time - (time + zone * 3600) % 86400, CS.Utility.GetThisDay(time, zone));
        }

        /// <summary>
        /// Receives the sign-in reward through the window and checks that a direct second request
        /// is refused with nothing paid.
        /// </summary>
        [Fact]
        public void SignWindowOpensByItselfAndReceiveGivesTheDaysRewardOnceADay()
        {
            using (GameRun run = new GameRun())
            {
                string hall = run.EnterHall();
                ServerPlayer p = run.Server.FindPlayer("Hero");
                // The sign window is already open in the hall on entry, with no click made.
                Assert.Contains("Sign(Clone)/Panel/ButtonReceive/Text: Receive", hall);
                run.Command("click Sign(Clone)/Panel/ButtonReceive");
                // The new account starts at 10,000 silver, so the 1,000 reward makes the 11,000
                // checked next.
                string screen = run.WaitFor("RewardNotify(Clone)/Panel/Group/RewardItem2(Clone)/Count: 1,000");
                Assert.Contains("Money_0/Text: 11,000", screen);
                Assert.Contains("Sign(Clone)/Panel/ButtonReceive/Text: Done", screen);
                run.Command("click RewardNotify(Clone)/Panel/ButtonOK");
                run.Command("click Sign(Clone)/Panel/ButtonClose");
                run.Command("click FloatBar(Clone)/ButtonSign");
                // Closing and reopening from the float bar shows the Done state survives a new
                // window.
                run.WaitFor("Sign(Clone)/Panel/ButtonReceive/Text: Done");

                // Calls the client's request directly, since the button now reads Done.
                run.Call("CS.GUIEntitySign", "RequestSign");
                WaitLog(run, "refused: sign today already signed");
                Assert.Equal(1, p.Info.mSignTimes);
                Assert.Equal(11000, Silver(p));
            }
        }

        /// <summary>
        /// Exercises quests: one quest is finished by a battle win and claimed once, while one at
        /// 1/3 cannot be claimed.
        /// </summary>
        [Fact]
        public void CompletedQuestIsClaimedOnceAndAnUnfinishedOneNot()
        {
            using (GameRun run = new GameRun())
            {
                run.EnterHall();
                ServerPlayer p = run.Server.FindPlayer("Hero");
                // Server state is changed from the test thread, so the world call is made under
                // the server's lock.
                lock (run.Server.Lock) run.Server.World.QuestBattleRank(p, 1);   // a battle won: "top 10" 1/1, "play 3 battles" 1/3
                run.Command("click FloatBar(Clone)/ButtonQuest");
                string screen = run.WaitFor("QuestItem(Clone)/ToComplete: Receive");
                Assert.Contains("QuestItem(Clone)/ProgressBG/Text: 1/3", screen);   // the daily and weekly periods
                Assert.Contains("QuestItem(Clone)/ProgressBG/Text: 1/20", screen);  // agree with the client's
                // The second QuestItem clone is the finished "top 10" quest; its 2,000 reward
                // takes silver from 10,000 to 12,000.
                run.Command("click QuestItem(Clone)#2");
                screen = run.WaitFor("RewardNotify(Clone)/Panel/Group/RewardItem2(Clone)/Count: 2,000");
                Assert.Contains("QuestItem(Clone)/Completed: Done", screen);
                Assert.Contains("Money_0/Text: 12,000", screen);

                // Quest ids are passed as uint (2u), since reflection's Invoke does not convert an
                // int argument to a uint parameter.
                run.Call("CS.GUIEntityQuest", "RequestQuestComplete", 2u);
                WaitLog(run, "refused: quest already completed");
                run.Call("CS.GUIEntityQuest", "RequestQuestComplete", 1u);
                WaitLog(run, "refused: quest at 1/3");
                Assert.Equal(12000, Silver(p));
            }
        }

        /// <summary>
        /// Exercises the login bonus on an account's first day: day 1 is receivable once, and day 2
        /// is refused.
        /// </summary>
        [Fact]
        public void LoginBonusOfTheFirstDayIsReceivedOnceAndALaterDayNotYet()
        {
            using (GameRun run = new GameRun())
            {
                run.EnterHall();
                ServerPlayer p = run.Server.FindPlayer("Hero");
                // Tab 1 is the login-bonus panel, which counts one login day for a new account.
                string screen = OpenEventTab(run, 1, "LoginDaysGroup/Days: 1 days");
                Assert.Contains("EventLoginBonusItem(Clone)/UnReceivable: Not yet", screen);
                run.Command("click EventLoginBonusItem(Clone)/ButtonReceive");
                run.WaitFor("EventLoginBonusItem(Clone)/Received: Received");
                run.WaitFor("Money_0/Text: 11,000");

                // The + in the name reaches a nested type; its static method is invoked with a
                // null target and the day number as a uint.
                Type panel = run.Type("CS.GUIEntityEvent+EventPanelLoginBonus");
                panel.GetMethod("RequestReceiveBonus").Invoke(null, new object[] { 1u });
                WaitLog(run, "refused: ET_LOGIN_BONUS 1 already received");
                panel.GetMethod("RequestReceiveBonus").Invoke(null, new object[] { 2u });
                WaitLog(run, "refused: ET_LOGIN_BONUS 2 not reached");
                // The received value stays at 1 after both refusals, and silver stays at the
                // single 1,000 reward.
                Assert.Equal(1u, p.Info.mLoginBonusReceived);
                Assert.Equal(11000, Silver(p));
            }
        }

        /// <summary>Two hours online today (kept over a logout) make the online bonus receivable, once.</summary>
        [Fact]
        public void OnlineBonusNeedsTwoHoursOnlineToday()
        {
            using (GameRun run = new GameRun())
            {
                run.EnterHall();
                ServerPlayer p = run.Server.FindPlayer("Hero");
                // Tab 2 is the online-bonus panel, which is not receivable right after the first
                // login.
                OpenEventTab(run, 2, "EventPanelOnlineBonus(Clone)/UnReceivable: Not yet");
                Type panel = run.Type("CS.GUIEntityEvent+EventPanelOnlineBonus");
                panel.GetMethod("RequestReceiveBonus").Invoke(null, null);
                WaitLog(run, "refused: ET_ONLINE_BONUS not reached");

                // Escape, then OK on the message box, returns to the login screen; the loop below
                // waits until the server sees the player offline.
                run.Command("key Escape");
                run.Frames(0.2);
                run.Command("click Messagebox(Clone)/Panel/ButtonOK");
                run.WaitFor("ButtonLogin");
                while (p.Online) run.Frames(0.1);
                // 7200 seconds is the two hours. It is added under the lock only after the session
                // is gone, and the next login must bring it to the client.
                lock (run.Server.Lock) p.Info.mOnlineTimeDaily += 7200;
                run.Command("click ButtonLogin");
                run.WaitFor("SystemBar(Clone)/Name/Text: Hero");
                OpenEventTab(run, 2, "EventPanelOnlineBonus(Clone)/ButtonReceive");
                run.Command("click EventPanelOnlineBonus(Clone)/ButtonReceive");
                run.WaitFor("EventPanelOnlineBonus(Clone)/Received: Received");
                // The online bonus pays 2,000 silver, from 10,000 to 12,000.
                run.WaitFor("Money_0/Text: 12,000");
                panel.GetMethod("RequestReceiveBonus").Invoke(null, null);
                WaitLog(run, "refused: ET_ONLINE_BONUS already received today");
                Assert.Equal(12000, Silver(p));
            }
        }

        /// <summary>A recharge of 600 gold: today's bonus, the accumulated tiers of 100 and 500 but not 1000, and the
        /// player on the recharge ranking.</summary>
        [Fact]
        public void RechargeBonusesFollowTheGoldRecharged()
        {
            using (GameRun run = new GameRun())
            {
                run.EnterHall();
                ServerPlayer p = run.Server.FindPlayer("Hero");
                // Tab 3 is today's recharge panel, which is not receivable before any recharge.
                OpenEventTab(run, 3, "EventPanelRechargeDaily(Clone)/UnReceivable: Not yet");
                run.Server.World.CreditRecharge(p, 600);
                // The panel turns receivable without being reopened once the recharge is credited.
                run.WaitFor("EventPanelRechargeDaily(Clone)/ButtonReceive");
                run.Command("click EventPanelRechargeDaily(Clone)/ButtonReceive");
                run.WaitFor("EventPanelRechargeDaily(Clone)/Received: Received");
                // The starting 100 gold plus the 600 recharged is 700, so 710 leaves 10 gold from
                // today's bonus, which also leaves the player exactly one chest.
                run.WaitFor("Money_Premium/Text: 710");
                Assert.Single(p.Chests);

                run.Command("click RewardNotify(Clone)/Panel/ButtonOK");
                // Tab 4 is the accumulated-recharge panel, which shows the 600 recharged.
                OpenEventTab(run, 4, "RechargeGroup/Recharge: 600");
                // The #2 suffix clicks the receive button of the second tier; the 1000 tier still
                // shows Not yet on the screen returned.
                run.Command("click EventRechargeAccumulateItem(Clone)/ButtonReceive#2");
                string screen = run.WaitFor("EventRechargeAccumulateItem(Clone)/Received: Received");
                Assert.Contains("EventRechargeAccumulateItem(Clone)/UnReceivable: Not yet", screen);
                Assert.Equal(2u, p.Info.mRechargeAccumulateBonusReceived);
                Type panel = run.Type("CS.GUIEntityEvent+EventPanelRechargeAccumulate");
                // Tier 3 is requested directly, as its button is not offered.
                panel.GetMethod("RequestReceiveBonus").Invoke(null, new object[] { 3u });
                WaitLog(run, "refused: ET_RECHARGE_ACCUMULATE 3 not reached");

                run.Command("click RewardNotify(Clone)/Panel/ButtonOK");
                // Tab 5 is the recharge ranking, which places this only recharging player first.
                OpenEventTab(run, 5, "RankGroup/LocalRank: Your rank: 1");
            }
        }

        [Fact]
        public void RaffleDrawsFreeOnceADayThenForGold()
        {
            using (GameRun run = new GameRun())
            {
                run.EnterHall();
                ServerPlayer p = run.Server.FindPlayer("Hero");
                // Tab 6 is the raffle, which offers one free draw a day.
                OpenEventTab(run, 6, "ButtonRaffleFree/FreeTimes: Free draws: 1");
                run.Command("click ButtonRaffleFree");
                run.WaitFor("ButtonRaffleFree/FreeTimes: Free draws: 0");
                run.Command("click ButtonRaffleFree");
                // A second free click gets the no-free-draws message on the screen.
                run.WaitFor("No free draws left.");
                run.Command("click ButtonRaffle");
                run.WaitFor("RafflePoint/Title: 30/999");
                // The paid draw shows in the server log as a money change of -15; the two draws
                // bring the point bar to 30.
                WaitLog(run, "MSG_MONEY_MODIFY type=100 delta=-15");
                Assert.Equal(2u, p.Info.mRaffleTimes);

                // Passing true asks for a free draw past the client's own check; the server
                // refuses it and the draw count stays at 2.
                run.Call("CS.GUIEntityEvent+EventPanelRaffle", "RequestRaffle", true);
                WaitLog(run, "refused: raffle has no free draw");
                Assert.Equal(2u, p.Info.mRaffleTimes);
            }
        }

        /// <summary>The QQ build on Qzone, signed in as the QQ profile table's yellow VIP (10001, level 3): it receives
        /// the beginner gift once and the daily gift by level, each noticed as silver; the Qzone notice and the
        /// chat-group button open their pages.</summary>
        [Fact]
        public void QQYellowVipReceivesItsRewardsOnce()
        {
            using (GameRun run = new GameRun(true, r =>
            {
                r.SetStatic("CS.Defines", "PUBLISHER", "PUB_YQ_QQ");
                r.SetStatic("CS.QQGameOpenAPI", "API_BASE_URLS", new[] { r.Server.QQ.BaseUrl });
            }))
            {
                object environment = run.Type("CS.Environment").GetProperty("Instance").GetValue(null);
                // Launch arguments are set on the environment after boot; ID 10001 is the profile
                // table's yellow VIP.
                environment.GetType().GetMethod("SetArguments").Invoke(environment, new object[] { "ID=10001&Key=k1&PID=8" });
                // No login click is made: the launch arguments alone bring the game to the
                // create-player screen.
                run.WaitFor("ButtonCreate");
                run.Command("type InputField Hero");
                run.Command("click ButtonCreate");
                run.WaitFor("FloatBar(Clone)/ButtonQQYellowVip/Text: Yellow VIP");
                run.Command("click QZoneNotify(Clone)");
                // Each of the two clicks leaves an OpenURL line in the run's log.
                run.Command("click FloatBar(Clone)/ButtonQQGroup");
                Assert.Contains("OpenURL: http://bbs.forum.example/", run.Log);
                Assert.Contains("OpenURL: https://chat-group.example/join?k=group1", run.Log);
                ServerPlayer p = run.Server.FindPlayer("Hero");
                run.Command("click FloatBar(Clone)/ButtonQQYellowVip");
                // The daily gift for level 3 shows 88 before anything is received.
                run.WaitFor("ItemDaily/RewardItem(Clone)/Count: 88");
                run.Command("click ItemBeginner/ButtonReceive");
                // The beginner gift of 288 takes silver from 10,000 to 10,288.
                run.WaitFor(s => s.Contains("Money_0/Text: 10,288") && s.Contains("RewardItem2(Clone)/Count: 288")
                    && s.Contains("RewardItem2(Clone)/Name: Silver"), "the beginner gift, noticed as silver");
                run.Command("click RewardNotify(Clone)/Panel/ButtonOK");
                run.Command("click ItemDaily/ButtonReceive");
                // The daily 88 then makes 10,376, and neither receive button is left.
                run.WaitFor(s => s.Contains("Money_0/Text: 10,376") && s.Contains("RewardItem2(Clone)/Name: Silver")
                    && !s.Contains("ItemBeginner/ButtonReceive") && !s.Contains("ItemDaily/ButtonReceive"), "both gifts received, once");

                run.Call("CS.GUIEntityQQYellowVip", "RequestReceiveBeginnerReward");
                WaitLog(run, "refused: yellow VIP beginner reward already received");
                // The yearly daily gift is refused because this account is not that kind of VIP.
                run.Call("CS.GUIEntityQQYellowVip", "RequestReceiveYearDailyReward");
                WaitLog(run, "refused: MSG_QQ_YELLOW_VIP_REWARD_YEAR_DAILY_RECEIVE needs that VIP");
                Assert.Equal(10376, Silver(p));
            }
        }

        /// <summary>An account under the play-time limit (7k7k, adult=1) sees the anti-addiction notice and the notice
        /// window on entering the hall; the FloatBar's Playtime button shows the notice again.</summary>
        [Fact]
        public void LimitedAccountSeesTheAntiAddictionNoticeAndTheNotice()
        {
            // Only the publisher is set; this build needs no open-API address.
            using (GameRun run = new GameRun(true, r => r.SetStatic("CS.Defines", "PUBLISHER", "PUB_YQ_UNITED")))
            {
                object environment = run.Type("CS.Environment").GetProperty("Instance").GetValue(null);
                // adult=1 marks the account as under the play-time limit.
                environment.GetType().GetMethod("SetArguments").Invoke(environment,
                    new object[] { "channel=7k7k&uid=u7&adult=1&time=1&tag_0=a&tag_1=b&tag_2=c&sign=s" });
                run.WaitFor("ButtonCreate");
                run.Command("type InputField Hero");
                run.Command("click ButtonCreate");
                // The notice opens by itself on entering the hall, together with the notice window
                // checked below.
                string screen = run.WaitFor("AntiAddiction(Clone)/Panel/Title: Not verified");
                Assert.Contains("AntiAddiction(Clone)/Panel/Time: Online: ", screen);
                Assert.Contains("[button] Notice(Clone)/Panel/ButtonClose", screen);
                run.Command("click Notice(Clone)/Panel/ButtonClose");
                run.Command("click AntiAddiction(Clone)/Panel/ButtonCancel");
                // A few frames let both windows close before the screen is read.
                run.Frames(0.2);
                screen = run.WaitFor("FloatBar(Clone)/ButtonAntiAddiction/Text: Playtime");
                Assert.DoesNotContain("AntiAddiction(Clone)/Panel", screen);
                Assert.DoesNotContain("Notice(Clone)", screen);
                run.Command("click FloatBar(Clone)/ButtonAntiAddiction");
                // The float bar's Playtime button reopens the notice, and OK closes it again.
                run.WaitFor("AntiAddiction(Clone)/Panel/ButtonOK");
                run.Command("click AntiAddiction(Clone)/Panel/ButtonOK");
                run.Frames(0.2);
                Assert.DoesNotContain("AntiAddiction(Clone)/Panel", run.Show());
            }
        }
    }
}
