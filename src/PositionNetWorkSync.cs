/*
 * Defines integer-backed enumerations in namespace CS that name message identifiers, bit flags,
 * progress stages, item categories and index slots, with no methods or shared state. Every member
 * has an explicit value, so moving lines never changes a number, and an integer stored or
 * exchanged elsewhere maps back to a name only through these values. Several enums carry a count
 * member equal to the number of members before it, which can serve as an array length or a loop
 * bound. A few give several names the same value, so converting such a number back to a name
 * cannot tell them apart. The enums whose names end in Flags use powers of two, so their members
 * combine with bitwise OR and are tested with AND.
 */
using System.Net.NetworkInformation;
using System.Net.Sockets;
using UnityEngine;

namespace CS
{
    /// <summary>
    /// Message identifiers fall into two numeric runs: a dense one from MSG_NULL at 0 to
    /// MSG_BS_STATUS at 265, and a second one starting at MSG_GM_BEGIN. Because each value is
    /// written out, a new member needs a number that is not already taken. Reusing a number makes
    /// two names equal, and Enum.GetName for that number could return either. The largest value,
    /// 61550, still fits below 65536.
    /// </summary>
    public enum NetMessage
    {
        /// <summary>
        /// As the zero member, MSG_NULL is what default(NetMessage) and an unassigned NetMessage
        /// field hold, so an id that was never set reads as MSG_NULL rather than as a real message.
        /// </summary>
        MSG_NULL = 0,
        MSG_PING = 1,
        MSG_SERVER_LOAD = 2,
        MSG_AUTH_LS_ADBS = 3,
        MSG_AUTH_WS_LS = 4,
        MSG_AUTH_WS_GDBS = 5,
        MSG_AUTH_WS_GLDBS = 6,
        MSG_AUTH_WS_QS = 7,
        MSG_AUTH_BS_QS = 8,
        MSG_AUTH_BS_WS = 9,
        MSG_AUTH_WS_SS = 10,
        MSG_AUTH_SS_MDBS = 11,
        MSG_AUTH_LS_MS = 12,
        MSG_AUTH_WS_MS = 13,
        MSG_AUTH_QS_MS = 14,
        MSG_AUTH_BS_MS = 15,
        MSG_AUTH_SS_MS = 16,
        MSG_AUTH_MS_MDBS = 17,
        MSG_AUTH_MS_MLDBS = 18,
        MSG_AUTH_WBS_MS = 19,
        MSG_ACCOUNT_AUTH = 20,
        MSG_PLAYER_CLEAR = 21,
        MSG_PLAYER_TRANSMIT = 22,
        MSG_PLAYER_LOGIN = 23,
        MSG_PLAYER_KICKED = 24,
        MSG_PLAYER_LOGOUT = 25,
        MSG_PLAYER_LOGIN_QUEUE_POS = 26,
        MSG_PLAYER_JOIN_BATTLE_QUEUE = 27,
        MSG_PLAYER_LEAVE_BATTLE_QUEUE = 28,
        MSG_PARTY_JOIN_BATTLE_QUEUE = 29,
        MSG_PARTY_LEAVE_BATTLE_QUEUE = 30,
        MSG_PLAYERS_IN_BATTLE_QUEUE = 31,
        MSG_ASSIGN_BATTLE = 32,
        MSG_TRANSMIT_PLAYER_BATTLE_INFO = 33,
        MSG_JOIN_BATTLE = 34,
        MSG_LEAVE_BATTLE = 35,
        MSG_DISCONNECT_FROM_BATTLE = 36,
        MSG_PLAYERS_BATTLE_INFO = 37,
        MSG_LOADING_PROGRESS = 38,
        MSG_BATTLE_PRELOADED = 39,
        MSG_BATTLE_LOADED = 40,
        MSG_BATTLE_BEGIN = 41,
        MSG_BATTLE_END = 42,
        MSG_BATTLE_RESULT = 43,
        MSG_BATTLE_CLOSE = 44,
        MSG_SAFE_ZONE_SPAWN = 45,
        MSG_SAFE_ZONE_SHRINK = 46,
        MSG_SAFE_ZONE_STEADY = 47,
        MSG_SAFE_ZONE_STOP = 48,
        MSG_UNITS_POISION = 49,
        MSG_LOOTS_SPAWN = 50,
        MSG_LOOT_SPAWN = 51,
        MSG_LOOT_EXPIRE = 52,
        MSG_GUN_AMMO = 53,
        MSG_UNIT_RECOVER = 54,
        MSG_UNIT_SHIELD_RECOVER = 55,
        MSG_UNIT_DIE = 56,
        MSG_UNIT_RESPAWN = 57,
        MSG_UNIT_FALL = 58,
        MSG_UNIT_CHEAT_FIX = 59,
        MSG_AURA_ADD = 60,
        MSG_AURA_REMOVE = 61,
        MSG_MELEE_HIT_UNIT = 62,
        MSG_MELEE_HIT_CREATURE = 63,
        MSG_BULLETS_FIRE = 64,
        MSG_BULLET_HIT_OBSTACLE = 65,
        MSG_BULLET_HIT_UNIT = 66,
        MSG_BULLET_HIT_VEHICLE = 67,
        MSG_BULLET_HIT_CREATURE = 68,
        MSG_BULLET_EXPLODE = 69,
        MSG_BULLET_EXPLOSION_HIT_OBSTACLE = 70,
        MSG_BULLET_EXPLOSION_HIT_UNIT = 71,
        MSG_BULLET_EXPLOSION_HIT_VEHICLE = 72,
        MSG_BULLET_EXPLOSION_HIT_CREATURE = 73,
        MSG_THROWABLE_STATUS = 74,
        MSG_THROWABLE_EXPLODE = 75,
        MSG_THROWABLE_EXPLOSION_HIT_OBSTACLE = 76,
        MSG_THROWABLE_EXPLOSION_HIT_UNIT = 77,
        MSG_THROWABLE_EXPLOSION_HIT_VEHICLE = 78,
        MSG_THROWABLE_EXPLOSION_HIT_CREATURE = 79,
        MSG_THROWABLE_INCENDIARY_HIT_UNIT = 80,
        MSG_THROWABLE_INCENDIARY_HIT_VEHICLE = 81,
        MSG_THROWABLE_INCENDIARY_HIT_CREATURE = 82,
        MSG_VEHICLES_SPAWN = 83,
        MSG_VEHICLES_STATUS = 84,
        MSG_VEHICLE_SPAWN = 85,
        MSG_VEHICLE_EXPIRE = 86,
        MSG_VEHICLE_RECOVER = 87,
        MSG_VEHICLE_HIT_OBSTACLE = 88,
        MSG_VEHICLE_HIT_UNIT = 89,
        MSG_VEHICLE_HIT_VEHICLE = 90,
        MSG_VEHICLE_HIT_CREATURE = 91,
        MSG_VEHICLE_EXPLODE = 92,
        MSG_VEHICLE_EXPLOSION_HIT_OBSTACLE = 93,
        MSG_VEHICLE_EXPLOSION_HIT_UNIT = 94,
        MSG_VEHICLE_EXPLOSION_HIT_VEHICLE = 95,
        MSG_VEHICLE_EXPLOSION_HIT_CREATURE = 96,
        MSG_CREATURES_STATUS = 97,
        MSG_CREATURE_SPAWN = 98,
        MSG_CREATURE_EXPIRE = 99,
        MSG_CREATURE_PATH = 100,
        MSG_CREATURE_MELEE = 101,
        MSG_CREATURE_TARGET = 102,
        MSG_CREATURE_MELEE_HIT_UNIT = 103,
        MSG_BOTS_STATUS = 104,
        MSG_BOT_SPAWN = 105,
        MSG_BOT_TELEPORT = 106,
        MSG_BOT_PATH = 107,
        MSG_BOT_TARGET = 108,
        MSG_BOT_OPERATE = 109,
        MSG_BOT_OPERATE_STOP = 110,
        MSG_PLAYERS_STATUS = 111,
        MSG_SYNC_STATUS = 112,
        MSG_MOVE = 113,
        MSG_MOVE_STOP = 114,
        MSG_LOOT = 115,
        MSG_DROP = 116,
        MSG_DROP_ALL = 117,
        MSG_MOVE_ITEM = 118,
        MSG_SWITCH_WEAPON = 119,
        MSG_OPERATE = 120,
        MSG_OPERATE_STOP = 121,
        MSG_SPECIAL_OPERATE = 122,
        MSG_RELOAD = 123,
        MSG_RELOAD_STOP = 124,
        MSG_RELOADED = 125,
        MSG_THROW = 126,
        MSG_USE = 127,
        MSG_REVIVE_BEGIN = 128,
        MSG_REVIVE_INTERRUPT = 129,
        MSG_REVIVE_CANCEL = 130,
        MSG_REVIVE_END = 131,
        MSG_OPEN_DOOR = 132,
        MSG_CLOSE_DOOR = 133,
        MSG_MOUNT_VEHICLE = 134,
        MSG_UNMOUNT_VEHICLE = 135,
        MSG_DRIVE_FORWARD_START = 136,
        MSG_DRIVE_FORWARD_END = 137,
        MSG_DRIVE_BACK_START = 138,
        MSG_DRIVE_BACK_END = 139,
        MSG_DRIVE_LEFT_START = 140,
        MSG_DRIVE_LEFT_END = 141,
        MSG_DRIVE_RIGHT_START = 142,
        MSG_DRIVE_RIGHT_END = 143,
        MSG_SPECTATE = 144,
        MSG_BATTLE_CHAT = 145,
        MSG_TUTORIAL_STEP = 146,
        MSG_ZOMBIE_WAVE_PREPARING = 147,
        MSG_ZOMBIE_WAVE_PREPARED = 148,
        MSG_ZOMBIE_WAVE_COUNTDOWN = 149,
        MSG_ACCOUNT_GET = 150,
        MSG_FIRST_RECHARGE_BONUS_RECEIVE = 151,
        MSG_PLAYER_GET = 152,
        MSG_PLAYER_CREATE = 153,
        MSG_PLAYER_LOADED = 154,
        MSG_MONEY_MODIFY = 155,
        MSG_CHARACTER_SELECT = 156,
        MSG_BATTLE_ZOMBIE_PARTICIPATE = 157,
        MSG_QQ_BLUE_VIP_REWARD_BEGINNER_RECEIVE = 158,
        MSG_QQ_BLUE_VIP_REWARD_DAILY_RECEIVE = 159,
        MSG_QQ_BLUE_VIP_REWARD_YEAR_DAILY_RECEIVE = 160,
        MSG_QQ_BLUE_VIP_REWARD_SUPER_DAILY_RECEIVE = 161,
        MSG_QQ_YELLOW_VIP_REWARD_BEGINNER_RECEIVE = 162,
        MSG_QQ_YELLOW_VIP_REWARD_DAILY_RECEIVE = 163,
        MSG_QQ_YELLOW_VIP_REWARD_YEAR_DAILY_RECEIVE = 164,
        MSG_QQ_YELLOW_VIP_REWARD_SUPER_DAILY_RECEIVE = 165,
        MSG_QQ_GAME_REWARD_BEGINNER_RECEIVE = 166,
        MSG_QQ_GAME_REWARD_DAILY_RECEIVE = 167,
        MSG_CURRENCY_EXCHANGE = 168,
        MSG_EXPERIENCE_UPDATE = 169,
        MSG_LADDER_UPDATE = 170,
        MSG_TALENT_UPDATE = 171,
        MSG_CHARACTERS_GET = 172,
        MSG_CHARACTER_ADD = 173,
        MSG_CHARACTER_UNLOCK = 174,
        MSG_CHARACTER_SKINS_GET = 175,
        MSG_CHARACTER_SKIN_ADD = 176,
        MSG_CHARACTER_SKIN_UNLOCK = 177,
        MSG_CHARACTER_SKIN_APPLY = 178,
        MSG_CHESTS_GET = 179,
        MSG_CHEST_ADD = 180,
        MSG_CHEST_PURCHASE = 181,
        MSG_CHEST_OPEN = 182,
        MSG_CHIPS_GET = 183,
        MSG_CHIP_ADD = 184,
        MSG_CHIP_UPDATE = 185,
        MSG_CHIP_EXCHANGE = 186,
        MSG_BADGES_GET = 187,
        MSG_BADGE_ADD = 188,
        MSG_BADGE_LEVEL_UPGRADE = 189,
        MSG_BADGE_RANK_UPGRADE = 190,
        MSG_BADGE_REFORGE = 191,
        MSG_BADGE_REFORGE_CONFIRM = 192,
        MSG_BADGE_SALVAGE = 193,
        MSG_BADGE_SELECT = 194,
        MSG_SKINS_GET = 195,
        MSG_SKIN_ADD = 196,
        MSG_SKIN_UPDATE = 197,
        MSG_SKIN_PURCHASE = 198,
        MSG_SKIN_SALVAGE = 199,
        MSG_SKIN_REFORGE = 200,
        MSG_SKIN_APPLIES_GET = 201,
        MSG_SKIN_APPLY = 202,
        MSG_CONTACT_STATUS = 203,
        MSG_FRIENDS_GET = 204,
        MSG_FRIEND_REMOVE = 205,
        MSG_FRIEND_APPLIES_GET = 206,
        MSG_FRIEND_APPLY = 207,
        MSG_FRIEND_APPLIED = 208,
        MSG_FRIEND_APPLY_APPROVE = 209,
        MSG_FRIEND_APPLY_REJECT = 210,
        MSG_FRIEND_APPLY_REJECTED = 211,
        MSG_PARTY_INVITE = 212,
        MSG_PARTY_INVITE_RESP = 213,
        MSG_PARTY_REJECT = 214,
        MSG_PARTY_ACCEPT = 215,
        MSG_PARTY_ACCEPT_RESP = 216,
        MSG_PARTY_JOIN = 217,
        MSG_PARTY_LEAVE = 218,
        MSG_PARTY_KICK = 219,
        MSG_PARTY_MEMBER_STATUS = 220,
        MSG_PARTY_BATTLE_MODE = 221,
        MSG_PARTY_BATTLE_CONFIRM = 222,
        MSG_PARTY_BATTLE_CONFIRM_RESP = 223,
        MSG_CHAT = 224,
        MSG_PLAYER_STATS = 225,
        MSG_LEADERBOARD_GET = 226,
        MSG_LEADERBOARD_REWARD_RECEIVE = 227,
        MSG_LEADERBOARD_RESET_DAILY = 228,
        MSG_LEADERBOARD_RESET_MONTHLY = 229,
        MSG_WEALTH_UPDATE = 230,
        MSG_NAMEPLATE_UPDATE = 231,
        MSG_QUESTS_GET = 232,
        MSG_QUEST_ADD = 233,
        MSG_QUEST_UPDATE = 234,
        MSG_QUEST_COMPLETE = 235,
        MSG_SIGN = 236,
        MSG_TUTORIAL_MARK = 237,
        MSG_MAILS_GET = 238,
        MSG_MAIL_ADD = 239,
        MSG_MAIL_READ = 240,
        MSG_MAIL_ATTACHMENTS_RECEIVE = 241,
        MSG_MAIL_DELETE = 242,
        MSG_GIFT_PACK_PURCHASE = 243,
        MSG_RECHARGES_GET = 244,
        MSG_LOGIN_DAYS_UPDATE = 245,
        MSG_LOGIN_BONUS_RECEIVE = 246,
        MSG_ONLINE_BONUS_RECEIVE = 247,
        MSG_RECHARGE_DAILY_BONUS_RECEIVE = 248,
        MSG_RECHARGE_ACCUMULATE_BONUS_RECEIVE = 249,
        MSG_RAFFLE = 250,
        MSG_WEAPON_RENT = 251,
        MSG_NEW_DAY = 252,
        MSG_NOTIFY_PLAYER_LOGIN = 253,
        MSG_NOTIFY_PLAYER_LOGOUT = 254,
        MSG_NOTIFY_PLAYER_STATUS = 255,
        MSG_NOTIFY_PLAYER_CONTACTS = 256,
        MSG_NOTIFY_PLAYER_ADD_CONTACT = 257,
        MSG_NOTIFY_PLAYER_REMOVE_CONTACT = 258,
        MSG_NOTIFY_LEADERBOARD_INITIAL_HEAD = 259,
        MSG_NOTIFY_LEADERBOARD_INITIAL = 260,
        MSG_NOTIFY_LEADERBOARD_RESET_DAILY = 261,
        MSG_NOTIFY_LEADERBOARD_RESET_MONTHLY = 262,
        MSG_NOTIFY_LEADERBOARD_UPDATE = 263,
        MSG_WS_STATUS = 264,
        MSG_BS_STATUS = 265,
        /// <summary>
        /// 61440 is 0xF000, which leaves 266 to 61439 unnamed; casting a number from that gap to
        /// NetMessage succeeds but matches no member. From here each member is one above the
        /// previous, up to 61550, so a test such as id &gt;= MSG_GM_BEGIN separates this run from
        /// the first.
        /// </summary>
        MSG_GM_BEGIN = 61440,
        MSG_GM_SERVERS_STATUS = 61441,
        MSG_GM_ANNOUNCEMENT = 61442,
        MSG_GM_KICK_PLAYER = 61443,
        MSG_GM_RECHARGE = 61444,
        MSG_GM_RELOAD_MAILS = 61445,
        /// <summary>
        /// The MSG_DB_ names continue the same count with no new base, so 61446 directly follows
        /// MSG_GM_RELOAD_MAILS at 61445.
        /// </summary>
        MSG_DB_ACCOUNT_AUTH_GET = 61446,
        MSG_DB_ACCOUNT_STATUS_GET = 61447,
        MSG_DB_LAST_LOGIN_SERVER_UPDATE = 61448,
        MSG_DB_LAST_LOGIN_TIME_UPDATE = 61449,
        MSG_DB_LAST_LOGOUT_TIME_UPDATE = 61450,
        MSG_DB_ACCOUNT_GET = 61451,
        MSG_DB_FIRST_RECHARGE_STATUS_UPDATE = 61452,
        MSG_DB_ANTI_ADDICTION_TIME_UPDATE = 61453,
        MSG_DB_PLAYER_GET = 61454,
        MSG_DB_PLAYER_CREATE = 61455,
        MSG_DB_PLAYER_LOADED = 61456,
        MSG_DB_MONEY_MODIFY = 61457,
        MSG_DB_CHARACTER_SELECT = 61458,
        MSG_DB_BATTLE_STATS_UPDATE = 61459,
        MSG_DB_BATTLE_ZOMBIE_PARTICIPATE = 61460,
        MSG_DB_QQ_BLUE_VIP_REWARD_BEGINNER_RECEIVE = 61461,
        MSG_DB_QQ_BLUE_VIP_REWARD_DAILY_RECEIVE = 61462,
        MSG_DB_QQ_BLUE_VIP_REWARD_YEAR_DAILY_RECEIVE = 61463,
        MSG_DB_QQ_BLUE_VIP_REWARD_SUPER_DAILY_RECEIVE = 61464,
        MSG_DB_QQ_YELLOW_VIP_REWARD_BEGINNER_RECEIVE = 61465,
        MSG_DB_QQ_YELLOW_VIP_REWARD_DAILY_RECEIVE = 61466,
        MSG_DB_QQ_YELLOW_VIP_REWARD_YEAR_DAILY_RECEIVE = 61467,
        MSG_DB_QQ_YELLOW_VIP_REWARD_SUPER_DAILY_RECEIVE = 61468,
        MSG_DB_QQ_GAME_REWARD_BEGINNER_RECEIVE = 61469,
        MSG_DB_QQ_GAME_REWARD_DAILY_RECEIVE = 61470,
        MSG_DB_EXPERIENCE_UPDATE = 61471,
        MSG_DB_LADDER_UPDATE = 61472,
        MSG_DB_TALENT_UPDATE = 61473,
        MSG_DB_CHARACTERS_GET = 61474,
        MSG_DB_CHARACTER_ADD = 61475,
        MSG_DB_CHARACTER_BATTLE_STATS_UPDATE = 61476,
        MSG_DB_CHARACTER_SKINS_GET = 61477,
        MSG_DB_CHARACTER_SKIN_ADD = 61478,
        MSG_DB_CHARACTER_SKIN_APPLY = 61479,
        MSG_DB_CHESTS_GET = 61480,
        MSG_DB_CHEST_ADD = 61481,
        MSG_DB_CHEST_REMOVE = 61482,
        MSG_DB_CHEST_PURCHASE = 61483,
        MSG_DB_CHEST_OPEN = 61484,
        MSG_DB_CHIPS_GET = 61485,
        MSG_DB_CHIP_ADD = 61486,
        MSG_DB_CHIP_UPDATE = 61487,
        MSG_DB_BADGES_GET = 61488,
        MSG_DB_BADGE_ADD = 61489,
        MSG_DB_BADGE_LEVEL_UPGRADE = 61490,
        MSG_DB_BADGE_RANK_UPGRADE = 61491,
        MSG_DB_BADGE_REFORGE = 61492,
        MSG_DB_BADGE_SALVAGE = 61493,
        MSG_DB_BADGE_SELECT = 61494,
        MSG_DB_SKINS_GET = 61495,
        MSG_DB_SKIN_ADD = 61496,
        MSG_DB_SKIN_UPDATE = 61497,
        MSG_DB_SKIN_REMOVE = 61498,
        MSG_DB_SKIN_APPLIES_GET = 61499,
        MSG_DB_SKIN_APPLY = 61500,
        MSG_DB_SKIN_UNAPPLY = 61501,
        MSG_DB_FRIENDS_GET = 61502,
        MSG_DB_FRIEND_ADD = 61503,
        MSG_DB_FRIEND_REMOVE = 61504,
        MSG_DB_FRIEND_APPLIES_GET = 61505,
        MSG_DB_FRIEND_APPLY_ADD = 61506,
        MSG_DB_FRIEND_APPLY_REMOVE = 61507,
        MSG_DB_PLAYER_STATS = 61508,
        MSG_DB_PLAYER_LEADERBOARD_UPDATE = 61509,
        MSG_DB_PLAYER_WEALTH_UPDATE = 61510,
        MSG_DB_PLAYER_NAMEPLATE_UPDATE = 61511,
        MSG_DB_QUESTS_GET = 61512,
        MSG_DB_QUEST_ADD = 61513,
        MSG_DB_QUEST_UPDATE = 61514,
        MSG_DB_SIGN = 61515,
        MSG_DB_MAILS_GET = 61516,
        MSG_DB_MAIL_ADD = 61517,
        MSG_DB_MAIL_READ = 61518,
        MSG_DB_MAIL_DELETE = 61519,
        MSG_DB_GIFT_PACK_PURCHASE = 61520,
        MSG_DB_RECHARGES_GET = 61521,
        MSG_DB_LOGIN_DAYS_UPDATE = 61522,
        MSG_DB_LOGIN_BONUS_RECEIVE = 61523,
        MSG_DB_ONLINE_TIME_DAILY_UPDATE = 61524,
        MSG_DB_ONLINE_BONUS_RECEIVE = 61525,
        MSG_DB_RECHARGE_DAILY_BONUS_RECEIVE = 61526,
        MSG_DB_RECHARGE_ACCUMULATE_BONUS_RECEIVE = 61527,
        MSG_DB_RAFFLE = 61528,
        MSG_DB_LOG_PLAY_TIME = 61529,
        MSG_DB_LOG_PLAYER_CREATE = 61530,
        MSG_DB_LOG_PLAYER_BATTLE = 61531,
        MSG_DB_LOG_CHEST_PURCHASE = 61532,
        MSG_DB_LOG_CHEST_OPEN = 61533,
        MSG_DB_LOG_LEADERBOARD_RECEIVE_REWARD = 61534,
        MSG_DB_LOG_SKIN_PURCHASE = 61535,
        MSG_DB_LOG_SKIN_SALVAGE = 61536,
        MSG_DB_LOG_SKIN_REFORGE = 61537,
        MSG_DB_LOG_QUEST_COMPLETE = 61538,
        MSG_DB_LOG_SIGN = 61539,
        MSG_DB_LOG_TUTORIAL = 61540,
        MSG_DB_LOG_MAIL_ATTACHMENTS_RECEIVE = 61541,
        MSG_DB_LOG_GIFT_PACK_PURCHASE = 61542,
        MSG_DB_LOG_RAFFLE = 61543,
        MSG_DB_LOG_WEAPON_RENT = 61544,
        MSG_DB_SERVER_INFO_INITIAL = 61545,
        MSG_DB_LEADERBOARD_INITIAL = 61546,
        MSG_DB_LEADERBOARD_RESET_DAILY = 61547,
        MSG_DB_LEADERBOARD_RESET_MONTHLY = 61548,
        MSG_DB_LEADERBOARD_UPDATE = 61549,
        MSG_DB_LOG_ONLINE_STATUS = 61550
    }

