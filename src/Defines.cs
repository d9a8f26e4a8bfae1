/*
 * Gathers the shared constants and plain records the client reads: tuning values, limits, format
 * templates, colors and lookup tables in Defines and a few small static classes, plus
 * reward-bearing records for quests, sign-in, gift packs, bonuses and raffles. Reward is the
 * common unit, a type code plus REWARD_DATA_SIZE uint values, filled from either a BinaryReader or
 * a split text row. AccountInfo, LeaderboardInfo and the VIP and reward-info classes each fill
 * themselves from a BinaryReader in one fixed field order, and AccountInfo calls the nested VIP
 * reads in the middle of its own, so its byte layout is the concatenation of those calls. Array
 * lengths in these records come from Defines constants when each object is constructed, so a
 * constant sets both an array's size and how much its Read consumes.
 */
using UnityEngine;

namespace CS
{
	/// <summary>
	/// Both sub-objects are created with the record, so mObjective and mReward are non-null unless
	/// something reassigns them.
	/// </summary>
	public class QuestData
	{
		public uint mKind;
		public string mName;
		public ushort mType;
		public QuestObjective mObjective = new QuestObjective();
		public Reward mReward = new Reward();
	}

	public class SignData
	{
		public ushort mDay;
		/// <summary>
		/// Starts empty and has no size cap here, unlike the fixed-length reward arrays in the
		/// other records.
		/// </summary>
		public System.Collections.Generic.List<Reward> mRewards = new System.Collections.Generic.List<Reward>();
	}

	public class GiftPackData
	{
		public uint mKind;
		public long mCost;
		/// <summary>
		/// Holds GIFT_PACK_MAX_REWARDS slots, five with the current value, and a new Reward[] holds
		/// null in every slot, so filling code must create a Reward per slot before anything reads
		/// it.
		/// </summary>
		public Reward[] mRewards = new Reward[Defines.GIFT_PACK_MAX_REWARDS];
	}

	public class EventData
	{
		public ushort mType;
		public long mBeginTime;
		public long mEndTime;
	}

	public class LoginBonusData
	{
		public uint mKind;
		public ushort mDays;
		/// <summary>
		/// Same fixed, null-filled array pattern as gift packs; the online, daily and accumulate
		/// recharge and leaderboard records below repeat it with their own size constants.
		/// </summary>
		public Reward[] mRewards = new Reward[Defines.LOGIN_BONUS_MAX_REWARDS];
	}

	public class OnlineBonusData
	{
		public uint mKind;
		public Reward[] mRewards = new Reward[Defines.ONLINE_BONUS_MAX_REWARDS];
	}

	public class RechargeDailyBonusData
	{
		public uint mKind;
		public Reward[] mRewards = new Reward[Defines.RECHARGE_DAILY_BONUS_MAX_REWARDS];
	}

	public class RechargeAccumulateBonusData
	{
		public uint mKind;
		public long mRecharge;
		public Reward[] mRewards = new Reward[Defines.RECHARGE_ACCUMULATE_BONUS_MAX_REWARDS];
	}

	public class RechargeLeaderboardBonusData
	{
		public uint mKind;
		public Reward[] mRewards = new Reward[Defines.RECHARGE_LEADERBOARD_BONUS_MAX_REWARDS];
	}

	public class RaffleRewardData
	{
		public float mChance;
		public Reward mReward = new Reward();
	}

	public class RaffleData
	{
		public uint mKind;
		/// <summary>
		/// RAFFLE_MAX_REWARDS slots, fifteen with the current value, each null until assigned; each
		/// entry pairs a float chance with one Reward.
		/// </summary>
		public RaffleRewardData[] mRewards = new RaffleRewardData[Defines.RAFFLE_MAX_REWARDS];
	}

