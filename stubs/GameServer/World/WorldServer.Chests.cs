// Stand-in for the game's world server, chest area (no server code exists here): chest purchase (MSG_CHEST_PURCHASE,
// priced from ChestData as the client prices it) and chest open (MSG_CHEST_OPEN, one loot block drawn by its chance,
// every CHEST_PREMIUM_OPEN_GUARANTEE_TIMES-th open of a counted premium chest among the guaranteed blocks only), and
// the granting of a Reward (money, skin, character, chest, badge, chip, character skin) with the pushes the client reads.
using System;
using System.Collections.Generic;
using System.Linq;
using CS;

namespace GameServer
{
    public sealed partial class WorldServer
    {
        [Handler(NetMessage.MSG_CHEST_PURCHASE)]
        void HandleChestPurchase(Session s, Reader r)
        {
            uint kind = r.U32("kind");
            ushort batch = r.U16("batch");
            ServerPlayer p = s.Player;
            PlayerInfo info = p.Info;
            ChestData chest = ChestDataManager.Instance.GetData(kind);
            if (chest == null || !chest.mPurchasable || batch >= (ushort)ChestPurchaseBatch.CPB_COUNT)
            {
                Refuse(s, "no such chest for sale");
                return;
            }
            long now = Server.Now;
            int zone = Server.Settings.TimeZone;
            uint count = Defines.ChestPurchaseBatchCount[batch];
            uint quantity = count + Defines.ChestPurchaseBatchCountExtra[batch];
            CurrencyType currency = CurrencyType.CRT_GOLD;
            long price = 0;
            ushort premiumIndex = Utility.GetPremiumChestPurchaseIndex(kind);
            int today = Utility.IsSameDay(info.mChestPurchaseTime0, now, zone) ? info.mChestPurchaseTimesDaily0 : 0;
            if (chest.mType == (ushort)ChestType.CT_NORMAL)
            {
                // Each chest of the day costs base * factor^min(bought today, cap), as LocalPlayer.GetChestPrice shows it.
                for (uint i = 0; i < count; i++)
                    price += (long)(chest.mPrice[0] * Math.Pow(chest.mPrice[1], Math.Min(today + i, chest.mPrice[2])));
                currency = CurrencyType.CRT_SILVER;
            }
            else if (chest.mType == (ushort)ChestType.CT_PREMIUM && premiumIndex < Defines.CHEST_PREMIUM_PURCHASE_COUNT)
            {
                price = (long)chest.mPrice[0] * count;
                if (info.mChestPremiumPurchaseTimes[premiumIndex] == 0) quantity += Defines.CHEST_PREMIUM_PURCHASE_FIRST_TIME_EXTRA;
            }
            else
            {
                Refuse(s, "chest type " + chest.mType + " is not sold");
                return;
            }
            if (!Charge(p, currency, price))
            {
                Refuse(s, price + " " + currency + " needed");
                return;
            }
            long rebate = chest.mRebate * count;
            ModifyMoney(p, CurrencyType.CRT_NORMAL_5, rebate);
            GrantReward(p, new Reward(RewardType.RT_CHEST, kind, quantity), null);

            Packet reply = new Packet(NetMessage.MSG_CHEST_PURCHASE).U32(kind, "kind").U16((ushort)quantity, "quantity").I64(rebate, "charged");
            if (chest.mType == (ushort)ChestType.CT_NORMAL)
            {
                info.mChestPurchaseTimesDaily0 = (ushort)(today + count);
                info.mChestPurchaseTime0 = now;
                reply.I64(now, "time0").U16(info.mChestPurchaseTimesDaily0, "timesDaily0");
            }
            else
            {
                info.mChestPurchaseTimesDaily1 = (ushort)((Utility.IsSameDay(info.mChestPurchaseTime1, now, zone) ? info.mChestPurchaseTimesDaily1 : 0) + count);
                info.mChestPurchaseTime1 = now;
                info.mChestPremiumPurchaseTimes[premiumIndex] += count;
                reply.I64(now, "time1").U16(info.mChestPurchaseTimesDaily1, "timesDaily1").U16(premiumIndex, "premiumIndex")
                    .U32(info.mChestPremiumPurchaseTimes[premiumIndex], "premiumTimes");
            }
            s.Send(reply);
        }

