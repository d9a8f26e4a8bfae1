// Stand-in for the game's world server, battle area (no server code exists here): the battle queue alone or as a
// party's leader (27-30, the count 31); after the settings' queue time the queued players of a mode go into one
// battle of the battle server (MSG_ASSIGN_BATTLE with its address); a player's battle result (43) with the money,
// experience and ladder points it earns, which are added to the player.
using System;
using System.Collections.Generic;
using System.Linq;
using CS;

namespace GameServer
{
    /// <summary>One queue request: a player alone, or a party (leader first).</summary>
    public sealed class BattleQueueEntry
    {
        public BattleMode Mode;
        public IList<ServerPlayer> Players;
        public bool Party;
    }

    public sealed partial class ServerPlayer
    {
        /// <summary>The queue request the player is in, or null.</summary>
        public BattleQueueEntry Queued;
        /// <summary>The battle the player was assigned to, until its result.</summary>
        public ServerBattle Battle;
    }

    public sealed partial class WorldServer
    {
        readonly List<BattleQueueEntry> mBattleQueue = new List<BattleQueueEntry>();

        /// <summary>The party of a player, leader first, or null when not in one.</summary>
        static IList<ServerPlayer> PartyOf(ServerPlayer p) =>
            p.Party == null ? null : p.Party.Members.OrderBy(m => m != p.Party.Leader).ToList();

        [Setup]
        void SetupBattle() => SessionClosed += s => { if (s.Player?.Queued != null) LeaveBattleQueue(s.Player.Queued, null); };

        /// <summary>Players a battle of the mode holds at most (the queue window shows min-max).</summary>
        public static ushort MaxBattlePlayers(BattleMode mode) =>
            (ushort)(mode == BattleMode.BM_ZOMBIE ? 4 : mode == BattleMode.BM_DEATHMATCH ? 8 : 50);

        [Handler(NetMessage.MSG_PLAYER_JOIN_BATTLE_QUEUE)]
        void HandlePlayerJoinBattleQueue(Session s, Reader r) =>
            JoinBattleQueue(s.Player, (BattleMode)r.U16("mode"), new[] { s.Player }, NetMessage.MSG_PLAYER_JOIN_BATTLE_QUEUE);

        [Handler(NetMessage.MSG_PARTY_JOIN_BATTLE_QUEUE)]
        void HandlePartyJoinBattleQueue(Session s, Reader r)
        {
            BattleMode mode = (BattleMode)r.U16("mode");
            IList<ServerPlayer> party = PartyOf(s.Player);
            if (party == null || party[0] != s.Player)
                s.Send(new Packet(NetMessage.MSG_PARTY_JOIN_BATTLE_QUEUE).Ec(ServerErrors.ERR_BATTLE_NOT_QUEUED));
            else
                JoinBattleQueue(s.Player, mode, party, NetMessage.MSG_PARTY_JOIN_BATTLE_QUEUE);
        }

        [Handler(NetMessage.MSG_PLAYER_LEAVE_BATTLE_QUEUE)]
        void HandlePlayerLeaveBattleQueue(Session s, Reader r)
        {
            BattleQueueEntry e = s.Player.Queued;
            if (e == null || e.Party) s.Send(new Packet(NetMessage.MSG_PLAYER_LEAVE_BATTLE_QUEUE).Ec(ServerErrors.ERR_BATTLE_NOT_QUEUED));
            else LeaveBattleQueue(e, NetMessage.MSG_PLAYER_LEAVE_BATTLE_QUEUE);
        }

        [Handler(NetMessage.MSG_PARTY_LEAVE_BATTLE_QUEUE)]
        void HandlePartyLeaveBattleQueue(Session s, Reader r)
        {
            BattleQueueEntry e = s.Player.Queued;
            if (e == null || !e.Party || e.Players[0] != s.Player) s.Send(new Packet(NetMessage.MSG_PARTY_LEAVE_BATTLE_QUEUE).Ec(ServerErrors.ERR_BATTLE_NOT_QUEUED));
            else LeaveBattleQueue(e, NetMessage.MSG_PARTY_LEAVE_BATTLE_QUEUE);
        }

