// Stand-in for the game's world server, character area (no server code exists here): selecting and unlocking a
// character, unlocking and applying a character skin, talents, and the item skins of the Weapon/Melee/Vehicle screens:
// apply to a character's item, salvage (the reforge material of each skin's quality, Defines.SkinSalvageCurrency) and
// reforge (one material of the quality and the gold of Defines.SkinReforgeLockPrice; unlocked attributes redrawn from
// AttributeRandomData). A new player starts with a few item skins and reforge materials so these screens have content.
// A player's wealth follows its skins: the best copy of each kind owned, by Skin.GetValue().
using System;
using System.Collections.Generic;
using System.Linq;
using CS;

namespace GameServer
{
    public sealed partial class WorldServer
    {
        /// <summary>Two on the M4 rifle (the Weapon screen opens on it), one on the pistol, two melee, two vehicles.</summary>
        static readonly uint[] StartSkins = { 10806, 11006, 10206, 31102, 31202, 34002, 34102 };
        const long StartReforgeMaterials = 3;

        [Setup]
        void SetupCharacters() => PlayerCreated += s =>
        {
            foreach (uint kind in StartSkins)
            {
                SkinInstance skin = new SkinInstance { mID = Server.NewId() };
                skin.mStats.mKind = kind;
                RollStoreSkinAttributes(skin.mStats);
                s.Player.Skins.Add(skin);
            }
            s.Player.Info.mWealth = Wealth(s.Player);
            for (CurrencyType t = CurrencyType.CRT_REFORGE_MATERIAL_0; t <= CurrencyType.CRT_REFORGE_MATERIAL_3; t++)
                s.Player.Info.mMoney[(int)t] += StartReforgeMaterials;
        };

        /// <summary>UnitData/CharacterSkinData unlock type 1 is paid in silver, 2 in gold; others cannot be bought.</summary>
        static CurrencyType? UnlockCurrency(ushort unlockType) =>
            unlockType == 1 ? CurrencyType.CRT_SILVER : unlockType == 2 ? CurrencyType.CRT_GOLD : (CurrencyType?)null;

        [Handler(NetMessage.MSG_CHARACTER_SELECT)]
        void HandleCharacterSelect(Session s, Reader r)
        {
            uint kind = r.U32("kind");
            if (s.Player.GetCharacter(kind) == null)
            {
                Refuse(s, "character " + kind + " not owned");
                return;
            }
            s.Player.Info.mCharacter = kind;
            s.Send(new Packet(NetMessage.MSG_CHARACTER_SELECT).U32(kind, "kind"));
        }

        [Handler(NetMessage.MSG_CHARACTER_UNLOCK)]
        void HandleCharacterUnlock(Session s, Reader r)
        {
            uint kind = r.U32("kind");
            UnitData unit = UnitDataManager.Instance.GetData(kind);
            CurrencyType? currency = unit != null ? UnlockCurrency(unit.mUnlockType) : null;
            if (currency == null || s.Player.GetCharacter(kind) != null || !Charge(s.Player, currency.Value, unit.mUnlockData))
            {
                Refuse(s, "character " + kind + " unknown, owned, not for sale or short of money");
                return;
            }
            GrantReward(s.Player, new Reward(RewardType.RT_CHARACTER, kind), null);
            s.Send(new Packet(NetMessage.MSG_CHARACTER_UNLOCK).U32(kind, "kind"));
        }

        [Handler(NetMessage.MSG_CHARACTER_SKIN_UNLOCK)]
        void HandleCharacterSkinUnlock(Session s, Reader r)
        {
            uint kind = r.U32("kind");
            ServerPlayer p = s.Player;
            CharacterSkinData skin = CharacterSkinDataManager.Instance.GetData(kind);
            UnitData unit = skin != null ? UnitDataManager.Instance.GetData(skin.mApplicable) : null;
            CurrencyType? currency = skin != null ? UnlockCurrency(skin.mUnlockType) : null;
            if (currency == null || unit == null || p.GetCharacter(unit.mKind) == null || unit.mDefaultSkin == kind
                || p.CharacterSkins.Exists(c => c.mKind == kind) || !Charge(p, currency.Value, skin.mUnlockData))
            {
                Refuse(s, "character skin " + kind + " unknown, its character not owned, owned, not for sale or short of money");
                return;
            }
            GrantReward(p, new Reward(RewardType.RT_CHARACTER_SKIN, kind), null);
            s.Send(new Packet(NetMessage.MSG_CHARACTER_SKIN_UNLOCK).U32(kind, "kind"));
        }