    /// <summary>
    /// NPBF_HEAD is 1 and NPBF_TAIL is 2, so a packet marked as both carries 3, which has no named
    /// member. Test one marker with (flags &amp; NPBF_TAIL) != 0 rather than with equality. No
    /// [Flags] attribute is applied, so ToString on 3 prints "3" instead of the two names.
    /// </summary>
    public enum NetPacketBatchFlags
    {
        NPBF_NONE = 0,
        NPBF_HEAD = 1,
        NPBF_TAIL = 2
    }

    /// <summary>
    /// OF_DESTROYABLE is bit 1 and OF_BULLET_THROUGH is bit 2, so an obstacle with both properties
    /// carries 3 and OF_NONE (0) means neither. Check each property with a bitwise AND.
    /// </summary>
    public enum ObstacleFlags
    {
        OF_NONE = 0,
        OF_DESTROYABLE = 1,
        OF_BULLET_THROUGH = 2
    }

    /// <summary>
    /// Party member stages are numbered 0 to 3 in the listed order. They share numbers with
    /// SocialStatusType, so a cast between the two maps by number alone; for example, PMS_UNREADY
    /// (0) becomes SST_OFFLINE.
    /// </summary>
    public enum PartyMemberStatus
    {
        PMS_UNREADY = 0,
        PMS_READY = 1,
        PMS_BATTLE_QUEUE = 2,
        PMS_BATTLE = 3
    }

