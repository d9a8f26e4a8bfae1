// Stand-in for the game servers' account and player store (no server code exists here): kept in memory for the
// life of the Server, held in the client's own record types so they are written back exactly as the client reads
// them. Both classes are partial: an area adds its own state in its own file.
using System.Collections.Generic;
using CS;

namespace GameServer
{
    public sealed partial class Account
    {
        public readonly uint Uid;
        public readonly string Name;
        /// <summary>Sent as MSG_ACCOUNT_GET; mMoney is the gold (CurrencyType.CRT_GOLD).</summary>
        public readonly AccountInfo Info = new AccountInfo();
        /// <summary>The login ticket (idx) the login server issued last; 0 once used.</summary>
        public uint Ticket;
        /// <summary>Unix time until which MSG_ACCOUNT_AUTH is refused as banned (0 = not banned).</summary>
        public long BannedUntil;
        /// <summary>The world link currently logged in with this account (queued or online), or null.</summary>
        public Session Session;
        /// <summary>Null until MSG_PLAYER_CREATE succeeds.</summary>
        public ServerPlayer Player;

        public Account(uint uid, string name)
        {
            Uid = uid;
            Name = name;
            Info.mName = name;
            Info.mCreateTime = Server.Now;
            Info.mChannel = string.Empty;
        }
    }

    public sealed partial class ServerPlayer
    {
        public readonly Account Account;
        /// <summary>Sent as MSG_PLAYER_GET / MSG_PLAYER_CREATE; mMoney[] holds the per-player currencies.</summary>
        public readonly PlayerInfo Info = new PlayerInfo();
        public readonly List<CharacterInstance> Characters = new List<CharacterInstance>();
        public readonly List<CharacterSkinInstance> CharacterSkins = new List<CharacterSkinInstance>();
        public readonly List<ChestInstance> Chests = new List<ChestInstance>();
        public readonly List<ChipInstance> Chips = new List<ChipInstance>();
        public readonly List<BadgeInstance> Badges = new List<BadgeInstance>();
        public readonly List<SkinInstance> Skins = new List<SkinInstance>();
        public readonly List<SkinApply> SkinApplies = new List<SkinApply>();
        /// <summary>Friends and pending friend applications, by player guid (written from the other player's state).</summary>
        public readonly List<uint> Friends = new List<uint>();
        public readonly List<uint> FriendApplies = new List<uint>();
        public readonly List<QuestInstance> Quests = new List<QuestInstance>();
        public readonly List<MailInstance> Mails = new List<MailInstance>();
        public readonly List<RechargeInfo> Recharges = new List<RechargeInfo>();

        public ServerPlayer(Account account, string name)
        {
            Account = account;
            Info.mName = name;
        }

        /// <summary>The player's id on the wire (friends, party, chat): the account uid, which the client also keeps as
        /// its DUID sub.</summary>
        public uint Guid => Account.Uid;
        public string Name => Info.mName;
        public Session Session => Account.Session != null && Account.Session.State == SessionState.Online ? Account.Session : null;
        public bool Online => Session != null;
        /// <summary>What an online player is doing, as friends see it (areas set SST_BATTLE_QUEUE / SST_BATTLE).</summary>
        public SocialStatusType Activity = SocialStatusType.SST_ONLINE;
        public SocialStatusType SocialStatus => Online ? Activity : SocialStatusType.SST_OFFLINE;

        public CharacterInstance GetCharacter(uint kind) => Characters.Find(c => c.mKind == kind);
    }
}
