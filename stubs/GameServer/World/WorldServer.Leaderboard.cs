// Stand-in for the game's world server, leaderboard area (no server code exists here): boards ranked from the players
// the server holds (their LeaderboardInfo counters, wealth, recharges), the previous period's boards kept at each
// daily / monthly reset, and the reward of the previous period's rank.
using System.Collections.Generic;
using System.Linq;
using CS;

namespace GameServer
{
    public sealed partial class WorldServer
    {
        /// <summary>Rows of a page: the hall's window shows 5 (GUIEntityLeaderboard), the recharge event's board 7.</summary>
        const int LEADERBOARD_PAGE = 5;
        /// <summary>The recharge event's board (GUIEntityEvent asks for type 13): players by the gold they recharged.</summary>
        const ushort LEADERBOARD_RECHARGE = 13;

        readonly Dictionary<ushort, List<(ServerPlayer P, uint[] D)>> mLeaderboardsPrev = new Dictionary<ushort, List<(ServerPlayer, uint[])>>();
        long mLeaderboardResetDaily, mLeaderboardResetMonthly;

        [Setup]
        void SetupLeaderboard()
        {
            mLeaderboardResetDaily = Server.NextDailyReset();
            mLeaderboardResetMonthly = Server.NextMonthlyReset();
            PlayerLoading += s => RollLeaderboards();
        }

        /// <summary>Request (prev, type, page); reply u16 prev, u16 type, u16 page, u16 n, n×LeaderboardItem and, for the
        /// current period, u16 own rank (0 = not on the board).</summary>
        [Handler(NetMessage.MSG_LEADERBOARD_GET)]
        void HandleLeaderboardGet(Session s, Reader r)
        {
            ushort prev = r.U16("prev"), type = r.U16("type"), page = r.U16("page");
            RollLeaderboards();
            List<(ServerPlayer P, uint[] D)> board;
            if (prev == (ushort)LeaderboardPrev.PRE_FALSE) board = LeaderboardRows(type);
            else if (!mLeaderboardsPrev.TryGetValue(type, out board)) board = new List<(ServerPlayer, uint[])>();
            int size = type == LEADERBOARD_RECHARGE ? Defines.LEADERBOARD_PAGE_SIZE : LEADERBOARD_PAGE;
            List<(ServerPlayer P, uint[] D)> rows = board.Skip(page * size).Take(size).ToList();
            Packet pk = new Packet(NetMessage.MSG_LEADERBOARD_GET).U16(prev, "prev").U16(type, "type").U16(page, "page").U16((ushort)rows.Count, "n");
            foreach ((ServerPlayer P, uint[] D) x in rows) pk.LeaderboardItem(x.P, x.D[0], x.D[1], x.D[2]);
            if (prev == (ushort)LeaderboardPrev.PRE_FALSE) pk.U16((ushort)(board.FindIndex(x => x.P == s.Player) + 1), "myRank");
            s.Send(pk);
        }

        /// <summary>The silver of Defines.LeaderboardReward for the previous period's rank (columns: ranks 1, 2, 3, 4–20,
        /// above 20), once a period; no reply when there is nothing to receive.</summary>
        [Handler(NetMessage.MSG_LEADERBOARD_REWARD_RECEIVE)]
        void HandleLeaderboardRewardReceive(Session s, Reader r)
        {
            ushort type = r.U16("type");
            RollLeaderboards();
            LeaderboardInfo l = s.Player.Info.mLeaderboardInfo;
            if (type >= (ushort)LeaderboardType.LT_COUNT || l.mRankPrev[type] == 0 || l.mRewardReceived[type]) return;
            int rank = l.mRankPrev[type];
            l.mRewardReceived[type] = true;
            ModifyMoney(s.Player, CurrencyType.CRT_SILVER, Defines.LeaderboardReward[type, rank <= 3 ? rank - 1 : rank <= 20 ? 3 : 4]);
            s.Send(new Packet(NetMessage.MSG_LEADERBOARD_REWARD_RECEIVE).U16(type, "type"));
        }

        /// <summary>A board now: players with a non-zero ranked value, best first (ties by guid), at most
        /// Defines.LEADERBOARD_SIZE; data as the window's columns (ranked value, the other one, kills).</summary>
        List<(ServerPlayer P, uint[] D)> LeaderboardRows(ushort type) =>
            Server.Accounts.Values.Where(a => a.Player != null).Select(a => (P: a.Player, D: LeaderboardData(a.Player, type)))
                .Where(x => x.D[0] > 0).OrderByDescending(x => x.D[0]).ThenBy(x => x.P.Guid).Take(Defines.LEADERBOARD_SIZE).ToList();