    /// <summary>
    /// PBS_NONE is the zero default, and PBS_QUEUE (1) and PBS_BATTLE (2) follow it.
    /// </summary>
    public enum PlayerBattleState
    {
        PBS_NONE = 0,
        PBS_QUEUE = 1,
        PBS_BATTLE = 2
    }

    /// <summary>
    /// Values rise in the listed order, so state &gt;= PlayerState.PS_CREATED holds for PS_CREATED
    /// and PS_LOADED and fails for PS_NONE and PS_UNCREATED. An unset field holds PS_NONE.
    /// </summary>
    public enum PlayerState
    {
        PS_NONE = 0,
        PS_UNCREATED = 1,
        PS_CREATED = 2,
        PS_LOADED = 3
    }

    /// <summary>
    /// PUB_UNKNOWN is 0, so a Publisher that was never assigned reads as unknown rather than as one
    /// of the other three members.
    /// </summary>
    public enum Publisher
    {
        PUB_UNKNOWN = 0,
        PUB_YQ_DEBUG = 1,
        PUB_YQ_QQ = 2,
        PUB_YQ_UNITED = 3
    }

    /// <summary>
    /// Tiers run from QT_COMMON at 0 to QT_ARTIFACT at 5. QT_COUNT is 6, the number of tiers before
    /// it, so it works as the length of an array indexed by tier. It is not itself a tier, and a
    /// loop over tiers stops below it.
    /// </summary>
    public enum Quality
    {
        QT_COMMON = 0,
        QT_UNCOMMON = 1,
        QT_RARE = 2,
        QT_EPIC = 3,
        QT_LEGENDARY = 4,
        QT_ARTIFACT = 5,
        QT_COUNT = 6
    }