        /// <summary>Skin INVALID_KIND (or the default skin) puts the character back in its default skin.</summary>
        [Handler(NetMessage.MSG_CHARACTER_SKIN_APPLY)]
        void HandleCharacterSkinApply(Session s, Reader r)
        {
            uint kind = r.U32("character");
            uint skin = r.U32("skin");
            ServerPlayer p = s.Player;
            CharacterInstance character = p.GetCharacter(kind);
            CharacterSkinData data = CharacterSkinDataManager.Instance.GetData(skin);
            if (character == null || (skin != Defines.INVALID_KIND && (data == null || data.mApplicable != kind
                || (UnitDataManager.Instance.GetData(kind).mDefaultSkin != skin && !p.CharacterSkins.Exists(c => c.mKind == skin)))))
            {
                Refuse(s, "character " + kind + " or its skin " + skin + " not owned");
                return;
            }
            character.mSkin = skin;
            s.Send(new Packet(NetMessage.MSG_CHARACTER_SKIN_APPLY).U32(kind, "character").U32(skin, "skin"));
        }

        /// <summary>Pairs (tier, talent): the talent must be of that tier (the talent screen's grid: TalentData in order,
        /// NUM_AVAILABLE_TALENT_PER_LEVEL a tier) and within the player's level; the others are left out of the reply.</summary>
        [Handler(NetMessage.MSG_TALENT_UPDATE)]
        void HandleTalentUpdate(Session s, Reader r)
        {
            ushort n = r.U16("n");
            PlayerInfo info = s.Player.Info;
            List<TalentData> talents = TalentDataManager.Instance.GetDataList().Values.ToList();
            List<(ushort tier, uint kind)> changed = new List<(ushort, uint)>();
            for (int i = 0; i < n; i++)
            {
                ushort tier = r.U16("tier");
                uint kind = r.U32("talent");
                int index = talents.FindIndex(t => t.mKind == kind);
                if (tier < info.mTalents.Length && index >= 0 && index / Defines.NUM_AVAILABLE_TALENT_PER_LEVEL == tier
                    && talents[index].mLevelRequired <= info.mLevel)
                {
                    info.mTalents[tier] = kind;
                    changed.Add((tier, kind));
                }
            }
            if (changed.Count == 0)
            {
                Refuse(s, "no talent of its tier within the player's level");
                return;
            }
            Packet reply = new Packet(NetMessage.MSG_TALENT_UPDATE).U16((ushort)changed.Count, "n");
            foreach (var c in changed) reply.U16(c.tier, "tier").U32(c.kind, "talent");
            s.Send(reply);
        }

        /// <summary>Puts a skin on a character's item (replacing the one applied to that item); skin INVALID_ID goes back
        /// to the item's default skin.</summary>
        [Handler(NetMessage.MSG_SKIN_APPLY)]
        void HandleSkinApply(Session s, Reader r)
        {
            uint character = r.U32("character");
            ushort type = r.U16("type");
            uint item = r.U32("item");
            uint id = r.U32("skin");
            ServerPlayer p = s.Player;
            SkinInstance skin = p.Skins.Find(x => x.mID == id);
            SkinData data = skin != null ? SkinDataManager.Instance.GetData(skin.mStats.mKind) : null;
            if (p.GetCharacter(character) == null || (id != Defines.INVALID_ID && (data == null || data.mApplicableType != type
                || data.mApplicableKind != item || (skin.mExpireTime != 0 && skin.mExpireTime <= Server.Now))))
            {
                Refuse(s, "character not owned, or skin " + id + " not owned, expired or not for that item");
                return;
            }
            p.SkinApplies.RemoveAll(a => a.mCharacter == character && p.Skins.Exists(x => x.mID == a.mSkin
                && SkinDataManager.Instance.GetData(x.mStats.mKind) is SkinData d && d.mApplicableType == type && d.mApplicableKind == item));
            if (skin != null) p.SkinApplies.Add(new SkinApply { mCharacter = character, mSkin = id });
            s.Send(new Packet(NetMessage.MSG_SKIN_APPLY).U32(character, "character").U16(type, "type").U32(item, "item").U32(id, "skin"));
        }

