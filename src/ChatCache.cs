/*
 * Parses chat messages from network data into a time-stamped list, and keeps a table of known
 * chatters' social stats keyed by GUID. For a whisper addressed to someone other than the local
 * player, the receiver is taken from that table. CacheChatter must therefore have stored that
 * chatter first, or the receiver is null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace CS
{
    public class ChatCache
    {
        public class Chatter
        {
            public uint mGUID;
            public SocialStats mStats = new SocialStats();
        }

        public class Chat
        {
            public DateTime mTime;
            public ChatChannel mChannel;
            public string mMessage;
            public Chatter mSender = new Chatter();
            public Chatter mReceiver = new Chatter();
        }

        protected Dictionary<uint, Chatter> mChatters = new Dictionary<uint, Chatter>();

        protected List<Chat> mChats = new List<Chat>();

        public Chatter GetChatter(uint guid)
        {
            Chatter chatter = null;
            // TryGetValue leaves chatter null when the GUID is unknown.
            mChatters.TryGetValue(guid, out chatter);

            return chatter;
        }

        public void CacheChatter(uint guid, SocialStats stats)
        {
            Chatter chatter = new Chatter()
            {
                mGUID = guid,
                mStats = stats,
            };

            // Assigning through the indexer replaces any earlier entry for the same GUID instead
            // of throwing.
            mChatters[guid] = chatter;
        }

        public void ClearChatters()
        {
            mChatters.Clear();
        }

        public Chat GetLastChat()
        {
            if(mChats.Count > 0)
            {
                return mChats[mChats.Count - 1];
            }

            return null;
        }

        public NetErrorCode CacheChat(BinaryReader br)
        {
            ChatChannel channel = (ChatChannel)br.ReadUInt16();

            // Whispers carry a result code right after the channel. Any code other than ERR_NULL
            // ends parsing, and nothing is added.
            if(channel == ChatChannel.CC_WHISPER)
            {
                NetErrorCode ret = (NetErrorCode)br.ReadUInt16();
                if (ret != NetErrorCode.ERR_NULL)
                {
                    return ret;
                }
            }

            Chat chat = new Chat();
            // Stamped with the local time of receipt, not a time read from the message.
            chat.mTime = DateTime.Now;
            chat.mChannel = channel;

            chat.mSender.mGUID = br.ReadUInt32();
            chat.mSender.mStats.Read(br);

            // The length prefix counts bytes, and Encoding.Unicode is UTF-16 little-endian, so 10
            // bytes decode to 5 characters.
            ushort size = br.ReadUInt16();
            chat.mMessage = Encoding.Unicode.GetString(br.ReadBytes(size));

            if(channel == ChatChannel.CC_WHISPER)
            {
                uint guid = br.ReadUInt32();
                // When the local player is the receiver, their own stats are filled in. Otherwise
                // the cached chatter is used, which may be null.
                if(guid != LocalPlayer.Instance.GetDUID().GetSub())
                {
                    chat.mReceiver = GetChatter(guid);
                }
                else
                {
                    chat.mReceiver.mGUID = guid;
                    LocalPlayer.Instance.PopulateSocialStats(chat.mReceiver.mStats);
                }
            }

            mChats.Add(chat);

            return NetErrorCode.ERR_NULL;
        }

        public List<Chat> GetChats()
        {
            return mChats;
        }

        public void ClearChats()
        {
            mChats.Clear();
        }
    }
}
