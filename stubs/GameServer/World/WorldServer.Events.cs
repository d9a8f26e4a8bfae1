// Stand-in for the game's world server, daily-reward area (no server code exists here): the daily sign-in (SignData),
// quests (QuestData: daily/weekly resets as the client computes them, progress by battle rank, claim), the event
// bonuses while their EventData window is open (successive login days, online time, daily and accumulated recharge),
// the raffle (RaffleData; a free draw a day and one per RAFFLE_TIMES_FOR_FREE draws, RAFFLE_PRICE points a draw, the
// final rewards at RAFFLE_MAX_POINT), the QQ yellow VIP rewards (in silver, as their window shows them) and the
// anti-addiction times. None of these replies carries an error code, so a refused request is only logged.
using System;
using System.Collections.Generic;
using System.Linq;
using CS;

namespace GameServer
{
    public sealed partial class ServerPlayer
    {
        /// <summary>When the login days were last counted; the previous logout as it was at this login.</summary>
        public long LoginDayTime, PrevLogoutTime;
    }

    public sealed partial class WorldServer
    {
        [Setup]
        void SetupEvents()
        {
            PlayerCreated += s => { foreach (QuestData d in QuestDataManager.Instance.GetDataList().Values) Quest(s.Player, d); };
            PlayerLoading += LoadEvents;
            SessionClosed += s => { if (s.Player != null && s.State == SessionState.Online) s.Player.Info.mOnlineTimeDaily = OnlineTimeDaily(s.Player); };
        }

        int Zone => Server.Settings.TimeZone;

        bool Today(long time) => Utility.IsSameDay(time, Server.Now, Zone);

        /// <summary>The event of a type while the server time is inside its window (both ends count), else null.</summary>
        static EventData OpenEvent(EventType type)
        {
            EventData e = EventDataManager.Instance.GetData((ushort)type);
            return e != null && Server.Now >= e.mBeginTime && Server.Now <= e.mEndTime ? e : null;
        }

        /// <summary>Sets the anti-addiction offline time (since the last logout; as long as MAX_ANTI_ADDICTION_TIME, it
        /// clears the online time), counts a new login day, grants the raffle's free draw of the day, keeps the logout
        /// time the client counts today's online time from.</summary>
        void LoadEvents(Session s)
        {
            ServerPlayer p = s.Player;
            PlayerInfo info = p.Info;
            AccountInfo account = p.Account.Info;
            p.PrevLogoutTime = account.mLastLogoutTime;
            if (account.mLastLogoutTime != 0)
            {
                account.mOfflineTime = account.mLastLoginTime - account.mLastLogoutTime;
                if (account.mOfflineTime >= Defines.MAX_ANTI_ADDICTION_TIME) account.mOnlineTime = 0;
                s.Send(new Packet(NetMessage.MSG_ACCOUNT_GET).AccountInfo(account));
            }
            if (!Today(p.LoginDayTime))
            {
                // Successive days: one more after a login yesterday, else the count starts again.
                info.mLoginDays = Utility.IsSameDay(p.LoginDayTime, Server.Now - 86400, Zone) ? (ushort)(info.mLoginDays + 1) : (ushort)1;
                p.LoginDayTime = Server.Now;
                s.Send(new Packet(NetMessage.MSG_LOGIN_DAYS_UPDATE).U16(info.mLoginDays, "days"));
            }
            if (OpenEvent(EventType.ET_RAFFLE) != null && !Today(info.mRaffleLastFreeTime))
            {
                info.mRaffleFreeTimes++;
                info.mRaffleLastFreeTime = Server.Now;
                s.Send(RaffleReply(info, false, new Reward()));
            }
        }

        /// <summary>Today's online time as LocalPlayer.CalcOnlineTimeDaily counts it.</summary>
        long OnlineTimeDaily(ServerPlayer p)
        {
            long login = p.Account.Info.mLastLoginTime, now = Server.Now;
            long time = Utility.IsSameDay(login, p.PrevLogoutTime, Zone) ? p.Info.mOnlineTimeDaily : 0;
            return Today(login) ? time + now - login : now - Utility.GetThisDay(now, Zone);
        }

