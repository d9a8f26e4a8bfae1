// Stand-in for the game's world server, party area (no server code exists here): invites and their answers, leaving,
// kicking and the ready status of hall parties. A player who goes offline leaves their party.
using System.Collections.Generic;
using System.Linq;
using CS;

namespace GameServer
{
    /// <summary>A hall party: members in joining order (at most Defines.MAX_PARTY_SIZE) and the leader; it ends when
    /// one member is left.</summary>
    public sealed class ServerParty
    {
        public readonly List<ServerPlayer> Members = new List<ServerPlayer>();
        public ServerPlayer Leader;
    }

    public sealed partial class ServerPlayer
    {
        /// <summary>The party the player is in (null = none) and its status there (the queue area sets
        /// PMS_BATTLE_QUEUE / PMS_BATTLE).</summary>
        public ServerParty Party;
        public PartyMemberStatus PartyStatus;
        /// <summary>Guids of the players whose party invite awaits an answer.</summary>
        public readonly List<uint> PartyInvites = new List<uint>();
    }

    public sealed partial class WorldServer
    {
        [Setup]
        void SetupParty() => SessionClosed += s =>
        {
            if (s.Player == null) return;
            LeaveParty(s.Player);
            s.Player.PartyInvites.Clear();
        };

        /// <summary>ERR_SOCIAL_TARGET_NOT_ONLINE (10207) for an offline player, ERR_SOCIAL_TARGET_NOT_VALID (10208) for one
        /// in a party or a full party; else the invitee gets MSG_PARTY_INVITE.</summary>
        [Handler(NetMessage.MSG_PARTY_INVITE)]
        void HandlePartyInvite(Session s, Reader r)
        {
            ServerPlayer p = s.Player;
            uint guid = r.U32("guid");
            ServerPlayer target = Server.FindPlayer(guid);
            NetErrorCode ec = NetErrorCode.ERR_NULL;
            if (target != null && !target.Online)
                ec = NetErrorCode.ERR_SOCIAL_TARGET_NOT_ONLINE;
            else if (target == null || target == p || target.Party != null || p.Party != null && p.Party.Members.Count >= Defines.MAX_PARTY_SIZE)
                ec = NetErrorCode.ERR_SOCIAL_TARGET_NOT_VALID;
            else if (!target.PartyInvites.Contains(p.Guid))
            {
                target.PartyInvites.Add(p.Guid);
                Send(target, new Packet(NetMessage.MSG_PARTY_INVITE).U32(p.Guid, "inviter").SocialStats(p));
            }
            s.Send(new Packet(NetMessage.MSG_PARTY_INVITE_RESP).Ec(ec).U32(guid, "guid"));
        }

        [Handler(NetMessage.MSG_PARTY_REJECT)]
        void HandlePartyReject(Session s, Reader r)
        {
            uint guid = r.U32("guid");
            ServerPlayer inviter = s.Player.PartyInvites.Remove(guid) ? Server.FindPlayer(guid) : null;
            if (inviter != null) Send(inviter, new Packet(NetMessage.MSG_PARTY_REJECT).U32(s.Player.Guid, "guid"));
        }

        /// <summary>Joins the inviter's party (made with the inviter as leader if it has none): the joiner gets the
        /// roster in MSG_PARTY_ACCEPT_RESP, the others MSG_PARTY_JOIN (the roster when the party was just made, else the
        /// new member).</summary>
        [Handler(NetMessage.MSG_PARTY_ACCEPT)]
        void HandlePartyAccept(Session s, Reader r)
        {
            ServerPlayer p = s.Player;
            uint guid = r.U32("guid");
            ServerPlayer inviter = p.PartyInvites.Remove(guid) ? Server.FindPlayer(guid) : null;
            ServerParty party = inviter?.Party;
            NetErrorCode ec = NetErrorCode.ERR_NULL;
            if (inviter == null || !inviter.Online || p.Party != null || party != null && party.Members.Count >= Defines.MAX_PARTY_SIZE)
                ec = NetErrorCode.ERR_SOCIAL_TARGET_NOT_VALID;
            else if (p.Activity != SocialStatusType.SST_ONLINE || inviter.Activity != SocialStatusType.SST_ONLINE
                || party != null && party.Members.Any(m => m.PartyStatus >= PartyMemberStatus.PMS_BATTLE_QUEUE))
                ec = NetErrorCode.ERR_PARTY_ACTION_IN_BATTLE_QUEUE;
            if (ec != NetErrorCode.ERR_NULL)
            {
                s.Send(new Packet(NetMessage.MSG_PARTY_ACCEPT_RESP).Ec(ec));
                return;
            }
            bool made = party == null;
            if (made)
            {
                party = new ServerParty { Leader = inviter };
                JoinParty(party, inviter);
            }
            JoinParty(party, p);
            s.Send(PartyRoster(new Packet(NetMessage.MSG_PARTY_ACCEPT_RESP).Ec(NetErrorCode.ERR_NULL), party));
            foreach (ServerPlayer m in party.Members)
                if (m != p) Send(m, made ? PartyRoster(new Packet(NetMessage.MSG_PARTY_JOIN), party) : PartyMember(new Packet(NetMessage.MSG_PARTY_JOIN), p));
        }

