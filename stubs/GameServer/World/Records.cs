// Stand-in for the game servers' record serialisers (no server code exists here): each writer puts a record on the
// wire field for field as the client's Read(BinaryReader) of the same class takes it off (ref/protocol.md section 4).
using System.Collections.Generic;
using CS;

namespace GameServer
{
    public static class Records
    {
        static readonly int NAME = Defines.MAX_PLAYER_NAME_WSTR;

        public static Packet Reward(this Packet p, CS.Reward r)
        {
            p.Begin("Reward", r.mType).U16(r.mType);
            foreach (uint d in r.mData) p.U32(d);
            return p.End();
        }

        public static Packet SkinStats(this Packet p, CS.SkinStats s)
        {
            p.Begin("SkinStats", s.mKind).U32(s.mKind);
            foreach (SkinAttributeEntry a in s.mAttribute) p.U16(a?.mType ?? 0).F32(a?.mData ?? 0f);
            return p.End();
        }

        public static Packet SkinInstance(this Packet p, CS.SkinInstance s) =>
            p.Begin("Skin", s.mID + ":" + s.mStats.mKind).U32(s.mID).I64(s.mExpireTime).SkinStats(s.mStats).End();

        public static Packet BadgeStats(this Packet p, CS.BadgeStats b)
        {
            b = b ?? new CS.BadgeStats();
            p.Begin("BadgeStats", b.mKind).U32(b.mKind).U16(b.mRank).U16(b.mLevel).I64(b.mExperience);
            foreach (BadgeStatEntry e in b.mStat) p.U16(e?.mType ?? 0);
            return p.U32(b.mAbility).End();
        }

        public static Packet BadgeInstance(this Packet p, CS.BadgeInstance b) =>
            p.Begin("Badge", b.mID + ":" + b.mStats.mKind).U32(b.mID).BadgeStats(b.mStats).End();

        public static Packet ChestInstance(this Packet p, CS.ChestInstance c) => p.Begin("Chest", c.mID + ":" + c.mKind).U32(c.mID).U32(c.mKind).End();

        public static Packet ChipInstance(this Packet p, CS.ChipInstance c) =>
            p.Begin("Chip", c.mID + ":" + c.mKind + "x" + c.mCount).U32(c.mID).U32(c.mKind).U32(c.mCount).End();

        public static Packet CharacterInstance(this Packet p, CS.CharacterInstance c)
        {
            p.Begin("Character", c.mKind).U32(c.mKind).U32(c.mSkin);
            foreach (uint b in c.mBadges) p.U32(b);
            return p.U32(c.mBattlesSolo).U32(c.mWinsSolo).U32(c.mBattlesSquad).U32(c.mWinsSquad).End();
        }

        public static Packet CharacterSkinInstance(this Packet p, CS.CharacterSkinInstance s) => p.Begin("CharacterSkin", s.mKind).U32(s.mKind).End();

        public static Packet SkinApply(this Packet p, CS.SkinApply a) => p.Begin("SkinApply", a.mCharacter + ":" + a.mSkin).U32(a.mCharacter).U32(a.mSkin).End();

        public static Packet QQVipInfo(this Packet p, bool vip, bool year, ushort level, bool super) =>
            p.Begin("QQVip").Bool(vip).Bool(year).U16(level).Bool(super).End();

        public static Packet QQVipInfo(this Packet p, QQBlueVipInfo v) => p.QQVipInfo(v.mVip, v.mYear, v.mLevel, v.mSuper);
        public static Packet QQVipInfo(this Packet p, QQYellowVipInfo v) => p.QQVipInfo(v.mVip, v.mYear, v.mLevel, v.mSuper);

        /// <summary>SocialStats of a player: name and the account's QQ VIP flags.</summary>
        public static Packet SocialStats(this Packet p, ServerPlayer pl) =>
            p.Begin("SocialStats", pl.Name).WStr(pl.Name, NAME).QQVipInfo(pl.Account.Info.mQQBlueVipInfo).QQVipInfo(pl.Account.Info.mQQYellowVipInfo).End();

        public static Packet FriendInfo(this Packet p, ServerPlayer friend, SocialStatusType status) =>
            p.Begin("Friend", friend.Guid + ":" + friend.Name).U32(friend.Guid).SocialStats(friend).U16((ushort)status).End();

