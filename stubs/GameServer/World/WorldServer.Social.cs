// Stand-in for the game's world server, social area (no server code exists here): friends (apply, approve, reject,
// remove) and what friends see of each other's status, another player's stats, the nameplate, and chat (party and
// whisper). A request from one player reaches the other through the other's session.
using CS;

namespace GameServer
{
    public sealed partial class WorldServer
    {
        [Setup]
        void SetupSocial()
        {
            PlayerLoading += s => SendContactStatus(s.Player, SocialStatusType.SST_ONLINE);
            SessionClosed += s => { if (s.Player != null && s.State == SessionState.Online) SendContactStatus(s.Player, SocialStatusType.SST_OFFLINE); };
        }

        /// <summary>Tells a player's online friends its status (MSG_CONTACT_STATUS: u32 guid, u16 status); areas that
        /// change ServerPlayer.Activity call it too.</summary>
        public void SendContactStatus(ServerPlayer p, SocialStatusType status)
        {
            foreach (uint guid in p.Friends)
            {
                ServerPlayer f = Server.FindPlayer(guid);
                if (f != null) Send(f, new Packet(NetMessage.MSG_CONTACT_STATUS).U32(p.Guid, "guid").U16((ushort)status, "status"));
            }
        }

        [Handler(NetMessage.MSG_FRIEND_APPLY)]
        void HandleFriendApply(Session s, Reader r)
        {
            ServerPlayer p = s.Player, target = Server.FindPlayer(r.Str("name").Trim());
            if (target == null || target == p || p.Friends.Contains(target.Guid))
            {
                s.Send(new Packet(NetMessage.MSG_FRIEND_APPLIED).Ec(target == null ? NetErrorCode.ERR_PLAYER_NOT_EXIST : NetErrorCode.ERR_SOCIAL_TARGET_NOT_VALID));
                return;
            }
            if (!target.FriendApplies.Contains(p.Guid))
            {
                target.FriendApplies.Add(p.Guid);
                Send(target, new Packet(NetMessage.MSG_FRIEND_APPLY).FriendApply(p.Guid, p.Name));
            }
            s.Send(new Packet(NetMessage.MSG_FRIEND_APPLIED).Ec(NetErrorCode.ERR_NULL).U32(target.Guid, "guid").Str(target.Name, "name"));
        }

        /// <summary>Both become friends and each gets the other's FriendInfo; a full list on either side refuses it
        /// (ERR_FRIEND_FRIEND_FULL + guid to the approver, MSG_FRIEND_APPLY_REJECT to the applicant).</summary>
        [Handler(NetMessage.MSG_FRIEND_APPLY_APPROVE)]
        void HandleFriendApplyApprove(Session s, Reader r)
        {
            ServerPlayer p = s.Player;
            uint guid = r.U32("guid");
            ServerPlayer applicant = p.FriendApplies.Remove(guid) ? Server.FindPlayer(guid) : null;
            if (applicant == null || p.Friends.Contains(guid))
                s.Send(new Packet(NetMessage.MSG_FRIEND_APPLY_APPROVE).Ec(NetErrorCode.ERR_SOCIAL_TARGET_NOT_VALID));
            else if (p.Friends.Count >= Defines.MAX_FRIEND_PER_PLAYER || applicant.Friends.Count >= Defines.MAX_FRIEND_PER_PLAYER)
            {
                s.Send(new Packet(NetMessage.MSG_FRIEND_APPLY_APPROVE).Ec(NetErrorCode.ERR_FRIEND_FRIEND_FULL).U32(guid, "guid"));
                Send(applicant, new Packet(NetMessage.MSG_FRIEND_APPLY_REJECT).U32(p.Guid, "guid"));
            }
            else
            {
                applicant.FriendApplies.Remove(p.Guid);
                p.Friends.Add(guid);
                applicant.Friends.Add(p.Guid);
                s.Send(new Packet(NetMessage.MSG_FRIEND_APPLY_APPROVE).Ec(NetErrorCode.ERR_NULL).FriendInfo(applicant, applicant.SocialStatus));
                Send(applicant, new Packet(NetMessage.MSG_FRIEND_APPLY_APPROVE).Ec(NetErrorCode.ERR_NULL).FriendInfo(p, p.SocialStatus));
            }
        }

