// Stand-in for the game's world server, login area (no server code exists here): MSG_PLAYER_LOGIN with the
// ticket the login server issued, the login queue while the capacity is reached, the profile load the client waits
// for (account, player, lists, MSG_PLAYER_LOADED) and MSG_PLAYER_CREATE.
using System.Collections.Generic;
using System.Linq;
using CS;

namespace GameServer
{
    public sealed partial class WorldServer
    {
        readonly List<Session> mQueue = new List<Session>();

        [Setup]
        void SetupLogin() => SessionClosed += LeaveWorld;

        [Handler(NetMessage.MSG_PLAYER_LOGIN)]
        void HandlePlayerLogin(Session s, Reader r)
        {
            uint uid = r.U32("uid");
            uint idx = r.U32("idx");
            if (s.Account != null) return;
            Account a = Server.FindAccount(uid);
            if (a == null || a.Ticket == 0 || a.Ticket != idx)
            {
                s.Send(new Packet(NetMessage.MSG_PLAYER_LOGIN).Ec(ServerErrors.ERR_LOGIN_TICKET));
                return;
            }
            a.Ticket = 0;
            if (a.Session != null)
            {
                Session old = a.Session;
                old.Send(new Packet(NetMessage.MSG_PLAYER_KICKED).Ec(ServerErrors.ERR_LOGGED_IN_ELSEWHERE));
                old.Close();
            }
            s.Account = a;
            a.Session = s;
            if (Server.Settings.Capacity > 0 && OnlineCount >= Server.Settings.Capacity)
            {
                s.State = SessionState.Queued;
                mQueue.Add(s);
                s.Send(new Packet(NetMessage.MSG_PLAYER_LOGIN_QUEUE_POS).U32((uint)mQueue.Count, "pos"));
            }
            else
                Admit(s);
        }

        void Admit(Session s)
        {
            Account a = s.Account;
            s.State = SessionState.Online;
            a.Info.mLastLoginTime = Server.Now;
            s.Send(new Packet(NetMessage.MSG_PLAYER_LOGIN).Ec(NetErrorCode.ERR_NULL).U16(Server.DUID_MAIN, "duidMain").I64(Server.Now, "time")
                .I32(Server.Settings.TimeZone, "zone").ServerInfo(Server.NextDailyReset(), Server.NextMonthlyReset()));
            s.Send(new Packet(NetMessage.MSG_ACCOUNT_GET).AccountInfo(a.Info));
            if (a.Player == null)
                s.Send(new Packet(NetMessage.MSG_PLAYER_GET).Ec(NetErrorCode.ERR_PLAYER_NOT_CREATED_YET));
            else
            {
                s.Send(new Packet(NetMessage.MSG_PLAYER_GET).Ec(NetErrorCode.ERR_NULL).PlayerInfo(a.Player.Info));
                SendPlayerLoad(s);
            }
        }

        /// <summary>The lists of the player's state, the PlayerLoading hook, then MSG_PLAYER_LOADED.</summary>
        void SendPlayerLoad(Session s)
        {
            ServerPlayer p = s.Player;
            SendList(s, NetMessage.MSG_CHARACTERS_GET, p.Characters, Records.CharacterInstance, false);
            SendList(s, NetMessage.MSG_CHARACTER_SKINS_GET, p.CharacterSkins, Records.CharacterSkinInstance, false);
            SendList(s, NetMessage.MSG_CHESTS_GET, p.Chests, Records.ChestInstance, true);
            SendList(s, NetMessage.MSG_CHIPS_GET, p.Chips, Records.ChipInstance, true);
            SendList(s, NetMessage.MSG_BADGES_GET, p.Badges, Records.BadgeInstance, true);
            SendList(s, NetMessage.MSG_SKINS_GET, p.Skins, Records.SkinInstance, true);
            SendList(s, NetMessage.MSG_SKIN_APPLIES_GET, p.SkinApplies, Records.SkinApply, false);
            List<ServerPlayer> friends = p.Friends.Select(Server.FindPlayer).Where(f => f != null).ToList();
            SendList(s, NetMessage.MSG_FRIENDS_GET, friends, (pk, f) => pk.FriendInfo(f, f.SocialStatus), false);
            List<ServerPlayer> applicants = p.FriendApplies.Select(Server.FindPlayer).Where(f => f != null).ToList();
            SendList(s, NetMessage.MSG_FRIEND_APPLIES_GET, applicants, (pk, f) => pk.FriendApply(f.Guid, f.Name), true);
            SendList(s, NetMessage.MSG_QUESTS_GET, p.Quests, Records.QuestInstance, false);
            SendList(s, NetMessage.MSG_MAILS_GET, p.Mails, Records.MailInstance, true);
            SendList(s, NetMessage.MSG_RECHARGES_GET, p.Recharges, Records.RechargeInfo, true);
            PlayerLoading?.Invoke(s);
            s.Send(new Packet(NetMessage.MSG_PLAYER_LOADED));
        }