        /// <summary>Survival solo or squad, deathmatch and zombie can be queued for; a party only for a partyable mode
        /// it fits. Zombie has a daily limit per player.</summary>
        void JoinBattleQueue(ServerPlayer from, BattleMode mode, IList<ServerPlayer> players, NetMessage reply)
        {
            NetErrorCode ec = NetErrorCode.ERR_NULL;
            bool party = reply == NetMessage.MSG_PARTY_JOIN_BATTLE_QUEUE;
            if (!(mode == BattleMode.BM_SURVIVAL_SOLO || mode == BattleMode.BM_SURVIVAL_SQUAD || mode == BattleMode.BM_DEATHMATCH || mode == BattleMode.BM_ZOMBIE)
                || party && (!Utility.IsPartyableBattleMode(mode) || players.Count > Utility.GetBattleModePartySize(mode)))
                ec = ServerErrors.ERR_BATTLE_MODE;
            else if (players.Any(p => p.Queued != null || p.Battle != null))
                ec = ServerErrors.ERR_BATTLE_QUEUED;
            else if (mode == BattleMode.BM_ZOMBIE && players.Any(p => ZombieTimesDaily(p) >= Defines.BATTLE_ZOMBIE_TIMES_LIMIT_DAILY))
                ec = NetErrorCode.ERR_JOIN_BATTLE_QUEUE_DAILY_LIMIT;
            if (ec != NetErrorCode.ERR_NULL)
            {
                Send(from, new Packet(reply).Ec(ec));
                return;
            }
            BattleQueueEntry e = new BattleQueueEntry { Mode = mode, Players = players, Party = party };
            mBattleQueue.Add(e);
            foreach (ServerPlayer p in players)
            {
                p.Queued = e;
                p.Activity = SocialStatusType.SST_BATTLE_QUEUE;
                Send(p, new Packet(reply).Ec(NetErrorCode.ERR_NULL).U16((ushort)mode, "mode").U16(1, "min").U16(MaxBattlePlayers(mode), "max")
                    .U32((uint)QueuedPlayers(mode).Count(), "n"));
            }
            SendBattleQueueCount(mode);
            Server.After(Server.Settings.BattleQueueTime, () => AssignBattle(e));
        }

        void LeaveBattleQueue(BattleQueueEntry e, NetMessage? reply)
        {
            mBattleQueue.Remove(e);
            foreach (ServerPlayer p in e.Players)
            {
                p.Queued = null;
                p.Activity = SocialStatusType.SST_ONLINE;
                if (reply != null) Send(p, new Packet(reply.Value).Ec(NetErrorCode.ERR_NULL));
            }
            SendBattleQueueCount(e.Mode);
        }

        IEnumerable<ServerPlayer> QueuedPlayers(BattleMode mode) => mBattleQueue.Where(e => e.Mode == mode).SelectMany(e => e.Players);

        void SendBattleQueueCount(BattleMode mode)
        {
            Packet count = new Packet(NetMessage.MSG_PLAYERS_IN_BATTLE_QUEUE).U32((uint)QueuedPlayers(mode).Count(), "n");
            foreach (ServerPlayer p in QueuedPlayers(mode)) Send(p, count);
        }

        uint ZombieTimesDaily(ServerPlayer p) =>
            Utility.IsSameDay(p.Info.mBattleZombieTime, Server.Now, Server.Settings.TimeZone) ? p.Info.mBattleZombieTimesDaily : 0;

        /// <summary>The queue time of an entry is over: it and the requests of its mode queued after it (as many as the
        /// mode holds) make a battle, a team per request (zombie: one team); each player is sent there.</summary>
        void AssignBattle(BattleQueueEntry first)
        {
            if (!mBattleQueue.Contains(first)) return;
            List<BattleQueueEntry> entries = new List<BattleQueueEntry>();
            int n = 0;
            foreach (BattleQueueEntry e in mBattleQueue.Where(x => x.Mode == first.Mode))
                if (n + e.Players.Count <= MaxBattlePlayers(first.Mode)) { entries.Add(e); n += e.Players.Count; }
            mBattleQueue.RemoveAll(entries.Contains);
            IList<IList<ServerPlayer>> teams = first.Mode == BattleMode.BM_ZOMBIE
                ? new IList<ServerPlayer>[] { entries.SelectMany(e => e.Players).ToList() } : entries.Select(e => e.Players).ToList();
            ServerBattle b = Server.Battle.Create(first.Mode, teams);
            foreach (BattlePlayer bp in b.Players)
            {
                ServerPlayer p = bp.Player;
                p.Queued = null;
                p.Battle = b;
                p.Activity = SocialStatusType.SST_BATTLE;
                if (b.Mode == BattleMode.BM_ZOMBIE)
                {
                    p.Info.mBattleZombieTimesDaily = ZombieTimesDaily(p) + 1;
                    p.Info.mBattleZombieTime = Server.Now;
                    Send(p, new Packet(NetMessage.MSG_BATTLE_ZOMBIE_PARTICIPATE).I64(p.Info.mBattleZombieTime, "time").U32(p.Info.mBattleZombieTimesDaily, "timesDaily"));
                }
                Send(p, new Packet(NetMessage.MSG_ASSIGN_BATTLE).AStr(Server.Settings.Host, "host").U32((uint)Server.Battle.Port, "port").U32(b.Id, "battle"));
            }
            SendBattleQueueCount(first.Mode);
        }