	/// <summary>
	/// Every member is a public static field without readonly, so a value assigned at runtime is
	/// seen by all later readers, and record arrays sized from these constants use whatever value
	/// holds when the record is constructed.
	/// </summary>
	public class Defines
	{
		public static uint VERSION_SERVER = 82;
		public static uint VERSION_CLIENT = 77;
		public static Publisher PUBLISHER = Publisher.PUB_YQ_DEBUG;
		public static string WEB_BOX_PATH = "WebBox.exe";
		public static string CHANNEL_QQGAME = "qqgame";
		public static string CHANNEL_QZONE = "qzone";
		public static string CHANNEL_4399 = "4399";
		public static string CHANNEL_7k7k = "7k7k";
		public static string CHANNEL_MXD = "mxd";
		/// <summary>
		/// Used with string.Format and two arguments, it joins them with an underscore, e.g. "abc"
		/// and "7" give "abc_7".
		/// </summary>
		public static string CHANNEL_ACCOUNT_FORMAT = "{0}_{1}";
		public static string CHANNEL_SUFFIX_4399GAMEBOX = string.Empty;
		public static string CHANNEL_SUFFIX_4399HAOYOU = "_1";
		/// <summary>
		/// The {0}, {1} and {2} placeholders are filled by string.Format, so callers must supply
		/// three arguments or Format throws FormatException.
		/// </summary>
		public static string RECHARGE_URL_QQGAME = "http://qqgameplatcdn.qq.com/social_hall/app_frame/?appid=QQ_APP_ID&param=pay|G{0}|{1}|{2}";
		public static string BLUE_VIP_PURCHASE_URL = "http://qqgameplatcdn.qq.com/social_hall/app_frame/?appid=QQ_APP_ID&param=bluevip||{0}";
		public static string BLUE_VIP_WEBSITE_URL = "http://gamevip.qq.com/?ADTAG=VIP.WEB.qsdzz";
		public static string ACCOUNT_IDENTIFIED_URL_QQGAME = "http://minigame.qq.com/tempestcertfied/certfied.shtml";
		public static string CHANNEL_QQ_QZONE_PID = "8";
		public static bool CHANNEL_QQ_QZONE = false;
		public static string RECHARGE_URL_QZONE = "http://qqgameplatcdn.qq.com/social_hall/app_frame/?appid=QQ_APP_ID&param=pay|G{0}|{1}|{2}|qzone";
		public static string YELLOW_VIP_PURCHASE_URL = "http://pay.qq.com/qzone/index.shtml?aid=gameQQ_APP_ID.op";
		public static string YELLOW_VIP_WEBSITE_URL = "https://vip.qzone.qq.com/";
		public static string APP_KEY_4399 = "YOUR_4399_APP_KEY";
		public static string UNION_ID_4399 = "YOUR_4399_UNION_ID";
		public static bool CHANNEL_4399_FUNNYCORE = false;
		public static string RECHARGE_URL_4399 = "http://cz.4399.com/?ac=paygame&unionid=YOUR_4399_PAY_UNION_ID&uname={0}";
		public static string ACCOUNT_IDENTIFIED_URL_4399 = "http://u.4399.com/user/realname";
		public static string RECHARGE_URL_7k7k = "http://pay.web.7k7k.com/qsdzz?s=1&u={0}";
		/// <summary>
		/// This template places its placeholders in the order {0}, {2}, {1}; string.Format fills by
		/// index, so callers still pass arguments in index order, not in the order they appear in
		/// the text.
		/// </summary>
		public static string RECHARGE_URL_MXD = "http://shop.example/fcgi/api_gw/purchase.php?item=G{0}&uid={2}&zoneid={1}";
		public static ushort INVALID_SERVER_ID = 0;
		/// <summary>
		/// Equals uint.MaxValue, while INVALID_KIND and INVALID_SERVER_ID use 0, so ids and kinds
		/// have different sentinels and each must be tested against its own constant.
		/// </summary>
		public static uint INVALID_ID = 4294967295;
		public static uint INVALID_KIND = 0;
		public static float CONNECTION_TIME_OUT = 20f;
		/// <summary>
		/// AccountInfo.Read takes one extra character slot beyond this count and two bytes per
		/// character, so the name buffer is (64 + 1) * 2 = 130 bytes; the channel buffer uses
		/// MAX_ACCOUNT_CHANNEL_WSTR the same way.
		/// </summary>
		public static int MAX_ACCOUNT_WSTR = 64;
		public static int MAX_ACCOUNT_CHANNEL_WSTR = 64;
		public static int NUM_ACCOUNT_TAGS = 3;
		public static int MAX_ACCOUNT_TAG_WSTR = 64;
		public static long MAX_ANTI_ADDICTION_TIME = 18000L;
		public static long ZERO_INCOME_ANTI_ADDICTION_TIME = 10800L;
		public static int MAX_PLAYER_NAME_WSTR = 16;
		/// <summary>
		/// With MAX_PLAYER_NAME_STR this gives an inclusive range of 3 to 16 characters.
		/// </summary>
		public static int MIN_PLAYER_NAME_STR = 3;
		public static int MAX_PLAYER_NAME_STR = 16;
		public static int MAX_CHAT_MESSAGE_WSTR = 128;
		public static float BATTLE_SIGHT_DEFAULT = 150f;
		public static float BATTLE_SIGHT_ZOOM_SPEED_DEFAULT = 220f;
		public static float OBSTACLE_HEALTH = 300f;
		public static float UNIT_LAEVE_COMBAT_TIME = 10f;
		public static float LOOT_RANGE = 3f;
		public static uint ITEM_STACK_SINGLE = 1;
		public static uint MELEE_PUNCH_KIND = 1;
		public static ushort EQUIPMENT_STATS = 5;
		public static ushort THROWABLE_STATS = 5;
		public static ushort ATTACHMENT_STATS = 5;
		public static float REVIVE_DISTANCE = 3.2f;
		public static float REVIVE_TIME = 10f;
		public static float VISIBLE_DISTANCE = 40f;
		public static float DOOR_HANDLE_RANGE = 3.5f;
		public static float DOOR_BUSY_TIME = 0.8f;
		public static float MOUNT_RANGE = 2.5f;
		public static float UNMOUNT_MOVE_TIME = 0.1f;
		public static ushort VEHICLE_SEAT_DRIVER = 0;
		public static ushort BATTLE_SCORE_WINNER_RANK = 1;
		public static ushort BATTLE_SCORE_TOP_RANK = 5;
		public static long BATTLE_REWARD_TUTORIAL = 666L;
		/// <summary>
		/// These take the BattleMode values cast to ushort when Defines is first initialized, so
		/// they match the enum as compiled.
		/// </summary>
		public static ushort BATTLE_MODE_SOLO = (ushort)BattleMode.BM_SURVIVAL_SOLO;
		public static ushort BATTLE_MODE_DUO = (ushort)BattleMode.BM_SURVIVAL_DUO;
		public static ushort BATTLE_MODE_SQUAD = (ushort)BattleMode.BM_SURVIVAL_SQUAD;
		public static ushort BATTLE_MODE_TUTORIAL = (ushort)BattleMode.BM_TUTORIAL;
		public static ushort BATTLE_MODE_DEATHMATCH = (ushort)BattleMode.BM_DEATHMATCH;
		public static ushort BATTLE_MODE_ZOMBIE = (ushort)BattleMode.BM_ZOMBIE;
		/// <summary>
		/// Number of teams in a deathmatch: the local team and the opposing one.
		/// </summary>
		public static int VTEAM_NUM = 2;
		public static ushort DEFAULT_LEVEL = 1;
		public static long EXPERIENCE_RECEIVE_LIMIT_DAILY = 4500L;
		public static ushort LADDER_UNLOCK_LEVEL = 0;
		public static ushort DEFAULT_LADDER_RANK = 1;
		public static long DEFAULT_LADDER_POINT = 1000L;
		public static uint DEFAULT_CHARACTER_KIND_1 = 1;
		public static uint DEFAULT_CHARACTER_KIND_2 = 2;
		/// <summary>
		/// The three exchange arrays are parallel, five entries each: the base amount is 200 times
		/// the price at every index (e.g. 500 gives 100000), and the bonus is 0, 10, 10, 20 and 20
		/// percent of that base.
		/// </summary>
		public static long[] CurrencyExchangePrice = new long[] { 10L, 100L, 200L, 500L, 1000L };
		public static long[] CurrencyExchangeCurrency = new long[] { 2000L, 20000L, 40000L, 100000L, 200000L };
		public static long[] CurrencyExchangeBonus = new long[] { 0L, 2000L, 4000L, 20000L, 40000L };
		public static ushort NUM_TALENTS = 6;
		public static ushort NUM_AVAILABLE_TALENT_PER_LEVEL = 3;
		/// <summary>
		/// Six entries, matching NUM_TALENTS, with the required level rising by 5 per index, from 5
		/// at index 0 to 30 at index 5.
		/// </summary>
		public static ushort[] TalentLevelRequired = new ushort[] { 5, 10, 15, 20, 25, 30 };
		public static ushort CHARACTER_RATING_NUM = 3;
		public static ushort CHARACTER_SKIN_STATS = 1;
		public static ushort BADGE_RANK_UPGRADE_COSTS = 5;
		public static ushort BADGE_MAX_RANKS = 3;
		public static ushort BADGE_DEFAULT_RANK = 1;
		public static ushort BADGE_DEFAULT_LEVEL = 1;
		public static long BADGE_REFORGE_COST = 20L;
		public static float BADGE_SALVAGE_REBATE = 0.5f;
		public static ushort BADGE_MAX_STATS = 3;
		public static ushort BADGE_STAT_LEVEL_NUM_SEGMENT = 3;
		public static ushort BADGE_STAT_LEVEL_PER_SEGMENT = 10;
		public static ushort BADGE_NUM_PER_SET = 3;
		public static uint BATTLE_ZOMBIE_TIMES_LIMIT_DAILY = 30;
		public static ushort QQ_BLUE_VIP_LEVEL_MIN = 0;
		public static ushort QQ_BLUE_VIP_LEVEL_MAX = 8;
		public static long QQ_BLUE_VIP_REWARD_BEGINNER = 288L;
		public static long QQ_BLUE_VIP_REWARD_DAILY_BASE = 58L;
		public static long QQ_BLUE_VIP_REWARD_DAILY_EXTRA = 10L;
		public static long QQ_BLUE_VIP_REWARD_YEAR_DAILY = 88L;
		public static long QQ_BLUE_VIP_REWARD_SUPER_DAILY = 98L;
		public static ushort QQ_YELLOW_VIP_LEVEL_MIN = 1;
		public static ushort QQ_YELLOW_VIP_LEVEL_MAX = 8;
		public static long QQ_YELLOW_VIP_REWARD_BEGINNER = 288L;
		public static long QQ_YELLOW_VIP_REWARD_DAILY_BASE = 58L;
		public static long QQ_YELLOW_VIP_REWARD_DAILY_EXTRA = 10L;
		public static long QQ_YELLOW_VIP_REWARD_YEAR_DAILY = 88L;
		public static long QQ_YELLOW_VIP_REWARD_SUPER_DAILY = 98L;
		public static long QQ_GAME_REWARD_BEGINNER = 288L;
		public static long QQ_GAME_REWARD_DAILY = 1000L;
		public static ushort CHEST_PRICE_FIELDS = 3;
		public static ushort CHEST_LOOTS = 254;
		public static ushort CHEST_PREMIUM_PURCHASE_COUNT = 3;
		public static ushort CHEST_PREMIUM_PURCHASE_FIRST_TIME_EXTRA = 1;
		/// <summary>
		/// Enum values cast to ushort at static initialization, like the battle-mode constants.
		/// </summary>
		public static ushort CHEST_PREMIUM = (ushort)ChestType.CT_PREMIUM;
		public static ushort CHIP_CHARACTER = (ushort)ChipType.CPT_CHARACTER;
		public static ushort CHIP_BADGE = (ushort)ChipType.CPT_BADGE;
		/// <summary>
		/// Parallel to ChestPurchaseBatchCountExtra, whose two entries default to zero, so neither
		/// batch size of 1 or 10 carries an extra count.
		/// </summary>
		public static ushort[] ChestPurchaseBatchCount = new ushort[] { 1, 10 };
		public static ushort[] ChestPurchaseBatchCountExtra = new ushort[2];
		public static ushort CHEST_PREMIUM_OPEN_COUNT = 1;
		public static ushort CHEST_PREMIUM_OPEN_GUARANTEE_TIMES = 10;
		public static ushort MAX_SKIN_ATTRIBUTES = 4;
		/// <summary>
		/// The two coefficient arrays and ATTRIBUTE_TOSTRING are all eight entries long and line up
		/// by index; every A coefficient is zero as initialized.
		/// </summary>
		public static float[] CALCULATE_VALUE_COEF_A = new float[8];
		public static float[] CALCULATE_VALUE_COEF_B = new float[] { 0f, 3500000f, 150000f, 12000f, 500000f, 3000f, 1000000f, 1000000f };
		/// <summary>
		/// A non-empty entry is a .NET custom numeric format where % multiplies by 100, so 0.125
		/// formats as "12.5%"; an empty format gives the default numeric text.
		/// </summary>
		public static string[] ATTRIBUTE_TOSTRING = new string[] { string.Empty, "0.0%", string.Empty, string.Empty, "0.0%", string.Empty, "0.0%", "0.0%" };
		public static ushort SKIN_SET_EFFECT_DATA_SIZE = 3;
		public static int SalvageCurrencyCount = 4;
		/// <summary>
		/// Six entries naming only four distinct materials, which matches SalvageCurrencyCount; the
		/// first two share one material and so do the last two.
		/// </summary>
		public static CurrencyType[] SkinSalvageCurrency = new CurrencyType[] { CurrencyType.CRT_REFORGE_MATERIAL_0, CurrencyType.CRT_REFORGE_MATERIAL_0, CurrencyType.CRT_REFORGE_MATERIAL_1, CurrencyType.CRT_REFORGE_MATERIAL_2, CurrencyType.CRT_REFORGE_MATERIAL_3, CurrencyType.CRT_REFORGE_MATERIAL_3 };
		/// <summary>
		/// Six rows by four columns; the first column and the first and last rows are zero, and
		/// inside each middle row the price doubles per column, e.g. 10, 20, 40.
		/// </summary>
		public static ulong[,] SkinReforgeLockPrice = new ulong[,]
		{
			{ 0ul, 0ul, 0ul, 0ul },
			{ 0ul, 10ul, 20ul, 40ul },
			{ 0ul, 12ul, 24ul, 48ul },
			{ 0ul, 15ul, 30ul, 60ul },
			{ 0ul, 20ul, 40ul, 80ul },
			{ 0ul, 0ul, 0ul, 0ul }
		};
		public static uint MAX_FRIEND_PER_PLAYER = 50;
		public static ushort MAX_PARTY_SIZE = 4;
		public static ushort LEADERBOARD_SIZE = 100;
		public static ushort LEADERBOARD_PAGE_SIZE = 7;
		public static ushort LEADERBOARD_DATA_SIZE = 3;
		/// <summary>
		/// Twelve rows of five, matching the twelve entries of LeaderboardInfo.mRewardReceived and
		/// mTopRank; rows go in groups of four, two rows stepping down from 10000 by 2000, then two
		/// stepping down from 100000 by 20000.
		/// </summary>
		public static long[,] LeaderboardReward = new long[,]
		{
			{ 10000L, 8000L, 6000L, 4000L, 2000L },
			{ 10000L, 8000L, 6000L, 4000L, 2000L },
			{ 100000L, 80000L, 60000L, 40000L, 20000L },
			{ 100000L, 80000L, 60000L, 40000L, 20000L },
			{ 10000L, 8000L, 6000L, 4000L, 2000L },
			{ 10000L, 8000L, 6000L, 4000L, 2000L },
			{ 100000L, 80000L, 60000L, 40000L, 20000L },
			{ 100000L, 80000L, 60000L, 40000L, 20000L },
			{ 10000L, 8000L, 6000L, 4000L, 2000L },
			{ 10000L, 8000L, 6000L, 4000L, 2000L },
			{ 100000L, 80000L, 60000L, 40000L, 20000L },
			{ 100000L, 80000L, 60000L, 40000L, 20000L }
		};
		/// <summary>
		/// Sets Reward.mData's length, so a binary Reward read takes 2 + 4 * 2 = 10 bytes and a
		/// text read takes 1 + 2 = 3 fields.
		/// </summary>
		public static ushort REWARD_DATA_SIZE = 2;
		/// <summary>
		/// AccountInfo.mFirstRechargeStatus: NULL before the first recharge, NONEED once recharged
		/// (the bonus can be received), RECEIVED after the bonus was taken.
		/// </summary>
		public static ushort FIRST_RECHARGE_STATUS_NULL = 0;
		public static ushort FIRST_RECHARGE_STATUS_NONEED = 1;
		public static ushort FIRST_RECHARGE_STATUS_RECEIVED = 2;
		/// <summary>
		/// The three first-recharge arrays are parallel, seven entries each, with the same shape as
		/// a Reward: one type value and two data values per index.
		/// </summary>
		public static ushort[] FirstRechargeRewardType = new ushort[] { 1, 1, 1, 1, 1, 1, 3 };
		public static uint[] FirstRechargeRewardData0 = new uint[] { 0, 10, 12, 13, 9, 11, 4 };
		public static uint[] FirstRechargeRewardData1 = new uint[] { 50000, 10, 8, 8, 8, 1, 1 };
		/// <summary>
		/// Reset times are given as an hour of the day plus, for the weekly reset, a day-of-week
		/// number.
		/// </summary>
		public static int QUEST_DAILY_RESET_HOUR = 6;
		public static int QUEST_WEEKLY_RESET_WDAY = 1;
		public static int QUEST_WEEKLY_RESET_HOUR = 6;
		public static ushort MAX_SIGN_DAYS = 7;
		public static ushort MAX_CHEST_PURCHASE_TIMES_DAILY = 50;
		public static int MAIL_MAX_SUBJECT_WSTR = 64;
		public static int MAIL_MAX_CONTENT_WSTR = 256;
		public static ushort MAIL_MAX_ATTACHMENTS = 5;
		public static ushort GIFT_PACK_MAX_REWARDS = 5;
		public static uint GIFT_PACK_AVAILABLE_KIND = 1;
		public static ushort LOGIN_BONUS_MAX_REWARDS = 5;
		public static long ONLINE_BONUS_DURATION = 7200L;
		public static ushort ONLINE_BONUS_MAX_REWARDS = 5;
		public static uint ONLINE_BONUS_DEFAULT_KIND = 1;
		public static long RECHARGE_DAILY_BONUS_MONEY = 0L;
		public static ushort RECHARGE_DAILY_BONUS_MAX_REWARDS = 5;
		public static uint RECHARGE_DAILY_BONUS_DEFAULT_KIND = 1;
		public static ushort RECHARGE_ACCUMULATE_BONUS_MAX_REWARDS = 5;
		public static long RECHARGE_LEADERBOARD_BONUS_MONEY = 20000L;
		public static ushort RECHARGE_LEADERBOARD_BONUS_MAX_REWARDS = 5;
		public static uint RECHARGE_LEADERBOARD_BONUS_DEFAULT_KIND = 1;
		public static long RAFFLE_PRICE = 15L;
		public static uint RAFFLE_MAX_POINT = 999;
		public static ushort RAFFLE_TIMES_FOR_FREE = 10;
		public static ushort RAFFLE_MAX_REWARDS = 15;
		public static uint RAFFLE_DEFAULT_KIND = 1;
		public static long WEAPON_RENT_PRICE = 15L;
		public static long WEAPON_RENT_DURATION = 86400L;
		public static BattleMode PartyPreferedBattleMode = BattleMode.BM_SURVIVAL_SOLO;
		public static float BattleEffectDuration = 3f;
		public static int BattleGUILayerBack = 2;
		/// <summary>
		/// Color32 converts to Color by dividing each channel by 255, so 201 becomes about 0.788;
		/// ColorFriendly and ColorTeam hold the same value.
		/// </summary>
		public static Color SystemMessageNormal = new Color32(255, 201, 0, 255);
		public static Color SystemMessageWarning = new Color32(255, 0, 0, 255);
		public static Color ColorParty = new Color32(170, 167, 255, 255);
		public static Color ColorWhisper = new Color32(255, 126, 255, 255);
		public static Color ColorHighlighting = new Color32(255, 215, 0, 255);
		public static Color ColorHostile = new Color32(234, 74, 44, 255);
		public static Color ColorFriendly = new Color32(61, 218, 86, 255);
		public static Color ColorTeam = new Color32(61, 218, 86, 255);
		public static Color ColorDamageNormal = Color.white;
		public static Color ColorDamageCritical = new Color32(255, 216, 15, 255);
		public static Color ColorWound = new Color32(255, 28, 20, 255);
		public static Color ColorHeal = new Color32(20, 255, 18, 255);
		public static Color ColorShield = new Color32(221, 221, 221, 255);
		public static Color ColorBadgeStatHighlighting = new Color32(254, 241, 5, 255);
		public static ushort BEGINNER_MATCH_PLAYERNUM = 50;
		public static ushort VETERAN_MATCH_PLAYERNUM = 50;
		public static uint BEGINNER_BATTLES = 8;
		public static string[] UnitAnimatorParamNames = new string[] { "Run", "Dead", "Weapon", "Switch", "Fire", "Fire_Odd", "Reloading", "Casting", "Prepare", "Wound", "Combat", "Posture", "Posture_Index", "Down", "Revive", "Idle", "Snipe" };
		public static string[] UnitDummyNames = new string[] { "Dummy_ArmPoint_Right_0", "Dummy_ArmPoint_Right_1", "Dummy_ArmPoint_Left_0", "Dummy_EquipPoint_Back_Right_0", "Dummy_EquipPoint_Back_Right_1", "Dummy_EquipPoint_Back_Left_0", "Dummy_EquipPoint_Back_Left_1", "Dummy_EquipPoint_Back_Middle", "Dummy_EquipPoint_Waist_Right", "Dummy_EquipPoint_Waist_Left", "Dummy_EquipPoint_Waist_Middle", "Dummy_EquipPoint_Helm", "Dummy_EquipPoint_Cloth" };
		public static string[] CreatureAnimatorParamNames = new string[] { "Run", "Dead", "Wound", "Attack" };
		public static string[] ItemDummyNames = new string[] { "Dummy_Muzzle", "Dummy_ArmPoint", "Dummy_EquipPoint" };
	}

