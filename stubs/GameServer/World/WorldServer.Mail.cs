// Stand-in for the game's world server, mail area (no server code exists here): a new player finds a welcome mail
// with an attachment (silver and a normal chest) in its box (sent with the load's MSG_MAILS_GET); taking a mail's
// attachments grants them and removes the mail.
using CS;

namespace GameServer
{
    public sealed partial class WorldServer
    {
        public const uint WELCOME_SILVER = 5000;
        public const uint WELCOME_CHEST = 10001;

        [Setup]
        void SetupMail() => PlayerCreated += s =>
        {
            MailInstance m = new MailInstance { mID = Server.NewId(), mTime = Server.Now, mSubject = "Welcome",
                mContent = "Welcome to the hall! Here is a gift to start with." };
            m.mAttachments[0] = new Reward(RewardType.RT_MOENY, (uint)CurrencyType.CRT_SILVER, WELCOME_SILVER);
            m.mAttachments[1] = new Reward(RewardType.RT_CHEST, WELCOME_CHEST, 1);
            for (int i = 2; i < m.mAttachments.Length; i++) m.mAttachments[i] = new Reward();
            s.Player.Mails.Add(m);
        };

        /// <summary>Each attachment is given with the pushes the client's lists need; then the reply u64 id removes the
        /// mail in the client.</summary>
        [Handler(NetMessage.MSG_MAIL_ATTACHMENTS_RECEIVE)]
        void HandleMailAttachmentsReceive(Session s, Reader r)
        {
            ServerPlayer p = s.Player;
            ulong id = r.U64("id");
            MailInstance m = p.Mails.Find(x => x.mID == id);
            if (m == null) return;
            Give(p, m.mAttachments);
            p.Mails.Remove(m);
            s.Send(new Packet(NetMessage.MSG_MAIL_ATTACHMENTS_RECEIVE).U64(id, "id"));
        }
    }
}