        [Handler(NetMessage.MSG_PARTY_LEAVE)]
        void HandlePartyLeave(Session s, Reader r) => LeaveParty(s.Player);

        /// <summary>The leaver gets MSG_PARTY_LEAVE with its own guid, the others with the new leader when the leader left.</summary>
        public void LeaveParty(ServerPlayer p)
        {
            ServerParty party = p.Party;
            if (party == null) return;
            QuitParty(party, p);
            Send(p, new Packet(NetMessage.MSG_PARTY_LEAVE).U32(p.Guid, "guid"));
            bool newLeader = party.Leader == p;
            if (newLeader) party.Leader = party.Members[0];
            foreach (ServerPlayer m in party.Members)
            {
                Packet pk = new Packet(NetMessage.MSG_PARTY_LEAVE).U32(p.Guid, "guid").Bool(newLeader, "newLeader");
                Send(m, newLeader ? pk.U32(party.Leader.Guid, "leader") : pk);
            }
            if (party.Members.Count == 1) QuitParty(party, party.Members[0]);
        }

        /// <summary>Only the leader kicks; every member, the kicked one too, gets MSG_PARTY_KICK.</summary>
        [Handler(NetMessage.MSG_PARTY_KICK)]
        void HandlePartyKick(Session s, Reader r)
        {
            ServerParty party = s.Player.Party;
            ServerPlayer m = Server.FindPlayer(r.U32("guid"));
            if (party == null || party.Leader != s.Player || m == s.Player || m == null || m.Party != party) return;
            foreach (ServerPlayer x in party.Members) Send(x, new Packet(NetMessage.MSG_PARTY_KICK).U32(m.Guid, "guid"));
            QuitParty(party, m);
            if (party.Members.Count == 1) QuitParty(party, party.Members[0]);
        }

        /// <summary>Ready / not ready (the only statuses a client sends), to every member.</summary>
        [Handler(NetMessage.MSG_PARTY_MEMBER_STATUS)]
        void HandlePartyMemberStatus(Session s, Reader r)
        {
            ServerPlayer p = s.Player;
            PartyMemberStatus status = (PartyMemberStatus)r.U16("status");
            if (p.Party == null || status > PartyMemberStatus.PMS_READY || p.PartyStatus > PartyMemberStatus.PMS_READY) return;
            p.PartyStatus = status;
            foreach (ServerPlayer m in p.Party.Members)
                Send(m, new Packet(NetMessage.MSG_PARTY_MEMBER_STATUS).U32(p.Guid, "guid").U16((ushort)status, "status"));
        }

        static void JoinParty(ServerParty party, ServerPlayer p)
        {
            party.Members.Add(p);
            p.Party = party;
            p.PartyStatus = PartyMemberStatus.PMS_UNREADY;
        }

        static void QuitParty(ServerParty party, ServerPlayer p)
        {
            party.Members.Remove(p);
            p.Party = null;
            p.PartyStatus = PartyMemberStatus.PMS_UNREADY;
        }

        static Packet PartyRoster(Packet pk, ServerParty party)
        {
            pk.U16((ushort)party.Members.Count, "n");
            foreach (ServerPlayer m in party.Members) PartyMember(pk, m);
            return pk.U32(party.Leader.Guid, "leader");
        }

        /// <summary>A member as teammates see it: current character, its skin and the kinds of the item skins applied to it.</summary>
        static Packet PartyMember(Packet pk, ServerPlayer m)
        {
            uint character = m.Info.mCharacter;
            CharacterInstance c = m.GetCharacter(character);
            List<uint> skins = m.SkinApplies.Where(a => a.mCharacter == character).Select(a => m.Skins.Find(x => x.mID == a.mSkin))
                .Where(x => x != null).Select(x => x.mStats.mKind).ToList();
            return pk.PartyMember(m, character, c != null ? c.mSkin : Defines.INVALID_KIND, skins, m.PartyStatus);
        }
    }
}