        /// <summary>The rewards of a player's battle, from the score tables (block 1: by rank, 2: by kills, 3: by seconds
        /// survived): experience (up to the daily limit), ladder points (survival solo and squad), rating; silver is
        /// twice the experience earned. MSG_BATTLE_RESULT, then the profile's counters, money, experience and ladder.</summary>
        public void SendBattleResult(BattlePlayer bp)
        {
            ServerPlayer p = bp.Player;
            ServerBattle b = bp.Battle;
            PlayerInfo i = p.Info;
            PlayerBattleScore s = bp.Score;
            long exp = Score(LevelDataManager.Instance.GetScoreDataManager(), s);
            s.mMoney = exp * 2;
            if (!Utility.IsSameDay(i.mExperienceReceiveTime, Server.Now, Server.Settings.TimeZone)) i.mExperienceReceiveDaily = 0;
            s.mExperience = Math.Max(0, Math.Min(exp, Defines.EXPERIENCE_RECEIVE_LIMIT_DAILY - i.mExperienceReceiveDaily));
            bool ladder = b.Mode == BattleMode.BM_SURVIVAL_SOLO || b.Mode == BattleMode.BM_SURVIVAL_SQUAD;
            s.mLadderPoint = ladder ? Score(LadderDataManager.Instance.GetScoreDataManager(), s) : 0;
            s.mRating = (uint)Math.Max(0, Score(BattleRatingDataManager.Instance.GetScoreDataManager(), s));
            PlayerBattleResult result = new PlayerBattleResult { mBattle = b.Id, mMode = b.Info.mMode, mTime = Server.Now, mBattleSize = (ushort)b.Players.Count,
                mNumTeams = b.NumTeams, mData = b.Mode == BattleMode.BM_ZOMBIE ? b.MaxWave : 0, mCharacter = bp.Unit.Kind, mBattleScore = s };
            Send(p, new Packet(NetMessage.MSG_BATTLE_RESULT).PlayerBattleResult(result).I64(s.mMoney, "money").I64(s.mExperience, "exp").I64(s.mLadderPoint, "ladder"));

            RecordBattle(p, result);
            QuestBattleRank(p, s.mRank);
            p.Battle = null;
            p.Activity = SocialStatusType.SST_ONLINE;
            ModifyMoney(p, CurrencyType.CRT_SILVER, s.mMoney);
            i.mExperience += s.mExperience;
            i.mExperienceReceiveDaily += s.mExperience;
            i.mExperienceReceiveTime = Server.Now;
            if (LevelDataManager.Instance.GetMaxLevel() > 0) i.mLevel = LevelDataManager.Instance.GetLevel(i.mExperience);
            Send(p, new Packet(NetMessage.MSG_EXPERIENCE_UPDATE).U16(i.mLevel, "level").I64(i.mExperience, "exp").I64(i.mExperienceReceiveDaily, "daily")
                .I64(i.mExperienceReceiveTime, "time"));
            if (!ladder) return;
            bool solo = b.Mode == BattleMode.BM_SURVIVAL_SOLO;
            long point = Math.Max(0, (solo ? i.mLadderPointSolo : i.mLadderPointSquad) + s.mLadderPoint);
            ushort rank = LadderDataManager.Instance.GetMaxRank() > 0 ? LadderDataManager.Instance.GetRank(point) : Defines.DEFAULT_LADDER_RANK;
            if (solo) { i.mLadderPointSolo = point; i.mLadderRankSolo = rank; i.mLadderRankTopSolo = Math.Max(i.mLadderRankTopSolo, rank); }
            else { i.mLadderPointSquad = point; i.mLadderRankSquad = rank; i.mLadderRankTopSquad = Math.Max(i.mLadderRankTopSquad, rank); }
            Send(p, new Packet(NetMessage.MSG_LADDER_UPDATE).U16(b.Info.mMode, "mode").U16(rank, "rank").I64(point, "point")
                .U16(solo ? i.mLadderRankTopSolo : i.mLadderRankTopSquad, "top"));
        }