    /// <summary>
    /// This is the only member and its value is 0, so default(QuestObjectiveType) is
    /// QOT_BATTLE_RANK.
    /// </summary>
    public enum QuestObjectiveType
    {
        QOT_BATTLE_RANK = 0
    }

    /// <summary>
    /// QUT_DAILY at 0 is also what an unset quest type holds.
    /// </summary>
    public enum QuestType
    {
        QUT_DAILY = 0,
        QUT_WEEKLY = 1
    }

    /// <summary>
    /// Reward states are ordered 0 to 2. RTS_UNRECEIVABLE is the zero default, so a status that was
    /// never set reads as not receivable.
    /// </summary>
    public enum RewardStatus
    {
        RTS_UNRECEIVABLE = 0,
        RTS_RECEIVABLE = 1,
        RTS_RECEIVED = 2
    }

    /// <summary>
    /// RT_NONE at 0 is the default, and the reward kinds run from 1 to 7. RT_COUNT at 8 also counts
    /// RT_NONE, so an array of length RT_COUNT keeps index 0 as well as one slot per kind.
    /// </summary>
    public enum RewardType
    {
        RT_NONE = 0,
        RT_MOENY = 1,
        RT_SKIN = 2,
        RT_CHARACTER = 3,
        RT_CHEST = 4,
        RT_BADGE = 5,
        RT_CHIP = 6,
        RT_CHARACTER_SKIN = 7,
        RT_COUNT = 8
    }

