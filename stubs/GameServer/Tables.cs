// Stand-in for the game servers' data loading (no server code exists here): the client's own XxxDataManager
// singletons read Data/config/ServerData.txt and Data/database/*.txt, TextData first and then in the order the hall
// loads them (the vehicle collision files after VehicleData). They are static, so this runs once per process; a
// missing file leaves its table empty.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using CS;

namespace GameServer
{
    public static class Tables
    {
        static readonly object sLock = new object();
        static bool sLoaded;

        /// <summary>The loot of each LootNodeData row with loot, in the file's order: the client reads only a row's
        /// kind, the server reads on, (u16 item type, u32 kind, u32 count) for each slot of the node's loot.</summary>
        public static List<(ItemType Type, uint Kind, uint Count)[]> LootNodes { get; private set; } = new List<(ItemType, uint, uint)[]>();

        public static void Load(string dataDir)
        {
            lock (sLock)
            {
                if (sLoaded) return;
                sLoaded = true;
                CultureInfo culture = CultureInfo.CurrentCulture;
                CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;   // the tables are parsed with the current culture
                try
                {
                    Read(dataDir, "config/ServerData", ServerDataManager.Instance.IsLoaded(), s => ServerDataManager.Instance.Load(s));
                    Read(dataDir, "TextData", TextDataManager.Instance.IsLoaded(), s => TextDataManager.Instance.Load(s));
                    Read(dataDir, "BlockedTextData", BlockedTextDataManager.Instance.IsLoaded(), s => BlockedTextDataManager.Instance.Load(s));
                    Read(dataDir, "UnitData", UnitDataManager.Instance.IsLoaded(), s => UnitDataManager.Instance.Load(s));
                    Read(dataDir, "MapData", MapDataManager.Instance.IsLoaded(), s => MapDataManager.Instance.Load(s));
                    Read(dataDir, "LootNodeData", LootNodeDataManager.Instance.IsLoaded(), s => { LootNodeDataManager.Instance.Load(s); LootNodes = LootItems(s); });
                    Read(dataDir, "MeleeData", MeleeDataManager.Instance.IsLoaded(), s => MeleeDataManager.Instance.Load(s));
                    Read(dataDir, "GunData", GunDataManager.Instance.IsLoaded(), s => GunDataManager.Instance.Load(s));
                    Read(dataDir, "GunModifyData", GunModifyDataManager.Instance.IsLoaded(), s => GunModifyDataManager.Instance.Load(s));
                    Read(dataDir, "EquipmentData", EquipmentDataManager.Instance.IsLoaded(), s => EquipmentDataManager.Instance.Load(s));
                    Read(dataDir, "ThrowableData", ThrowableDataManager.Instance.IsLoaded(), s => ThrowableDataManager.Instance.Load(s));
                    Read(dataDir, "ConsumableData", ConsumableDataManager.Instance.IsLoaded(), s => ConsumableDataManager.Instance.Load(s));
                    Read(dataDir, "AttachmentData", AttachmentDataManager.Instance.IsLoaded(), s => AttachmentDataManager.Instance.Load(s));
                    Read(dataDir, "AmmunitionData", AmmunitionDataManager.Instance.IsLoaded(), s => AmmunitionDataManager.Instance.Load(s));
                    Read(dataDir, "VehicleData", VehicleDataManager.Instance.IsLoaded(), s => VehicleDataManager.Instance.Load(s));
                    foreach (VehicleData v in VehicleDataManager.Instance.GetDataList().Values)   // as StageBattle loads them
                        Read(dataDir, v.mCollisionFilename, VehicleDataManager.Instance.GetCollisionData(v.mKind) != null, s => VehicleDataManager.Instance.LoadCollisionData(v.mKind, s));
                    Read(dataDir, "CreatureData", CreatureDataManager.Instance.IsLoaded(), s => CreatureDataManager.Instance.Load(s));
                    Read(dataDir, "ExperienceScoreData", LevelDataManager.Instance.IsScoreDataLoaded(), s => LevelDataManager.Instance.LoadScoreData(s));
                    Read(dataDir, "LevelData", LevelDataManager.Instance.IsLoaded(), s => LevelDataManager.Instance.Load(s));
                    Read(dataDir, "LadderScoreData", LadderDataManager.Instance.IsScoreDataLoaded(), s => LadderDataManager.Instance.LoadScoreData(s));
                    Read(dataDir, "LadderData", LadderDataManager.Instance.IsLoaded(), s => LadderDataManager.Instance.Load(s));
                    Read(dataDir, "LadderGroupData", LadderGroupDataManager.Instance.IsLoaded(), s => LadderGroupDataManager.Instance.Load(s));
                    Read(dataDir, "BattleRatingScoreData", BattleRatingDataManager.Instance.IsScoreDataLoaded(), s => BattleRatingDataManager.Instance.LoadScoreData(s));
                    Read(dataDir, "BattleRatingData", BattleRatingDataManager.Instance.IsLoaded(), s => BattleRatingDataManager.Instance.Load(s));
                    Read(dataDir, "CharacterSkinData", CharacterSkinDataManager.Instance.IsLoaded(), s => CharacterSkinDataManager.Instance.Load(s));
                    Read(dataDir, "ChipData", ChipDataManager.Instance.IsLoaded(), s => ChipDataManager.Instance.Load(s));
                    Read(dataDir, "BadgeRankUpgradeData", BadgeRankUpgradeDataManager.Instance.IsLoaded(), s => BadgeRankUpgradeDataManager.Instance.Load(s));
                    Read(dataDir, "BadgeLevelUpgradeData", BadgeLevelUpgradeDataManager.Instance.IsLoaded(), s => BadgeLevelUpgradeDataManager.Instance.Load(s));
                    Read(dataDir, "BadgeData", BadgeDataManager.Instance.IsLoaded(), s => BadgeDataManager.Instance.Load(s));
                    Read(dataDir, "BadgeStatData", BadgeStatDataManager.Instance.IsLoaded(), s => BadgeStatDataManager.Instance.Load(s));
                    Read(dataDir, "BadgeAbilityData", BadgeAbilityDataManager.Instance.IsLoaded(), s => BadgeAbilityDataManager.Instance.Load(s));
                    Read(dataDir, "BadgeSetData", BadgeSetDataManager.Instance.IsLoaded(), s => BadgeSetDataManager.Instance.Load(s));
                    Read(dataDir, "SkinData", SkinDataManager.Instance.IsLoaded(), s => SkinDataManager.Instance.Load(s));
                    Read(dataDir, "SkinSetData", SkinSetDataManager.Instance.IsLoaded(), s => SkinSetDataManager.Instance.Load(s));
                    Read(dataDir, "ChestData", ChestDataManager.Instance.IsLoaded(), s => ChestDataManager.Instance.Load(s));
                    Read(dataDir, "AttributeRandomData", AttributeRandomDataManager.Instance.IsLoaded(), s => AttributeRandomDataManager.Instance.Load(s));
                    Read(dataDir, "QuestData", QuestDataManager.Instance.IsLoaded(), s => QuestDataManager.Instance.Load(s));
                    Read(dataDir, "SignData", SignDataManager.Instance.IsLoaded(), s => SignDataManager.Instance.Load(s));
                    Read(dataDir, "GiftPackData", GiftPackDataManager.Instance.IsLoaded(), s => GiftPackDataManager.Instance.Load(s));
                    Read(dataDir, "EventData", EventDataManager.Instance.IsLoaded(), s => EventDataManager.Instance.Load(s));
                    Read(dataDir, "LoginBonusData", LoginBonusDataManager.Instance.IsLoaded(), s => LoginBonusDataManager.Instance.Load(s));
                    Read(dataDir, "OnlineBonusData", OnlineBonusDataManager.Instance.IsLoaded(), s => OnlineBonusDataManager.Instance.Load(s));
                    Read(dataDir, "RechargeDailyBonusData", RechargeDailyBonusDataManager.Instance.IsLoaded(), s => RechargeDailyBonusDataManager.Instance.Load(s));
                    Read(dataDir, "RechargeAccumulateBonusData", RechargeAccumulateBonusDataManager.Instance.IsLoaded(), s => RechargeAccumulateBonusDataManager.Instance.Load(s));
                    Read(dataDir, "RechargeLeaderboardBonusData", RechargeLeaderboardBonusDataManager.Instance.IsLoaded(), s => RechargeLeaderboardBonusDataManager.Instance.Load(s));
                    Read(dataDir, "RaffleData", RaffleDataManager.Instance.IsLoaded(), s => RaffleDataManager.Instance.Load(s));
                    Read(dataDir, "AbilityData", AbilityDataManager.Instance.IsLoaded(), s => AbilityDataManager.Instance.Load(s));
                    Read(dataDir, "TalentData", TalentDataManager.Instance.IsLoaded(), s => TalentDataManager.Instance.Load(s));
                }
                finally { CultureInfo.CurrentCulture = culture; }
            }
        }

        static List<(ItemType, uint, uint)[]> LootItems(string table)
        {
            List<(ItemType, uint, uint)[]> nodes = new List<(ItemType, uint, uint)[]>();
            foreach (string[] f in table.Split('\r', '\n').Select(r => r.Split(LootNodeDataManager.Separators, StringSplitOptions.RemoveEmptyEntries)).Where(f => f.Length >= 4))
                nodes.Add(Enumerable.Range(0, (f.Length - 1) / 3).Select(k => ((ItemType)ushort.Parse(f[3 * k + 1]), uint.Parse(f[3 * k + 2]), uint.Parse(f[3 * k + 3]))).ToArray());
            return nodes;
        }

        static void Read(string dataDir, string name, bool loaded, Action<string> load)
        {
            string path = Path.Combine(dataDir, name.Contains('/') ? name + ".txt" : "database/" + name + ".txt");
            if (loaded || !File.Exists(path)) return;
            try { load(File.ReadAllText(path)); }
            catch (Exception e) { Console.Error.WriteLine("GameServer: " + path + ": " + e.Message); }
        }
    }
}
