// Stand-in for the game's world server, badge and depot area (no server code exists here): the starting badges,
// materials and chips of a new player; equipping (194), level upgrade with materials (189), rank upgrade (190),
// reforge and its confirm (191/192), salvage (193) and chip exchange (186), each computed from the player's badges,
// money and the badge and chip tables. None of these replies carries an error code: a refused request gets no reply
// (a refused slot of 194 is left out of its reply) and a "refused" line in the log.
using System.Collections.Generic;
using System.Linq;
using CS;

namespace GameServer
{
    public sealed partial class ServerPlayer
    {
        /// <summary>Reforged abilities waiting for MSG_BADGE_REFORGE_CONFIRM, by badge id.</summary>
        public readonly Dictionary<uint, uint> BadgeReforges = new Dictionary<uint, uint>();

        public BadgeInstance GetBadge(uint id) => Badges.Find(b => b.mID == id);
    }

    public sealed partial class WorldServer
    {
        /// <summary>A new player's badges as (kind, rank, level, experience): every slot and quality, some ready for
        /// a rank upgrade (level at the rank's cap) or close to the cap.</summary>
        static readonly (uint kind, ushort rank, ushort level, long exp)[] StartBadges =
            { (1, 1, 10, 0), (2, 1, 9, 3000), (3, 1, 1, 0), (4, 1, 5, 500), (5, 2, 12, 0), (7, 1, 1, 0) };
        static readonly (CurrencyType type, long amount)[] StartMaterials =
        {
            (CurrencyType.CRT_BADGE_LEVEL_UPGRADE_MATERIAL_0, 10), (CurrencyType.CRT_BADGE_LEVEL_UPGRADE_MATERIAL_1, 3),
            (CurrencyType.CRT_BADGE_LEVEL_UPGRADE_MATERIAL_2, 1), (CurrencyType.CRT_BADGE_RANK_UPGRADE_MATERIAL_0, 10),
            (CurrencyType.CRT_BADGE_RANK_UPGRADE_MATERIAL_1, 5),
        };
        /// <summary>Chip kind and count: one badge and one character chip stack enough to exchange, one badge stack short.</summary>
        static readonly (uint kind, uint count)[] StartChips = { (11, 12), (12, 5), (2, 30) };

        [Setup]
        void SetupBadges() => PlayerCreated += GrantBadges;

        void GrantBadges(Session s)
        {
            ServerPlayer p = s.Player;
            foreach (var b in StartBadges)
            {
                BadgeInstance badge = NewBadge(b.kind);
                badge.mStats.mRank = b.rank;
                badge.mStats.mLevel = b.level;
                badge.mStats.mExperience = b.exp;
                p.Badges.Add(badge);
            }
            foreach (var m in StartMaterials) p.Info.mMoney[(int)m.type] += m.amount;
            foreach (var c in StartChips) p.Chips.Add(new ChipInstance { mID = Server.NewId(), mKind = c.kind, mCount = c.count });
        }

        /// <summary>A badge of a kind at the default rank and level, with as many distinct random stats as its quality
        /// gives and a random ability.</summary>
        BadgeInstance NewBadge(uint kind)
        {
            BadgeData data = BadgeDataManager.Instance.GetData(kind);
            BadgeInstance b = new BadgeInstance { mID = Server.NewId() };
            b.mStats.mKind = kind;
            b.mStats.mRank = Defines.BADGE_DEFAULT_RANK;
            b.mStats.mLevel = Defines.BADGE_DEFAULT_LEVEL;
            List<ushort> stats = BadgeStatDataManager.Instance.GetDataList().Keys.OrderBy(k => LootRandom.Next()).ToList();
            int n = data != null ? Utility.GetBadgeNumStats((BadgeQuality)data.mQuality) : 0;
            for (int i = 0; i < b.mStats.mStat.Length; i++)
                b.mStats.mStat[i] = new BadgeStatEntry { mType = i < n && i < stats.Count ? stats[i] : (ushort)BadgeStat.None };
            b.mStats.mAbility = RandomAbility(Defines.INVALID_KIND);
            return b;
        }

        uint RandomAbility(uint except)
        {
            List<uint> kinds = BadgeAbilityDataManager.Instance.GetDataList().Keys.Where(k => k != except).ToList();
            return kinds.Count > 0 ? kinds[LootRandom.Next(kinds.Count)] : except;
        }

        CharacterInstance WearerOf(ServerPlayer p, uint badge) => p.Characters.Find(c => c.mBadges.Contains(badge));

