/*
 * Drives the game client through its UI commands while a second account, a Peer on a raw TCP link
 * to the world server, plays the other side of friend, party, chat, leaderboard and wealth
 * exchanges. Each test builds a GameRun and enters the hall as the player. It then opens the Peer,
 * whose constructor returns only once that account's player is loaded, so the peer's requests
 * start with both accounts in place. The peer's receive thread queues every incoming message, and
 * Wait takes the first match while the run keeps stepping frames. Assertions mix client screens,
 * peer messages and server state, and the server state is read under Server.Lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using CS;
using GameServer;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Sharing this collection name makes xUnit run these tests one after another with the other
    /// classes in the collection, never in parallel with them.
    /// </summary>
    [Collection("Engine")]
    public class SocialTests
    {
        /// <summary>The second player: an account logged in to the run's world server over TCP, as a client is, that
        /// sends requests and keeps what it receives.</summary>
        sealed class Peer : IDisposable
        {
            readonly GameRun mRun;
            readonly TcpClient mTcp;
            /// <summary>
            /// Filled by the receive thread and emptied by Wait on the test thread, so both lock on
            /// the list itself.
            /// </summary>
            readonly List<(NetMessage Id, byte[] Body)> mReceived = new List<(NetMessage, byte[])>();
            /// <summary>
            /// The account Uid: sent in the login message, and the value tests expect where a
            /// message names this peer, such as a kick.
            /// </summary>
            public readonly uint Guid;

            public Peer(GameRun run, string name)
            {
                // The ticket is written on the account before the socket opens, so the login
                // message that carries it matches what the server holds.
                const uint Ticket = 7;
                Server server = run.Server;
                mRun = run;
                // Accounts are shared with the server's other threads, so creating one and writing
                // its ticket happen under the server lock.
                lock (server.Lock)
                {
                    Account a = server.GetOrCreateAccount(name);
                    a.Ticket = Ticket;
                    Guid = a.Uid;
                }
                mTcp = new TcpClient("127.0.0.1", server.World.Port);
                // The reader starts before the first send, so replies to login are already being
                // queued; as a background thread it does not keep the test process alive.
                new Thread(Receive) { IsBackground = true }.Start();
                // Login, then character creation, then a blocking wait for the loaded message.
                Send(NetMessage.MSG_PLAYER_LOGIN, Guid, Ticket);
                Send(NetMessage.MSG_PLAYER_CREATE, name);
                Wait(NetMessage.MSG_PLAYER_LOADED);
            }

            /// <summary>
            /// The frame is the message id followed by each field in argument order, encoded by its
            /// runtime type. A field of any other type, such as an int or bool, matches no case and
            /// is not written, which is why callers cast literals like (ushort)0.
            /// </summary>
            public void Send(NetMessage id, params object[] fields)
            {
                NetPacket p = new NetPacket();
                p.Push((ushort)id);
                foreach (object f in fields)
                    switch (f)
                    {
                        case ushort v: p.Push(v); break;
                        case uint v: p.Push(v); break;
                        case ulong v: p.Push(v); break;
                        case string v: p.Push(v); break;
                    }
                // Called after the last push, because only then is the frame length known.
                p.UpdateHeader();
                mTcp.GetStream().Write(p.Base, 0, p.Size);
            }

            /// <summary>The body of the first message with that id not yet taken (the run's frames go on meanwhile;
            /// fails after 10 s).</summary>
            public BinaryReader Wait(NetMessage id)
            {
                byte[] body = null;
                mRun.Until(() =>
                {
                    lock (mReceived)
                    {
                        // Only the first queued match is removed, so two Waits for the same id
                        // take two messages in arrival order, as the chat test relies on.
                        int i = mReceived.FindIndex(m => m.Id == id);
                        if (i >= 0)
                        {
                            body = mReceived[i].Body;
                            mReceived.RemoveAt(i);
                        }
                    }
                    return body != null;
                }, "peer received " + id, 10);
                return new BinaryReader(new MemoryStream(body));
            }

            /// <summary>
            /// Each frame is a 16-bit length that counts the 4 header bytes, then a 16-bit id, then
            /// the body, so a length of 10 gives a 6-byte body. The loop runs until a read throws;
            /// closing the socket through Dispose or Reset ends the thread that way, and the
            /// exception is swallowed.
            /// </summary>
            void Receive()
            {
                BinaryReader br = new BinaryReader(mTcp.GetStream());
                try
                {
                    while (true)
                    {
                        int len = br.ReadUInt16();
                        NetMessage id = (NetMessage)br.ReadUInt16();
                        byte[] body = br.ReadBytes(len - 4);
                        lock (mReceived) mReceived.Add((id, body));
                    }
                }
                catch (Exception) { }
            }

            /// <summary>
            /// A normal close, which the server sees as the peer going offline, as the whisper test
            /// waits for.
            /// </summary>
            public void Dispose() => mTcp.Close();

            /// <summary>Drops the link at once (a reset), as a client that crashed.</summary>
            public void Reset()
            {
                // Linger enabled with a zero timeout makes Close send a TCP reset instead of the
                // orderly shutdown.
                mTcp.LingerState = new LingerOption(true, 0);
                mTcp.Close();
            }
        }

        static uint GuidOf(GameRun run, string account)
        {
            // The account table is shared with the server's threads, so the Uid is read under the
            // lock.
            lock (run.Server.Lock) return run.Server.Accounts[account].Uid;
        }

        /// <summary>
        /// Takes no lock itself. Callers that read or change the player's fields wrap the call in
        /// Server.Lock, as the Friends and Party checks do.
        /// </summary>
        static ServerPlayer PlayerOf(GameRun run, string account) => run.Server.Accounts[account].Player;

        /// <summary>
        /// Reads a fixed-width field of MAX_PLAYER_NAME_WSTR UTF-16 characters plus one terminator,
        /// two bytes each, then trims the NUL padding.
        /// </summary>
        static string Name(BinaryReader br) => Encoding.Unicode.GetString(br.ReadBytes((Defines.MAX_PLAYER_NAME_WSTR + 1) * 2)).TrimEnd('\0');

        /// <summary>The player asks Bob by name from the friends window; Bob approves.</summary>
        static void AddFriend(GameRun run, Peer bob)
        {
            run.Command("click ButtonSocial");
            run.Command("click ButtonAddFriend");
            run.Command("type Panel/InputField Bob");
            run.Command("click Panel/ButtonOK");
            // The request reaches the peer carrying the requester's Uid and then its character
            // name.
            BinaryReader apply = bob.Wait(NetMessage.MSG_FRIEND_APPLY);
            Assert.Equal(GuidOf(run, "player"), apply.ReadUInt32());
            // The account key is "player", but EnterHall created the character as Hero, and that
            // is the name the peer sees.
            Assert.Equal("Hero", Name(apply));
            bob.Send(NetMessage.MSG_FRIEND_APPLY_APPROVE, GuidOf(run, "player"));
            // Returns only once the client's friend list shows the new row.
            run.WaitFor("SocialItem(Clone)/Name: Bob");
        }

        /// <summary>Bob invites the player, who accepts in the notification box: Bob leads.</summary>
        static void JoinBobsParty(GameRun run, Peer bob)
        {
            bob.Send(NetMessage.MSG_PARTY_INVITE, GuidOf(run, "player"));
            run.WaitFor("NotificationBox(Clone)/Title: Bob");
            run.Command("click NotificationBox(Clone)/ButtonOK");
            // Taking the join message here keeps a later Wait for the same id from matching this
            // one.
            run.WaitFor("PartyMember(Clone)/Name: Bob (leader)");
            bob.Wait(NetMessage.MSG_PARTY_JOIN);
        }

        [Fact]
        public void FriendsAreAddedByNameListedAndRemoved()
        {
            using (GameRun run = new GameRun())
            using (Peer bob = new Peer(StartHall(run), "Bob"))
            {
                AddFriend(run, bob);
                // Both system lines stay on screen, so one snapshot holds the sent and accepted
                // messages and the count of 1 online out of 1.
                string screen = run.WaitFor("Bob is now your friend.");
                Assert.Contains("Friend request sent.", screen);
                Assert.Contains("Social(Clone)/Count: Online 1/1", screen);

                run.Command("click SocialItem(Clone)");
                // The fourth entry of the friend's menu removes the friend, and the peer is told
                // with the remover's Uid.
                run.Command("click SocialMenu/MenuItem_3");
                Assert.Equal(GuidOf(run, "player"), bob.Wait(NetMessage.MSG_FRIEND_REMOVE).ReadUInt32());
                run.WaitFor("Social(Clone)/Count: Online 0/0");
                Assert.DoesNotContain("SocialItem(Clone)", run.Show());
                // Removal is mutual: the peer's list on the server is empty as well.
                lock (run.Server.Lock) Assert.Empty(PlayerOf(run, "Bob").Friends);
            }
        }

        [Fact]
        public void FriendRequestsToNoPlayerOrFromAFullListAreRefused()
        {
            using (GameRun run = new GameRun())
            using (Peer bob = new Peer(StartHall(run), "Bob"))
            {
                run.Command("click ButtonSocial");
                run.Command("click ButtonAddFriend");
                run.Command("type Panel/InputField Nobody");
                run.Command("click Panel/ButtonOK");
                // A name without an account gives a system message and no request.
                run.WaitFor("SystemMessage(Clone)/Text: No such player.");

                // Fills the peer's list up to MAX_FRIEND_PER_PLAYER with ids from 1000 upward,
                // none of them real accounts, so accepting its request must fail on the peer's
                // side.
                lock (run.Server.Lock)
                    for (uint i = 0; i < Defines.MAX_FRIEND_PER_PLAYER; i++) PlayerOf(run, "Bob").Friends.Add(1000 + i);
                bob.Send(NetMessage.MSG_FRIEND_APPLY, "Hero");
                run.WaitFor("NotificationBox(Clone)/Title: Bob");
                run.Command("click NotificationBox(Clone)/ButtonOK");
                run.WaitFor("SystemMessage(Clone)/Text: The friend list is full.");
                // The refusal goes back to the peer with the player's Uid, and nothing is added to
                // the player's list.
                Assert.Equal(GuidOf(run, "player"), bob.Wait(NetMessage.MSG_FRIEND_APPLY_REJECT).ReadUInt32());
                lock (run.Server.Lock) Assert.Empty(PlayerOf(run, "player").Friends);
            }
        }

        [Fact]
        public void FriendRequestAndPartyInviteAreAnsweredInTheNotificationBoxThenTheMemberGetsReady()
        {
            using (GameRun run = new GameRun())
            using (Peer bob = new Peer(StartHall(run), "Bob"))
            {
                uint hero = GuidOf(run, "player");
                bob.Send(NetMessage.MSG_FRIEND_APPLY, "Hero");
                Assert.Contains("NotificationBox(Clone)/Notification:  wants to be your friend.", run.WaitFor("NotificationBox(Clone)/Title: Bob"));
                run.Command("click NotificationBox(Clone)/ButtonOK");
                run.WaitFor("Bob is now your friend.");
                BinaryReader approve = bob.Wait(NetMessage.MSG_FRIEND_APPLY_APPROVE);
                // The approve reply opens with a 16-bit result, 0 on success, followed by the new
                // friend's Uid.
                Assert.Equal(0, approve.ReadUInt16());
                Assert.Equal(hero, approve.ReadUInt32());

                bob.Send(NetMessage.MSG_PARTY_INVITE, hero);
                Assert.Contains("invited you to a party.", run.WaitFor("NotificationBox(Clone)/Title: Bob"));
                // Cancelling the invite sends a reject naming the player. JoinBobsParty then shows
                // that a fresh invite still works.
                run.Command("click NotificationBox(Clone)/ButtonCancel");
                Assert.Equal(hero, bob.Wait(NetMessage.MSG_PARTY_REJECT).ReadUInt32());
                JoinBobsParty(run, bob);

                // As a member, pressing Battle reports a ready status to the leader and turns the
                // button into Cancel ready.
                run.Command("click BattleBar(Clone)/ButtonBattle");
                BinaryReader status = bob.Wait(NetMessage.MSG_PARTY_MEMBER_STATUS);
                Assert.Equal(hero, status.ReadUInt32());
                Assert.Equal((ushort)PartyMemberStatus.PMS_READY, status.ReadUInt16());
                run.WaitFor("BattleBar(Clone)/ButtonBattle/Text: Cancel ready");
            }
        }

        [Fact]
        public void PartyLeaderInvitesKicksAndLeaves()
        {
            using (GameRun run = new GameRun())
            using (Peer bob = new Peer(StartHall(run), "Bob"))
            {
                uint hero = GuidOf(run, "player");
                AddFriend(run, bob);
                // Two rounds re-invite the same peer. Round 0 ends with a kick and round 1 with
                // the leader leaving, so each must leave the peer free to be invited again.
                for (int round = 0; round < 2; round++)
                {
                    run.Command("click SocialItem(Clone)");
                    // The second entry of the friend's menu sends the party invite.
                    run.Command("click SocialMenu/MenuItem_1");
                    Assert.Equal(hero, bob.Wait(NetMessage.MSG_PARTY_INVITE).ReadUInt32());
                    bob.Send(NetMessage.MSG_PARTY_ACCEPT, hero);
                    // A result of 0 in the accept response means the peer joined.
                    Assert.Equal(0, bob.Wait(NetMessage.MSG_PARTY_ACCEPT_RESP).ReadUInt16());
                    run.WaitFor("PartyMember(Clone)/Name: Bob");
                    if (round == 0)
                    {
                        bob.Send(NetMessage.MSG_PARTY_MEMBER_STATUS, (ushort)PartyMemberStatus.PMS_READY);
                        run.WaitFor("PartyMember(Clone)/Status: Ready");
                        // The button on the member's row in the leader's list kicks that member,
                        // and the kick message names the kicked peer.
                        run.Command("click PartyMember(Clone)/Button");
                        Assert.Equal(bob.Guid, bob.Wait(NetMessage.MSG_PARTY_KICK).ReadUInt32());
                    }
                    else
                    {
                        run.Command("click PartyLocal(Clone)/Button");
                        // The leave message holds the leaver's Uid, a boolean that must be true,
                        // and then the peer's Uid.
                        BinaryReader leave = bob.Wait(NetMessage.MSG_PARTY_LEAVE);
                        Assert.Equal(hero, leave.ReadUInt32());
                        Assert.True(leave.ReadBoolean());
                        Assert.Equal(bob.Guid, leave.ReadUInt32());
                    }
                    run.WaitFor(screen => !screen.Contains("PartyMember(Clone)"), "the party gone");
                    // Whichever way the round ended, the server clears the peer's party too.
                    lock (run.Server.Lock) Assert.Null(PlayerOf(run, "Bob").Party);
                }
            }
        }

        /// <summary>The player leaves while the leader's link has just been reset: the send to the leader fails and its
        /// link closes after the leave, not inside it (a close inside it walked an emptied party).</summary>
        [Fact]
        public void LeavingWhenTheLeadersLinkIsGoneEndsThePartyForBoth()
        {
            using (GameRun run = new GameRun())
            using (Peer bob = new Peer(StartHall(run), "Bob"))
            {
                JoinBobsParty(run, bob);
                // Holding the lock across the reset keeps the server from handling the dropped
                // link until LeaveParty has run, so the send to the leader inside it meets a dead
                // socket.
                lock (run.Server.Lock)
                {
                    bob.Reset();
                    Thread.Sleep(300);   // the reset reaches the server's socket; its receive thread waits for the lock
                    run.Server.World.LeaveParty(PlayerOf(run, "player"));
                }
                // Read without the lock and polled until the server has both closed the peer's
                // session and cleared its party.
                run.Until(() => PlayerOf(run, "Bob").Session == null && PlayerOf(run, "Bob").Party == null, "Bob's link closed, out of the party");
                run.WaitFor(screen => !screen.Contains("PartyMember(Clone)"), "the party gone");
            }
        }

        [Fact]
        public void PartyChatAndWhispersReachTheOtherAndAWhisperToAnOfflinePlayerIsRefused()
        {
            using (GameRun run = new GameRun())
            {
                // Not in a using block, because the test disposes the peer partway through to take
                // it offline.
                Peer bob = new Peer(StartHall(run), "Bob");
                uint hero = GuidOf(run, "player");
                AddFriend(run, bob);
                JoinBobsParty(run, bob);

                run.Command("click Chat(Clone)/MiniPanel/ButtonUnfold");
                run.Command("type Chat(Clone)/Panel/InputPanel/InputField hello all");
                // Text typed in the chat field reaches the peer on CC_PARTY, with the sender's Uid
                // after the channel.
                BinaryReader chat = bob.Wait(NetMessage.MSG_CHAT);
                Assert.Equal((ushort)ChatChannel.CC_PARTY, chat.ReadUInt16());
                Assert.Equal(hero, chat.ReadUInt32());
                bob.Send(NetMessage.MSG_CHAT, (ushort)ChatChannel.CC_PARTY, "hi from Bob");
                run.WaitFor("hi from Bob");
                // The peer also receives a MSG_CHAT after its own party line; taking it here
                // leaves the next Wait to get the whisper.
                bob.Wait(NetMessage.MSG_CHAT);

                run.Command("click SocialItem(Clone)");
                // The third entry of the friend's menu starts a whisper to that friend.
                run.Command("click SocialMenu/MenuItem_2");
                run.Command("type Chat(Clone)/Panel/InputPanel/InputField psst");
                chat = bob.Wait(NetMessage.MSG_CHAT);
                Assert.Equal((ushort)ChatChannel.CC_WHISPER, chat.ReadUInt16());
                // A whisper carries one more 16-bit field, 0 here, between the channel and the
                // sender.
                Assert.Equal(0, chat.ReadUInt16());
                Assert.Equal(hero, chat.ReadUInt32());
                // The peer's whisper puts the target Uid after the text.
                bob.Send(NetMessage.MSG_CHAT, (ushort)ChatChannel.CC_WHISPER, "psst back", hero);
                run.WaitFor("psst back");

                bob.Dispose();
                // Waits until the server marks the peer offline, so the next whisper is refused
                // rather than sent.
                run.Until(() => !PlayerOf(run, "Bob").Online, "Bob offline");
                run.Command("type Chat(Clone)/Panel/InputPanel/InputField still there?");
                run.WaitFor("That player is offline.");
            }
        }

        [Fact]
        public void AFriendsStatsOpenFromTheFriendsMenu()
        {
            using (GameRun run = new GameRun())
            using (Peer bob = new Peer(StartHall(run), "Bob"))
            {
                // The level is set before the friend is added, so the stats panel must show the
                // value held on the server.
                lock (run.Server.Lock) PlayerOf(run, "Bob").Info.mLevel = 7;
                AddFriend(run, bob);
                run.Command("click SocialItem(Clone)");
                // The first entry of the friend's menu opens the stats panel.
                run.Command("click SocialMenu/MenuItem_0");
                string screen = run.WaitFor("PlayerInfo(Clone)/Panel/PanelProfile/CharacterPortrait/Name: Bob");
                Assert.Contains("PlayerInfo(Clone)/Panel/PanelProfile/LevelGroup/StatGroup/Stat: Lv. 7", screen);
            }
        }

        [Fact]
        public void TheWelcomeMailsAttachmentIsTaken()
        {
            using (GameRun run = new GameRun())
            {
                run.EnterHall("Hero");
                run.Command("click GroupButton/ButtonMail");
                run.WaitFor("Mail(Clone)/Scroll View/Viewport/Content/MailItem(Clone)/Subject: Welcome");
                run.Command("click MailItem(Clone)/AttachmentGroup/ButtonReceive");
                string screen = run.WaitFor("Mail(Clone)/Notice:");
                Assert.DoesNotContain("MailItem(Clone)", screen);
                lock (run.Server.Lock)
                {
                    ServerPlayer p = PlayerOf(run, "player");
                    // Taking the attachment adds WELCOME_SILVER on top of START_SILVER and leaves
                    // WELCOME_CHEST as the player's only chest. The mail itself is removed.
                    Assert.Equal(Server.START_SILVER + WorldServer.WELCOME_SILVER, p.Info.mMoney[(int)CurrencyType.CRT_SILVER]);
                    Assert.Equal(WorldServer.WELCOME_CHEST, Assert.Single(p.Chests).mKind);
                    Assert.Empty(p.Mails);
                }
            }
        }

        [Fact]
        public void LeaderboardRanksThePlayersAndPaysThePreviousPeriodOnce()
        {
            using (GameRun run = new GameRun())
            using (Peer bob = new Peer(StartHall(run), "Bob"))
            {
                lock (run.Server.Lock)
                {
                    // Daily solo wins of 5 against 2 rank the peer first (Item_0) and the player
                    // second (Item_1).
                    PlayerOf(run, "Bob").Info.mLeaderboardInfo.mWinsSoloDaily = 5;
                    PlayerOf(run, "player").Info.mLeaderboardInfo.mWinsSoloDaily = 2;
                }
                run.Command("click GroupButton/ButtonLeaderboard");
                string screen = run.WaitFor("List/Item_1/Name: Hero");
                Assert.Contains("List/Item_0/Name: Bob", screen);
                // Item_10 holds the viewer's own rank, 2 here.
                Assert.Contains("List/Item_10/Rank: 2", screen);
                run.Command("click List/ButtonPageNext");
                // With only two players ranked, page 2 of 20 has no rows.
                Assert.DoesNotContain("List/Item_0/Name", run.WaitFor("List/Page: 2/20"));

                // Ends the current period, so the ranking just shown becomes the previous one
                // reached through Bottom/ButtonPrev.
                lock (run.Server.Lock) run.Server.World.ResetLeaderboards(false);
                run.Frames(0.5);
                run.Command("click List/ButtonPagePrev");
                run.WaitFor("List/Page: 1/20");
                run.Command("click Bottom/ButtonPrev");
                screen = run.WaitFor("List/Item_1/Name: Hero");
                // The previous period's second place pays 8,000 silver, which the server total
                // confirms below.
                Assert.Contains("Prev/Money_0/Text: 8,000", screen);
                Assert.Contains("List/Item_10/Rank: 2", screen);
                run.Command("click Bottom/Prev/ButtonReceive");
                run.WaitFor("Leaderboard reward received.");
                run.WaitFor("Prev/ButtonReceive/Text: Received");
                lock (run.Server.Lock) Assert.Equal(Server.START_SILVER + 8000, PlayerOf(run, "player").Info.mMoney[(int)CurrencyType.CRT_SILVER]);
                // The same reward is requested twice. Only one reply is awaited, and the peer's
                // silver must rise by 10,000 once, not twice.
                bob.Send(NetMessage.MSG_LEADERBOARD_REWARD_RECEIVE, (ushort)LeaderboardType.LT_WINS_SOLO_DAILY);
                bob.Send(NetMessage.MSG_LEADERBOARD_REWARD_RECEIVE, (ushort)LeaderboardType.LT_WINS_SOLO_DAILY);
                bob.Wait(NetMessage.MSG_LEADERBOARD_REWARD_RECEIVE);
                // Splitting the log on the request line gives one piece more than the number of
                // matches, so more than 2 pieces means both requests were logged.
                run.Until(() => run.ServerLog.Split("(Bob) <- MSG_LEADERBOARD_REWARD_RECEIVE").Length > 2, "Bob's second request handled");
                lock (run.Server.Lock) Assert.Equal(Server.START_SILVER + 10000, PlayerOf(run, "Bob").Info.mMoney[(int)CurrencyType.CRT_SILVER]);
            }
        }

        /// <summary>The Info board ranks by wealth, per skin kind the best copy's worth: a second, equal copy adds
        /// nothing; salvaging the only copy of a kind takes its worth off and a reforge changes it, pushed to the player.</summary>
        [Fact]
        public void WealthBoardSumsTheBestSkinOfEachKind()
        {
            using (GameRun run = new GameRun())
            {
                run.Server.World.LootRandom = new StoreTests.FixedRoll(0.5);   // both players draw the same skins
                run.EnterHall("Hero");
                using (Peer bob = new Peer(run, "Bob"))
                {
                    uint hero, salvaged, kept;
                    lock (run.Server.Lock)
                    {
                        ServerPlayer p = PlayerOf(run, "player");
                        hero = (uint)p.Skins.Sum(x => new Skin(x).GetValue());   // the start skins are of different kinds
                        // With the fixed roll, the granted copy equals the first start skin, so
                        // the player's wealth stays at hero.
                        run.Server.World.GrantReward(p, new Reward(RewardType.RT_SKIN, p.Skins[0].mStats.mKind, 1), null);
                        salvaged = PlayerOf(run, "Bob").Skins[0].mID;
                    }
                    // The salvage request is a 16-bit 1 followed by the id of the peer's first
                    // skin.
                    bob.Send(NetMessage.MSG_SKIN_SALVAGE, (ushort)1, salvaged);
                    // The pushed worth must equal the sum over the peer's remaining skins; having
                    // started with the same skins, losing one leaves it below hero.
                    uint poorer = bob.Wait(NetMessage.MSG_WEALTH_UPDATE).ReadUInt32();
                    lock (run.Server.Lock) Assert.Equal((uint)PlayerOf(run, "Bob").Skins.Sum(x => new Skin(x).GetValue()), poorer);
                    Assert.True(poorer < hero);
                    // A reforge at the bottom of the ranges (no lock: material only) lowers the worth of Bob's copy.
                    lock (run.Server.Lock) { run.Server.World.LootRandom = new StoreTests.FixedRoll(0); kept = PlayerOf(run, "Bob").Skins[0].mID; }
                    bob.Send(NetMessage.MSG_SKIN_REFORGE, kept, (ushort)0, (ushort)0, (ushort)0, (ushort)0);
                    uint reforged = bob.Wait(NetMessage.MSG_WEALTH_UPDATE).ReadUInt32();
                    lock (run.Server.Lock) Assert.Equal((uint)PlayerOf(run, "Bob").Skins.Sum(x => new Skin(x).GetValue()), reforged);
                    Assert.True(reforged < poorer);

                    run.Command("click GroupButton/ButtonLeaderboard");
                    run.WaitFor("List/Page: 1/20");
                    run.Command("click Tabs/Tab_0");
                    // Tab_0 shows the wealth board. Expected values go through the client's own
                    // GetTenThousandText, so the screen text matches whatever format it uses.
                    string screen = run.WaitFor("List/Item_0/Data_2: " + run.Call("CS.Utility", "GetTenThousandText", (float)hero));
                    Assert.Contains("List/Item_0/Name: Hero", screen);
                    Assert.Contains("List/Item_1/Name: Bob", screen);
                    Assert.Contains("List/Item_1/Data_2: " + run.Call("CS.Utility", "GetTenThousandText", (float)reforged), screen);
                    // The player's own row at Item_10 ranks 1 with the top worth.
                    Assert.Contains("List/Item_10/Rank: 1", screen);
                    Assert.Contains("List/Item_10/Data_2: " + run.Call("CS.Utility", "GetTenThousandText", (float)hero), screen);
                }
            }
        }

        /// <summary>
        /// Enters the hall before returning the run, so a Peer built from the result connects after
        /// the player is in the world.
        /// </summary>
        static GameRun StartHall(GameRun run)
        {
            run.EnterHall("Hero");
            return run;
        }
    }
}