        long Recharged(ServerPlayer p, long begin, long end) => p.Recharges.Where(x => x.mTime >= begin && x.mTime <= end).Sum(x => x.mMoney);

        // ---- Sign-in ----

        [Handler(NetMessage.MSG_SIGN)]
        void HandleSign(Session s, Reader r)
        {
            PlayerInfo info = s.Player.Info;
            SignData day = SignDataManager.Instance.GetData((ushort)(info.mSignTimes + 1));
            if (info.mSignTimes >= Defines.MAX_SIGN_DAYS || day == null || Today(info.mSignTime))
            {
                Refuse(s, "sign " + (info.mSignTimes >= Defines.MAX_SIGN_DAYS || day == null ? "all days signed" : "today already signed"));
                return;
            }
            info.mSignTime = Server.Now;
            info.mSignTimes++;
            Give(s.Player, day.mRewards);
            s.Send(new Packet(NetMessage.MSG_SIGN).I64(info.mSignTime, "time").U16(info.mSignTimes, "times"));
        }

        // ---- Quests ----

        /// <summary>The next reset of a daily or weekly quest (0 for other types), as LocalPlayer.GetQuest*ResetTime.</summary>
        long QuestResetTime(QuestData d)
        {
            DateTime epoch = new DateTime(1970, 1, 1);
            long now = Server.Now + Zone * 3600L;
            DateTime next;
            if (d.mType == (ushort)QuestType.QUT_DAILY)
                next = epoch.AddSeconds(now - Defines.QUEST_DAILY_RESET_HOUR * 3600).Date.AddHours(24 + Defines.QUEST_DAILY_RESET_HOUR);
            else if (d.mType == (ushort)QuestType.QUT_WEEKLY)
            {
                DateTime t = epoch.AddSeconds(now + (24 - Defines.QUEST_WEEKLY_RESET_HOUR) * 3600);
                int days = 1 + (7 + Defines.QUEST_WEEKLY_RESET_WDAY - (int)t.DayOfWeek) % 7;
                next = t.Date.AddHours(24 * days - 24 + Defines.QUEST_WEEKLY_RESET_HOUR);
            }
            else
                return 0;
            return (long)(next - epoch).TotalSeconds - Zone * 3600L;
        }

        /// <summary>The player's instance of a quest, added if missing and restarted when its period has passed.</summary>
        QuestInstance Quest(ServerPlayer p, QuestData d)
        {
            QuestInstance q = p.Quests.Find(x => x.mKind == d.mKind);
            if (q == null) p.Quests.Add(q = new QuestInstance { mKind = d.mKind });
            long reset = QuestResetTime(d);
            if (q.mResetTime != reset)
            {
                q.mResetTime = reset;
                q.mProgression = 0;
                q.mCompleted = false;
            }
            return q;
        }

        void SendQuest(ServerPlayer p, QuestInstance q, bool added) =>
            Send(p, new Packet(added ? NetMessage.MSG_QUEST_ADD : NetMessage.MSG_QUEST_UPDATE).QuestInstance(q));

        /// <summary>A battle the player finished at `rank` (1 = won): every battle-rank quest whose objective rank it
        /// reaches moves one step towards its goal. The battle area calls it with each result (under the lock).</summary>
        public void QuestBattleRank(ServerPlayer p, uint rank)
        {
            foreach (QuestData d in QuestDataManager.Instance.GetDataList().Values)
            {
                if (d.mObjective.mType != (ushort)QuestObjectiveType.QOT_BATTLE_RANK || rank == 0 || rank > d.mObjective.mData) continue;
                bool added = !p.Quests.Exists(x => x.mKind == d.mKind);
                QuestInstance q = Quest(p, d);
                if (q.mCompleted || q.mProgression >= d.mObjective.mGoal) continue;
                q.mProgression++;
                SendQuest(p, q, added);
            }
        }

