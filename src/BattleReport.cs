/*
 * Stores one battle's outcome and rewards, and keeps such reports indexed by battle ID.
 * BattleReportManager.CreateReport builds a report for a battle and files it under battle.GetID().
 * Callers then fill it through RecordResult and RecordReward, and read it back through GetReport
 * and the getters.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CS
{
    public class BattleReport
    {
        protected PlayerBattleResult mResult;
        protected long mMoney;
        protected long mExperience;
        protected long mLadderPoint;

        /// <summary>
        /// The battle argument is not kept. The report holds a default result and zero rewards
        /// until the Record calls fill it.
        /// </summary>
        public BattleReport(Battle battle)
        {

        }

        public void RecordResult(PlayerBattleResult result)
        {
            mResult = result;
        }

        public PlayerBattleResult GetResult()
        {
            return mResult;
        }

        public void RecordReward(long money, long experience, long ladderPoint)
        {
            mMoney = money;
            mExperience = experience;
            mLadderPoint = ladderPoint;
        }

        public long GetMoney()
        {
            return mMoney;
        }

        public long GetExperience()
        {
            return mExperience;
        }

        public long GetLadderPoint()
        {
            return mLadderPoint;
        }
    }

    public class BattleReportManager
    {
        protected Dictionary<uint, BattleReport> mReports = new Dictionary<uint, BattleReport>();

        public BattleReportManager()
        {

        }

        public BattleReport CreateReport(Battle battle)
        {
            BattleReport newReport = new BattleReport(battle);
            // Assigning through the indexer replaces any earlier report for the same battle ID
            // instead of throwing.
            mReports[battle.GetID()] = newReport;
            return newReport;
        }

        public BattleReport GetReport(uint id)
        {
            BattleReport report = null;
            // When the ID is unknown, TryGetValue leaves report null, so the caller gets null
            // rather than an exception.
            mReports.TryGetValue(id, out report);
            return report;
        }
    }
}