	/// <summary>
	/// Each value is the same text as its field name.
	/// </summary>
	public class CollideLayer
	{
		public static string CL_BLOCK = "CL_BLOCK";
		public static string CL_TERRAIN = "CL_TERRAIN";
		public static string CL_OBSTACLE = "CL_OBSTACLE";
		public static string CL_UNIT = "CL_UNIT";
		public static string CL_THROWABLE = "CL_THROWABLE";
		public static string CL_LOOT = "CL_LOOT";
		public static string CL_SHELTER = "CL_SHELTER";
		public static string CL_VEHICLE = "CL_VEHICLE";
		public static string CL_DOODAD = "CL_DOODAD";
		public static string CL_CREATURE = "CL_CREATURE";
	}

	/// <summary>
	/// A plain holder with no Read method; the strings start null and the numbers zero.
	/// </summary>
	public class BattleServerInfo
	{
		public string mAddress;
		public int mTcpPort;
		public int mUdpPort;
		public uint mUdpToken;
	}

	public class AssetBundleNames
	{
		public static string Config = "config";
		public static string Database = "database";
		public static string Sound = "sound";
		public static string GUI = "gui";
		public static string Effect = "effect";
		public static string Icon = "icon";
		public static string Item = "item";
		public static string Unit = "unit";
		public static string Vehicle = "vehicle";
		public static string Creature = "creature";
		public static string Chest = "chest";
		public static string SceneLogin = "login";
		public static string SceneHall = "CS_Scene_Lobby_1";
	}