        [Handler(NetMessage.MSG_CHEST_OPEN)]
        void HandleChestOpen(Session s, Reader r)
        {
            uint id = r.U32("id");
            ServerPlayer p = s.Player;
            ChestInstance owned = p.Chests.Find(c => c.mID == id);
            ChestData chest = owned != null ? ChestDataManager.Instance.GetData(owned.mKind) : null;
            if (chest == null)
            {
                Refuse(s, "no chest " + id);
                return;
            }
            // A counted premium chest: every CHEST_PREMIUM_OPEN_GUARANTEE_TIMES-th open draws among the guaranteed loots.
            ushort openIndex = Utility.GetPremiumChestOpenIndex(chest.mKind);
            bool counted = chest.mType == (ushort)ChestType.CT_PREMIUM && openIndex < Defines.CHEST_PREMIUM_OPEN_COUNT;
            bool guaranteed = counted && (p.Info.mChestPremiumOpenTimes[openIndex] + 1) % Defines.CHEST_PREMIUM_OPEN_GUARANTEE_TIMES == 0;
            List<ChestLootData> loots = chest.mLoots.Where(l => l.mChance > 0f && l.mReward.mType != (ushort)RewardType.RT_NONE).ToList();
            if (guaranteed && loots.Any(l => l.mGuarantee)) loots = loots.Where(l => l.mGuarantee).ToList();
            if (loots.Count == 0)
            {
                Refuse(s, "chest " + chest.mKind + " has no loot");
                return;
            }
            ChestLootData loot = Draw(loots, l => l.mChance);

            p.Chests.Remove(owned);
            List<uint> ids = new List<uint>();
            Reward reward = GrantReward(p, loot.mReward, ids);
            Packet reply = new Packet(NetMessage.MSG_CHEST_OPEN).U32(id, "id").Reward(reward).U16((ushort)ids.Count, "n");
            foreach (uint award in ids) reply.U32(award, "award");
            if (counted)
                reply.U32(++p.Info.mChestPremiumOpenTimes[openIndex], "openTimes");
            s.Send(reply);
        }

        /// <summary>Gives a player each reward of a list (GrantReward).</summary>
        void Give(ServerPlayer p, IEnumerable<Reward> rewards)
        {
            foreach (Reward r in rewards) GrantReward(p, r, null);
        }