        [Handler(NetMessage.MSG_BADGE_SELECT)]
        void HandleBadgeSelect(Session s, Reader r)
        {
            ServerPlayer p = s.Player;
            uint kind = r.U32("character");
            ushort n = r.U16("n");
            CharacterInstance character = p.GetCharacter(kind);
            Packet reply = new Packet(NetMessage.MSG_BADGE_SELECT).U32(kind, "character");
            List<(ushort slot, uint badge)> applied = new List<(ushort, uint)>();
            for (int i = 0; i < n; i++)
            {
                ushort slot = r.U16("slot");
                uint id = r.U32("badge");
                BadgeInstance badge = p.GetBadge(id);
                BadgeData data = badge != null ? BadgeDataManager.Instance.GetData(badge.mStats.mKind) : null;
                if (character == null || slot >= character.mBadges.Length)
                    Refuse(s, "no character " + kind + " or slot " + slot);
                else if (id != Defines.INVALID_ID && (data == null || data.mSlot != slot))
                    Refuse(s, "badge " + id + " not owned or not for slot " + slot);
                else if (id != Defines.INVALID_ID && WearerOf(p, id) != null)
                    Refuse(s, "badge " + id + " is worn by character " + WearerOf(p, id).mKind);
                else
                {
                    character.mBadges[slot] = id;
                    applied.Add((slot, id));
                }
            }
            if (character == null) return;
            reply.U16((ushort)applied.Count, "n");
            foreach (var a in applied) reply.U16(a.slot, "slot").U32(a.badge, "badge");
            s.Send(reply);
        }

        [Handler(NetMessage.MSG_BADGE_LEVEL_UPGRADE)]
        void HandleBadgeLevelUpgrade(Session s, Reader r)
        {
            ServerPlayer p = s.Player;
            BadgeInstance badge = p.GetBadge(r.U32("badge"));
            ushort n = r.U16("n");
            Dictionary<CurrencyType, long> materials = new Dictionary<CurrencyType, long>();
            for (int i = 0; i < n; i++)
            {
                CurrencyType t = (CurrencyType)r.U16("type");
                long amount = r.I64("amount");
                materials[t] = (materials.TryGetValue(t, out long had) ? had : 0) + amount;
            }
            long experience = materials.Sum(m => Utility.GetBadgeMaterialExperience(m.Key) * m.Value);
            long cost = materials.Sum(m => Utility.GetBadgeMaterialCost(m.Key) * m.Value);
            if (badge == null || badge.mStats.mLevel >= Utility.GetBadgeMaxLevel(badge.mStats.mRank))
            {
                Refuse(s, "badge not owned or at its level cap");
                return;
            }
            if (materials.Count == 0 || materials.Any(m => m.Value <= 0 || Utility.GetBadgeMaterialExperience(m.Key) == 0 || GetMoney(p, m.Key) < m.Value)
                || GetMoney(p, CurrencyType.CRT_SILVER) < cost)
            {
                Refuse(s, "materials or silver short");
                return;
            }
            Charge(p, CurrencyType.CRT_SILVER, cost);
            foreach (var m in materials) Charge(p, m.Key, m.Value);

            BadgeStats b = badge.mStats;
            ushort maxLevel = Utility.GetBadgeMaxLevel(b.mRank);
            b.mExperience += experience;
            BadgeLevelUpgradeData next;
            while (b.mLevel < maxLevel && (next = BadgeLevelUpgradeDataManager.Instance.GetData(b.mLevel)) != null && b.mExperience >= next.mExperience)
            {
                b.mExperience -= next.mExperience;
                b.mLevel++;
            }
            if (b.mLevel >= maxLevel) b.mExperience = 0;   // no level left to take the excess
            s.Send(new Packet(NetMessage.MSG_BADGE_LEVEL_UPGRADE).BadgeInstance(badge));
        }

        [Handler(NetMessage.MSG_BADGE_RANK_UPGRADE)]
        void HandleBadgeRankUpgrade(Session s, Reader r)
        {
            ServerPlayer p = s.Player;
            BadgeInstance badge = p.GetBadge(r.U32("badge"));
            BadgeData data = badge != null ? BadgeDataManager.Instance.GetData(badge.mStats.mKind) : null;
            if (data == null || badge.mStats.mRank >= data.mMaxRank || badge.mStats.mLevel < Utility.GetBadgeMaxLevel(badge.mStats.mRank))
            {
                Refuse(s, "badge not owned, at its top rank or below its level cap");
                return;
            }
            BadgeRankUpgradeData upgrade = BadgeRankUpgradeDataManager.Instance.GetData(data.mQuality, data.mSlot, (ushort)(badge.mStats.mRank + 1));
            List<(CurrencyType type, long cost)> costs = upgrade == null ? null : Enumerable.Range(0, upgrade.mCost.Length)
                .Where(i => upgrade.mCost[i] > 0).Select(i => ((CurrencyType)upgrade.mCostType[i], upgrade.mCost[i])).ToList();
            if (costs == null || costs.Any(c => GetMoney(p, c.type) < c.cost))
            {
                Refuse(s, "no rank upgrade data or costs short");
                return;
            }
            foreach (var c in costs) Charge(p, c.type, c.cost);
            badge.mStats.mRank++;
            s.Send(new Packet(NetMessage.MSG_BADGE_RANK_UPGRADE).BadgeInstance(badge));
        }

