/*
 * Holds named numeric constants for text entries in one class of public static uint fields.
 * TEXT_NONE takes Defines.INVALID_KIND when TextDefines is first initialized, and every other
 * field is a literal. The fields are neither const nor readonly, so any code can reassign them at
 * runtime, and they cannot serve as case labels in a switch statement.
 */
namespace CS
{
    public class TextDefines
    {
        /// <summary>
        /// This is the only field whose value comes from another class instead of a literal.
        /// </summary>
        public static uint TEXT_NONE = Defines.INVALID_KIND;
        public static uint TEXT_NEW_LINE = 10315;
        public static uint TEXT_SPACE = 15199;
        public static uint TEXT_COMMA = 10042;
        public static uint TEXT_COLON = 10274;
        public static uint TEXT_PLUS = 15106;
        public static uint TEXT_OK = 10078;
        public static uint TEXT_CANCEL = 10079;
        public static uint TEXT_PURCHASE = 10071;
        public static uint TEXT_NAME_X_COUNT = 10322;
        public static uint TEXT_X_COUNT = 15168;
        public static uint TEXT_COMPATIBLE = 10041;
        public static uint TEXT_AMMO = 10045;
        public static uint TEXT_COLORED_TEXT = 10073;
        public static uint TEXT_SIZED_TEXT = 10166;
        public static uint TEXT_NOTICE = 10090;
        public static uint TEXT_CONFIRM = 10091;
        public static uint TEXT_NOT_ENOUGH_MONEY = 10092;
        public static uint TEXT_ERROR_UNKNOWN = 10128;
        public static uint TEXT_RECEIVE = 10141;
        public static uint TEXT_RECEIVED = 10142;
        public static uint TEXT_YOURSELF = 10168;
        /// <summary>
        /// TEXT_TIP_BEGIN and TEXT_TIP_END bound a span of 17 IDs counting both ends, 300001
        /// through 300017.
        /// </summary>
        public static uint TEXT_TIP_BEGIN = 300001;
        public static uint TEXT_TIP_END = 300017;
        public static uint TEXT_ACCEPT = 10202;
        public static uint TEXT_REJECT = 10217;
        public static uint TEXT_PARTY_LEADER_ONLY = 10225;
        public static uint TEXT_PLAYER_OFFLINE = 10234;
        public static uint TEXT_YUAN = 10238;
        public static uint TEXT_DEVELOPING = 10242;
        public static uint TEXT_NAN = 10245;
        public static uint TEXT_EMPTY = 10268;
        public static uint TEXT_DEFAULT_SKIN = 20001;
        public static uint TEXT_WEALTH = 10275;
        public static uint TEXT_VALUE = 15024;
        /// <summary>
        /// TEXT_CHAT_CHANNEL_FORMAT and TEXT_CHAT_NAME_FORMAT hold the same ID, so they resolve to
        /// the same entry.
        /// </summary>
        public static uint TEXT_CHAT_CHANNEL_FORMAT = 10288;
        public static uint TEXT_CHAT_NAME_FORMAT = 10288;
        public static uint TEXT_WHISPER_INPUT_PREFIX = 10285;
        public static uint TEXT_WHISPER_TO_LOCAL = 10283;
        public static uint TEXT_WHISPER_TO = 10284;
        /// <summary>
        /// Year and month sit at 10325 and 10326, while day through second run from 15087 to 15090.
        /// </summary>
        public static uint TEXT_YEAR = 10325;
        public static uint TEXT_MONTH = 10326;
        public static uint TEXT_DAY = 15087;
        public static uint TEXT_HOUR = 15088;
        public static uint TEXT_MINUTE = 15089;
        public static uint TEXT_SECOND = 15090;
        public static uint TEXT_INFINITY = 15071;
        public static uint TEXT_SKIN_SET_EFFECT_PREFIX = 15179;
        public static uint TEXT_EXPIRED = 15184;
        public static uint TEXT_CHIP = 15200;
        /// <summary>
        /// The badge and not-active IDs fill 15214 through 15218 but are declared out of numeric
        /// order.
        /// </summary>
        public static uint TEXT_BADGE_LEVEL = 15218;
        public static uint TEXT_BADGE_STAT = 15217;
        public static uint TEXT_BADGE_ABILITY = 15214;
        public static uint TEXT_BADGE_SET = 15215;
        public static uint TEXT_NOT_ACTIVE = 15216;
        public static uint TEXT_LEVEL = 15257;
        public static uint TEXT_EXCHANGE = 15294;
        public static uint TEXT_RANDOM = 15329;
        public static uint TEXT_BADGE = 15330;
        public static uint TEXT_CHARACTER = 15331;
        public static uint TEXT_CHARACTER_SKIN_NAME = 15346;
        /// <summary>
        /// The loot, teammate, doorway and vehicle entries run consecutively from 16001 to 16015.
        /// </summary>
        public static uint TEXT_LOOT_MULTI_ITEM = 16001;
        public static uint TEXT_LOOT_INVENTORY_FULL = 16002;
        public static uint TEXT_LOOT_EQUIP = 16003;
        public static uint TEXT_LOOT_CAPACITY_SHORTAGE_WEAPON = 16004;
        public static uint TEXT_LOOT_DRAW = 16005;
        public static uint TEXT_LOOT_CAPACITY_SHORTAGE_EQUIP = 16006;
        public static uint TEXT_LOOT_STOW = 16007;
        public static uint TEXT_TEAMMATE_REVIVING = 16008;
        public static uint TEXT_TEAMMATE_DOWN = 16009;
        public static uint TEXT_DOORWAY_OPEN = 16010;
        public static uint TEXT_DOORWAY_CLOSE = 16011;
        public static uint TEXT_VEHICLE_DRIVE_GO = 16012;
        public static uint TEXT_VEHICLE_SEAT_GO = 16013;
        public static uint TEXT_VEHICLE_SEAT_OCCUPIED = 16014;
        public static uint TEXT_VEHICLE_DRIVING_BY_HOSTILE = 16015;
        /// <summary>
        /// From 16016 the IDs continue without gaps through 16051 at the end of the class, covering
        /// the countdown, login, online, raffle and recharge entries.
        /// </summary>
        public static uint TEXT_WSTR_COUNTDOWN_N = 16016;
        public static uint TEXT_LOGIN_BONUS_DESCRIPTION = 16017;
        public static uint TEXT_LOGIN_BONUS_LOGIN_DAYS = 16018;
        public static uint TEXT_LOGIN_BONUS_S_DAYS = 16019;
        public static uint TEXT_DAY_S = 16020;
        public static uint TEXT_AC_RECEIVE = 16021;
        public static uint TEXT_AC_RECEIVED = 16022;
        public static uint TEXT_AC_NOT_RECEIVABLE = 16023;
        /// <summary>
        /// Online bonus IDs 16024 and 16025 sit between the login receive-state entries and the
        /// raffle block.
        /// </summary>
        public static uint TEXT_ONLINE_BONUS_DESCRIPTION = 16024;
        public static uint TEXT_ONLINE_BONUS_ONLINE_TIME_TODAY = 16025;
        /// <summary>
        /// The raffle entries take 16026 through 16032.
        /// </summary>
        public static uint TEXT_RAFFLE_DESCRIPTION = 16026;
        public static uint TEXT_RAFFLE_REWARDS = 16027;
        public static uint TEXT_RAFFLE_RAFFLE = 16028;
        public static uint TEXT_RAFFLE_RAFFLE_FREE = 16029;
        public static uint TEXT_RAFFLE_S_DIV_S = 16030;
        public static uint TEXT_RAFFLE_FREE_S_TIMES = 16031;
        public static uint TEXT_RAFFLE_NOT_FREE = 16032;
        /// <summary>
        /// The recharge entries run from 16033 to the end: accumulate 16033 to 16035, daily 16036
        /// and 16037, then leaderboard 16038 to 16051.
        /// </summary>
        public static uint TEXT_RECHARGE_ACCUMULATE_DESCRIPTION = 16033;
        public static uint TEXT_RECHARGE_ACCUMULATE_RECHARGE = 16034;
        public static uint TEXT_RECHARGE_ACCUMULATE_S_CURRENCY = 16035;
        public static uint TEXT_RECHARGE_DAILY_DESCRIPTION = 16036;
        public static uint TEXT_RECHARGE_DAILY_TODAY_RECHARGE = 16037;
        public static uint TEXT_RECHARGE_LEADERBOARD_DESCRIPTION = 16038;
        public static uint TEXT_RECHARGE_LEADERBOARD_ENTIRE = 16039;
        /// <summary>
        /// Each leaderboard tier label has its reward label at the next ID, from 16040/16041
        /// through 16046/16047.
        /// </summary>
        public static uint TEXT_RECHARGE_LEADERBOARD_TIMON = 16040;
        public static uint TEXT_RECHARGE_LEADERBOARD_REWARD_TIMON = 16041;
        public static uint TEXT_RECHARGE_LEADERBOARD_PUMBA = 16042;
        public static uint TEXT_RECHARGE_LEADERBOARD_REWARD_PUMBA = 16043;
        public static uint TEXT_RECHARGE_LEADERBOARD_TIMON_AND_PUMBA = 16044;
        public static uint TEXT_RECHARGE_LEADERBOARD_REWARD_TIMON_AND_PUMBA = 16045;
        public static uint TEXT_RECHARGE_LEADERBOARD_11_TO_30 = 16046;
        public static uint TEXT_RECHARGE_LEADERBOARD_REWARD_11_TO_30 = 16047;
        public static uint TEXT_RECHARGE_LEADERBOARD_RANKING_LOCAL = 16048;
        public static uint TEXT_RECHARGE_LEADERBOARD_RANKINGS = 16049;
        public static uint TEXT_RECHARGE_LEADERBOARD_NAME = 16050;
        public static uint TEXT_RECHARGE_LEADERBOARD_RECHARGE = 16051;
    }
}