        /// <summary>Gives a player a Reward and pushes what the client's lists need (the item before any reply that names
        /// it); returns the reward actually given (a character already owned becomes its character chips; none or
        /// RT_NONE gives nothing) and adds the ids of the new instances (character: its kind) to ids.</summary>
        public Reward GrantReward(ServerPlayer p, Reward reward, List<uint> ids)
        {
            if (reward == null || reward.mType == (ushort)RewardType.RT_NONE) return reward;
            RewardType type = (RewardType)reward.mType;
            uint kind = reward.mData[0], count = Math.Max(reward.mData[1], 1u);
            if (type == RewardType.RT_CHARACTER && p.GetCharacter(kind) != null)
            {
                ChipData chip = ChipDataManager.Instance.GetDataList().Values
                    .FirstOrDefault(c => c.mType == (ushort)ChipType.CPT_CHARACTER && c.mPrototypeKind == kind);
                if (chip == null) return reward;
                reward = new Reward(RewardType.RT_CHIP, chip.mKind, count);
                type = RewardType.RT_CHIP;
                kind = chip.mKind;
            }
            switch (type)
            {
                case RewardType.RT_MOENY:
                    ModifyMoney(p, (CurrencyType)kind, reward.mData[1]);
                    break;
                case RewardType.RT_SKIN:
                    for (uint i = 0; i < count; i++)
                    {
                        SkinInstance skin = new SkinInstance { mID = Server.NewId() };
                        skin.mStats.mKind = kind;
                        RollStoreSkinAttributes(skin.mStats);
                        p.Skins.Add(skin);
                        ids?.Add(skin.mID);
                        Send(p, new Packet(NetMessage.MSG_SKIN_ADD).SkinInstance(skin));
                    }
                    UpdateWealth(p);
                    break;
                case RewardType.RT_CHARACTER:
                    {
                        CharacterInstance character = NewCharacter(kind);
                        p.Characters.Add(character);
                        ids?.Add(kind);
                        Send(p, new Packet(NetMessage.MSG_CHARACTER_ADD).CharacterInstance(character));
                        break;
                    }
                case RewardType.RT_CHEST:
                    for (uint i = 0; i < count; i++)
                    {
                        ChestInstance chest = new ChestInstance { mID = Server.NewId(), mKind = kind };
                        p.Chests.Add(chest);
                        ids?.Add(chest.mID);
                        Send(p, new Packet(NetMessage.MSG_CHEST_ADD).ChestInstance(chest));
                    }
                    break;
                case RewardType.RT_BADGE:
                    for (uint i = 0; i < count; i++)
                    {
                        BadgeInstance badge = NewBadge(kind);
                        p.Badges.Add(badge);
                        ids?.Add(badge.mID);
                        Send(p, new Packet(NetMessage.MSG_BADGE_ADD).BadgeInstance(badge));
                    }
                    break;
                case RewardType.RT_CHIP:
                    {
                        ChipInstance chip = p.Chips.Find(c => c.mKind == kind);
                        bool added = chip == null;
                        if (added) p.Chips.Add(chip = new ChipInstance { mID = Server.NewId(), mKind = kind });
                        chip.mCount += count;
                        ids?.Add(chip.mID);
                        Send(p, new Packet(added ? NetMessage.MSG_CHIP_ADD : NetMessage.MSG_CHIP_UPDATE).ChipInstance(chip));
                        break;
                    }
                case RewardType.RT_CHARACTER_SKIN:
                    if (!p.CharacterSkins.Exists(c => c.mKind == kind))
                    {
                        p.CharacterSkins.Add(new CharacterSkinInstance { mKind = kind });
                        Send(p, new Packet(NetMessage.MSG_CHARACTER_SKIN_ADD).U32(kind, "kind"));
                    }
                    break;
            }
            return reward;
        }

        /// <summary>Every attribute type of the skin's AttributeRandomData group (at most MAX_SKIN_ATTRIBUTES): a chance
        /// entry drawn by its chance, then a value in its [min, max] on its unit.</summary>
        void RollStoreSkinAttributes(SkinStats stats)
        {
            for (int i = 0; i < stats.mAttribute.Length; i++) stats.mAttribute[i] = new SkinAttributeEntry();
            SkinData data = SkinDataManager.Instance.GetData(stats.mKind);
            Dictionary<ushort, AttributeRandomData> group;
            if (data == null || !AttributeRandomDataManager.Instance.GetDataList().TryGetValue(data.mAttributeRandomGroup, out group)) return;
            int slot = 0;
            foreach (AttributeRandomData attribute in group.Values.OrderBy(a => a.mAttributeType).Take(stats.mAttribute.Length))
            {
                if (attribute.mChances.Count == 0) continue;
                AttributeChanceData chance = Draw(attribute.mChances, c => c.mChance);
                double value = chance.mMin + LootRandom.NextDouble() * (chance.mMax - chance.mMin);
                if (chance.mUnit > 0) value = Math.Round(value / chance.mUnit) * chance.mUnit;
                stats.mAttribute[slot].mType = attribute.mAttributeType;
                stats.mAttribute[slot++].mData = (float)value;
            }
        }
    }
}