        /// <summary>All or nothing: each skin owned, without an expiry and applied to no character.</summary>
        [Handler(NetMessage.MSG_SKIN_SALVAGE)]
        void HandleSkinSalvage(Session s, Reader r)
        {
            ushort n = r.U16("n");
            ServerPlayer p = s.Player;
            List<SkinInstance> skins = new List<SkinInstance>();
            for (int i = 0; i < n; i++)
            {
                uint id = r.U32("skin");
                skins.Add(p.Skins.Find(x => x.mID == id && x.mExpireTime == 0 && !p.SkinApplies.Exists(a => a.mSkin == id)));
            }
            if (n == 0 || skins.Contains(null) || skins.Distinct().Count() != n)
            {
                Refuse(s, "a skin not owned, rented or applied");
                return;
            }
            Dictionary<CurrencyType, long> gain = new Dictionary<CurrencyType, long>();
            foreach (SkinInstance skin in skins)
            {
                p.Skins.Remove(skin);
                CurrencyType t = Defines.SkinSalvageCurrency[SkinDataManager.Instance.GetData(skin.mStats.mKind)?.mQuality ?? 0];
                gain[t] = gain.GetValueOrDefault(t) + 1;
            }
            foreach (var y in gain) ModifyMoney(p, y.Key, y.Value);
            Packet reply = new Packet(NetMessage.MSG_SKIN_SALVAGE).U16(n, "n");
            foreach (SkinInstance skin in skins) reply.U32(skin.mID, "skin");
            reply.U16((ushort)gain.Count, "m");
            foreach (var y in gain) reply.U16((ushort)y.Key, "type").U64((ulong)y.Value, "amount");
            s.Send(reply);
            UpdateWealth(p);
        }

        /// <summary>Redraws the attributes not locked (the lock flags of present attributes count for the price).</summary>
        [Handler(NetMessage.MSG_SKIN_REFORGE)]
        void HandleSkinReforge(Session s, Reader r)
        {
            uint id = r.U32("skin");
            bool[] locked = new bool[Defines.MAX_SKIN_ATTRIBUTES];
            for (int i = 0; i < locked.Length; i++) locked[i] = r.U16("locked") != 0;
            ServerPlayer p = s.Player;
            SkinInstance skin = p.Skins.Find(x => x.mID == id);
            SkinData data = skin != null ? SkinDataManager.Instance.GetData(skin.mStats.mKind) : null;
            SkinAttributeEntry[] attributes = skin?.mStats.mAttribute;
            int locks = data == null ? 0 : Enumerable.Range(0, locked.Length).Count(i => locked[i] && attributes[i].mType != 0);
            if (data == null || locks >= attributes.Count(a => a.mType != 0))
            {
                Refuse(s, "skin " + id + " not owned or nothing left to reforge");
                return;
            }
            CurrencyType material = Defines.SkinSalvageCurrency[data.mQuality];
            long gold = (long)Defines.SkinReforgeLockPrice[data.mQuality, Math.Min(locks, Defines.MAX_SKIN_ATTRIBUTES - 1)];
            if (GetMoney(p, material) < 1 || GetMoney(p, CurrencyType.CRT_GOLD) < gold)
            {
                Refuse(s, "short of " + material + " or " + gold + " gold");
                return;
            }
            ModifyMoney(p, material, -1);
            ModifyMoney(p, CurrencyType.CRT_GOLD, -gold);
            SkinStats drawn = new SkinStats { mKind = skin.mStats.mKind };
            RollStoreSkinAttributes(drawn);
            for (int i = 0; i < attributes.Length; i++)
                if (!locked[i] && attributes[i].mType != 0) attributes[i] = drawn.mAttribute.FirstOrDefault(a => a.mType == attributes[i].mType) ?? attributes[i];
            s.Send(new Packet(NetMessage.MSG_SKIN_REFORGE).SkinInstance(skin));
            UpdateWealth(p);
        }

        /// <summary>The sum, over the skin kinds owned, of the most valuable copy's worth (GUIEntityChestOpen2 marks a
        /// won skin "Wealth up" when it beats every copy of its kind).</summary>
        static uint Wealth(ServerPlayer p) => (uint)p.Skins.GroupBy(x => x.mStats.mKind).Sum(g => g.Max(x => new Skin(x).GetValue()));

        /// <summary>Keeps Info.mWealth after a change of the player's skins and pushes MSG_WEALTH_UPDATE (u32) if it moved.</summary>
        void UpdateWealth(ServerPlayer p)
        {
            uint wealth = Wealth(p);
            if (wealth == p.Info.mWealth) return;
            p.Info.mWealth = wealth;
            Send(p, new Packet(NetMessage.MSG_WEALTH_UPDATE).U32(wealth, "wealth"));
        }
    }
}