        [Handler(NetMessage.MSG_QUEST_COMPLETE)]
        void HandleQuestComplete(Session s, Reader r)
        {
            QuestData d = QuestDataManager.Instance.GetData(r.U32("kind"));
            QuestInstance q = d != null ? Quest(s.Player, d) : null;
            if (q == null || q.mCompleted || q.mProgression != d.mObjective.mGoal)
            {
                Refuse(s, q == null ? "no such quest" : q.mCompleted ? "quest already completed" : "quest at " + q.mProgression + "/" + d.mObjective.mGoal);
                return;
            }
            q.mCompleted = true;
            Give(s.Player, new[] { d.mReward });
            SendQuest(s.Player, q, false);
        }

        // ---- Event bonuses ----

        /// <summary>Sets the kind's bit in a received mask if the bonus is open and not yet received.</summary>
        bool Mark(Session s, EventType type, uint kind, bool reached, ref uint mask)
        {
            uint bit = kind - 1 < 32 ? 1u << (int)(kind - 1) : 0;
            if (OpenEvent(type) == null || !reached || bit == 0 || (mask & bit) != 0)
            {
                Refuse(s, type + " " + kind + (OpenEvent(type) == null ? " closed" : !reached || bit == 0 ? " not reached" : " already received"));
                return false;
            }
            mask |= bit;
            return true;
        }

        /// <summary>Sets a once-a-day receive time if the bonus is open, reached and not yet received today.</summary>
        bool MarkToday(Session s, EventType type, bool reached, ref long time)
        {
            if (OpenEvent(type) == null || !reached || Today(time))
            {
                Refuse(s, type + (OpenEvent(type) == null ? " closed" : !reached ? " not reached" : " already received today"));
                return false;
            }
            time = Server.Now;
            return true;
        }

        [Handler(NetMessage.MSG_LOGIN_BONUS_RECEIVE)]
        void HandleLoginBonusReceive(Session s, Reader r)
        {
            uint kind = r.U32("kind");
            PlayerInfo info = s.Player.Info;
            LoginBonusData d = LoginBonusDataManager.Instance.GetData(kind);
            if (!Mark(s, EventType.ET_LOGIN_BONUS, kind, d != null && info.mLoginDays >= d.mDays, ref info.mLoginBonusReceived)) return;
            Give(s.Player, d.mRewards);
            s.Send(new Packet(NetMessage.MSG_LOGIN_BONUS_RECEIVE).U32(kind, "kind").U32(info.mLoginBonusReceived, "mask"));
        }

        [Handler(NetMessage.MSG_ONLINE_BONUS_RECEIVE)]
        void HandleOnlineBonusReceive(Session s, Reader r)
        {
            PlayerInfo info = s.Player.Info;
            OnlineBonusData d = OnlineBonusDataManager.Instance.GetData(Defines.ONLINE_BONUS_DEFAULT_KIND);
            if (!MarkToday(s, EventType.ET_ONLINE_BONUS, d != null && OnlineTimeDaily(s.Player) >= Defines.ONLINE_BONUS_DURATION, ref info.mOnlineBonusReceiveTime)) return;
            Give(s.Player, d.mRewards);
            s.Send(new Packet(NetMessage.MSG_ONLINE_BONUS_RECEIVE).I64(info.mOnlineBonusReceiveTime, "time"));
        }