    /// <summary>
    /// Categories run from 0 to 5, and SAT_COUNT at 6 is one past the last, which suits
    /// per-category arrays. There is no none member, so the default value is SAT_MELEE.
    /// </summary>
    public enum SkinApplicableType
    {
        SAT_MELEE = 0,
        SAT_GUN = 1,
        SAT_EQUIPMENT = 2,
        SAT_THROWABLE = 3,
        SAT_CONSUMABLE = 4,
        SAT_VEHICLE = 5,
        SAT_COUNT = 6
    }

    /// <summary>
    /// SA_INVALID at 0 is the default. SA_COUNT at 8 counts SA_INVALID too, so an array of length
    /// SA_COUNT indexed by attribute leaves index 0 for the invalid entry and 1 to 7 for the rest.
    /// </summary>
    public enum SkinAttribute
    {
        SA_INVALID = 0,
        SA_MONEY_BONUS = 1,
        SA_CAPACITY = 2,
        SA_DURABILITY = 3,
        SA_DAMAGE = 4,
        SA_HEALTH = 5,
        SA_VEHICLE_DAMAGE = 6,
        SA_VEHICLE_DURABILITY = 7,
        SA_COUNT = 8
    }

    /// <summary>
    /// Each named flag is its own power of two from 1 to 32, so parts combine with OR. Hiding the
    /// hat and coat gives 2 | 4 = 6, and all six parts together give 63. A part is hidden when
    /// (flags &amp; SHF_HAT) != 0, and SHF_NONE (0) hides nothing.
    /// </summary>
    public enum SkinHideFlags
    {
        SHF_NONE = 0,
        SHF_HAIRSTYLE = 1,
        SHF_HAT = 2,
        SHF_COAT = 4,
        SHF_PANTS = 8,
        SHF_SHOE = 16,
        SHF_GLOVE = 32
    }