        static uint[] LeaderboardData(ServerPlayer p, ushort type)
        {
            LeaderboardInfo l = p.Info.mLeaderboardInfo;
            if (type == (ushort)LeaderboardType.LT_COMPOSITE) return new[] { p.Info.mWealth, 0u, 0u };
            if (type >= (ushort)LeaderboardType.LT_COUNT) return new[] { (uint)p.Recharges.Sum(x => x.mMoney), 0u, 0u };
            uint[][] groups =
            {
                new[] { l.mWinsSoloDaily, l.mMostKillsSoloDaily, l.mKillsSoloDaily }, new[] { l.mWinsSoloMonthly, l.mMostKillsSoloMonthly, l.mKillsSoloMonthly },
                new[] { l.mWinsDuoDaily, l.mMostKillsDuoDaily, l.mKillsDuoDaily }, new[] { l.mWinsDuoMonthly, l.mMostKillsDuoMonthly, l.mKillsDuoMonthly },
                new[] { l.mWinsSquadDaily, l.mMostKillsSquadDaily, l.mKillsSquadDaily }, new[] { l.mWinsSquadMonthly, l.mMostKillsSquadMonthly, l.mKillsSquadMonthly },
            };
            uint[] g = groups[type / 2];   // LeaderboardType: wins/most kills alternate, daily/monthly pairs, solo/duo/squad
            return type % 2 == 0 ? g : new[] { g[1], g[0], g[2] };
        }

        void RollLeaderboards()
        {
            if (Server.Now >= mLeaderboardResetDaily) ResetLeaderboards(false);
            if (Server.Now >= mLeaderboardResetMonthly) ResetLeaderboards(true);
        }

        /// <summary>Ends the daily (with the composite board) or monthly period: its boards become the previous period's,
        /// each player's rank there goes to mRankPrev (a reward to receive) and mTopRank, the period's counters restart,
        /// and online players get MSG_LEADERBOARD_RESET_DAILY / MONTHLY (reset time, LeaderboardInfo). Runs when the
        /// reset time has passed; a test may call it to end a period now.</summary>
        public void ResetLeaderboards(bool monthly)
        {
            List<ServerPlayer> players = Server.Accounts.Values.Select(a => a.Player).Where(p => p != null).ToList();
            IEnumerable<int> types = Enumerable.Range(0, (int)LeaderboardType.LT_COUNT).Where(t => t / 2 % 2 == (monthly ? 1 : 0));
            foreach (ushort type in (monthly ? types : types.Append((int)LeaderboardType.LT_COMPOSITE)).Select(t => (ushort)t))
            {
                List<(ServerPlayer P, uint[] D)> board = LeaderboardRows(type);
                mLeaderboardsPrev[type] = board;
                foreach (ServerPlayer p in players)
                {
                    LeaderboardInfo l = p.Info.mLeaderboardInfo;
                    ushort rank = (ushort)(board.FindIndex(x => x.P == p) + 1);
                    l.mRankPrev[type] = rank;
                    if (type >= (ushort)LeaderboardType.LT_COUNT) continue;
                    l.mRewardReceived[type] = false;
                    if (rank != 0 && (l.mTopRank[type] == 0 || rank < l.mTopRank[type])) l.mTopRank[type] = rank;
                }
            }
            long next = monthly ? Server.NextMonthlyReset() : Server.NextDailyReset();
            if (monthly) mLeaderboardResetMonthly = next; else mLeaderboardResetDaily = next;
            foreach (ServerPlayer p in players)
            {
                LeaderboardInfo l = p.Info.mLeaderboardInfo;
                if (monthly)
                {
                    l.mResetTimeMonthly = next;
                    l.mWinsSoloMonthly = l.mMostKillsSoloMonthly = l.mKillsSoloMonthly = l.mWinsDuoMonthly = l.mMostKillsDuoMonthly = l.mKillsDuoMonthly
                        = l.mWinsSquadMonthly = l.mMostKillsSquadMonthly = l.mKillsSquadMonthly = 0;
                }
                else
                {
                    l.mResetTimeDaily = next;
                    l.mWinsSoloDaily = l.mMostKillsSoloDaily = l.mKillsSoloDaily = l.mWinsDuoDaily = l.mMostKillsDuoDaily = l.mKillsDuoDaily
                        = l.mWinsSquadDaily = l.mMostKillsSquadDaily = l.mKillsSquadDaily = 0;
                }
                Send(p, new Packet(monthly ? NetMessage.MSG_LEADERBOARD_RESET_MONTHLY : NetMessage.MSG_LEADERBOARD_RESET_DAILY).I64(next, "resetTime").LeaderboardInfo(l));
            }
        }
    }
}