        [Handler(NetMessage.MSG_RECHARGE_DAILY_BONUS_RECEIVE)]
        void HandleRechargeDailyBonusReceive(Session s, Reader r)
        {
            PlayerInfo info = s.Player.Info;
            RechargeDailyBonusData d = RechargeDailyBonusDataManager.Instance.GetData(Defines.RECHARGE_DAILY_BONUS_DEFAULT_KIND);
            long today = Utility.GetThisDay(Server.Now, Zone);
            bool reached = d != null && Recharged(s.Player, today, Utility.GetNextDay(Server.Now, Zone)) > Defines.RECHARGE_DAILY_BONUS_MONEY;
            if (!MarkToday(s, EventType.ET_RECHARGE_DAILY, reached, ref info.mRechargeDailyBonusReceiveTime)) return;
            Give(s.Player, d.mRewards);
            s.Send(new Packet(NetMessage.MSG_RECHARGE_DAILY_BONUS_RECEIVE).I64(info.mRechargeDailyBonusReceiveTime, "time"));
        }

        [Handler(NetMessage.MSG_RECHARGE_ACCUMULATE_BONUS_RECEIVE)]
        void HandleRechargeAccumulateBonusReceive(Session s, Reader r)
        {
            uint kind = r.U32("kind");
            PlayerInfo info = s.Player.Info;
            RechargeAccumulateBonusData d = RechargeAccumulateBonusDataManager.Instance.GetData(kind);
            EventData e = OpenEvent(EventType.ET_RECHARGE_ACCUMULATE);
            bool reached = d != null && e != null && Recharged(s.Player, e.mBeginTime, e.mEndTime) >= d.mRecharge;
            if (!Mark(s, EventType.ET_RECHARGE_ACCUMULATE, kind, reached, ref info.mRechargeAccumulateBonusReceived)) return;
            Give(s.Player, d.mRewards);
            s.Send(new Packet(NetMessage.MSG_RECHARGE_ACCUMULATE_BONUS_RECEIVE).U32(kind, "kind").U32(info.mRechargeAccumulateBonusReceived, "mask"));
        }

        // ---- Raffle ----

        static Packet RaffleReply(PlayerInfo info, bool valid, Reward reward) =>
            new Packet(NetMessage.MSG_RAFFLE).Bool(valid, "valid").Reward(reward).U32(info.mRafflePoint, "point").U32(info.mRaffleTimes, "times")
                .U32(info.mRaffleFreeTimes, "free").I64(info.mRaffleLastFreeTime, "lastFree");

        [Handler(NetMessage.MSG_RAFFLE)]
        void HandleRaffle(Session s, Reader r)
        {
            bool free = r.Bool("free");
            ServerPlayer p = s.Player;
            PlayerInfo info = p.Info;
            RaffleData d = RaffleDataManager.Instance.GetData(Defines.RAFFLE_DEFAULT_KIND);
            List<RaffleRewardData> rewards = d == null ? new List<RaffleRewardData>() : d.mRewards.Where(x => x != null && x.mChance > 0).ToList();
            if (OpenEvent(EventType.ET_RAFFLE) == null || rewards.Count == 0 || (free ? info.mRaffleFreeTimes == 0 : !Charge(p, CurrencyType.CRT_GOLD, Defines.RAFFLE_PRICE)))
            {
                Refuse(s, "raffle " + (OpenEvent(EventType.ET_RAFFLE) == null || rewards.Count == 0 ? "closed" : free ? "has no free draw" : "costs " + Defines.RAFFLE_PRICE + " gold"));
                return;
            }
            if (free) info.mRaffleFreeTimes--;
            info.mRafflePoint += (uint)Defines.RAFFLE_PRICE;
            if (++info.mRaffleTimes % Defines.RAFFLE_TIMES_FOR_FREE == 0) info.mRaffleFreeTimes++;
            Reward reward;
            if (info.mRafflePoint >= Defines.RAFFLE_MAX_POINT)
            {
                // The final rewards: type 8 tells the client to show GUIEntityEvent.EventPanelRaffle.FinalRewards.
                info.mRafflePoint -= Defines.RAFFLE_MAX_POINT;
                reward = new Reward { mType = (ushort)RewardType.RT_COUNT };
                Give(p, GUIEntityEvent.EventPanelRaffle.FinalRewards.Select(k => new Reward(RewardType.RT_SKIN, k, 1)));
            }
            else
            {
                reward = GrantReward(p, Draw(rewards, x => x.mChance).mReward, null);
            }
            s.Send(RaffleReply(info, true, reward));
        }