    /// <summary>
    /// These are plain values, not bits, so OR-ing two of them yields a different member:
    /// SSE_REVIVE | SSE_REVIVED equals 3, which is SSE_MEDIC. SSE_NONE is the default.
    /// </summary>
    public enum SkinSetEffect
    {
        SSE_NONE = 0,
        SSE_REVIVE = 1,
        SSE_REVIVED = 2,
        SSE_MEDIC = 3
    }

    /// <summary>
    /// SST_OFFLINE is the zero default, so a contact whose status was never set reads as offline.
    /// </summary>
    public enum SocialStatusType
    {
        SST_OFFLINE = 0,
        SST_ONLINE = 1,
        SST_BATTLE_QUEUE = 2,
        SST_BATTLE = 3
    }

    /// <summary>
    /// Count is 2 and counts only Sound and Music. None comes after it with the value 3, so it
    /// falls outside an array of length Count, and indexing such an array with None goes out of
    /// range.
    /// </summary>
    public enum SoundType
    {
        Sound = 0,
        Music = 1,
        Count = 2,
        None = 3
    }

    /// <summary>
    /// Several names share each value here. TDF_COUNT is 5, every name ending in _0 equals 0 and
    /// every name ending in _1 equals 1, and the _1 names exist only for 7 to 15, 17 and 18. A
    /// comparison cannot tell TDF_7_1 from TDF_8_1. ToString or Enum.GetName on 0 or 1 returns one
    /// of the matching names, with no defined choice among them.
    /// </summary>
    public enum TalentDataField
    {
        TDF_COUNT = 5,
        TDF_1_0 = 0,
        TDF_2_0 = 0,
        TDF_3_0 = 0,
        TDF_4_0 = 0,
        TDF_5_0 = 0,
        TDF_6_0 = 0,
        TDF_7_0 = 0,
        TDF_7_1 = 1,
        TDF_8_0 = 0,
        TDF_8_1 = 1,
        TDF_9_0 = 0,
        TDF_9_1 = 1,
        TDF_10_0 = 0,
        TDF_10_1 = 1,
        TDF_11_0 = 0,
        TDF_11_1 = 1,
        TDF_12_0 = 0,
        TDF_12_1 = 1,
        TDF_13_0 = 0,
        TDF_13_1 = 1,
        TDF_14_0 = 0,
        TDF_14_1 = 1,
        TDF_15_0 = 0,
        TDF_15_1 = 1,
        TDF_16_0 = 0,
        TDF_17_0 = 0,
        TDF_17_1 = 1,
        TDF_18_0 = 0,
        TDF_18_1 = 1
    }