	/// <summary>
	/// ChestOpen and ProfileSkinModel name the same layer string.
	/// </summary>
	public class RenderLayer
	{
		public static string Entity = "Layer_2";
		public static string UnitBox = "Layer_5";
		public static string ChestOpen = "Layer_6";
		public static string ProfileSkinModel = "Layer_6";
	}

	public class AutoLootRules
	{
		public static uint AmmoLimitRatio = 5;
		public static uint SmallBandageLimit = 8;
		public static uint BigBandageLimit = 4;
	}

	/// <summary>
	/// Every instance has REWARD_DATA_SIZE data slots, zero until set, and the field values here
	/// are public and can be changed freely.
	/// </summary>
	public class Reward
	{
		public ushort mType;
		public uint[] mData = new uint[Defines.REWARD_DATA_SIZE];

		public Reward()
		{
		}

		/// <summary>
		/// dataList may hold at most REWARD_DATA_SIZE values: a longer list throws
		/// IndexOutOfRangeException, and a shorter one leaves the remaining slots at zero.
		/// </summary>
		public Reward(RewardType type, params uint[] dataList)
		{
			mType = (ushort)type;
			for (int i = 0; i < dataList.Length; ++i)
			{
				mData[i] = dataList[i];
			}
		}

		/// <summary>
		/// Reads a ushort type and then one uint per data slot, so the bytes consumed follow
		/// mData's length at construction time, ten with the current size.
		/// </summary>
		public void Read(System.IO.BinaryReader br)
		{
			mType = br.ReadUInt16();
			for (int i = 0; i < mData.Length; ++i)
			{
				mData[i] = br.ReadUInt32();
			}
		}