        // ---- QQ yellow VIP ----

        [Handler(NetMessage.MSG_QQ_YELLOW_VIP_REWARD_BEGINNER_RECEIVE)]
        void HandleYellowVipBeginner(Session s, Reader r)
        {
            QQYellowVipRewardInfo got = s.Player.Info.mQQYellowVipRewardInfo;
            if (!s.Account.Info.mQQYellowVipInfo.mVip || got.mBeginnerReceived)
            {
                Refuse(s, "yellow VIP beginner reward " + (got.mBeginnerReceived ? "already received" : "needs VIP"));
                return;
            }
            got.mBeginnerReceived = true;
            ModifyMoney(s.Player, CurrencyType.CRT_SILVER, Defines.QQ_YELLOW_VIP_REWARD_BEGINNER);
            s.Send(new Packet(NetMessage.MSG_QQ_YELLOW_VIP_REWARD_BEGINNER_RECEIVE).U64((ulong)Defines.QQ_YELLOW_VIP_REWARD_BEGINNER, "amount"));
        }

        [Handler(NetMessage.MSG_QQ_YELLOW_VIP_REWARD_DAILY_RECEIVE)]
        void HandleYellowVipDaily(Session s, Reader r)
        {
            QQYellowVipInfo vip = s.Account.Info.mQQYellowVipInfo;
            long amount = Defines.QQ_YELLOW_VIP_REWARD_DAILY_BASE + Defines.QQ_YELLOW_VIP_REWARD_DAILY_EXTRA * Math.Clamp(vip.mLevel, Defines.QQ_YELLOW_VIP_LEVEL_MIN, Defines.QQ_YELLOW_VIP_LEVEL_MAX);
            YellowVipDaily(s, NetMessage.MSG_QQ_YELLOW_VIP_REWARD_DAILY_RECEIVE, vip.mVip, ref s.Player.Info.mQQYellowVipRewardInfo.mDailyReceiveTime, amount);
        }

        [Handler(NetMessage.MSG_QQ_YELLOW_VIP_REWARD_YEAR_DAILY_RECEIVE)]
        void HandleYellowVipYearDaily(Session s, Reader r)
        {
            QQYellowVipInfo vip = s.Account.Info.mQQYellowVipInfo;
            YellowVipDaily(s, NetMessage.MSG_QQ_YELLOW_VIP_REWARD_YEAR_DAILY_RECEIVE, vip.mVip && vip.mYear,
                ref s.Player.Info.mQQYellowVipRewardInfo.mYearDailyReceiveTime, Defines.QQ_YELLOW_VIP_REWARD_YEAR_DAILY);
        }

        [Handler(NetMessage.MSG_QQ_YELLOW_VIP_REWARD_SUPER_DAILY_RECEIVE)]
        void HandleYellowVipSuperDaily(Session s, Reader r)
        {
            QQYellowVipInfo vip = s.Account.Info.mQQYellowVipInfo;
            YellowVipDaily(s, NetMessage.MSG_QQ_YELLOW_VIP_REWARD_SUPER_DAILY_RECEIVE, vip.mVip && vip.mSuper,
                ref s.Player.Info.mQQYellowVipRewardInfo.mSuperDailyReceiveTime, Defines.QQ_YELLOW_VIP_REWARD_SUPER_DAILY);
        }

        void YellowVipDaily(Session s, NetMessage id, bool entitled, ref long time, long amount)
        {
            if (!entitled || Today(time))
            {
                Refuse(s, id + (entitled ? " already received today" : " needs that VIP"));
                return;
            }
            time = Server.Now;
            ModifyMoney(s.Player, CurrencyType.CRT_SILVER, amount);
            s.Send(new Packet(id).I64(time, "time").U64((ulong)amount, "amount"));
        }
    }
}