        /// <summary>The applicant drops its sent request (MSG_FRIEND_APPLY_REJECT), the rejecter the received one
        /// (MSG_FRIEND_APPLY_REJECTED).</summary>
        [Handler(NetMessage.MSG_FRIEND_APPLY_REJECT)]
        void HandleFriendApplyReject(Session s, Reader r)
        {
            uint guid = r.U32("guid");
            if (!s.Player.FriendApplies.Remove(guid)) return;
            s.Send(new Packet(NetMessage.MSG_FRIEND_APPLY_REJECTED).U32(guid, "guid"));
            ServerPlayer applicant = Server.FindPlayer(guid);
            if (applicant != null) Send(applicant, new Packet(NetMessage.MSG_FRIEND_APPLY_REJECT).U32(s.Player.Guid, "guid"));
        }

        [Handler(NetMessage.MSG_FRIEND_REMOVE)]
        void HandleFriendRemove(Session s, Reader r)
        {
            ServerPlayer p = s.Player;
            uint guid = r.U32("guid");
            if (!p.Friends.Remove(guid)) return;
            s.Send(new Packet(NetMessage.MSG_FRIEND_REMOVE).U32(guid, "guid"));
            ServerPlayer f = Server.FindPlayer(guid);
            if (f != null && f.Friends.Remove(p.Guid)) Send(f, new Packet(NetMessage.MSG_FRIEND_REMOVE).U32(p.Guid, "guid"));
        }

        [Handler(NetMessage.MSG_PLAYER_STATS)]
        void HandlePlayerStats(Session s, Reader r)
        {
            ServerPlayer p = Server.FindPlayer(r.U32("guid"));
            if (p != null) s.Send(new Packet(NetMessage.MSG_PLAYER_STATS).U32(p.Guid, "guid").PlayerStats(p, p.GetCharacter(p.Info.mCharacter)));
        }

        /// <summary>A nameplate the player has earned (as LocalPlayer.IsNameplateValid judges it) is applied and echoed.</summary>
        [Handler(NetMessage.MSG_NAMEPLATE_UPDATE)]
        void HandleNameplateUpdate(Session s, Reader r)
        {
            Nameplate n = (Nameplate)r.U16("nameplate");
            PlayerInfo info = s.Player.Info;
            ushort rank = info.mLeaderboardInfo.mRankPrev[(int)LeaderboardType.LT_COMPOSITE];
            if (n >= Nameplate.NP_COUNT || n == Nameplate.NP_WEALTH_16M && info.mWealth < 16660000
                || n == Nameplate.NP_WEALTH_RANK_100 && (rank == 0 || rank > 100) || n == Nameplate.NP_WEALTH_RANK_10 && (rank == 0 || rank > 10))
                return;
            info.mNameplate = (ushort)n;
            s.Send(new Packet(NetMessage.MSG_NAMEPLATE_UPDATE).U16(info.mNameplate, "nameplate"));
        }

        /// <summary>Party chat goes to every member (the sender too); a whisper to the sender and the receiver, or
        /// ERR_PLAYER_OFFLINE to the sender when the receiver is not online.</summary>
        [Handler(NetMessage.MSG_CHAT)]
        void HandleChat(Session s, Reader r)
        {
            ServerPlayer p = s.Player;
            ChatChannel channel = (ChatChannel)r.U16("channel");
            string msg = r.Str("msg");
            if (msg.Length > Defines.MAX_CHAT_MESSAGE_WSTR) msg = msg.Substring(0, Defines.MAX_CHAT_MESSAGE_WSTR);
            if (channel == ChatChannel.CC_PARTY && p.Party != null)
            {
                foreach (ServerPlayer m in p.Party.Members)
                    Send(m, new Packet(NetMessage.MSG_CHAT).U16((ushort)channel, "channel").U32(p.Guid, "sender").SocialStats(p).Str(msg, "msg"));
            }
            else if (channel == ChatChannel.CC_WHISPER)
            {
                ServerPlayer target = Server.FindPlayer(r.U32("target"));
                if (target == null || !target.Online)
                {
                    s.Send(new Packet(NetMessage.MSG_CHAT).U16((ushort)channel, "channel").Ec(NetErrorCode.ERR_PLAYER_OFFLINE));
                    return;
                }
                Packet pk = new Packet(NetMessage.MSG_CHAT).U16((ushort)channel, "channel").Ec(NetErrorCode.ERR_NULL)
                    .U32(p.Guid, "sender").SocialStats(p).Str(msg, "msg").U32(target.Guid, "receiver");
                s.Send(pk);
                if (target != p) Send(target, pk);
            }
        }
    }
}
