/*
 * Reads the daily and monthly leaderboard reset times as two signed 8-byte values, 16 bytes.
 */
using System.IO;

namespace CS
{
    public class ServerInfo
    {
        public long mLeaderboardResetTimeDaly;
        public long mLeaderboardResetTimeMonthly;

        public void Read(BinaryReader br)
        {
            mLeaderboardResetTimeDaly = br.ReadInt64();
            mLeaderboardResetTimeMonthly = br.ReadInt64();
        }
    }
}