        static long Score(ScoreDataManager table, PlayerBattleScore s) =>
            table.GetScore(1, s.mRank) + table.GetScore(2, s.mKills) + table.GetScore(3, s.mTimeSurvived);

        /// <summary>The profile's battle counters, as the client counts them on the same result.</summary>
        void RecordBattle(ServerPlayer p, PlayerBattleResult r)
        {
            PlayerInfo i = p.Info;
            LeaderboardInfo l = i.mLeaderboardInfo;
            PlayerBattleScore s = r.mBattleScore;
            bool win = s.mRank == 1, top = s.mRank <= Defines.BATTLE_SCORE_TOP_RANK;
            CharacterInstance c = p.GetCharacter(r.mCharacter);
            switch ((BattleMode)r.mMode)
            {
                case BattleMode.BM_SURVIVAL_SOLO:
                    i.mBattlesSolo++; if (win) i.mWinsSolo++; if (top) i.mTopsSolo++;
                    i.mRatingSolo += s.mRating; i.mHealSolo += s.mHeal;
                    Add(ref i.mKillsSolo, ref i.mMaxKillsSingleBattleSolo, s.mKills);
                    Add(ref i.mDamageSolo, ref i.mMaxDamageSingleBattleSolo, s.mDamage);
                    Add(ref i.mTimeSurvivedSolo, ref i.mMaxTimeSurvivedSingleBattleSolo, s.mTimeSurvived);
                    Add(ref i.mTraveledSolo, ref i.mMaxTraveledSingleBattleSolo, s.mTraveled);
                    if (c != null) { c.mBattlesSolo++; if (win) c.mWinsSolo++; }
                    if (win) { l.mWinsSoloDaily++; l.mWinsSoloMonthly++; }
                    Add(ref l.mKillsSoloDaily, ref l.mMostKillsSoloDaily, s.mKills);
                    Add(ref l.mKillsSoloMonthly, ref l.mMostKillsSoloMonthly, s.mKills);
                    break;
                case BattleMode.BM_SURVIVAL_SQUAD:
                    i.mBattlesSquad++; if (win) i.mWinsSquad++; if (top) i.mTopsSquad++;
                    i.mRatingSquad += s.mRating; i.mHealSquad += s.mHeal;
                    Add(ref i.mKillsSquad, ref i.mMaxKillsSingleBattleSquad, s.mKills);
                    Add(ref i.mDamageSquad, ref i.mMaxDamageSingleBattleSquad, s.mDamage);
                    Add(ref i.mTimeSurvivedSquad, ref i.mMaxTimeSurvivedSingleBattleSquad, s.mTimeSurvived);
                    Add(ref i.mTraveledSquad, ref i.mMaxTraveledSingleBattleSquad, s.mTraveled);
                    if (c != null) { c.mBattlesSquad++; if (win) c.mWinsSquad++; }
                    if (win) { l.mWinsSquadDaily++; l.mWinsSquadMonthly++; }
                    Add(ref l.mKillsSquadDaily, ref l.mMostKillsSquadDaily, s.mKills);
                    Add(ref l.mKillsSquadMonthly, ref l.mMostKillsSquadMonthly, s.mKills);
                    break;
                case BattleMode.BM_DEATHMATCH:
                    i.mBattlesDeathmatch++; if (win) i.mWinsDeathmatch++; i.mKillsDeathmatch += s.mKills;
                    break;
                case BattleMode.BM_ZOMBIE:
                    i.mBattlesZombie++; if (s.mRank >= r.mData) i.mWinsZombie++; i.mKillsZombie += s.mKills;
                    break;
                case BattleMode.BM_TUTORIAL:
                    i.mTutored = true; i.mBattlesTutorial++;
                    break;
            }
        }

        static void Add(ref uint total, ref uint max, uint v) { total += v; if (max < v) max = v; }
        static void Add(ref float total, ref float max, float v) { total += v; if (max < v) max = v; }
    }
}