        public static Packet FriendApply(this Packet p, uint guid, string name) => p.Begin("FriendApply", guid + ":" + name).U32(guid).WStr(name, NAME).End();

        public static Packet PartyMember(this Packet p, ServerPlayer m, uint character, uint characterSkin, IList<uint> skinKinds, PartyMemberStatus status)
        {
            p.Begin("PartyMember", m.Guid + ":" + m.Name).U32(m.Guid).SocialStats(m).U32(character).U32(characterSkin).U32((uint)skinKinds.Count);
            foreach (uint k in skinKinds) p.U32(k);
            return p.U16((ushort)status).End();
        }

        public static Packet LeaderboardItem(this Packet p, ServerPlayer pl, uint data0, uint data1, uint data2) =>
            p.Begin("LeaderboardItem", pl.Guid + ":" + pl.Name).U32(pl.Guid).SocialStats(pl).U32(data0).U32(data1).U32(data2).End();

        public static Packet QuestInstance(this Packet p, CS.QuestInstance q) =>
            p.Begin("Quest", q.mKind).U32(q.mKind).I64(q.mResetTime).U32(q.mProgression).Bool(q.mCompleted).End();

        public static Packet MailInstance(this Packet p, CS.MailInstance m)
        {
            p.Begin("Mail", m.mID).U64(m.mID).Bool(m.mRead).I64(m.mTime)
                .WStr(m.mSubject, Defines.MAIL_MAX_SUBJECT_WSTR).WStr(m.mContent, Defines.MAIL_MAX_CONTENT_WSTR);
            foreach (CS.Reward r in m.mAttachments) p.Reward(r ?? new CS.Reward());
            return p.End();
        }

        public static Packet RechargeInfo(this Packet p, CS.RechargeInfo r) => p.Begin("Recharge", r.mMoney).I64(r.mTime).I64(r.mMoney).End();

        public static Packet AccountInfo(this Packet p, CS.AccountInfo a) =>
            p.Begin("AccountInfo", a.mName).WStr(a.mName, Defines.MAX_ACCOUNT_WSTR).I64(a.mCreateTime).I64(a.mMoney).U16(a.mFirstRechargeStatus)
                .I64(a.mLastLoginTime).I64(a.mLastLogoutTime).WStr(a.mChannel, Defines.MAX_ACCOUNT_CHANNEL_WSTR)
                .QQVipInfo(a.mQQBlueVipInfo).QQVipInfo(a.mQQYellowVipInfo).U16(a.mIdentified).I64(a.mOnlineTime).I64(a.mOfflineTime).End();

        public static Packet ServerInfo(this Packet p, long resetDaily, long resetMonthly) => p.Begin("ServerInfo").I64(resetDaily).I64(resetMonthly).End();

        public static Packet QQBlueVipRewardInfo(this Packet p, CS.QQBlueVipRewardInfo i) =>
            p.Bool(i.mBeginnerReceived).I64(i.mDailyReceiveTime).I64(i.mYearDailyReceiveTime).I64(i.mSuperDailyReceiveTime);

        public static Packet QQYellowVipRewardInfo(this Packet p, CS.QQYellowVipRewardInfo i) =>
            p.Bool(i.mBeginnerReceived).I64(i.mDailyReceiveTime).I64(i.mYearDailyReceiveTime).I64(i.mSuperDailyReceiveTime);

        public static Packet QQGameRewardInfo(this Packet p, CS.QQGameRewardInfo i) => p.Bool(i.mBeginnerReceived).I64(i.mDailyReceiveTime);

        public static Packet LeaderboardInfo(this Packet p, CS.LeaderboardInfo l)
        {
            p.Begin("LeaderboardInfo").I64(l.mResetTimeDaily)
                .U32(l.mWinsSoloDaily).U32(l.mMostKillsSoloDaily).U32(l.mKillsSoloDaily)
                .U32(l.mWinsDuoDaily).U32(l.mMostKillsDuoDaily).U32(l.mKillsDuoDaily)
                .U32(l.mWinsSquadDaily).U32(l.mMostKillsSquadDaily).U32(l.mKillsSquadDaily)
                .I64(l.mResetTimeMonthly)
                .U32(l.mWinsSoloMonthly).U32(l.mMostKillsSoloMonthly).U32(l.mKillsSoloMonthly)
                .U32(l.mWinsDuoMonthly).U32(l.mMostKillsDuoMonthly).U32(l.mKillsDuoMonthly)
                .U32(l.mWinsSquadMonthly).U32(l.mMostKillsSquadMonthly).U32(l.mKillsSquadMonthly);
            foreach (bool b in l.mRewardReceived) p.Bool(b);
            foreach (ushort r in l.mTopRank) p.U16(r);
            foreach (ushort r in l.mRankPrev) p.U16(r);
            return p.End();
        }

