// Stand-in for the game's battle server records (no server code exists here): writers for the battle-side records
// of MSG_PLAYERS_BATTLE_INFO, MSG_BATTLE_LOADED and the unit messages, in the order Battle.ReadInfo and Unit.Read*
// read them.
using CS;

namespace GameServer
{
    public static class BattleRecords
    {
        /// <summary>Unit status: x, y, z, face yaw (degrees), aim distance.</summary>
        public static Packet Status(this Packet p, BattleUnit u) =>
            p.Begin("Status", u.Id).F32(u.Position.x).F32(u.Position.y).F32(u.Position.z).F32(u.Face).F32(u.Aim).End();

        /// <summary>The inventory sections the mask selects, in the order storage, weapon, equipment, equipment
        /// appearance; each u16 n + n entries (ItemRecords.Section).</summary>
        public static Packet Items(this Packet p, BattleUnit u, InventorySlotFlags mask)
        {
            foreach (InventorySlotFlags section in new[] { InventorySlotFlags.ISF_STORAGE, InventorySlotFlags.ISF_WEAPON,
                InventorySlotFlags.ISF_EQUIPMENT, InventorySlotFlags.ISF_EQUIPMENT_APPEARANCE })
                if ((mask & section) != 0) p.Section(u, section);
            return p;
        }

        public static Packet Unit(this Packet p, BattleUnit u)
        {
            p.Begin("Unit", u.Id + ":" + u.Kind).U32(u.Id).U32(u.Kind).U32(u.Skin).U32((uint)u.Skins.Count);
            foreach (SkinStats s in u.Skins) p.SkinStats(s);
            return p.U16(u.Team).Status(u).Items(u, InventorySlotFlags.ISF_ALL).End();
        }

        /// <summary>A player's public view from its profile: level, ladder ranks, character and skin, talents, the
        /// character's badges, wealth and nameplate.</summary>
        public static Packet PlayerBattleInfo(this Packet p, BattlePlayer bp)
        {
            ServerPlayer pl = bp.Player;
            CS.PlayerBattleInfo i = new CS.PlayerBattleInfo { mName = pl.Name, mLevel = pl.Info.mLevel, mLadderRankSolo = pl.Info.mLadderRankSolo,
                mLadderRankSquad = pl.Info.mLadderRankSquad, mCharacter = bp.Unit.Kind, mCharacterSkin = bp.Unit.Skin, mTalents = pl.Info.mTalents,
                mWealth = pl.Info.mWealth, mNameplate = pl.Info.mNameplate };
            CharacterInstance c = pl.GetCharacter(bp.Unit.Kind);
            for (int k = 0; k < i.mBadges.Length; k++)
                i.mBadges[k] = c != null ? pl.Badges.Find(b => b.mID == c.mBadges[k])?.mStats : null;
            return p.PlayerBattleInfo(i);
        }

        /// <summary>MSG_PLAYERS_BATTLE_INFO after the state delta: loots, units, players, bots, then the mode's extras.</summary>
        public static Packet BattleSnapshot(this Packet p, ServerBattle b)
        {
            p.U16(0, "loots").U16((ushort)b.Units.Count, "units");
            foreach (BattleUnit u in b.Units) p.Unit(u);
            p.U16((ushort)b.Players.Count, "players");
            foreach (BattlePlayer bp in b.Players) p.U32(bp.Id, "player").DUID(bp.DuidMain, bp.DuidSub).PlayerBattleInfo(bp).U32(bp.Unit.Id, "unit");
            p.U16((ushort)b.Bots.Count, "bots");
            foreach (BattleBot bot in b.Bots) p.BotInfo(bot).U32(bot.Unit.Id, "unit");
            if (b.Mode == BattleMode.BM_ZOMBIE) p.U16(b.MaxWave, "maxWave");
            if (b.Mode == BattleMode.BM_DEATHMATCH) p.U32(b.Goal, "goal").F32(b.RespawnTime, "respawn");
            return p;
        }
    }
}