		/// <summary>
		/// Parses consecutive fields starting at f and leaves f just past them, so the caller can
		/// keep reading the same row; e.g. fields {"1","10","5"} with f = 0 give type 1, data {10,
		/// 5} and f = 3, while a non-numeric or out-of-range field throws from Parse.
		/// </summary>
		public void Read(string[] fields, ref int f)
		{
			mType = ushort.Parse(fields[f++]);
			for (int i = 0; i < mData.Length; ++i)
			{
				mData[i] = uint.Parse(fields[f++]);
			}
		}
	}

	/// <summary>
	/// Reads five bytes: two one-byte booleans, a two-byte level and one more boolean, in that
	/// order; ReadBoolean treats any nonzero byte as true.
	/// </summary>
	public class QQBlueVipInfo
	{
		public bool mVip;
		public bool mYear;
		public ushort mLevel;
		public bool mSuper;

		public void Read(System.IO.BinaryReader br)
		{
			mVip = br.ReadBoolean();
			mYear = br.ReadBoolean();
			mLevel = br.ReadUInt16();
			mSuper = br.ReadBoolean();
		}
	}

	/// <summary>
	/// Same five-byte layout as the blue VIP record, so the two reads in AccountInfo.Read are
	/// distinguished only by their order.
	/// </summary>
	public class QQYellowVipInfo
	{
		public bool mVip;
		public bool mYear;
		public ushort mLevel;
		public bool mSuper;