    /// <summary>
    /// TK_NONE is the zero default, and each TK_n has the value n, so a number from 1 to 18 maps to
    /// its kind by a direct cast.
    /// </summary>
    public enum TalentKind
    {
        TK_NONE = 0,
        TK_1 = 1,
        TK_2 = 2,
        TK_3 = 3,
        TK_4 = 4,
        TK_5 = 5,
        TK_6 = 6,
        TK_7 = 7,
        TK_8 = 8,
        TK_9 = 9,
        TK_10 = 10,
        TK_11 = 11,
        TK_12 = 12,
        TK_13 = 13,
        TK_14 = 14,
        TK_15 = 15,
        TK_16 = 16,
        TK_17 = 17,
        TK_18 = 18
    }

    /// <summary>
    /// There is no none member, so an unset ThrowableType reads as TT_FRAG_GRENADE.
    /// </summary>
    public enum ThrowableType
    {
        TT_FRAG_GRENADE = 0,
        TT_INCENDIARY_GRENADE = 1,
        TT_SMOKE_GRENADE = 2,
        TT_FLASH_GRENADE = 3
    }

    /// <summary>
    /// Parameter indices run from 0 to 16 in the listed order. Count at 17 sizes an array with one
    /// entry per parameter, and the written numbers, not the names, decide each entry's index.
    /// </summary>
    public enum UnitAnimatorParam
    {
        Run = 0,
        Dead = 1,
        Weapon = 2,
        Switch = 3,
        Fire = 4,
        Fire_Odd = 5,
        Reloading = 6,
        Casting = 7,
        Prepare = 8,
        Wound = 9,
        Combat = 10,
        Posture = 11,
        Posture_Index = 12,
        Down = 13,
        Revive = 14,
        Idle = 15,
        Snipe = 16,
        Count = 17
    }

