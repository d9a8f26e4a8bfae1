/*
 * Records recharge entries and sums their money three ways: by the calendar month of a given time,
 * within a time range, and overall. An empty record sums to 0.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CS {
    public class RechargeManager {
        protected List<RechargeInfo> mRecharges = new List<RechargeInfo>();
        public RechargeManager() {
        }

        public void Clear() {
            mRecharges.Clear();
        }

        public void AddRecharge(RechargeInfo r) {
            mRecharges.Add(r);
        }

        public List<RechargeInfo> GetRecharges() {
            return mRecharges;
        }

        public long GetMonthTotalRecharge(long time, int timeZone) {
            long money = 0;
            foreach(var r in mRecharges) {
                // Whether two times fall in the same month is decided by Utility.IsSameMonth with
                // the supplied time zone.
                if(Utility.IsSameMonth(r.mTime, time, timeZone)) {
                    money += r.mMoney;
                }
            }
            return money;
        }

        public long GetTotalRecharge(long begin, long end) {
            long money = 0;
            foreach(var r in mRecharges) {
                // Both ends of the range are inclusive, so an entry timed exactly at begin or end
                // is counted.
                if(r.mTime >= begin && r.mTime <= end) {
                    money += r.mMoney;
                }
            }
            return money;
        }

        public long GetTotalRecharge() {
            long money = 0;
            foreach(var r in mRecharges) {
                money += r.mMoney;
            }
            return money;
        }
    }
}