		public void Read(System.IO.BinaryReader br)
		{
			mVip = br.ReadBoolean();
			mYear = br.ReadBoolean();
			mLevel = br.ReadUInt16();
			mSuper = br.ReadBoolean();
		}
	}

	/// <summary>
	/// Read consumes 322 bytes with current constants: 130 for the name, 130 for the channel, 10
	/// for the two VIP records, 2 for the identified flag and 8 for each of the six longs plus 2
	/// for the recharge status.
	/// </summary>
	public class AccountInfo
	{
		public string mName;
		public long mCreateTime;
		public long mMoney;
		public ushort mFirstRechargeStatus;
		public long mLastLoginTime;
		public long mLastLogoutTime;
		public string mChannel;
		public ushort mIdentified;
		public long mOnlineTime;
		public long mOfflineTime;
		public QQBlueVipInfo mQQBlueVipInfo = new QQBlueVipInfo();
		public QQYellowVipInfo mQQYellowVipInfo = new QQYellowVipInfo();

		public void Read(System.IO.BinaryReader br)
		{
			// Encoding.Unicode decodes every byte read, so any padding after the name stays in the
			// string; the first recharge status read below holds one of the FIRST_RECHARGE_STATUS
			// values.
			mName = System.Text.Encoding.Unicode.GetString(br.ReadBytes((Defines.MAX_ACCOUNT_WSTR + 1) * 2));
			mCreateTime = br.ReadInt64();
			mMoney = br.ReadInt64();
			mFirstRechargeStatus = br.ReadUInt16();
			mLastLoginTime = br.ReadInt64();
			mLastLogoutTime = br.ReadInt64();
			mChannel = System.Text.Encoding.Unicode.GetString(br.ReadBytes((Defines.MAX_ACCOUNT_CHANNEL_WSTR + 1) * 2));
			// The read order here differs from the field declaration order: both VIP records come
			// before mIdentified, then the online and offline times follow.
			mQQBlueVipInfo.Read(br);
			mQQYellowVipInfo.Read(br);
			mIdentified = br.ReadUInt16();
			mOnlineTime = br.ReadInt64();
			mOfflineTime = br.ReadInt64();
		}
	}

