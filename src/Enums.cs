namespace CS
{
    public enum AbilityKind
    {
        /// <summary>
        /// Kinds of AbilityData rows (AK_n is kind n), compared with mAbility.mKind.
        /// </summary>
        AK_1 = 1,
        AK_2 = 2,
        AK_4 = 4,
        AK_5 = 5,
        AK_6 = 6,
        AK_7 = 7,
        AK_8 = 8
    }

    public enum AnimatorWeapon
    {
        /// <summary>
        /// Value of the Weapon animator parameter.
        /// </summary>
        None = 0,
        Pistol_T = 1,
        Rifle_T = 2,
        Shotgun_T = 3,
        Sniper_T = 4,
        Rocket_T = 5,
        Sword = 6,
        Nade = 7,
        Medical = 8
    }

    public enum ArmType
    {
        /// <summary>
        /// The weapon bar shows the value plus one as the hotkey, "1" to "6".
        /// </summary>
        AT_WEAPON_1 = 0,
        AT_WEAPON_2 = 1,
        AT_WEAPON_3 = 2,
        AT_MELEE = 3,
        AT_THROWABLE = 4,
        AT_CONSUMABLE = 5
    }

    public enum AttachmentType
    {
        /// <summary>
        /// Attachment subtype; it is also the layout index of the socket, and 2 is the socket on top
        /// of the gun.
        /// </summary>
        AT_UPPER_RAIL = 2
    }

    public enum AuraType
    {
        ART_1 = 1,
        ART_2 = 2,
        ART_3 = 3,
        ART_4 = 4,
        ART_101 = 101,
        ART_102 = 102
    }

    public enum BadgeAbilityKind
    {
        /// <summary>
        /// Kinds of BadgeAbilityData rows (BAK_n is kind n).
        /// </summary>
        BAK_1 = 1,
        BAK_13 = 13,
        BAK_15 = 15,
        BAK_16 = 16,
        BAK_17 = 17,
        BAK_18 = 18,
        BAK_19 = 19,
        BAK_20 = 20,
        BAK_21 = 21,
        BAK_22 = 22
    }

    public enum BadgeQuality
    {
        /// <summary>
        /// Exactly three values: a random badge index packs slot * 3 + quality.
        /// </summary>
        BQ_NORMAL = 0,
        BQ_RARE = 1,
        BQ_EPIC = 2
    }

    public enum BadgeSetKind
    {
        /// <summary>
        /// Kinds of BadgeSetData rows (BSK_n is kind n).
        /// </summary>
        BSK_1 = 1,
        BSK_6 = 6,
        BSK_7 = 7
    }

    public enum BadgeSlot
    {
        BST_NONE = 0,
        BST_1 = 1,
        BST_2 = 2
    }

    public enum BadgeStat
    {
        /// <summary>
        /// None marks an empty stat entry of a badge.
        /// </summary>
        None = 0,
        BS_HEALTH = 1,
        BS_SPEED = 2,
        BS_SIGHT = 3,
        BS_RANGE_PISTOL = 4,
        BS_RANGE_SUBMACHINE_GUN = 5,
        BS_RANGE_SHOTGUN = 6,
        BS_RANGE_RIFLE = 7,
        BS_RANGE_SNIPER_RIFLE = 8,
        BS_RANGE_LIGHT_MACHINE_GUN = 9
    }

    public enum BattleChatChannel
    {
        BCC_TEAM = 0,
        BCC_ALL = 1
    }

    public enum BattleMode
    {
        /// <summary>
        /// Values 2 to 6 are also compared as raw numbers (StageBattle, GUIEntityBattleResult,
        /// LocalController).
        /// </summary>
        BM_NONE = 0,
        BM_SURVIVAL_SOLO = 1,
        BM_SURVIVAL_DUO = 2,
        BM_TUTORIAL = 3,
        BM_DEATHMATCH = 4,
        BM_ZOMBIE = 5,
        BM_SURVIVAL_SQUAD = 6,
        BM_STANDARD = 7,
        BM_COUNT = 8
    }

    public enum BodyType
    {
        /// <summary>
        /// Indexes the two model columns of skin data; BT_COUNT is the number of body types.
        /// </summary>
        BT_DEFAULT = 0,
        BT_COUNT = 2
    }

    public enum CharacterClass
    {
        CRC_NONE = 0,
        CRC_1 = 1,
        CRC_2 = 2,
        CRC_3 = 3
    }

    public enum CharacterSkinVersion
    {
        /// <summary>
        /// Skins of version 0 use the older model layout.
        /// </summary>
        CSV_1 = 1
    }

    public enum ChatChannel
    {
        CC_NONE = 0,
        CC_PARTY = 1,
        CC_WHISPER = 2,
        CC_COUNT = 3
    }

    public enum ChestPurchaseBatch
    {
        /// <summary>
        /// Indexes Defines.ChestPurchaseBatchCount, so CPB_ONE buys 1 and CPB_TEN buys 10.
        /// </summary>
        CPB_ONE = 0,
        CPB_TEN = 1,
        CPB_COUNT = 2
    }

    public enum ChestType
    {
        /// <summary>
        /// Normal chests are paid in silver at a daily rising price, premium chests in gold.
        /// GUIEntityChestOpen2 compares a chest's type with the literal 101 for premium.
        /// </summary>
        CT_NORMAL = 0,
        CT_PREMIUM = 101
    }

    public enum ChipType
    {
        CPT_CHARACTER = 0,
        CPT_BADGE = 1
    }

    public enum ConsumableKind
    {
        /// <summary>
        /// Kinds of the two bandage rows of ConsumableData that auto-loot caps.
        /// </summary>
        CK_1 = 1,
        CK_2 = 2
    }

    public enum ConsumableStatType
    {
        /// <summary>
        /// Stat type of a consumable, numbered like ItemStat.
        /// </summary>
        CST_HEALTH = 1
    }

    public enum ConsumableSubType
    {
        /// <summary>
        /// Consumable subtype; 0 is the bandage (Consumable.SubType.Bandage).
        /// </summary>
        CST_MEDICKIT = 1
    }

    public enum CreatureAnimatorParam
    {
        /// <summary>
        /// Indexes into Defines.CreatureAnimatorParamNames, in the same order.
        /// </summary>
        Run = 0,
        Dead = 1,
        Wound = 2,
        Attack = 3
    }

    public enum CurrencyType
    {
        /// <summary>
        /// Values below CRT_COUNT index the player's 14 money slots and match the icon suffix
        /// (CS_UI_Common_Icon_Money_n); several names share a slot. Gold is kept on the account,
        /// so CRT_GOLD lies above CRT_COUNT.
        /// </summary>
        CRT_NONE = 0,
        CRT_SILVER = 0,
        CRT_NORMAL_1 = 0,
        CRT_KEY_1 = 1,
        CRT_MATERIAL_1 = 1,
        CRT_REFORGE_MATERIAL_0 = 1,
        CRT_KEY_2 = 2,
        CRT_MATERIAL_2 = 2,
        CRT_REFORGE_MATERIAL_1 = 2,
        CRT_KEY_3 = 3,
        CRT_MATERIAL_3 = 3,
        CRT_REFORGE_MATERIAL_2 = 3,
        CRT_KEY_4 = 4,
        CRT_MATERIAL_4 = 4,
        CRT_REFORGE_MATERIAL_3 = 4,
        CRT_NORMAL_5 = 5,
        CRT_BADGE_LEVEL_UPGRADE_MATERIAL_0 = 6,
        CRT_BADGE_LEVEL_UPGRADE_MATERIAL_1 = 7,
        CRT_BADGE_LEVEL_UPGRADE_MATERIAL_2 = 8,
        CRT_BADGE_RANK_UPGRADE_MATERIAL_0 = 9,
        CRT_BADGE_RANK_UPGRADE_MATERIAL_1 = 10,
        CRT_BADGE_RANK_UPGRADE_MATERIAL_2 = 11,
        CRT_BADGE_RANK_UPGRADE_MATERIAL_3 = 12,
        CRT_BADGE_RANK_UPGRADE_MATERIAL_4 = 13,
        CRT_COUNT = 14,
        CRT_GOLD = 100
    }

    public enum DamageFlags
    {
        /// <summary>
        /// Bit flags; test each with a bitwise AND.
        /// </summary>
        DF_CRITICAL = 1
    }

    public enum EquipmentSlot
    {
        /// <summary>
        /// Inventory equipment positions 0 to 7: 0 to 2 functional (backpack, helmet, vest), 3 to 7
        /// appearance. ES_END is the last position, not one past it.
        /// </summary>
        ES_BEGIN = 0,
        ES_WEAPON = 0,
        ES_HELMET = 1,
        ES_VEST = 2,
        ES_DEFENSE = 2,
        ES_VISUAL_BEGIN = 3,
        ES_APPEARANCE = 3,
        ES_COAT = 4,
        ES_PANTS = 5,
        ES_SHOE = 6,
        ES_GLOVE = 7,
        ES_CHESTPIECE = 7,
        ES_BACK = 7,
        ES_END = 7
    }

    public enum EquipmentType
    {
        /// <summary>
        /// Equipment subtype of the functional pieces (see Utility.IsSuitable).
        /// </summary>
        ET_BACKPACK = 0,
        ET_HELMET = 1,
        ET_VEST = 2,
        ET_BULLETPROOF = 2
    }

    public enum EventType
    {
        /// <summary>
        /// Keys of EventData rows.
        /// </summary>
        ET_NONE = 0,
        ET_LOGIN_BONUS = 1,
        ET_ONLINE_BONUS = 2,
        ET_RECHARGE_DAILY = 3,
        ET_RECHARGE_ACCUMULATE = 4,
        ET_RECHARGE_LEADERBOARD = 5,
        ET_RAFFLE = 6,
        ET_GIFT_PACK = 7
    }

    public enum FireMode
    {
        Single = 0
    }

    public enum GunSubType
    {
        /// <summary>
        /// Gun subtype as in GunData; Bullet.cs also compares the raw numbers.
        /// </summary>
        GST_PISTOL = 0,
        GST_SMG = 1,
        GST_SHOTGUN = 2,
        GST_AR = 3,
        GST_RIFLE = 3,
        GST_ROCKET = 4,
        GST_SNIPER = 5,
        GST_MG = 6,
        GST_MARKSMAN = 7
    }

    public enum GunType
    {
        /// <summary>
        /// Gun subtype as in GunData, numbered like GunSubType.
        /// </summary>
        GT_PISTOL = 0,
        GT_SUBMACHINE_GUN = 1,
        GT_SHOTGUN = 2,
        GT_RIFLE = 3,
        GT_RPG = 4,
        GT_SNIPER_RIFLE = 5,
        GT_LIGHT_MACHINE_GUN = 6
    }

    public enum HitType
    {
        HT_UNIT = 0,
        HT_CREATURE = 1
    }

    public enum InventorySlotFlags
    {
        /// <summary>
        /// Bit flags choosing the inventory sections read or cleared; ISF_EQUIP is both equipment
        /// sections, so a mask without it keeps all equipment.
        /// </summary>
        ISF_STORAGE = 1,
        ISF_WEAPON = 2,
        ISF_EQUIPMENT = 4,
        ISF_EQUIPMENT_APPEARANCE = 8,
        ISF_EQUIP = 12,
        ISF_SCOPE = 16,
        ISF_MUZZLE = 32,
        ISF_MAGAZINE = 64,
        ISF_STOCK = 128,
        ISF_ALL = 255
    }

    public enum ItemDummyType
    {
        /// <summary>
        /// Index into Defines.ItemDummyNames.
        /// </summary>
        IDT_BUBBLE = 0
    }

    public enum ItemEquipmentType
    {
        /// <summary>
        /// Equipment subtype of the appearance pieces (see Utility.IsSuitable).
        /// </summary>
        IET_HAT = 3,
        IET_TOP = 4,
        IET_BOTTOM = 5,
        IET_SHOE = 6,
        IET_GLOVE = 7
    }

    public enum ItemSlotType
    {
        IST_NONE = 0,
        IST_STORAGE = 1,
        IST_WEAPON = 2,
        IST_EQUIPMENT = 3,
        IST_ATTACHMENT = 4,
        IST_LOOT = 5
    }

    public enum ItemStat
    {
        /// <summary>
        /// A stat type of 0 marks an empty entry. IS_n has the name text 900n (Utility.GetStatName);
        /// the names that ItemGun uses for attachment stats share the value of the stat they add to.
        /// </summary>
        IS_HEALTH = 1,
        IS_MAGAZINE_SIZE = 2,
        IS_RELOAD_TIME = 3,
        IS_SHOT_SIZE = 4,
        IS_FIRE_RECOVERY_TIME = 5,
        IS_DRIFT_MIN = 6,
        IS_RANGE_DRIFT_MIN = 6,
        IS_DRIFT_MAX = 7,
        IS_RANGE_DRIFT_MAX = 7,
        IS_FIRE_DRIFT = 8,
        IS_RANGE = 9,
        IS_BULLET_SPEED = 10,
        IS_DAMAGE = 11,
        IS_DAMAGE_GUN = 11,
        IS_CRITICAL_CHANCE = 12,
        IS_CRITICAL_RATE = 12,
        IS_ARMOR_PENETRATION = 13,
        IS_CAPACITY = 14,
        IS_DURABILITY = 15,
        IS_DAMAGE_REDUCTION = 16,
        IS_DRIFT_RECOVERY_SPEED = 17,
        IS_EFFECTIVE_DRIFT = 17,
        IS_EFFECTIVE_RANGE = 18,
        IS_RANGE_EFFECTIVE = 18,
        IS_SNIPE_DRIFT_MIN = 19,
        IS_TRACE_SPEED = 20
    }

    public enum ItemType
    {
        IT_NONE = 0,
        IT_MELEE = 1,
        IT_GUN = 2,
        IT_EQUIPMENT = 3,
        IT_THROWABLE = 4,
        IT_CONSUMABLE = 5,
        IT_ATTACHMENT = 6,
        IT_AMMUNITION = 7
    }

    public enum LeaderboardPrev
    {
        PRE_FALSE = 0,
        PRE_TRUE = 1
    }

    public enum LeaderboardPrevDaily
    {
        /// <summary>
        /// Index of the daily (0) and monthly (1) sub tab.
        /// </summary>
        PD_TRUE = 0,
        PD_FALSE = 1
    }

    public enum LeaderboardType
    {
        /// <summary>
        /// The twelve boards that reset index the rows of Defines.LeaderboardReward and the
        /// reward-received flags, so LT_COUNT and LT_RESET_COUNT are 12. The composite (wealth) board
        /// comes after them and holds the 13th entry of LeaderboardInfo.mRankPrev.
        /// </summary>
        LT_WINS_SOLO_DAILY = 0,
        LT_MOST_KILLS_SOLO_DAILY = 1,
        LT_WINS_SOLO_MONTHLY = 2,
        LT_MOST_KILLS_SOLO_MONTHLY = 3,
        LT_WINS_DUO_DAILY = 4,
        LT_MOST_KILLS_DUO_DAILY = 5,
        LT_WINS_DUO_MONTHLY = 6,
        LT_MOST_KILLS_DUO_MONTHLY = 7,
        LT_WINS_SQUAD_DAILY = 8,
        LT_MOST_KILLS_SQUAD_DAILY = 9,
        LT_WINS_SQUAD_MONTHLY = 10,
        LT_MOST_KILLS_SQUAD_MONTHLY = 11,
        LT_COUNT = 12,
        LT_RESET_COUNT = 12,
        LT_COMPOSITE = 12
    }

    public enum MeleeSubType
    {
        /// <summary>
        /// Melee subtype as in MeleeData, numbered like MeleeType.
        /// </summary>
        MST_SWORD = 1
    }

    public enum MeleeType
    {
        /// <summary>
        /// Melee subtype as in MeleeData.
        /// </summary>
        MT_MACHETE = 1
    }

    public enum MODE_TYPE
    {
        /// <summary>
        /// BattleMode values under other names: no item drops in BM_DEATHMATCH (text 10295 sits
        /// with its texts 10293-10294), and the creature aim assist of BM_ZOMBIE.
        /// </summary>
        MODE_TYPE_BATTLE_ROYALE = 4,
        MODE_TYPE_COMM_BATTLE = 5
    }

    public enum Nameplate
    {
        NP_NONE = 0,
        NP_WEALTH_16M = 1,
        NP_WEALTH_RANK_100 = 2,
        NP_WEALTH_RANK_10 = 3,
        NP_COUNT = 4
    }

    public enum NetErrorCode
    {
        /// <summary>
        /// Sent as a ushort at the head of replies; ERR_NULL (0) is success.
        /// </summary>
        ERR_NULL = 0,
        ERR_ACCOUNT_AUTH_ACCOUNT_BANNED = 1,
        ERR_ACCOUNT_AUTH_ANTI_ADDICTION = 2,
        ERR_PLAYER_ALREADY_EXIST = 3,
        ERR_PLAYER_NOT_CREATED_YET = 4,
        ERR_PLAYER_NOT_EXIST = 5,
        ERR_PLAYER_OFFLINE = 6,
        ERR_JOIN_BATTLE_QUEUE_DAILY_LIMIT = 7,
        ERR_PARTY_ACTION_IN_BATTLE_QUEUE = 8,
        ERR_FRIEND_FRIEND_FULL = 9,
        ERR_SOCIAL_TARGET_NOT_ONLINE = 10,
        ERR_SOCIAL_TARGET_NOT_VALID = 11
    }

    public enum RewardRandomType
    {
        CHARACTER_OR_CHIP = 0
    }

    public enum SpecialFunctionDataIndex
    {
        /// <summary>
        /// Index into mSpecialFunctionData; ItemGun adds the attachment trace speed to entry 2.
        /// </summary>
        Snipe_Sight = 0,
        Snipe_DriftMin = 1,
        Snipe_SightSpeed = 2
    }

    public enum UnitAttachPoint
    {
        /// <summary>
        /// Index into Defines.ItemDummyNames: an armed item aligns on its arm point, a stowed one on its
        /// equip point.
        /// </summary>
        Trigger = 1,
        Grip = 2
    }
}