        public static Packet PlayerInfo(this Packet p, CS.PlayerInfo i)
        {
            p.Begin("PlayerInfo", i.mName).WStr(i.mName, NAME).I64(i.mCreateTime);
            foreach (long m in i.mMoney) p.I64(m);
            p.U16(i.mLevel).I64(i.mExperience).I64(i.mExperienceReceiveDaily).I64(i.mExperienceReceiveTime)
                .U16(i.mLadderRankSolo).I64(i.mLadderPointSolo).U16(i.mLadderRankTopSolo)
                .U16(i.mLadderRankSquad).I64(i.mLadderPointSquad).U16(i.mLadderRankTopSquad)
                .U32(i.mCharacter);
            foreach (uint t in i.mTalents) p.U32(t);
            p.U32(i.mBattlesSolo).U32(i.mWinsSolo).U32(i.mTopsSolo).U32(i.mRatingSolo).U32(i.mKillsSolo).U32(i.mMaxKillsSingleBattleSolo)
                .F32(i.mDamageSolo).F32(i.mMaxDamageSingleBattleSolo).F32(i.mTimeSurvivedSolo).F32(i.mMaxTimeSurvivedSingleBattleSolo)
                .F32(i.mTraveledSolo).F32(i.mMaxTraveledSingleBattleSolo).F32(i.mHealSolo)
                .U32(i.mBattlesDuo).U32(i.mWinsDuo).U32(i.mKillsDuo)
                .U32(i.mBattlesSquad).U32(i.mWinsSquad).U32(i.mTopsSquad).U32(i.mRatingSquad).U32(i.mKillsSquad).U32(i.mMaxKillsSingleBattleSquad)
                .F32(i.mDamageSquad).F32(i.mMaxDamageSingleBattleSquad).F32(i.mTimeSurvivedSquad).F32(i.mMaxTimeSurvivedSingleBattleSquad)
                .F32(i.mTraveledSquad).F32(i.mMaxTraveledSingleBattleSquad).F32(i.mHealSquad)
                .U32(i.mBattlesDeathmatch).U32(i.mWinsDeathmatch).U32(i.mKillsDeathmatch)
                .I64(i.mBattleZombieTime).U32(i.mBattleZombieTimesDaily).U32(i.mBattlesZombie).U32(i.mWinsZombie).U32(i.mKillsZombie)
                .I64(i.mChestPurchaseTime0).U16(i.mChestPurchaseTimesDaily0).I64(i.mChestPurchaseTime1).U16(i.mChestPurchaseTimesDaily1);
            foreach (uint t in i.mChestPremiumPurchaseTimes) p.U32(t);
            foreach (uint t in i.mChestPremiumOpenTimes) p.U32(t);
            return p.QQBlueVipRewardInfo(i.mQQBlueVipRewardInfo).QQYellowVipRewardInfo(i.mQQYellowVipRewardInfo).QQGameRewardInfo(i.mQQGameRewardInfo)
                .U32(i.mWealth).LeaderboardInfo(i.mLeaderboardInfo)
                .U16(i.mNameplate).I64(i.mSignTime).U16(i.mSignTimes).Bool(i.mTutored).U32(i.mBattlesTutorial).Bool(i.mGiftPackPurchased)
                .U16(i.mLoginDays).U32(i.mLoginBonusReceived).I64(i.mOnlineTimeDaily).I64(i.mOnlineBonusReceiveTime)
                .I64(i.mRechargeDailyBonusReceiveTime).U32(i.mRechargeAccumulateBonusReceived)
                .U32(i.mRafflePoint).U32(i.mRaffleTimes).U32(i.mRaffleFreeTimes).I64(i.mRaffleLastFreeTime).End();
        }