	/// <summary>
	/// Reads two longs, 16 bytes, time first and then money.
	/// </summary>
	public class RechargeInfo
	{
		public long mTime;
		public long mMoney;

		public void Read(System.IO.BinaryReader br)
		{
			mTime = br.ReadInt64();
			mMoney = br.ReadInt64();
		}
	}

	/// <summary>
	/// Reads a one-byte flag and three longs, 25 bytes; the yellow VIP reward record below has the
	/// same layout.
	/// </summary>
	public class QQBlueVipRewardInfo
	{
		public bool mBeginnerReceived;
		public long mDailyReceiveTime;
		public long mYearDailyReceiveTime;
		public long mSuperDailyReceiveTime;

		public void Read(System.IO.BinaryReader br)
		{
			mBeginnerReceived = br.ReadBoolean();
			mDailyReceiveTime = br.ReadInt64();
			mYearDailyReceiveTime = br.ReadInt64();
			mSuperDailyReceiveTime = br.ReadInt64();
		}
	}

	public class QQYellowVipRewardInfo
	{
		public bool mBeginnerReceived;
		public long mDailyReceiveTime;
		public long mYearDailyReceiveTime;
		public long mSuperDailyReceiveTime;

		public void Read(System.IO.BinaryReader br)
		{
			mBeginnerReceived = br.ReadBoolean();
			mDailyReceiveTime = br.ReadInt64();
			mYearDailyReceiveTime = br.ReadInt64();
			mSuperDailyReceiveTime = br.ReadInt64();
		}
	}