    /// <summary>
    /// Attachment points run from 0 to 12, and Count at 13 sizes an array with one entry per point.
    /// Each index is the point's written value, so a new point needs 13, and Count then moves to
    /// 14.
    /// </summary>
    public enum UnitDummy
    {
        ArmPoint_Right_0 = 0,
        ArmPoint_Right_1 = 1,
        ArmPoint_Left_0 = 2,
        EquipPoint_Back_Right_0 = 3,
        EquipPoint_Back_Right_1 = 4,
        EquipPoint_Back_Left_0 = 5,
        EquipPoint_Back_Left_1 = 6,
        EquipPoint_Back_Middle = 7,
        EquipPoint_Waist_Right = 8,
        EquipPoint_Waist_Left = 9,
        EquipPoint_Waist_Middle = 10,
        EquipPoint_Helm = 11,
        EquipPoint_Cloth = 12,
        Count = 13
    }

    /// <summary>
    /// There is no none member, so VT_CAR is what an unset field holds.
    /// </summary>
    public enum VehicleType
    {
        VT_CAR = 0,
        VT_TRUCK = 1,
        VT_VAN = 2
    }

    /// <summary>
    /// WS_BEGIN shares 0 with WS_1, and WS_END shares 3 with WS_4, so WS_END is the last slot
    /// itself, not one past it. A loop from WS_BEGIN while s &lt;= WS_END visits the four slots 0
    /// to 3, while a loop using &lt; WS_END skips WS_4. Printing slot 0 may show either name.
    /// </summary>
    public enum WeaponSlot
    {
        WS_BEGIN = 0,
        WS_1 = 0,
        WS_2 = 1,
        WS_3 = 2,
        WS_4 = 3,
        WS_END = 3
    }

    /// <summary>
    /// WSF_NONE at 0 is the default, so a weapon with no special function needs no assignment, and
    /// WSF_SNIPE is the only other member, at 1.
    /// </summary>
    public enum WeaponSpecialFunction
    {
        WSF_NONE = 0,
        WSF_SNIPE = 1
    }
}
