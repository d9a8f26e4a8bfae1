// Stand-in for the game's login server (no server code exists here): MSG_ACCOUNT_AUTH checks the client's
// VERSION_SERVER, finds or opens the account by name, issues a one-time ticket (idx) and hands out the world address.
using System;
using CS;

namespace GameServer
{
    public sealed class LoginServer : Host
    {
        readonly Random mRandom = new Random();

        public LoginServer(Server server) : base(server, "L") { }

        /// <summary>Body as GUIEntityLogin.RequestLogin pushes it: u32 version, str name, str channel, NUM_ACCOUNT_TAGS str
        /// tags, str identified, openKey, pid, 4 blue VIP strs, 4 yellow VIP strs, time, token.</summary>
        [Handler(NetMessage.MSG_ACCOUNT_AUTH)]
        void HandleAccountAuth(Session s, Reader r)
        {
            uint version = r.U32("version");
            string name = r.Str("account");
            string channel = r.Str("channel");
            for (int i = 0; i < Defines.NUM_ACCOUNT_TAGS; i++) r.Str();
            string identified = r.Str();
            r.Str();
            r.Str();
            string[] vip = new string[8];
            for (int i = 0; i < vip.Length; i++) vip[i] = r.Str();
            r.Str();
            r.Str();

            Packet reply = new Packet(NetMessage.MSG_ACCOUNT_AUTH);
            if (version != Defines.VERSION_SERVER)
                reply.Ec(ServerErrors.ERR_VERSION);
            else if (string.IsNullOrWhiteSpace(name) || name.Length > Defines.MAX_ACCOUNT_WSTR)
                reply.Ec(ServerErrors.ERR_ACCOUNT_INVALID);
            else
            {
                Account a = Server.GetOrCreateAccount(name);
                if (a.BannedUntil > Server.Now)
                    reply.Ec(NetErrorCode.ERR_ACCOUNT_AUTH_ACCOUNT_BANNED).I64(a.BannedUntil - Server.Now, "seconds");
                else
                {
                    AccountInfo info = a.Info;
                    info.mChannel = channel;
                    info.mIdentified = ushort.TryParse(identified, out ushort id) ? id : (ushort)0;
                    info.mQQBlueVipInfo.mVip = Flag(vip[0]);
                    info.mQQBlueVipInfo.mYear = Flag(vip[1]);
                    info.mQQBlueVipInfo.mLevel = ushort.TryParse(vip[2], out ushort blue) ? blue : (ushort)0;
                    info.mQQBlueVipInfo.mSuper = Flag(vip[3]);
                    info.mQQYellowVipInfo.mVip = Flag(vip[4]);
                    info.mQQYellowVipInfo.mYear = Flag(vip[5]);
                    info.mQQYellowVipInfo.mLevel = ushort.TryParse(vip[6], out ushort yellow) ? yellow : (ushort)0;
                    info.mQQYellowVipInfo.mSuper = Flag(vip[7]);
                    a.Ticket = (uint)mRandom.Next(1, int.MaxValue);
                    reply.Ec(NetErrorCode.ERR_NULL).U32(a.Uid, "uid").U32(a.Ticket, "idx")
                        .AStr(Server.Settings.Host, "host").U32((uint)Server.World.Port, "port");
                }
            }
            s.Send(reply);
        }

        static bool Flag(string v) => v == "1" || string.Equals(v, "true", StringComparison.OrdinalIgnoreCase);
    }
}