	/// <summary>
	/// Reads a one-byte flag and one long, 9 bytes.
	/// </summary>
	public class QQGameRewardInfo
	{
		public bool mBeginnerReceived;
		public long mDailyReceiveTime;

		public void Read(System.IO.BinaryReader br)
		{
			mBeginnerReceived = br.ReadBoolean();
			mDailyReceiveTime = br.ReadInt64();
		}
	}

	/// <summary>
	/// Read consumes 150 bytes: two 8-byte reset times, each followed by nine uint counters for
	/// solo, duo and squad, then 12 flags, 12 ushort ranks and 13 ushort previous ranks.
	/// </summary>
	public class LeaderboardInfo
	{
		public long mResetTimeDaily;
		public uint mWinsSoloDaily;
		public uint mMostKillsSoloDaily;
		public uint mKillsSoloDaily;
		public uint mWinsDuoDaily;
		public uint mMostKillsDuoDaily;
		public uint mKillsDuoDaily;
		public uint mWinsSquadDaily;
		public uint mMostKillsSquadDaily;
		public uint mKillsSquadDaily;
		public long mResetTimeMonthly;
		public uint mWinsSoloMonthly;
		public uint mMostKillsSoloMonthly;
		public uint mKillsSoloMonthly;
		public uint mWinsDuoMonthly;
		public uint mMostKillsDuoMonthly;
		public uint mKillsDuoMonthly;
		public uint mWinsSquadMonthly;
		public uint mMostKillsSquadMonthly;
		public uint mKillsSquadMonthly;
		/// <summary>
		/// The array lengths set how many values Read takes, so changing one here shifts every
		/// field read after it.
		/// </summary>
		public bool[] mRewardReceived = new bool[12];
		public ushort[] mTopRank = new ushort[12];
		public ushort[] mRankPrev = new ushort[13];

		public void Read(System.IO.BinaryReader br)
		{
			mResetTimeDaily = br.ReadInt64();
			mWinsSoloDaily = br.ReadUInt32();
			mMostKillsSoloDaily = br.ReadUInt32();
			mKillsSoloDaily = br.ReadUInt32();
			mWinsDuoDaily = br.ReadUInt32();
			mMostKillsDuoDaily = br.ReadUInt32();
			mKillsDuoDaily = br.ReadUInt32();
			mWinsSquadDaily = br.ReadUInt32();
			mMostKillsSquadDaily = br.ReadUInt32();
			mKillsSquadDaily = br.ReadUInt32();
			mResetTimeMonthly = br.ReadInt64();
			mWinsSoloMonthly = br.ReadUInt32();
			mMostKillsSoloMonthly = br.ReadUInt32();
			mKillsSoloMonthly = br.ReadUInt32();
			mWinsDuoMonthly = br.ReadUInt32();
			mMostKillsDuoMonthly = br.ReadUInt32();
			mKillsDuoMonthly = br.ReadUInt32();
			mWinsSquadMonthly = br.ReadUInt32();
			mMostKillsSquadMonthly = br.ReadUInt32();
			mKillsSquadMonthly = br.ReadUInt32();
			// The three arrays are read one after another, not interleaved: all twelve flags, then
			// all twelve top ranks, then all thirteen previous ranks.
			for (int i = 0; i < mRewardReceived.Length; ++i)
			{
				mRewardReceived[i] = br.ReadBoolean();
			}
			for (int i = 0; i < mTopRank.Length; ++i)
			{
				mTopRank[i] = br.ReadUInt16();
			}
			for (int i = 0; i < mRankPrev.Length; ++i)
			{
				mRankPrev[i] = br.ReadUInt16();
			}
		}
	}
}
