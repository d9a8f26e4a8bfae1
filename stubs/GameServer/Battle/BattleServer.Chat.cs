// Stand-in for the game's battle server, battle chat (no server code exists here): u16 channel + str from a player goes
// out as MSG_BATTLE_CHAT (its DUID, the channel, the text) to its team (BCC_TEAM) or to everyone (BCC_ALL).
using System.Linq;
using CS;

namespace GameServer
{
    public sealed partial class BattleServer
    {
        [Handler(NetMessage.MSG_BATTLE_CHAT)]
        void HandleBattleChat(Session s, Reader r)
        {
            BattleChatChannel channel = (BattleChatChannel)r.U16("channel");
            string text = r.Str("text");
            BattlePlayer p = PlayerOf(s);
            if (p == null || text.Length == 0 || text.Length > Defines.MAX_CHAT_MESSAGE_WSTR
                || channel != BattleChatChannel.BCC_ALL && channel != BattleChatChannel.BCC_TEAM) return;
            Packet chat = new Packet(NetMessage.MSG_BATTLE_CHAT).DUID(p.DuidMain, p.DuidSub).U16((ushort)channel, "channel").Str(text, "text");
            foreach (BattlePlayer to in p.Battle.Connected.Where(x => channel == BattleChatChannel.BCC_ALL || x.Unit.Team == p.Unit.Team).ToArray())
                Send(to, chat);
        }
    }
}