        /// <summary>Account times, then the freed place goes to the head of the login queue (or the queue moves up).</summary>
        void LeaveWorld(Session s)
        {
            if (s.State == SessionState.Online)
            {
                AccountInfo info = s.Account.Info;
                info.mLastLogoutTime = Server.Now;
                info.mOnlineTime += info.mLastLogoutTime - info.mLastLoginTime;
            }
            mQueue.Remove(s);
            while (mQueue.Count > 0 && (Server.Settings.Capacity <= 0 || OnlineCount < Server.Settings.Capacity))
            {
                Session next = mQueue[0];
                mQueue.RemoveAt(0);
                Admit(next);
            }
            for (int i = 0; i < mQueue.Count; i++)
                mQueue[i].Send(new Packet(NetMessage.MSG_PLAYER_LOGIN_QUEUE_POS).U32((uint)(i + 1), "pos"));
        }

        [Handler(NetMessage.MSG_PLAYER_CREATE, NeedsPlayer = false)]
        void HandlePlayerCreate(Session s, Reader r)
        {
            string name = r.Str("name").Trim();
            NetErrorCode ec = NetErrorCode.ERR_NULL;
            if (s.Player != null || Server.FindPlayer(name) != null)
                ec = NetErrorCode.ERR_PLAYER_ALREADY_EXIST;
            else if (name.Length == 0 || name.Length > Defines.MAX_PLAYER_NAME_WSTR || !BlockedTextDataManager.Instance.IsValid(name))
                ec = ServerErrors.ERR_NAME_INVALID;
            if (ec != NetErrorCode.ERR_NULL)
            {
                s.Send(new Packet(NetMessage.MSG_PLAYER_CREATE).Ec(ec));
                return;
            }

            ServerPlayer p = new ServerPlayer(s.Account, name);
            s.Account.Player = p;
            PlayerInfo info = p.Info;
            info.mCreateTime = Server.Now;
            info.mLevel = Defines.DEFAULT_LEVEL;
            info.mLadderRankSolo = info.mLadderRankTopSolo = info.mLadderRankSquad = info.mLadderRankTopSquad = Defines.DEFAULT_LADDER_RANK;
            info.mLadderPointSolo = info.mLadderPointSquad = Defines.DEFAULT_LADDER_POINT;
            info.mLeaderboardInfo.mResetTimeDaily = Server.NextDailyReset();
            info.mLeaderboardInfo.mResetTimeMonthly = Server.NextMonthlyReset();
            info.mMoney[(int)CurrencyType.CRT_SILVER] = Server.Settings.StartSilver;
            uint kind = StartingCharacter();
            p.Characters.Add(NewCharacter(kind));
            info.mCharacter = kind;
            PlayerCreated?.Invoke(s);

            s.Send(new Packet(NetMessage.MSG_PLAYER_CREATE).Ec(NetErrorCode.ERR_NULL).PlayerInfo(info));
            ModifyMoney(p, CurrencyType.CRT_GOLD, Server.Settings.StartGold);
            SendPlayerLoad(s);
        }

        /// <summary>A character of a kind in its default skin, with empty badge slots.</summary>
        static CharacterInstance NewCharacter(uint kind)
        {
            UnitData unit = UnitDataManager.Instance.GetData(kind);
            CharacterInstance character = new CharacterInstance { mKind = kind, mSkin = unit != null ? unit.mDefaultSkin : Defines.INVALID_KIND };
            for (int i = 0; i < character.mBadges.Length; i++) character.mBadges[i] = Defines.INVALID_ID;
            return character;
        }

        /// <summary>Defines.DEFAULT_CHARACTER_KIND_1 if it needs no unlock, else the first UnitData row that needs none.</summary>
        static uint StartingCharacter()
        {
            Dictionary<uint, UnitData> units = UnitDataManager.Instance.GetDataList();
            UnitData first = units.Values.Where(u => u.mUnlockType == 0).OrderBy(u => u.mKind != Defines.DEFAULT_CHARACTER_KIND_1).ThenBy(u => u.mKind).FirstOrDefault();
            return first != null ? first.mKind : Defines.DEFAULT_CHARACTER_KIND_1;
        }
    }
}