        /// <summary>PlayerStats of a player (MSG_PLAYER_STATS); character battles/wins from the given character.</summary>
        public static Packet PlayerStats(this Packet p, ServerPlayer pl, CS.CharacterInstance character)
        {
            CS.PlayerInfo i = pl.Info;
            return p.Begin("PlayerStats", pl.Name).SocialStats(pl).U16(i.mLevel).I64(i.mExperience)
                .U16(i.mLadderRankSolo).I64(i.mLadderPointSolo).U16(i.mLadderRankTopSolo)
                .U16(i.mLadderRankSquad).I64(i.mLadderPointSquad).U16(i.mLadderRankTopSquad)
                .U32(i.mBattlesSolo).U32(i.mWinsSolo).U32(i.mTopsSolo).U32(i.mRatingSolo).U32(i.mKillsSolo).U32(i.mMaxKillsSingleBattleSolo)
                .F32(i.mDamageSolo).F32(i.mMaxDamageSingleBattleSolo).F32(i.mTimeSurvivedSolo).F32(i.mMaxTimeSurvivedSingleBattleSolo)
                .F32(i.mTraveledSolo).F32(i.mMaxTraveledSingleBattleSolo).F32(i.mHealSolo)
                .U32(i.mBattlesSquad).U32(i.mWinsSquad).U32(i.mTopsSquad).U32(i.mRatingSquad).U32(i.mKillsSquad).U32(i.mMaxKillsSingleBattleSquad)
                .F32(i.mDamageSquad).F32(i.mMaxDamageSingleBattleSquad).F32(i.mTimeSurvivedSquad).F32(i.mMaxTimeSurvivedSingleBattleSquad)
                .F32(i.mTraveledSquad).F32(i.mMaxTraveledSingleBattleSquad).F32(i.mHealSquad)
                .U16(i.mNameplate).U32(i.mCharacter)
                .U32(character != null ? character.mBattlesSolo + character.mBattlesSquad : 0)
                .U32(character != null ? character.mWinsSolo + character.mWinsSquad : 0).End();
        }

        public static Packet PlayerBattleScore(this Packet p, CS.PlayerBattleScore s) =>
            p.Begin("Score", s.mRank).U16(s.mKills).U16(s.mAlliesKills).F32(s.mDamage).F32(s.mHeal).F32(s.mTraveled).U32(s.mWeaponSwaps)
                .U32(s.mRating).U16(s.mRank).F32(s.mTimeSurvived).U32(s.mCheats).F32(s.mMoneyBonus).I64(s.mMoney).I64(s.mExperience).I64(s.mLadderPoint).End();

        public static Packet PlayerBattleResult(this Packet p, CS.PlayerBattleResult r) =>
            p.Begin("BattleResult", r.mBattle).U32(r.mBattle).U16(r.mMode).I64(r.mTime).U16(r.mBattleSize).U16(r.mNumTeams).I32(r.mData)
                .U32(r.mCharacter).PlayerBattleScore(r.mBattleScore).End();

        public static Packet BattleInfo(this Packet p, CS.BattleInfo b) =>
            p.Begin("BattleInfo", b.mMode + "/" + b.mMap).U16(b.mMode).F32(b.mDuration).U32(b.mMap).U16(b.mNumBots).F32(b.mBotTeleportRatio)
                .F32(b.mBotDamageFactorMin).F32(b.mBotDamageFactorMax).F32(b.mBotDamageFactorIncreaseFrequency).F32(b.mBotDamageFactorIncrease)
                .F32(b.mBotDamagedFactor).F32(b.mBotDetectRange).End();

        public static Packet PlayerBattleInfo(this Packet p, CS.PlayerBattleInfo i)
        {
            p.Begin("PlayerBattleInfo", i.mName).WStr(i.mName, NAME).U16(i.mLevel).U16(i.mLadderRankSolo).U16(i.mLadderRankSquad)
                .U32(i.mCharacter).U32(i.mCharacterSkin);
            foreach (uint t in i.mTalents) p.U32(t);
            foreach (CS.BadgeStats b in i.mBadges) p.BadgeStats(b);
            return p.U32(i.mWealth).U16(i.mNameplate).End();
        }

        public static Packet BotBattleInfo(this Packet p, CS.BotBattleInfo b) => p.Begin("Bot", b.mName).U32(b.mName).U32(b.mCharacter).U16(b.mNameplate).End();

        public static Packet DUID(this Packet p, ushort main, uint sub) => p.Begin("DUID", main + ":" + sub).U16(main).U32(sub).End();
    }
}