        [Handler(NetMessage.MSG_BADGE_REFORGE)]
        void HandleBadgeReforge(Session s, Reader r)
        {
            ServerPlayer p = s.Player;
            BadgeInstance badge = p.GetBadge(r.U32("badge"));
            if (badge == null || !Charge(p, CurrencyType.CRT_GOLD, Defines.BADGE_REFORGE_COST))
            {
                Refuse(s, "badge not owned or gold short");
                return;
            }
            uint ability = RandomAbility(badge.mStats.mAbility);
            p.BadgeReforges[badge.mID] = ability;
            s.Send(new Packet(NetMessage.MSG_BADGE_REFORGE).U32(badge.mID, "badge").U32(ability, "ability"));
        }

        [Handler(NetMessage.MSG_BADGE_REFORGE_CONFIRM)]
        void HandleBadgeReforgeConfirm(Session s, Reader r)
        {
            ServerPlayer p = s.Player;
            BadgeInstance badge = p.GetBadge(r.U32("badge"));
            if (badge == null || !p.BadgeReforges.Remove(badge.mID, out uint ability))
            {
                Refuse(s, "no reforge waiting for this badge");
                return;
            }
            badge.mStats.mAbility = ability;
            s.Send(new Packet(NetMessage.MSG_BADGE_REFORGE_CONFIRM).U32(badge.mID, "badge").U32(ability, "ability"));
        }

        /// <summary>Salvage gives level-upgrade material 0: the quality's base amount plus the salvage rebate of the
        /// experience the badge holds, in units of that material.</summary>
        [Handler(NetMessage.MSG_BADGE_SALVAGE)]
        void HandleBadgeSalvage(Session s, Reader r)
        {
            ServerPlayer p = s.Player;
            BadgeInstance badge = p.GetBadge(r.U32("badge"));
            BadgeData data = badge != null ? BadgeDataManager.Instance.GetData(badge.mStats.mKind) : null;
            if (data == null || WearerOf(p, badge.mID) != null)
            {
                Refuse(s, "badge not owned or worn");
                return;
            }
            const CurrencyType material = CurrencyType.CRT_BADGE_LEVEL_UPGRADE_MATERIAL_0;
            long held = BadgeLevelUpgradeDataManager.Instance.GetTotalExperience(badge.mStats.mLevel) + badge.mStats.mExperience;
            long amount = new Utility().GetBadgeSalvageBaseMaterial((BadgeQuality)data.mQuality)
                + (long)(held * Defines.BADGE_SALVAGE_REBATE) / Utility.GetBadgeMaterialExperience(material);
            p.Badges.Remove(badge);
            p.BadgeReforges.Remove(badge.mID);
            ModifyMoney(p, material, amount);
            s.Send(new Packet(NetMessage.MSG_BADGE_SALVAGE).U32(badge.mID, "badge").U16((ushort)material, "type").I64(amount, "amount"));
        }

        /// <summary>Takes the chip's exchange requirement from the stack (MSG_CHIP_UPDATE) and adds its prototype
        /// (a new badge, or the character with its default skin) before MSG_CHIP_EXCHANGE.</summary>
        [Handler(NetMessage.MSG_CHIP_EXCHANGE)]
        void HandleChipExchange(Session s, Reader r)
        {
            ServerPlayer p = s.Player;
            uint id = r.U32("chip");
            ChipInstance chip = p.Chips.Find(c => c.mID == id);
            ChipData data = chip != null ? ChipDataManager.Instance.GetData(chip.mKind) : null;
            bool character = data != null && data.mType == (ushort)ChipType.CPT_CHARACTER;
            UnitData unit = character ? UnitDataManager.Instance.GetData(data.mPrototypeKind) : null;
            if (data == null || chip.mCount < data.mExchangeRequires
                || (character ? unit == null || p.GetCharacter(unit.mKind) != null : BadgeDataManager.Instance.GetData(data.mPrototypeKind) == null))
            {
                Refuse(s, "chip not owned, short, or its prototype unknown or owned");
                return;
            }
            chip.mCount -= data.mExchangeRequires;
            if (chip.mCount == 0) p.Chips.Remove(chip);
            s.Send(new Packet(NetMessage.MSG_CHIP_UPDATE).ChipInstance(chip));
            GrantReward(p, new Reward(character ? RewardType.RT_CHARACTER : RewardType.RT_BADGE, data.mPrototypeKind), null);
            s.Send(new Packet(NetMessage.MSG_CHIP_EXCHANGE).U32(chip.mID, "chip"));
        }
    }
}
