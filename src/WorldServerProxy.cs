/*
 * Decodes packets from the world server and applies them to the client's state and screens.
 * OnReceive reads a two-byte length and a two-byte message ID, then hands the same BinaryReader to
 * one handler per message type, and each handler must read fields in exactly the order the server
 * wrote them. Handlers write into the LocalPlayer singleton and the data managers, then refresh,
 * open or remove GUISystem views, usually only when GetEntity finds one already present. A
 * successful login stores the server clock offset, time zone and server info, moves to the hall
 * and, on Android and iPhone, starts a reply timeout that OnUpdate polls and every received packet
 * resets. A battle assignment connects the battle proxy and sends a join request, while
 * disconnects, kicks and timeouts send the player back to the login stage.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;

namespace CS
{
    /// <summary>
    /// Each override below calls its TcpServerProxy base first and then adds world-server
    /// behaviour. The five fields hold per-connection state that HandleLogin writes and
    /// GetRealTime, the leaderboard reset handlers and the timeout methods read, so a new login
    /// overwrites whatever an earlier session left.
    /// </summary>
    public class WorldServerProxy : TcpServerProxy
    {
        /// <summary>
        /// Server time minus local time, set only in HandleLogin. It starts as a zero span, so
        /// before any login GetRealTime simply reports the local clock as Unix seconds.
        /// </summary>
        protected System.TimeSpan mTimeDiff = new System.TimeSpan();
        /// <summary>
        /// Raw time-zone value from the login reply. It is stored and handed out unchanged; nothing
        /// here converts or applies it.
        /// </summary>
        protected int mTimeZone;
        /// <summary>
        /// Created in the initializer so GetServerInfo never returns null, even before login.
        /// HandleLogin fills it through ServerInfo.Read, and the daily and monthly leaderboard
        /// reset handlers later overwrite their reset-time fields in place.
        /// </summary>
        protected ServerInfo mServerInfo = new ServerInfo();

        /// <summary>
        /// Value of realtimeSinceStartup when the last packet arrived. It is unscaled time since
        /// the app started, so pausing or slowing game time does not change the timeout
        /// measurement.
        /// </summary>
        protected float mLastReplyTime;
        /// <summary>
        /// Gate for TimeOutCheck in OnUpdate. It is false by default, set true only by
        /// StartTimeOutCheck on Android or iPhone, and cleared by OnDisconnect and
        /// StopTimeOutCheck.
        /// </summary>
        protected bool mTimeoutCheckFlag;

        public WorldServerProxy()
        {
        }

        /// <summary>
        /// Adds the stored offset to the local clock and measures the result from the Unix epoch
        /// origin, giving an estimate of the server's current time in whole seconds that follows
        /// the local clock between logins.
        /// </summary>
        public long GetRealTime()
        {
            // Worked example: if login reported 1000 and the local clock read 990 seconds past the
            // origin, mTimeDiff is +10 s; when the local clock later reads 1050 s this returns
            // 1060. The cast to long drops any fraction of a second.
            return (long)(System.DateTime.Now + mTimeDiff - new System.DateTime(1970, 1, 1)).TotalSeconds;
        }

        public int GetTimeZone() { return mTimeZone; }
        public ServerInfo GetServerInfo() { return mServerInfo; }

        /// <summary>
        /// Returns the event record for the given type only while the estimated server time lies
        /// inside the record's begin and end times. It returns null when there is no record or the
        /// time is outside that window, so callers must check for null.
        /// </summary>
        public EventData GetAvailableEvent(EventType type)
        {
            EventData availableEvent = null;

            // The enum value is cast to ushort to serve as the lookup key, so each EventType value
            // maps to one record in EventDataManager.
            EventData evtData = EventDataManager.Instance.GetData((ushort)type);
            if (evtData != null)
            {
                // GetRealTime is used rather than the raw local clock, so the window check follows
                // server time once HandleLogin has set the offset.
                long currTime = GetRealTime();
                // Both ends are inclusive: with begin 100 and end 200, a time of 100 or 200
                // returns the event, while 99 or 201 leaves the result null.
                if (currTime >= evtData.mBeginTime && currTime <= evtData.mEndTime)
                    availableEvent = evtData;
            }

            return availableEvent;
        }

        /// <summary>
        /// After the base handling, a disconnect that happens in the hall or in battle tears down
        /// every proxy, returns to the login stage and shows a message box. In any other stage only
        /// the timeout gate is cleared.
        /// </summary>
        protected override void OnDisconnect()
        {
            base.OnDisconnect();
            // Only these two stages need the forced return. During login or other stages the
            // disconnect is left to whatever flow is already running there.
            if (StageManager.Instance.GetCurrentStage() is StageHall || StageManager.Instance.GetCurrentStage() is StageBattle)
            {
                // All proxies are dropped, not only this one, so a battle connection does not
                // survive the loss of the world connection.
                ServerProxyManager.Instance.DisconnectAll();
                StageManager.Instance.SetCurrentStage<StageLogin>();
                // Text id 10108 is also used by HandleTimeOut, so a dropped connection and a reply
                // timeout show the same message, with no buttons.
                MessageboxManager.Instance.Show(TextDataManager.Instance.GetData(10108), Messagebox.Buttons.None);
            }
            // Cleared on every disconnect so OnUpdate stops polling TimeOutCheck until the next
            // successful login calls StartTimeOutCheck again.
            mTimeoutCheckFlag = false;
        }

        /// <summary>
        /// Entry point for one complete packet from the base class. It parses the header,
        /// dispatches on the message ID, stamps the reply time and closes the reader and stream.
        /// </summary>
        protected override void OnReceive(byte[] packet)
        {
            base.OnReceive(packet);

            // The reader wraps the whole packet, header included, so each handler continues from
            // the position just past the ID. BinaryReader reads integers little-endian.
            MemoryStream ms = new MemoryStream(packet);
            BinaryReader br = new BinaryReader(ms);
            // The length prefix is read to move past it. Dispatch depends on the packet ID alone,
            // and handlers rely on their own counts and prefixes inside the body.
            ushort length = br.ReadUInt16();
            ushort packetID = br.ReadUInt16();

            // One case per message type, each passing the positioned reader to a single handler.
            // IDs that match no case fall through to the empty default, and some listed messages
            // have empty bodies; in both situations the rest of the packet is left unread.
            switch ((NetMessage)packetID)
            {
                // Login reply. On success this is where the clock offset, the main DUID and the
                // hall transition come from, and the timeout check is armed.
                case NetMessage.MSG_PLAYER_LOGIN:
                    {
                        HandleLogin(br);
                    }
                    break;
                case NetMessage.MSG_PLAYER_KICKED:
                    {
                        HandleKicked(br);
                    }
                    break;
                // Sent while the login is waiting in a queue; it carries only the current
                // position.
                case NetMessage.MSG_PLAYER_LOGIN_QUEUE_POS:
                    {
                        HandleLoginQueuePosition(br);
                    }
                    break;
                // Solo and party queue joins share one payload layout but differ in how errors are
                // shown; see the two handlers.
                case NetMessage.MSG_PLAYER_JOIN_BATTLE_QUEUE:
                    {
                        HandlePlayerJoinBattleQueue(br);
                    }
                    break;
                case NetMessage.MSG_PLAYER_LEAVE_BATTLE_QUEUE:
                    {
                        HandlePlayerLeaveBattleQueue(br);
                    }
                    break;
                case NetMessage.MSG_PARTY_JOIN_BATTLE_QUEUE:
                    {
                        HandlePartyJoinBattleQueue(br);
                    }
                    break;
                case NetMessage.MSG_PARTY_LEAVE_BATTLE_QUEUE:
                    {
                        HandlePartyLeaveBattleQueue(br);
                    }
                    break;
                case NetMessage.MSG_PLAYERS_IN_BATTLE_QUEUE:
                    {
                        HandleNumPlayersInBattleQueue(br);
                    }
                    break;
                // The server hands over a battle address; the handler connects the battle TCP
                // proxy and sends the join request on it.
                case NetMessage.MSG_ASSIGN_BATTLE:
                    {
                        HandleAssignBattle(br);
                    }
                    break;
                case NetMessage.MSG_ACCOUNT_GET:
                    {
                        HandleGetAccount(br);
                    }
                    break;
                case NetMessage.MSG_FIRST_RECHARGE_BONUS_RECEIVE:
                    {
                        HandleFirstRechargeBonusReceive(br);
                    }
                    break;
                case NetMessage.MSG_PLAYER_GET:
                    {
                        HandleGetPlayer(br);
                    }
                    break;
                case NetMessage.MSG_PLAYER_CREATE:
                    {
                        HandleCreatePlayer(br);
                    }
                    break;
                // Marks the player as loaded; the payload is ignored.
                case NetMessage.MSG_PLAYER_LOADED:
                    {
                        HandlePlayerLoaded(br);
                    }
                    break;
                case NetMessage.MSG_MONEY_MODIFY:
                    {
                        HandleModifyMoney(br);
                    }
                    break;
                case NetMessage.MSG_CHARACTER_SELECT:
                    {
                        HandleSelectCharacter(br);
                    }
                    break;
                case NetMessage.MSG_BATTLE_ZOMBIE_PARTICIPATE:
                    {
                        HandleBattleZombieParticipate(br);
                    }
                    break;
                case NetMessage.MSG_QQ_BLUE_VIP_REWARD_BEGINNER_RECEIVE:
                    {
                        HandleReceiveQQBlueVipRewardBeginner(br);
                    }
                    break;
                case NetMessage.MSG_QQ_BLUE_VIP_REWARD_DAILY_RECEIVE:
                    {
                        HandleReceiveQQBlueVipRewardDaily(br);
                    }
                    break;
                case NetMessage.MSG_QQ_BLUE_VIP_REWARD_YEAR_DAILY_RECEIVE:
                    {
                        HandleReceiveQQBlueVipRewardYearDaily(br);
                    }
                    break;
                case NetMessage.MSG_QQ_BLUE_VIP_REWARD_SUPER_DAILY_RECEIVE:
                    {
                        HandleReceiveQQBlueVipRewardSuperDaily(br);
                    }
                    break;
                case NetMessage.MSG_QQ_YELLOW_VIP_REWARD_BEGINNER_RECEIVE:
                    {
                        HandleReceiveQQYellowVipRewardBeginner(br);
                    }
                    break;
                case NetMessage.MSG_QQ_YELLOW_VIP_REWARD_DAILY_RECEIVE:
                    {
                        HandleReceiveQQYellowVipRewardDaily(br);
                    }
                    break;
                case NetMessage.MSG_QQ_YELLOW_VIP_REWARD_YEAR_DAILY_RECEIVE:
                    {
                        HandleReceiveQQYellowVipRewardYearDaily(br);
                    }
                    break;
                case NetMessage.MSG_QQ_YELLOW_VIP_REWARD_SUPER_DAILY_RECEIVE:
                    {
                        HandleReceiveQQYellowVipRewardSuperDaily(br);
                    }
                    break;
                case NetMessage.MSG_QQ_GAME_REWARD_BEGINNER_RECEIVE:
                    {
                        HandleReceiveQQGameRewardBeginner(br);
                    }
                    break;
                case NetMessage.MSG_QQ_GAME_REWARD_DAILY_RECEIVE:
                    {
                        HandleReceiveQQGameRewardDaily(br);
                    }
                    break;
                case NetMessage.MSG_CURRENCY_EXCHANGE:
                    {
                        HandleCurrencyExchange(br);
                    }
                    break;
                case NetMessage.MSG_EXPERIENCE_UPDATE:
                    {
                        HandleExperienceUpdate(br);
                    }
                    break;
                case NetMessage.MSG_LADDER_UPDATE:
                    {
                        HandleLadderUpdate(br);
                    }
                    break;
                case NetMessage.MSG_TALENT_UPDATE:
                    {
                        HandleTalentUpdate(br);
                    }
                    break;
                case NetMessage.MSG_CHARACTERS_GET:
                    {
                        HandleCharactersGet(br);
                    }
                    break;
                case NetMessage.MSG_CHARACTER_ADD:
                    {
                        HandleCharacterAdd(br);
                    }
                    break;
                case NetMessage.MSG_CHARACTER_UNLOCK:
                    {
                        HandleCharacterUnlock(br);
                    }
                    break;
                case NetMessage.MSG_CHARACTER_SKINS_GET:
                    {
                        HandleCharacterSkinsGet(br);
                    }
                    break;
                case NetMessage.MSG_CHARACTER_SKIN_ADD:
                    {
                        HandleCharacterSkinAdd(br);
                    }
                    break;
                case NetMessage.MSG_CHARACTER_SKIN_UNLOCK:
                    {
                        HandleCharacterSkinUnlock(br);
                    }
                    break;
                case NetMessage.MSG_CHARACTER_SKIN_APPLY:
                    {
                        HandleCharacterSkinApply(br);
                    }
                    break;
                // The chest, chip, badge, skin, friend-apply, mail and recharge list messages may
                // come in several packets marked with head and tail flags.
                case NetMessage.MSG_CHESTS_GET:
                    {
                        HandleChestsGet(br);
                    }
                    break;
                case NetMessage.MSG_CHEST_ADD:
                    {
                        HandleChestAdd(br);
                    }
                    break;
                case NetMessage.MSG_CHEST_PURCHASE:
                    {
                        HandleChestPurchase(br);
                    }
                    break;
                case NetMessage.MSG_CHEST_OPEN:
                    {
                        HandleChestOpen(br);
                    }
                    break;
                case NetMessage.MSG_CHIPS_GET:
                    {
                        HandleChipsGet(br);
                    }
                    break;
                case NetMessage.MSG_CHIP_ADD:
                    {
                        HandleChipAdd(br);
                    }
                    break;
                case NetMessage.MSG_CHIP_UPDATE:
                    {
                        HandleChipUpdate(br);
                    }
                    break;
                case NetMessage.MSG_CHIP_EXCHANGE:
                    {
                        HandleChipExchange(br);
                    }
                    break;
                case NetMessage.MSG_BADGES_GET:
                    {
                        HandleBadgesGet(br);
                    }
                    break;
                case NetMessage.MSG_BADGE_ADD:
                    {
                        HandleBadgeAdd(br);
                    }
                    break;
                case NetMessage.MSG_BADGE_LEVEL_UPGRADE:
                    {
                        HandleBadgeLevelUpgrade(br);
                    }
                    break;
                case NetMessage.MSG_BADGE_RANK_UPGRADE:
                    {
                        HandleBadgeRankUpgrade(br);
                    }
                    break;
                case NetMessage.MSG_BADGE_REFORGE:
                    {
                        HandleBadgeReforge(br);
                    }
                    break;
                case NetMessage.MSG_BADGE_REFORGE_CONFIRM:
                    {
                        HandleBadgeReforgeConfirm(br);
                    }
                    break;
                case NetMessage.MSG_BADGE_SALVAGE:
                    {
                        HandleBadgeSalvage(br);
                    }
                    break;
                case NetMessage.MSG_BADGE_SELECT:
                    {
                        HandleBadgeSelect(br);
                    }
                    break;
                case NetMessage.MSG_SKINS_GET:
                    {
                        HandleSkinsGet(br);
                    }
                    break;
                case NetMessage.MSG_SKIN_ADD:
                    {
                        HandleSkinAdd(br);
                    }
                    break;
                case NetMessage.MSG_SKIN_UPDATE:
                    {
                        HandleSkinUpdate(br);
                    }
                    break;
                case NetMessage.MSG_SKIN_PURCHASE:
                    {
                        HandleSkinPurchase(br);
                    }
                    break;
                case NetMessage.MSG_SKIN_SALVAGE:
                    {
                        HandleSkinSalvage(br);
                    }
                    break;
                case NetMessage.MSG_SKIN_REFORGE:
                    {
                        HandleSkinReforge(br);
                    }
                    break;
                case NetMessage.MSG_SKIN_APPLIES_GET:
                    {
                        HandleSkinAppliesGet(br);
                    }
                    break;
                case NetMessage.MSG_SKIN_APPLY:
                    {
                        HandleSkinApply(br);
                    }
                    break;
                case NetMessage.MSG_CONTACT_STATUS:
                    {
                        HandleContactStatus(br);
                    }
                    break;
                case NetMessage.MSG_FRIENDS_GET:
                    {
                        HandleGetFriends(br);
                    }
                    break;
                case NetMessage.MSG_FRIEND_REMOVE:
                    {
                        HandleFriendRemove(br);
                    }
                    break;
                case NetMessage.MSG_FRIEND_APPLIES_GET:
                    {
                        HandleGetFriendApplies(br);
                    }
                    break;
                case NetMessage.MSG_FRIEND_APPLY:
                    {
                        HandleFriendApply(br);
                    }
                    break;
                // Reply to this client's own friend request, as opposed to MSG_FRIEND_APPLY, which
                // announces a request from someone else.
                case NetMessage.MSG_FRIEND_APPLIED:
                    {
                        HandleFriendApplied(br);
                    }
                    break;
                case NetMessage.MSG_FRIEND_APPLY_APPROVE:
                    {
                        HandleFriendApplyApprove(br);
                    }
                    break;
                case NetMessage.MSG_FRIEND_APPLY_REJECT:
                    {
                        HandleFriendApplyReject(br);
                    }
                    break;
                case NetMessage.MSG_FRIEND_APPLY_REJECTED:
                    {
                        HandleFriendApplyRejected(br);
                    }
                    break;
                case NetMessage.MSG_PARTY_INVITE:
                    {
                        HandlePartyInvite(br);
                    }
                    break;
                case NetMessage.MSG_PARTY_INVITE_RESP:
                    {
                        HandlePartyInviteResp(br);
                    }
                    break;
                case NetMessage.MSG_PARTY_REJECT:
                    {
                        HandlePartyReject(br);
                    }
                    break;
                case NetMessage.MSG_PARTY_ACCEPT:
                    {

                    }
                    break;
                // Full party roster sent after an invitation is accepted; party join, leave and
                // kick cases below update that roster incrementally.
                case NetMessage.MSG_PARTY_ACCEPT_RESP:
                    {
                        HandlePartyAcceptResp(br);
                    }
                    break;
                case NetMessage.MSG_PARTY_JOIN:
                    {
                        HandlePartyJoin(br);
                    }
                    break;
                case NetMessage.MSG_PARTY_LEAVE:
                    {
                        HandlePartyLeave(br);
                    }
                    break;
                case NetMessage.MSG_PARTY_KICK:
                    {
                        HandlePartyKick(br);
                    }
                    break;
                case NetMessage.MSG_PARTY_MEMBER_STATUS:
                    {
                        HandlePartyMemberStatus(br);
                    }
                    break;
                case NetMessage.MSG_PARTY_BATTLE_MODE:
                    {

                    }
                    break;
                case NetMessage.MSG_PARTY_BATTLE_CONFIRM:
                    {

                    }
                    break;
                case NetMessage.MSG_PARTY_BATTLE_CONFIRM_RESP:
                    {

                    }
                    break;
                case NetMessage.MSG_CHAT:
                    {
                        HandleChat(br);
                    }
                    break;
                case NetMessage.MSG_PLAYER_STATS:
                    {
                        HandlePlayerStats(br);
                    }
                    break;
                case NetMessage.MSG_LEADERBOARD_GET:
                    {
                        HandleLeaderboardGet(br);
                    }
                    break;
                case NetMessage.MSG_LEADERBOARD_REWARD_RECEIVE:
                    {
                        HandleLeaderboardRewardReceive(br);
                    }
                    break;
                case NetMessage.MSG_LEADERBOARD_RESET_DAILY:
                    {
                        HandleLeaderboardResetDaily(br);
                    }
                    break;
                case NetMessage.MSG_LEADERBOARD_RESET_MONTHLY:
                    {
                        HandleLeaderboardResetMonthly(br);
                    }
                    break;
                case NetMessage.MSG_WEALTH_UPDATE:
                    {
                        HandleWealthUpdate(br);
                    }
                    break;
                case NetMessage.MSG_NAMEPLATE_UPDATE:
                    {
                        HandleNameplateUpdate(br);
                    }
                    break;
                case NetMessage.MSG_QUESTS_GET:
                    {
                        HandleQuestsGet(br);
                    }
                    break;
                case NetMessage.MSG_QUEST_ADD:
                    {
                        HandleQuestAdd(br);
                    }
                    break;
                case NetMessage.MSG_QUEST_UPDATE:
                    {
                        HandleQuestUpdate(br);
                    }
                    break;
                case NetMessage.MSG_QUEST_COMPLETE:
                    {

                    }
                    break;
                case NetMessage.MSG_SIGN:
                    {
                        HandleSign(br);
                    }
                    break;
                case NetMessage.MSG_TUTORIAL_MARK:
                    {

                    }
                    break;
                case NetMessage.MSG_MAILS_GET:
                    {
                        HandleMailsGet(br);
                    }
                    break;
                case NetMessage.MSG_MAIL_ADD:
                    {

                    }
                    break;
                case NetMessage.MSG_MAIL_READ:
                    {
                        HandleMailRead(br);
                    }
                    break;
                case NetMessage.MSG_MAIL_ATTACHMENTS_RECEIVE:
                    {
                        HandleMailAttachmentsReceive(br);
                    }
                    break;
                case NetMessage.MSG_MAIL_DELETE:
                    {

                    }
                    break;
                case NetMessage.MSG_GIFT_PACK_PURCHASE:
                    {
                        HandleGiftPackPurchase(br);
                    }
                    break;
                case NetMessage.MSG_RECHARGES_GET:
                    {
                        HandleRechargesGet(br);
                    }
                    break;
                case NetMessage.MSG_GM_ANNOUNCEMENT:
                    {
                        HandleAnnouncement(br);
                    }
                    break;
                case NetMessage.MSG_GM_RECHARGE:
                    {
                        HandleRecharge(br);
                    }
                    break;
                case NetMessage.MSG_LOGIN_DAYS_UPDATE:
                    {
                        HandleLoginDaysUpdate(br);
                    }
                    break;
                case NetMessage.MSG_LOGIN_BONUS_RECEIVE:
                    {
                        HandleLoginBonusReceive(br);
                    }
                    break;
                case NetMessage.MSG_ONLINE_BONUS_RECEIVE:
                    {
                        HandleOnlineBonusReceive(br);
                    }
                    break;
                case NetMessage.MSG_RECHARGE_DAILY_BONUS_RECEIVE:
                    {
                        HandleRechargeDailyBonusReceive(br);
                    }
                    break;
                case NetMessage.MSG_RECHARGE_ACCUMULATE_BONUS_RECEIVE:
                    {
                        HandleRechargeAccumulateBonusReceive(br);
                    }
                    break;
                case NetMessage.MSG_RAFFLE:
                    {
                        HandleRaffle(br);
                    }
                    break;
                case NetMessage.MSG_WEAPON_RENT:
                    {
                        HandleWeaponRent(br);

                    }
                    break;
                // Final result of a battle, routed back through the world server; it updates
                // lifetime, per-character and leaderboard counters.
                case NetMessage.MSG_BATTLE_RESULT:
                    {
                        HandleBattleResult(br);
                    }
                    break;
                // Unknown message IDs are ignored, but the reply time below is still updated.
                default:
                    {
                    }
                    break;
            }

            // Runs after every dispatch, including unknown IDs and empty cases, so any traffic
            // from the server counts as a sign of life for the timeout check.
            HandleServerReply();

            // The reader is closed before the stream it wraps; both belong to this call and are
            // not kept past it.
            br.Close();
            ms.Close();
        }

        /// <summary>
        /// Runs once per update after the base handling, and polls the reply timeout only while the
        /// gate is set.
        /// </summary>
        protected override void OnUpdate(float deltaTime)
        {
            base.OnUpdate(deltaTime);

            // The gate stays false on platforms other than Android and iPhone, so desktop and
            // editor sessions never time out here.
            if (mTimeoutCheckFlag)
                TimeOutCheck();
        }

        /// <summary>
        /// Login reply: a two-byte error code, followed on success by the main DUID, the server
        /// epoch seconds, the time zone and the ServerInfo block, read in that order. Failure
        /// passes the code to the login screen and reads nothing more.
        /// </summary>
        protected void HandleLogin(BinaryReader br)
        {
            NetErrorCode ec = (NetErrorCode)br.ReadUInt16();

            if (NetErrorCode.ERR_NULL == ec)
            {
                // The login screen is told about success before the remaining fields are read;
                // that call does not touch the reader, so the read order that follows still
                // matches the packet.
                GUIEntityLogin entityLogin = GUISystem.Instance.GetEntity<GUIEntityLogin>();
                if (entityLogin != null)
                    entityLogin.HandleWorldLoginSuccess();

                ushort mainDUID = br.ReadUInt16();

                // Server time in seconds since the Unix epoch, which GetRealTime later
                // reconstructs.
                long epoch = br.ReadInt64();
                // The offset is computed from the local clock at arrival time. Example: epoch 1000
                // while the local clock reads 1003 s past the origin gives -3 s, so later readings
                // are pulled back three seconds.
                mTimeDiff = new System.DateTime(1970, 1, 1).AddSeconds(epoch) - System.DateTime.Now;
                mTimeZone = br.ReadInt32();

                // ServerInfo.Read consumes its own fields from the shared reader and must be the
                // last read here.
                mServerInfo.Read(br);

                // Stores the main half of the player's DUID; the sub half is compared with party
                // GUIDs and sent with the battle join.
                LocalPlayer.Instance.GetDUID().SetMain(mainDUID);

                // Switching to the hall happens only after all login data is stored, so anything
                // that starts with the hall stage sees the new DUID, offset and server info.
                StageManager.Instance.SetCurrentStage<StageHall>();
                // Ping is switched on only after a successful login, so a failed attempt does not
                // start pinging.
                SetPingEnabled(true);

                // Arms the reply timeout, which StartTimeOutCheck does only on Android and iPhone;
                // the reply time is reset at the same moment so the first check does not fire at
                // once.
                StartTimeOutCheck();
            }
            else
            {
                // On failure only the error code has been consumed; the login screen, if open,
                // decides how to present it.
                GUIEntityLogin eLogin = GUISystem.Instance.GetEntity<GUIEntityLogin>();
                if (eLogin != null)
                    eLogin.HandleWorldLoginFailed(ec);
            }
        }

        /// <summary>
        /// A kick reads one error code, drops every proxy, returns to the login stage and shows
        /// text 10095 with the code's enum name substituted into its format string.
        /// </summary>
        protected void HandleKicked(BinaryReader br)
        {
            NetErrorCode errCode = (NetErrorCode)br.ReadUInt16();

            ServerProxyManager.Instance.DisconnectAll();
            StageManager.Instance.SetCurrentStage<StageLogin>();
            // errCode.ToString() yields the enum member name, or the bare number when the server
            // sends a value the enum does not define.
            MessageboxManager.Instance.Show(
                string.Format(TextDataManager.Instance.GetData(10095), errCode.ToString()),
                Messagebox.Buttons.None
                );
        }

        /// <summary>
        /// Reads a 32-bit queue position and passes it to the login-queue view, using OpenEntity
        /// rather than the GetEntity lookup most handlers use.
        /// </summary>
        protected void HandleLoginQueuePosition(BinaryReader br)
        {
            uint pos = br.ReadUInt32();

            GUIEntityLoginQueue eQueue = GUISystem.Instance.OpenEntity<GUIEntityLoginQueue>();
            if (eQueue != null)
                eQueue.SetPosition(pos);
        }

        /// <summary>
        /// Solo queue join. On success the payload holds mode, minimum and maximum battle size and
        /// the current player count, which configure a queue view; on any error only the code is
        /// read and shown in a message box.
        /// </summary>
        protected void HandlePlayerJoinBattleQueue(BinaryReader br)
        {
            NetErrorCode ec = (NetErrorCode)br.ReadUInt16();

            if (NetErrorCode.ERR_NULL == ec)
            {
                // Mode and both size limits are two bytes each, but the player count is four
                // bytes; this read order has to match the server exactly.
                BattleMode mode = (BattleMode)br.ReadUInt16();
                ushort minNumPlayers = br.ReadUInt16();
                ushort maxNumPlayers = br.ReadUInt16();
                uint numPlayers = br.ReadUInt32();

                // AddEntity is used here while HandlePlayerLeaveBattleQueue removes the same view,
                // so the queue view exists only between a successful join and a successful leave.
                GUIEntityBattleQueue eQueue = GUISystem.Instance.AddEntity<GUIEntityBattleQueue>();
                if (eQueue != null)
                {
                    eQueue.SetMode(mode);
                    eQueue.SetBattleSize(minNumPlayers, maxNumPlayers);
                    eQueue.SetNumPlayers(numPlayers);
                }

                // Text 10112 is popped as a normal system message; the party join path below uses
                // the same text.
                GUIEntitySystemMessage eMsg = GUISystem.Instance.GetEntity<GUIEntitySystemMessage>();
                if (eMsg != null)
                    eMsg.Pop(TextDataManager.Instance.GetData(10112), Defines.SystemMessageNormal, true);
            }
            else
            {
                // Solo failures go to a blocking message box with text 10109, whereas the party
                // version reports them as a system message.
                MessageboxManager.Instance.Show(
                    string.Format(TextDataManager.Instance.GetData(10109), ec.ToString()),
                    Messagebox.Buttons.None
                    );
            }
        }

        /// <summary>
        /// Leave reply: success removes the queue view and pops text 10113; failure passes the code
        /// to the queue view so it can stay open and react.
        /// </summary>
        protected void HandlePlayerLeaveBattleQueue(BinaryReader br)
        {
            NetErrorCode ec = (NetErrorCode)br.ReadUInt16();

            if (NetErrorCode.ERR_NULL == ec)
            {
                GUISystem.Instance.RemoveEntity<GUIEntityBattleQueue>();

                GUIEntitySystemMessage eMsg = GUISystem.Instance.GetEntity<GUIEntitySystemMessage>();
                if (eMsg != null)
                    eMsg.Pop(TextDataManager.Instance.GetData(10113), Defines.SystemMessageNormal, true);
            }
            else
            {
                GUIEntityBattleQueue eQueue = GUISystem.Instance.GetEntity<GUIEntityBattleQueue>();
                if (eQueue != null)
                    eQueue.HandleLeaveFailed(ec);
            }
        }

        /// <summary>
        /// Same layout and success path as the solo join, but a daily-limit error gets its own text
        /// and every other error is popped as a system message instead of a message box.
        /// </summary>
        protected void HandlePartyJoinBattleQueue(BinaryReader br)
        {
            NetErrorCode ec = (NetErrorCode)br.ReadUInt16();

            if (NetErrorCode.ERR_NULL == ec)
            {
                BattleMode mode = (BattleMode)br.ReadUInt16();
                ushort minNumPlayers = br.ReadUInt16();
                ushort maxNumPlayers = br.ReadUInt16();
                uint numPlayers = br.ReadUInt32();

                GUIEntityBattleQueue eQueue = GUISystem.Instance.AddEntity<GUIEntityBattleQueue>();
                if (eQueue != null)
                {
                    eQueue.SetMode(mode);
                    eQueue.SetBattleSize(minNumPlayers, maxNumPlayers);
                    eQueue.SetNumPlayers(numPlayers);
                }

                GUIEntitySystemMessage eMsg = GUISystem.Instance.GetEntity<GUIEntitySystemMessage>();
                if (eMsg != null)
                    eMsg.Pop(TextDataManager.Instance.GetData(10112), Defines.SystemMessageNormal, true);
            }
            else if (ec == NetErrorCode.ERR_JOIN_BATTLE_QUEUE_DAILY_LIMIT)
            {
                GUIEntitySystemMessage eMsg = GUISystem.Instance.GetEntity<GUIEntitySystemMessage>();
                if (eMsg != null)
                    eMsg.Pop(TextDataManager.Instance.GetData(10309), Defines.SystemMessageNormal, true);
            }
            else
            {
                // Other errors format text 10109 with the code's enum name, matching the solo
                // message-box text.
                GUIEntitySystemMessage eMsg = GUISystem.Instance.GetEntity<GUIEntitySystemMessage>();
                if (eMsg != null)
                    eMsg.Pop(string.Format(TextDataManager.Instance.GetData(10109), ec.ToString()), Defines.SystemMessageNormal, true);
            }
        }

        /// <summary>
        /// Mirrors HandlePlayerLeaveBattleQueue for a party: success removes the queue view, and
        /// failure lets the open queue view handle the code.
        /// </summary>
        protected void HandlePartyLeaveBattleQueue(BinaryReader br)
        {
            NetErrorCode ec = (NetErrorCode)br.ReadUInt16();

            if (NetErrorCode.ERR_NULL == ec)
            {
                GUISystem.Instance.RemoveEntity<GUIEntityBattleQueue>();

                GUIEntitySystemMessage eMsg = GUISystem.Instance.GetEntity<GUIEntitySystemMessage>();
                if (eMsg != null)
                    eMsg.Pop(TextDataManager.Instance.GetData(10113), Defines.SystemMessageNormal, true);
            }
            else
            {
                GUIEntityBattleQueue eQueue = GUISystem.Instance.GetEntity<GUIEntityBattleQueue>();
                if (eQueue != null)
                    eQueue.HandleLeaveFailed(ec);
            }
        }

        /// <summary>
        /// Live queue count; it updates the view only if one exists, so counts arriving after the
        /// view was removed are dropped.
        /// </summary>
        protected void HandleNumPlayersInBattleQueue(BinaryReader br)
        {
            uint numPlayers = br.ReadUInt32();

            GUIEntityBattleQueue eQueue = GUISystem.Instance.GetEntity<GUIEntityBattleQueue>();
            if (eQueue != null)
                eQueue.SetNumPlayers(numPlayers);
        }

        /// <summary>
        /// Reads the battle address as a two-byte length and that many ASCII bytes, then a 32-bit
        /// port and battle ID. Both are stored on LocalPlayer before connecting so the battle stage
        /// can find them whether or not the connection succeeds.
        /// </summary>
        protected void HandleAssignBattle(BinaryReader br)
        {
            ushort addrLength = br.ReadUInt16();
            // The length is a byte count; because ASCII has one byte per character, a length of 9
            // yields a nine-character address.
            string addr = System.Text.Encoding.ASCII.GetString(br.ReadBytes(addrLength));
            // The port arrives unsigned and is cast to int for the connect call; real port numbers
            // fit easily.
            int tcpPort = (int)br.ReadUInt32();
            uint battleID = br.ReadUInt32();

            LocalPlayer.Instance.GetBattleServerInfo().mAddress = addr;
            LocalPlayer.Instance.GetBattleServerInfo().mTcpPort = tcpPort;
            LocalPlayer.Instance.SetBattleID(battleID);

            // The join request is sent only if the battle proxy reports a successful connect,
            // since it goes over that new connection.
            if (ServerProxyManager.Instance.ConnectToBattleTcpServer(addr, tcpPort))
            {
                // The join request carries the message ID, the battle ID and both halves of the
                // DUID, so the battle server can tie the connection to this player and battle.
                NetPacket ks = new NetPacket();
                ks.Push((ushort)NetMessage.MSG_JOIN_BATTLE);
                ks.Push(battleID);
                ks.Push(LocalPlayer.Instance.GetDUID().GetMain());
                ks.Push(LocalPlayer.Instance.GetDUID().GetSub());
                // UpdateHeader runs after all pushes so the header reflects the final payload
                // length; pushing anything after it would leave the header stale.
                ks.UpdateHeader();
                ServerProxyManager.Instance.GetBattleTcpServerProxy().Send(ks.Base);
            }
            else
            {
                // On a failed connect the hall view gets the address and port to report; nothing
                // is sent and the stored battle info stays set.
                GUIEntityHall eHall = GUISystem.Instance.GetEntity<GUIEntityHall>();
                if (eHall != null)
                    eHall.HandleBattleTcpServerConnectFailed(addr, tcpPort);
            }
        }

        /// <summary>
        /// Battle result: a PlayerBattleResult block followed by three Int64 rewards. The result is
        /// recorded into the matching battle report, then per-mode statistics are advanced, and the
        /// result view opens only if the player is still in that battle.
        /// </summary>
        protected void HandleBattleResult(BinaryReader br)
        {
            PlayerBattleResult result = new PlayerBattleResult();
            result.Read(br);

            // The report is looked up by the result's battle ID and may be null, for example when
            // no report was created for that battle; each use below is guarded.
            BattleReport report = LocalPlayer.Instance.GetBattleReportManager().GetReport(result.mBattle);
            if (report != null)
                report.RecordResult(result);

            // The three reward values are read whether or not a report exists, which keeps the
            // reader's position correct regardless of the lookup.
            long reward_silver = br.ReadInt64();
            long reward_gold = br.ReadInt64();
            long reward_skin = br.ReadInt64();
            if (report != null)
                report.RecordReward(reward_silver, reward_gold, reward_skin);

            // Solo keeps the fullest statistics: totals, per-battle maximums, character counts and
            // daily and monthly leaderboard values. Duo, deathmatch and zombie keep only battles,
            // wins and kills.
            if (result.mMode == Defines.BATTLE_MODE_SOLO)
            {
                ++LocalPlayer.Instance.GetPlayerInfo().mBattlesSolo;
                // Rank 1 counts as a win. A top placement is any rank up to BATTLE_SCORE_TOP_RANK,
                // so a win counts as both a win and a top.
                if (result.mBattleScore.mRank == 1)
                    ++LocalPlayer.Instance.GetPlayerInfo().mWinsSolo;
                if (result.mBattleScore.mRank <= Defines.BATTLE_SCORE_TOP_RANK)
                    ++LocalPlayer.Instance.GetPlayerInfo().mTopsSolo;
                // Rating is added as reported, so a negative per-battle rating from the server
                // lowers the running total.
                LocalPlayer.Instance.GetPlayerInfo().mRatingSolo += result.mBattleScore.mRating;
                LocalPlayer.Instance.GetPlayerInfo().mKillsSolo += result.mBattleScore.mKills;
                // Running maximums: with a stored maximum of 7 and 9 kills this battle, the
                // maximum becomes 9; with 5 kills it stays 7. Damage, survival time and distance
                // follow the same pattern.
                if (LocalPlayer.Instance.GetPlayerInfo().mMaxKillsSingleBattleSolo < result.mBattleScore.mKills)
                    LocalPlayer.Instance.GetPlayerInfo().mMaxKillsSingleBattleSolo = result.mBattleScore.mKills;
                LocalPlayer.Instance.GetPlayerInfo().mDamageSolo += result.mBattleScore.mDamage;
                if (LocalPlayer.Instance.GetPlayerInfo().mMaxDamageSingleBattleSolo < result.mBattleScore.mDamage)
                    LocalPlayer.Instance.GetPlayerInfo().mMaxDamageSingleBattleSolo = result.mBattleScore.mDamage;
                LocalPlayer.Instance.GetPlayerInfo().mTimeSurvivedSolo += result.mBattleScore.mTimeSurvived;
                if (LocalPlayer.Instance.GetPlayerInfo().mMaxTimeSurvivedSingleBattleSolo < result.mBattleScore.mTimeSurvived)
                    LocalPlayer.Instance.GetPlayerInfo().mMaxTimeSurvivedSingleBattleSolo = result.mBattleScore.mTimeSurvived;
                LocalPlayer.Instance.GetPlayerInfo().mTraveledSolo += result.mBattleScore.mTraveled;
                if (LocalPlayer.Instance.GetPlayerInfo().mMaxTraveledSingleBattleSolo < result.mBattleScore.mTraveled)
                    LocalPlayer.Instance.GetPlayerInfo().mMaxTraveledSingleBattleSolo = result.mBattleScore.mTraveled;
                LocalPlayer.Instance.GetPlayerInfo().mHealSolo += result.mBattleScore.mHeal;

                // The character used in the battle also counts its own battles and wins. If the
                // character is not in the local manager, only the player totals change.
                CharacterInstance chara = LocalPlayer.Instance.GetCharacterManager().GetCharacter(result.mCharacter);
                if (chara != null)
                {
                    ++chara.mBattlesSolo;
                    if (result.mBattleScore.mRank == 1)
                        ++chara.mWinsSolo;
                }

                // Leaderboard counters are kept per day and per month side by side; the reset
                // handlers later reload them from the server.
                if (result.mBattleScore.mRank == 1)
                {
                    ++LocalPlayer.Instance.GetPlayerInfo().mLeaderboardInfo.mWinsSoloDaily;
                    ++LocalPlayer.Instance.GetPlayerInfo().mLeaderboardInfo.mWinsSoloMonthly;
                }
                // Most-kills records take the larger value, so the same battle can raise the daily
                // and the monthly record at once.
                if (result.mBattleScore.mKills > LocalPlayer.Instance.GetPlayerInfo().mLeaderboardInfo.mMostKillsSoloDaily)
                    LocalPlayer.Instance.GetPlayerInfo().mLeaderboardInfo.mMostKillsSoloDaily = result.mBattleScore.mKills;
                if (result.mBattleScore.mKills > LocalPlayer.Instance.GetPlayerInfo().mLeaderboardInfo.mMostKillsSoloMonthly)
                    LocalPlayer.Instance.GetPlayerInfo().mLeaderboardInfo.mMostKillsSoloMonthly = result.mBattleScore.mKills;
                // Kills are added only when positive, so a zero-kill battle leaves the leaderboard
                // totals unchanged.
                if (result.mBattleScore.mKills > 0)
                {
                    LocalPlayer.Instance.GetPlayerInfo().mLeaderboardInfo.mKillsSoloDaily += result.mBattleScore.mKills;
                    LocalPlayer.Instance.GetPlayerInfo().mLeaderboardInfo.mKillsSoloMonthly += result.mBattleScore.mKills;
                }
            }
            else if (result.mMode == Defines.BATTLE_MODE_DUO)
            {
                // Duo tracks no top placements, rating, damage or per-character counts here, only
                // battles, wins, kills and the leaderboard values.
                ++LocalPlayer.Instance.GetPlayerInfo().mBattlesDuo;
                if (result.mBattleScore.mRank == 1)
                    ++LocalPlayer.Instance.GetPlayerInfo().mWinsDuo;
                LocalPlayer.Instance.GetPlayerInfo().mKillsDuo += result.mBattleScore.mKills;

                if (result.mBattleScore.mRank == 1)
                {
                    ++LocalPlayer.Instance.GetPlayerInfo().mLeaderboardInfo.mWinsDuoDaily;
                    ++LocalPlayer.Instance.GetPlayerInfo().mLeaderboardInfo.mWinsDuoMonthly;
                }
                if (result.mBattleScore.mKills > LocalPlayer.Instance.GetPlayerInfo().mLeaderboardInfo.mMostKillsDuoDaily)
                    LocalPlayer.Instance.GetPlayerInfo().mLeaderboardInfo.mMostKillsDuoDaily = result.mBattleScore.mKills;
                if (result.mBattleScore.mKills > LocalPlayer.Instance.GetPlayerInfo().mLeaderboardInfo.mMostKillsDuoMonthly)
                    LocalPlayer.Instance.GetPlayerInfo().mLeaderboardInfo.mMostKillsDuoMonthly = result.mBattleScore.mKills;
                if (result.mBattleScore.mKills > 0)
                {
                    LocalPlayer.Instance.GetPlayerInfo().mLeaderboardInfo.mKillsDuoDaily += result.mBattleScore.mKills;
                    LocalPlayer.Instance.GetPlayerInfo().mLeaderboardInfo.mKillsDuoMonthly += result.mBattleScore.mKills;
                }
            }
            else if (result.mMode == Defines.BATTLE_MODE_SQUAD)
            {
                // Squad repeats the solo bookkeeping field for field against the squad counters.
                ++LocalPlayer.Instance.GetPlayerInfo().mBattlesSquad;
                if (result.mBattleScore.mRank == 1)
                    ++LocalPlayer.Instance.GetPlayerInfo().mWinsSquad;
                if (result.mBattleScore.mRank <= Defines.BATTLE_SCORE_TOP_RANK)
                    ++LocalPlayer.Instance.GetPlayerInfo().mTopsSquad;
                LocalPlayer.Instance.GetPlayerInfo().mRatingSquad += result.mBattleScore.mRating;
                LocalPlayer.Instance.GetPlayerInfo().mKillsSquad += result.mBattleScore.mKills;
                if (LocalPlayer.Instance.GetPlayerInfo().mMaxKillsSingleBattleSquad < result.mBattleScore.mKills)
                    LocalPlayer.Instance.GetPlayerInfo().mMaxKillsSingleBattleSquad = result.mBattleScore.mKills;
                LocalPlayer.Instance.GetPlayerInfo().mDamageSquad += result.mBattleScore.mDamage;
                if (LocalPlayer.Instance.GetPlayerInfo().mMaxDamageSingleBattleSquad < result.mBattleScore.mDamage)
                    LocalPlayer.Instance.GetPlayerInfo().mMaxDamageSingleBattleSquad = result.mBattleScore.mDamage;
                LocalPlayer.Instance.GetPlayerInfo().mTimeSurvivedSquad += result.mBattleScore.mTimeSurvived;
                if (LocalPlayer.Instance.GetPlayerInfo().mMaxTimeSurvivedSingleBattleSquad < result.mBattleScore.mTimeSurvived)
                    LocalPlayer.Instance.GetPlayerInfo().mMaxTimeSurvivedSingleBattleSquad = result.mBattleScore.mTimeSurvived;
                LocalPlayer.Instance.GetPlayerInfo().mTraveledSquad += result.mBattleScore.mTraveled;
                if (LocalPlayer.Instance.GetPlayerInfo().mMaxTraveledSingleBattleSquad < result.mBattleScore.mTraveled)
                    LocalPlayer.Instance.GetPlayerInfo().mMaxTraveledSingleBattleSquad = result.mBattleScore.mTraveled;
                LocalPlayer.Instance.GetPlayerInfo().mHealSquad += result.mBattleScore.mHeal;

                // As in solo, per-character counts are skipped when the character is not found.
                CharacterInstance chara = LocalPlayer.Instance.GetCharacterManager().GetCharacter(result.mCharacter);
                if (chara != null)
                {
                    ++chara.mBattlesSquad;
                    if (result.mBattleScore.mRank == 1)
                        ++chara.mWinsSquad;
                }

                if (result.mBattleScore.mRank == 1)
                {
                    ++LocalPlayer.Instance.GetPlayerInfo().mLeaderboardInfo.mWinsSquadDaily;
                    ++LocalPlayer.Instance.GetPlayerInfo().mLeaderboardInfo.mWinsSquadMonthly;
                }
                if (result.mBattleScore.mKills > LocalPlayer.Instance.GetPlayerInfo().mLeaderboardInfo.mMostKillsSquadDaily)
                    LocalPlayer.Instance.GetPlayerInfo().mLeaderboardInfo.mMostKillsSquadDaily = result.mBattleScore.mKills;
                if (result.mBattleScore.mKills > LocalPlayer.Instance.GetPlayerInfo().mLeaderboardInfo.mMostKillsSquadMonthly)
                    LocalPlayer.Instance.GetPlayerInfo().mLeaderboardInfo.mMostKillsSquadMonthly = result.mBattleScore.mKills;
                if (result.mBattleScore.mKills > 0)
                {
                    LocalPlayer.Instance.GetPlayerInfo().mLeaderboardInfo.mKillsSquadDaily += result.mBattleScore.mKills;
                    LocalPlayer.Instance.GetPlayerInfo().mLeaderboardInfo.mKillsSquadMonthly += result.mBattleScore.mKills;
                }
            }
            else if (result.mMode == Defines.BATTLE_MODE_TUTORIAL)
            {
                LocalPlayer.Instance.GetPlayerInfo().mTutored = true;
                ++LocalPlayer.Instance.GetPlayerInfo().mBattlesTutorial;
            }
            else if (result.mMode == Defines.BATTLE_MODE_DEATHMATCH)
            {
                ++LocalPlayer.Instance.GetPlayerInfo().mBattlesDeathmatch;
                if (result.mBattleScore.mRank == 1)
                    ++LocalPlayer.Instance.GetPlayerInfo().mWinsDeathmatch;
                LocalPlayer.Instance.GetPlayerInfo().mKillsDeathmatch += result.mBattleScore.mKills;
            }
            else if (result.mMode == Defines.BATTLE_MODE_ZOMBIE)
            {
                ++LocalPlayer.Instance.GetPlayerInfo().mBattlesZombie;
                // Zombie mode counts a win when the rank is at least the threshold carried in
                // result.mData: with mData 3, rank 3 or rank 5 counts, rank 2 does not.
                if (result.mBattleScore.mRank >= result.mData)
                    ++LocalPlayer.Instance.GetPlayerInfo().mWinsZombie;
                LocalPlayer.Instance.GetPlayerInfo().mKillsZombie += result.mBattleScore.mKills;
            }

            // The result view is shown only while the battle stage is active and its battle has
            // the same ID as the result, so a result for an older battle updates statistics
            // without opening a view.
            StageBattle stage = StageManager.Instance.GetCurrentStage() as StageBattle;
            if (stage != null)
            {
                Battle battle = stage.GetBattle();
                if (battle != null && battle.GetID() == result.mBattle)
                {
                    GUIEntityBattleResult eResult = GUISystem.Instance.OpenEntity<GUIEntityBattleResult>();
                    eResult.SetReport(report);

                    // If the postmortem view is open, its killer information is passed to the
                    // result view and the postmortem is removed, so the two are not shown
                    // together.
                    GUIEntityPostmortem ePostmortem = GUISystem.Instance.GetEntity<GUIEntityPostmortem>();
                    if (ePostmortem != null)
                    {
                        eResult.TransmitKiller(ePostmortem);
                        GUISystem.Instance.RemoveEntity<GUIEntityPostmortem>();
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the local account info with the block read from the packet and removes the
        /// login-queue view, since account data arrives once the queue has been passed.
        /// </summary>
        protected void HandleGetAccount(BinaryReader br)
        {
            AccountInfo account = new AccountInfo();
            account.Read(br);
            LocalPlayer.Instance.SetAccountInfo(account);

            GUISystem.Instance.RemoveEntity<GUIEntityLoginQueue>();
        }

        /// <summary>
        /// Marks the first-recharge bonus as received, closes the first-recharge view and shows its
        /// rewards, which come from client-side Defines tables; the packet body is not read.
        /// </summary>
        protected void HandleFirstRechargeBonusReceive(BinaryReader br)
        {
            LocalPlayer.Instance.GetAccountInfo().mFirstRechargeStatus = Defines.FIRST_RECHARGE_STATUS_RECEIVED;
            GUISystem.Instance.RemoveEntity<GUIEntityFirstRecharge>();

            GUIEntityRewardNotify eNotify = GUISystem.Instance.OpenEntity<GUIEntityRewardNotify>();
            if (eNotify != null)
            {
                List<Reward> rewards = new List<Reward>();
                // The three Defines arrays are indexed in step, so they must have the same length;
                // the type array's length sets the count.
                for (int i = 0; i < Defines.FirstRechargeRewardType.Length; ++i)
                {
                    Reward reward = new Reward();
                    reward.mType = Defines.FirstRechargeRewardType[i];
                    reward.mData[0] = Defines.FirstRechargeRewardData0[i];
                    reward.mData[1] = Defines.FirstRechargeRewardData1[i];
                    rewards.Add(reward);
                }
                eNotify.HandleReward(rewards.ToArray());
            }
        }

        /// <summary>
        /// Player fetch: success stores the PlayerInfo, raises the create-role and enter-game
        /// events with the player's name and sets PS_CREATED; ERR_PLAYER_NOT_CREATED_YET sets
        /// PS_UNCREATED; any other code changes nothing.
        /// </summary>
        protected void HandleGetPlayer(BinaryReader br)
        {
            NetErrorCode ec = (NetErrorCode)br.ReadUInt16();

            if (NetErrorCode.ERR_NULL == ec)
            {
                PlayerInfo player = new PlayerInfo();
                player.Read(br);
                LocalPlayer.Instance.SetPlayerInfo(player);

                // The same event pair is raised after a fetch and after a creation, so they fire
                // on every successful player load, not only the first.
                EventHandle.onCreatRole(player.mName);
                EventHandle.onEnterGame(player.mName);

                LocalPlayer.Instance.SetState(PlayerState.PS_CREATED);
            }
            else if (NetErrorCode.ERR_PLAYER_NOT_CREATED_YET == ec)
            {
                LocalPlayer.Instance.SetState(PlayerState.PS_UNCREATED);
            }
        }

        /// <summary>
        /// Creation reply: success stores the new player exactly as a fetch does. The creation view
        /// gets the code in every case, so it can show errors as well as success.
        /// </summary>
        protected void HandleCreatePlayer(BinaryReader br)
        {
            NetErrorCode ec = (NetErrorCode)br.ReadUInt16();

            if (NetErrorCode.ERR_NULL == ec)
            {
                PlayerInfo player = new PlayerInfo();
                player.Read(br);
                LocalPlayer.Instance.SetPlayerInfo(player);

                EventHandle.onCreatRole(player.mName);
                EventHandle.onEnterGame(player.mName);

                LocalPlayer.Instance.SetState(PlayerState.PS_CREATED);
            }

            GUIEntityCreatePlayer eCreatePlayer = GUISystem.Instance.GetEntity<GUIEntityCreatePlayer>();
            if (eCreatePlayer != null)
                eCreatePlayer.HandleCreatePlayer(ec);
        }

        /// <summary>
        /// Only the state changes; the body is not read.
        /// </summary>
        protected void HandlePlayerLoaded(BinaryReader br)
        {
            LocalPlayer.Instance.SetState(PlayerState.PS_LOADED);
        }

        /// <summary>
        /// Applies a signed currency change, so negative values spend and positive ones grant, and
        /// then refreshes the system bar so the balance on screen matches.
        /// </summary>
        protected void HandleModifyMoney(BinaryReader br)
        {
            CurrencyType type = (CurrencyType)br.ReadUInt16();
            long change = br.ReadInt64();

            LocalPlayer.Instance.ModifyMoney(type, change);

            GUIEntitySystemBar eSystemBar = GUISystem.Instance.GetEntity<GUIEntitySystemBar>();
            if (eSystemBar != null)
                eSystemBar.RefreshPlayer();
        }

        /// <summary>
        /// Stores the selected character's instance ID on the player and refreshes the system bar.
        /// </summary>
        protected void HandleSelectCharacter(BinaryReader br)
        {
            uint instance = br.ReadUInt32();
            LocalPlayer.Instance.GetPlayerInfo().mCharacter = instance;

            GUIEntitySystemBar eSystemBar = GUISystem.Instance.GetEntity<GUIEntitySystemBar>();
            if (eSystemBar != null)
                eSystemBar.RefreshPlayer();
        }

        /// <summary>
        /// Stores the last participation time and the daily participation count, both taken from
        /// the server as sent.
        /// </summary>
        protected void HandleBattleZombieParticipate(BinaryReader br)
        {
            long participateTime = br.ReadInt64();
            uint participateTimesDaily = br.ReadUInt32();

            LocalPlayer.Instance.GetPlayerInfo().mBattleZombieTime = participateTime;
            LocalPlayer.Instance.GetPlayerInfo().mBattleZombieTimesDaily = participateTimesDaily;
        }

        /// <summary>
        /// Marks the beginner reward as received, refreshes the blue VIP view and shows the granted
        /// amount as a CRT_NORMAL_1 money reward. The same pattern repeats in the handlers that
        /// follow.
        /// </summary>
        protected void HandleReceiveQQBlueVipRewardBeginner(BinaryReader br)
        {
            LocalPlayer.Instance.GetQQBlueVipRewardInfo().mBeginnerReceived = true;

            // The flag is set before this read, which is fine because nothing else reads the
            // packet in between; the amount is narrowed to uint for the reward data below.
            ulong gold = br.ReadUInt64();

            GUIEntityQQBlueVip eQQBlueVip = GUISystem.Instance.GetEntity<GUIEntityQQBlueVip>();
            if (eQQBlueVip != null)
                eQQBlueVip.Refresh();

            GUIEntityRewardNotify eNotify1 = GUISystem.Instance.OpenEntity<GUIEntityRewardNotify>();
            if (eNotify1 != null)
                eNotify1.HandleReward(new Reward[] { new Reward(RewardType.RT_MOENY, new uint[] { (uint)CurrencyType.CRT_NORMAL_1, (uint)gold }) });
        }

        /// <summary>
        /// Daily variant: the receive time is stored first so the view can tell whether today's
        /// reward is taken, then the amount is shown. The year-daily and super-daily handlers
        /// differ only in which time field they write.
        /// </summary>
        protected void HandleReceiveQQBlueVipRewardDaily(BinaryReader br)
        {
            long receiveTime = br.ReadInt64();
            ulong silver = br.ReadUInt64();

            LocalPlayer.Instance.GetQQBlueVipRewardInfo().mDailyReceiveTime = receiveTime;

            GUIEntityQQBlueVip eQQBlueVip = GUISystem.Instance.GetEntity<GUIEntityQQBlueVip>();
            if (eQQBlueVip != null)
                eQQBlueVip.Refresh();

            GUIEntityRewardNotify eNotify1 = GUISystem.Instance.OpenEntity<GUIEntityRewardNotify>();
            if (eNotify1 != null)
                eNotify1.HandleReward(new Reward[] { new Reward(RewardType.RT_MOENY, new uint[] { (uint)CurrencyType.CRT_NORMAL_1, (uint)silver }) });
        }

        protected void HandleReceiveQQBlueVipRewardYearDaily(BinaryReader br)
        {
            long receiveTime = br.ReadInt64();
            ulong gold = br.ReadUInt64();

            LocalPlayer.Instance.GetQQBlueVipRewardInfo().mYearDailyReceiveTime = receiveTime;

            GUIEntityQQBlueVip eQQBlueVip = GUISystem.Instance.GetEntity<GUIEntityQQBlueVip>();
            if (eQQBlueVip != null)
                eQQBlueVip.Refresh();

            GUIEntityRewardNotify eNotify1 = GUISystem.Instance.OpenEntity<GUIEntityRewardNotify>();
            if (eNotify1 != null)
                eNotify1.HandleReward(new Reward[] { new Reward(RewardType.RT_MOENY, new uint[] { (uint)CurrencyType.CRT_NORMAL_1, (uint)gold }) });
        }

        protected void HandleReceiveQQBlueVipRewardSuperDaily(BinaryReader br)
        {
            long receiveTime = br.ReadInt64();
            ulong gold = br.ReadUInt64();

            LocalPlayer.Instance.GetQQBlueVipRewardInfo().mSuperDailyReceiveTime = receiveTime;

            GUIEntityQQBlueVip eQQBlueVip = GUISystem.Instance.GetEntity<GUIEntityQQBlueVip>();
            if (eQQBlueVip != null)
                eQQBlueVip.Refresh();

            GUIEntityRewardNotify eNotify1 = GUISystem.Instance.OpenEntity<GUIEntityRewardNotify>();
            if (eNotify1 != null)
                eNotify1.HandleReward(new Reward[] { new Reward(RewardType.RT_MOENY, new uint[] { (uint)CurrencyType.CRT_NORMAL_1, (uint)gold }) });
        }

        /// <summary>
        /// The yellow VIP handlers mirror the blue ones field for field, writing to the yellow
        /// reward info and refreshing the yellow view.
        /// </summary>
        protected void HandleReceiveQQYellowVipRewardBeginner(BinaryReader br)
        {
            LocalPlayer.Instance.GetQQYellowVipRewardInfo().mBeginnerReceived = true;

            ulong gold = br.ReadUInt64();

            GUIEntityQQYellowVip eQQYellowVip = GUISystem.Instance.GetEntity<GUIEntityQQYellowVip>();
            if (eQQYellowVip != null)
                eQQYellowVip.Refresh();

            GUIEntityRewardNotify eNotify1 = GUISystem.Instance.OpenEntity<GUIEntityRewardNotify>();
            if (eNotify1 != null)
                eNotify1.HandleReward(new Reward[] { new Reward(RewardType.RT_MOENY, new uint[] { (uint)CurrencyType.CRT_NORMAL_1, (uint)gold }) });
        }

        protected void HandleReceiveQQYellowVipRewardDaily(BinaryReader br)
        {
            long receiveTime = br.ReadInt64();
            ulong silver = br.ReadUInt64();

            LocalPlayer.Instance.GetQQYellowVipRewardInfo().mDailyReceiveTime = receiveTime;

            GUIEntityQQYellowVip eQQYellowVip = GUISystem.Instance.GetEntity<GUIEntityQQYellowVip>();
            if (eQQYellowVip != null)
                eQQYellowVip.Refresh();

            GUIEntityRewardNotify eNotify1 = GUISystem.Instance.OpenEntity<GUIEntityRewardNotify>();
            if (eNotify1 != null)
                eNotify1.HandleReward(new Reward[] { new Reward(RewardType.RT_MOENY, new uint[] { (uint)CurrencyType.CRT_NORMAL_1, (uint)silver }) });
        }

        protected void HandleReceiveQQYellowVipRewardYearDaily(BinaryReader br)
        {
            long receiveTime = br.ReadInt64();
            ulong gold = br.ReadUInt64();

            LocalPlayer.Instance.GetQQYellowVipRewardInfo().mYearDailyReceiveTime = receiveTime;

            GUIEntityQQYellowVip eQQYellowVip = GUISystem.Instance.GetEntity<GUIEntityQQYellowVip>();
            if (eQQYellowVip != null)
                eQQYellowVip.Refresh();

            GUIEntityRewardNotify eNotify1 = GUISystem.Instance.OpenEntity<GUIEntityRewardNotify>();
            if (eNotify1 != null)
                eNotify1.HandleReward(new Reward[] { new Reward(RewardType.RT_MOENY, new uint[] { (uint)CurrencyType.CRT_NORMAL_1, (uint)gold }) });
        }

        protected void HandleReceiveQQYellowVipRewardSuperDaily(BinaryReader br)
        {
            long receiveTime = br.ReadInt64();
            ulong gold = br.ReadUInt64();

            LocalPlayer.Instance.GetQQYellowVipRewardInfo().mSuperDailyReceiveTime = receiveTime;

            GUIEntityQQYellowVip eQQYellowVip = GUISystem.Instance.GetEntity<GUIEntityQQYellowVip>();
            if (eQQYellowVip != null)
                eQQYellowVip.Refresh();

            GUIEntityRewardNotify eNotify1 = GUISystem.Instance.OpenEntity<GUIEntityRewardNotify>();
            if (eNotify1 != null)
                eNotify1.HandleReward(new Reward[] { new Reward(RewardType.RT_MOENY, new uint[] { (uint)CurrencyType.CRT_NORMAL_1, (uint)gold }) });
        }

        /// <summary>
        /// Unlike the VIP beginner handlers, this reads the amount before setting the flag; the
        /// wire layout is the same single UInt64.
        /// </summary>
        protected void HandleReceiveQQGameRewardBeginner(BinaryReader br)
        {
            ulong gold = br.ReadUInt64();

            LocalPlayer.Instance.GetQQGameRewardInfo().mBeginnerReceived = true;

            GUIEntityQQGame eQQGame = GUISystem.Instance.GetEntity<GUIEntityQQGame>();
            if (eQQGame != null)
                eQQGame.Refresh();

            GUIEntityRewardNotify eNotify1 = GUISystem.Instance.OpenEntity<GUIEntityRewardNotify>();
            if (eNotify1 != null)
                eNotify1.HandleReward(new Reward[] { new Reward(RewardType.RT_MOENY, new uint[] { (uint)CurrencyType.CRT_NORMAL_1, (uint)gold }) });
        }

        /// <summary>
        /// Stores the daily receive time for the game-reward info and shows the amount.
        /// </summary>
        protected void HandleReceiveQQGameRewardDaily(BinaryReader br)
        {
            long receiveTime = br.ReadInt64();
            ulong silver = br.ReadUInt64();

            LocalPlayer.Instance.GetQQGameRewardInfo().mDailyReceiveTime = receiveTime;

            GUIEntityQQGame eQQGame = GUISystem.Instance.GetEntity<GUIEntityQQGame>();
            if (eQQGame != null)
                eQQGame.Refresh();

            GUIEntityRewardNotify eNotify1 = GUISystem.Instance.OpenEntity<GUIEntityRewardNotify>();
            if (eNotify1 != null)
                eNotify1.HandleReward(new Reward[] { new Reward(RewardType.RT_MOENY, new uint[] { (uint)CurrencyType.CRT_NORMAL_1, (uint)silver }) });
        }

        /// <summary>
        /// The packet carries only the exchange option index; the amount shown is worked out
        /// locally from two Defines tables and displayed as silver.
        /// </summary>
        protected void HandleCurrencyExchange(BinaryReader br)
        {
            ushort index = br.ReadUInt16();
            CurrencyType type = CurrencyType.CRT_SILVER;
            // Example: if option 2 had 100 currency and a bonus of 10, the reward shown is 110.
            // The index must be within both tables.
            long amount = Defines.CurrencyExchangeCurrency[index] + Defines.CurrencyExchangeBonus[index];

            GUIEntityRewardNotify eNotify = GUISystem.Instance.OpenEntity<GUIEntityRewardNotify>();
            if (eNotify != null)
                eNotify.HandleReward(new Reward[] { new Reward(RewardType.RT_MOENY, new uint[] { (uint)type, (uint)amount }) });
        }

        /// <summary>
        /// Four values are read in a fixed order and copied straight into the player info; nothing
        /// is shown.
        /// </summary>
        protected void HandleExperienceUpdate(BinaryReader br)
        {
            ushort level = br.ReadUInt16();
            long experience = br.ReadInt64();
            long experienceReceiveDaily = br.ReadInt64();
            long experienceReceiveTime = br.ReadInt64();

            LocalPlayer.Instance.GetPlayerInfo().mLevel = level;
            LocalPlayer.Instance.GetPlayerInfo().mExperience = experience;
            LocalPlayer.Instance.GetPlayerInfo().mExperienceReceiveDaily = experienceReceiveDaily;
            LocalPlayer.Instance.GetPlayerInfo().mExperienceReceiveTime = experienceReceiveTime;
        }

        /// <summary>
        /// Reads a mode, then rank, points and top rank only for survival solo or survival squad.
        /// Any other mode reads nothing more and changes nothing.
        /// </summary>
        protected void HandleLadderUpdate(BinaryReader br)
        {
            BattleMode mode = (BattleMode)br.ReadUInt16();
            if (mode == BattleMode.BM_SURVIVAL_SOLO)
            {
                ushort rank = br.ReadUInt16();
                long point = br.ReadInt64();
                ushort rankTop = br.ReadUInt16();

                LocalPlayer.Instance.GetPlayerInfo().mLadderRankSolo = rank;
                LocalPlayer.Instance.GetPlayerInfo().mLadderPointSolo = point;
                LocalPlayer.Instance.GetPlayerInfo().mLadderRankTopSolo = rankTop;
            }
            else if (mode == BattleMode.BM_SURVIVAL_SQUAD)
            {
                ushort rank = br.ReadUInt16();
                long point = br.ReadInt64();
                ushort rankTop = br.ReadUInt16();

                LocalPlayer.Instance.GetPlayerInfo().mLadderRankSquad = rank;
                LocalPlayer.Instance.GetPlayerInfo().mLadderPointSquad = point;
                LocalPlayer.Instance.GetPlayerInfo().mLadderRankTopSquad = rankTop;
            }
        }

        /// <summary>
        /// A count-prefixed list of talent kind and level pairs; each kind indexes the talents
        /// collection directly and the level replaces the stored one.
        /// </summary>
        protected void HandleTalentUpdate(BinaryReader br)
        {
            ushort num = br.ReadUInt16();
            for (ushort i = 0; i < num; ++i)
            {
                ushort kind = br.ReadUInt16();
                uint level = br.ReadUInt32();

                LocalPlayer.Instance.GetPlayerInfo().mTalents[kind] = level;
            }
        }

        /// <summary>
        /// Clears the character list and rebuilds it from a count-prefixed list, so the result
        /// exactly mirrors this packet.
        /// </summary>
        protected void HandleCharactersGet(BinaryReader br)
        {
            LocalPlayer.Instance.GetCharacterManager().ClearCharacters();

            uint num = br.ReadUInt32();
            for (uint i = 0; i < num; ++i)
            {
                CharacterInstance character = new CharacterInstance();
                character.Read(br);
                LocalPlayer.Instance.GetCharacterManager().AddCharacter(character);
            }
        }

        /// <summary>
        /// Adds one character without clearing the others.
        /// </summary>
        protected void HandleCharacterAdd(BinaryReader br)
        {
            CharacterInstance character = new CharacterInstance();
            character.Read(br);
            LocalPlayer.Instance.GetCharacterManager().AddCharacter(character);
        }

        /// <summary>
        /// Unlock only shows the reward and tells the character view; the new character itself
        /// arrives through MSG_CHARACTER_ADD.
        /// </summary>
        protected void HandleCharacterUnlock(BinaryReader br)
        {
            uint id = br.ReadUInt32();

            GUIEntityRewardNotify eNotify = GUISystem.Instance.OpenEntity<GUIEntityRewardNotify>();
            if (eNotify != null)
                eNotify.HandleReward(new Reward[] { new Reward(RewardType.RT_CHARACTER, new uint[] { id }) });

            GUIEntityCharacter eCharacter = GUISystem.Instance.GetEntity<GUIEntityCharacter>();
            if (eCharacter != null)
                eCharacter.HandleCharacterUnlock();
        }

        /// <summary>
        /// Rebuilds the character-skin list from scratch, like HandleCharactersGet.
        /// </summary>
        protected void HandleCharacterSkinsGet(BinaryReader br)
        {
            LocalPlayer.Instance.GetCharacterSkinManager().ClearSkins();

            uint num = br.ReadUInt32();
            for (uint i = 0; i < num; ++i)
            {
                CharacterSkinInstance skin = new CharacterSkinInstance();
                skin.Read(br);
                LocalPlayer.Instance.GetCharacterSkinManager().AddSkin(skin);
            }
        }

        protected void HandleCharacterSkinAdd(BinaryReader br)
        {
            CharacterSkinInstance skin = new CharacterSkinInstance();
            skin.Read(br);
            LocalPlayer.Instance.GetCharacterSkinManager().AddSkin(skin);
        }

        /// <summary>
        /// Like HandleCharacterUnlock, but for a character skin and the skin-unlock callback.
        /// </summary>
        protected void HandleCharacterSkinUnlock(BinaryReader br)
        {
            uint id = br.ReadUInt32();

            GUIEntityRewardNotify eNotify = GUISystem.Instance.OpenEntity<GUIEntityRewardNotify>();
            if (eNotify != null)
                eNotify.HandleReward(new Reward[] { new Reward(RewardType.RT_CHARACTER_SKIN, new uint[] { id }) });

            GUIEntityCharacter eCharacter = GUISystem.Instance.GetEntity<GUIEntityCharacter>();
            if (eCharacter != null)
                eCharacter.HandleSkinUnlock();
        }

        /// <summary>
        /// Sets the applied skin on the character if it is known locally; the character view is
        /// told either way.
        /// </summary>
        protected void HandleCharacterSkinApply(BinaryReader br)
        {
            uint character = br.ReadUInt32();
            uint skin = br.ReadUInt32();

            CharacterInstance character1 = LocalPlayer.Instance.GetCharacterManager().GetCharacter(character);
            if (character1 != null)
                character1.mSkin = skin;

            GUIEntityCharacter eCharacter = GUISystem.Instance.GetEntity<GUIEntityCharacter>();
            if (eCharacter != null)
                eCharacter.HandleSkinApply();
        }

        /// <summary>
        /// Batched chest list. The head flag clears the depot's chests, so a list split over
        /// several packets is rebuilt from the first packet and appended to by the rest; a single
        /// packet carrying the head flag replaces the list.
        /// </summary>
        protected void HandleChestsGet(BinaryReader br)
        {
            NetPacketBatchFlags nBatchFlags = (NetPacketBatchFlags)br.ReadUInt32();
            if ((nBatchFlags & NetPacketBatchFlags.NPBF_HEAD) != 0)
                LocalPlayer.Instance.GetDepot().ClearChests();

            uint num = br.ReadUInt32();
            for (uint i = 0; i < num; ++i)
            {
                ChestInstance instance = new ChestInstance();
                instance.Read(br);
                // Each ChestInstance read from the wire is wrapped in a Chest before storing, as
                // the depot holds wrapped items.
                Chest chest = new Chest(instance);
                LocalPlayer.Instance.GetDepot().StoreChest(chest);
            }

            if ((nBatchFlags & NetPacketBatchFlags.NPBF_TAIL) != 0)
            {

            }
        }

        /// <summary>
        /// Stores one new chest and lets an open chest view add it to its display.
        /// </summary>
        protected void HandleChestAdd(BinaryReader br)
        {
            ChestInstance instance = new ChestInstance();
            instance.Read(br);
            Chest chest = new Chest(instance);
            LocalPlayer.Instance.GetDepot().StoreChest(chest);

            GUIEntityChest eChest = GUISystem.Instance.GetEntity<GUIEntityChest>();
            if (eChest != null)
                eChest.HandleChestAdd(chest);
        }

        /// <summary>
        /// Purchase reply: chest ID, quantity and charged amount, then extra counters whose layout
        /// depends on the chest type in the local data table. If the ID has no local record, those
        /// counters stay unread and no message is shown.
        /// </summary>
        protected void HandleChestPurchase(BinaryReader br)
        {
            uint id = br.ReadUInt32();
            ushort quantity = br.ReadUInt16();
            long charged = br.ReadInt64();

            ChestData prototype = ChestDataManager.Instance.GetData(id);
            if (prototype != null)
            {
                ChestType type = (ChestType)prototype.mType;
                if (ChestType.CT_NORMAL == type)
                {
                    long normalPurchaseTime0 = br.ReadInt64();
                    ushort normalPurchaseTimes0 = br.ReadUInt16();
                    LocalPlayer.Instance.GetPlayerInfo().mChestPurchaseTime0 = normalPurchaseTime0;
                    LocalPlayer.Instance.GetPlayerInfo().mChestPurchaseTimesDaily0 = normalPurchaseTimes0;
                }
                else if (ChestType.CT_PREMIUM == type)
                {
                    // Premium chests add a slot index and a lifetime purchase total; the index
                    // selects which entry of the premium purchase counts is overwritten.
                    long premiumPurchaseTime = br.ReadInt64();
                    ushort premiumPurchaseTimes = br.ReadUInt16();
                    ushort premiumPurchaseIndex = br.ReadUInt16();
                    uint premiumPurchaseTimesTotal = br.ReadUInt32();
                    LocalPlayer.Instance.GetPlayerInfo().mChestPurchaseTime1 = premiumPurchaseTime;
                    LocalPlayer.Instance.GetPlayerInfo().mChestPurchaseTimesDaily1 = premiumPurchaseTimes;
                    LocalPlayer.Instance.GetPlayerInfo().mChestPremiumPurchaseTimes[premiumPurchaseIndex] = premiumPurchaseTimesTotal;
                }

                GUIEntitySystemMessage eMsg = GUISystem.Instance.GetEntity<GUIEntitySystemMessage>();
                if (eMsg != null)
                {
                    string msg = TextDataManager.Instance.GetData(10114);
                    // With a charge, the message is filled with currency name, plus sign and
                    // amount in N0 format: 1500 becomes 1,500 with a comma separator under a
                    // culture that groups by comma. With no charge an empty string fills the slot.
                    if (charged > 0)
                        msg = string.Format(msg, TextDataManager.Instance.GetData(Utility.GetCurrencyName(CurrencyType.CRT_NORMAL_5)) + TextDataManager.Instance.GetData(TextDefines.TEXT_PLUS) + charged.ToString("N0"));
                    else
                        msg = string.Format(msg, string.Empty);
                    eMsg.Pop(msg, Defines.SystemMessageNormal, true);
                }
            }
        }

        /// <summary>
        /// Open reply: chest ID, one Reward, a count-prefixed list of award IDs and, for premium
        /// chests only, a 32-bit open count. The chest is passed to the open view before removal,
        /// so the view still gets the chest object.
        /// </summary>
        protected void HandleChestOpen(BinaryReader br)
        {
            uint id = br.ReadUInt32();
            Reward reward = new Reward();
            reward.Read(br);
            // The award list is read in full before the chest lookup, so its length does not
            // depend on whether the chest is known.
            List<uint> awards = new List<uint>();
            ushort num = br.ReadUInt16();
            for (ushort i = 0; i < num; ++i)
            {
                uint award = br.ReadUInt32();
                awards.Add(award);
            }

            Chest chest = LocalPlayer.Instance.GetDepot().GetChest(id);
            if (chest != null)
            {
                ChestData prototype = ChestDataManager.Instance.GetData(chest.GetInstance().mKind);
                if (prototype != null)
                {
                    if (prototype.mType == Defines.CHEST_PREMIUM)
                    {
                        // The open count is read only when the kind maps to an index below
                        // CHEST_PREMIUM_OPEN_COUNT; otherwise that trailing value stays unread.
                        ushort index = Utility.GetPremiumChestOpenIndex(prototype.mKind);
                        if (index < Defines.CHEST_PREMIUM_OPEN_COUNT)
                            LocalPlayer.Instance.GetPlayerInfo().mChestPremiumOpenTimes[index] = br.ReadUInt32();
                    }

                    GUIEntityChestOpen2 eChestOpen = GUISystem.Instance.GetEntity<GUIEntityChestOpen2>();
                    if (eChestOpen != null)
                        eChestOpen.HandleChestOpen(chest, reward, awards);
                    // Removal happens after the open view has the chest and before the chest list
                    // refreshes, so the list no longer shows the opened chest.
                    LocalPlayer.Instance.GetDepot().RemoveChest(id);

                    GUIEntityChest eChest = GUISystem.Instance.GetEntity<GUIEntityChest>();
                    if (eChest != null)
                        eChest.Refresh();
                }
            }
        }

        /// <summary>
        /// Batched chip list with the same head and tail handling as chests.
        /// </summary>
        protected void HandleChipsGet(BinaryReader br)
        {
            NetPacketBatchFlags nBatchFlags = (NetPacketBatchFlags)br.ReadUInt32();
            if ((nBatchFlags & NetPacketBatchFlags.NPBF_HEAD) != 0)
                LocalPlayer.Instance.GetDepot().ClearChips();

            uint num = br.ReadUInt32();
            for (uint i = 0; i < num; ++i)
            {
                ChipInstance instance = new ChipInstance();
                instance.Read(br);
                Chip chip = new Chip(instance);
                LocalPlayer.Instance.GetDepot().StoreChip(chip);
            }

            if ((nBatchFlags & NetPacketBatchFlags.NPBF_TAIL) != 0)
            {

            }
        }

        protected void HandleChipAdd(BinaryReader br)
        {
            ChipInstance instance = new ChipInstance();
            instance.Read(br);
            Chip chip = new Chip(instance);
            LocalPlayer.Instance.GetDepot().StoreChip(chip);
        }

        /// <summary>
        /// Replaces the stored chip's instance data when the chip is known; an unknown ID is
        /// ignored.
        /// </summary>
        protected void HandleChipUpdate(BinaryReader br)
        {
            ChipInstance instance = new ChipInstance();
            instance.Read(br);
            Chip chip = LocalPlayer.Instance.GetDepot().GetChip(instance.mID);
            if (chip != null)
                chip.SetInstance(instance);
        }

        /// <summary>
        /// The depot still holds the chip here. Its data record decides the reward shown: a
        /// character chip shows the character, a badge chip shows the badge, and any other type
        /// shows nothing.
        /// </summary>
        protected void HandleChipExchange(BinaryReader br)
        {
            uint id = br.ReadUInt32();
            Chip chip = LocalPlayer.Instance.GetDepot().GetChip(id);
            if (chip != null)
            {
                GUIEntityRewardNotify eNotify = GUISystem.Instance.OpenEntity<GUIEntityRewardNotify>();
                if (eNotify != null)
                {
                    ChipData prototype = ChipDataManager.Instance.GetData(chip.GetInstance().mKind);
                    if (prototype != null)
                    {
                        if (prototype.mType == Defines.CHIP_CHARACTER)
                        {
                            eNotify.HandleReward(
                                new Reward[] {
                                    new Reward(RewardType.RT_CHARACTER, new uint[] { prototype.mPrototypeKind })
                                }
                            );
                        }
                        else if (prototype.mType == Defines.CHIP_BADGE)
                        {
                            eNotify.HandleReward(
                                new Reward[] {
                                    new Reward(RewardType.RT_BADGE, new uint[] { prototype.mPrototypeKind })
                                }
                            );
                        }
                    }
                }

                // Both chip views are notified, because only the one that is open exists, and a
                // GetEntity miss simply skips it.
                GUIEntityCharacterChip eChipCharacter = GUISystem.Instance.GetEntity<GUIEntityCharacterChip>();
                if (eChipCharacter != null)
                    eChipCharacter.HandleChipExchanged(chip);

                GUIEntityBadgeChip eChipBadge = GUISystem.Instance.GetEntity<GUIEntityBadgeChip>();
                if (eChipBadge != null)
                    eChipBadge.HandleChipExchanged(chip);
            }
        }

        /// <summary>
        /// Batched badge list, handled like the chest list.
        /// </summary>
        protected void HandleBadgesGet(BinaryReader br)
        {
            NetPacketBatchFlags nBatchFlags = (NetPacketBatchFlags)br.ReadUInt32();
            if ((nBatchFlags & NetPacketBatchFlags.NPBF_HEAD) != 0)
                LocalPlayer.Instance.GetDepot().ClearBadges();

            uint num = br.ReadUInt32();
            for (uint i = 0; i < num; ++i)
            {
                BadgeInstance instance = new BadgeInstance();
                instance.Read(br);
                Badge badge = new Badge(instance);
                LocalPlayer.Instance.GetDepot().StoreBadge(badge);
            }

            if ((nBatchFlags & NetPacketBatchFlags.NPBF_TAIL) != 0)
            {

            }
        }

        protected void HandleBadgeAdd(BinaryReader br)
        {
            BadgeInstance instance = new BadgeInstance();
            instance.Read(br);
            Badge badge = new Badge(instance);
            LocalPlayer.Instance.GetDepot().StoreBadge(badge);
        }

        /// <summary>
        /// The old level and experience are copied out before SetInstance overwrites them, so the
        /// result view can show the before and after values.
        /// </summary>
        protected void HandleBadgeLevelUpgrade(BinaryReader br)
        {
            BadgeInstance instance = new BadgeInstance();
            instance.Read(br);
            Badge badge = LocalPlayer.Instance.GetDepot().GetBadge(instance.mID);
            if (badge != null)
            {
                ushort originLevel = badge.GetInstance().mStats.mLevel;
                long originExp = badge.GetInstance().mStats.mExperience;
                badge.SetInstance(instance);

                GUIEntityBadgeLevelUpgradeResult eResult = GUISystem.Instance.OpenEntity<GUIEntityBadgeLevelUpgradeResult>();
                if (eResult != null)
                    eResult.SetData(badge, originLevel, originExp);

                GUIEntityBadge eBadge = GUISystem.Instance.GetEntity<GUIEntityBadge>();
                if (eBadge != null)
                    eBadge.HandleBadgesChanged();
                GUIEntityBadgeSelect eBadgeSelect = GUISystem.Instance.GetEntity<GUIEntityBadgeSelect>();
                if (eBadgeSelect != null)
                    eBadgeSelect.HandleBadgeLevelUpgrade();
                GUIEntityBadgeLevelUpgrade eBadgeLevelUpgrade = GUISystem.Instance.GetEntity<GUIEntityBadgeLevelUpgrade>();
                if (eBadgeLevelUpgrade != null)
                    eBadgeLevelUpgrade.HandleBadgeLevelUpgrade();
            }
        }

        /// <summary>
        /// Same pattern as the level upgrade, keeping only the old rank; the upgrade view is
        /// removed at the end, whereas the level-upgrade view is only refreshed.
        /// </summary>
        protected void HandleBadgeRankUpgrade(BinaryReader br)
        {
            BadgeInstance instance = new BadgeInstance();
            instance.Read(br);
            Badge badge = LocalPlayer.Instance.GetDepot().GetBadge(instance.mID);
            if (badge != null)
            {
                ushort originRank = badge.GetInstance().mStats.mRank;
                badge.SetInstance(instance);

                GUIEntityBadgeRankUpgradeResult eResult = GUISystem.Instance.OpenEntity<GUIEntityBadgeRankUpgradeResult>();
                if (eResult != null)
                    eResult.SetData(badge, originRank);

                GUIEntityBadge eBadge = GUISystem.Instance.GetEntity<GUIEntityBadge>();
                if (eBadge != null)
                    eBadge.HandleBadgesChanged();
                GUIEntityBadgeSelect eBadgeSelect = GUISystem.Instance.GetEntity<GUIEntityBadgeSelect>();
                if (eBadgeSelect != null)
                    eBadgeSelect.HandleBadgeRankUpgrade();

                GUISystem.Instance.RemoveEntity<GUIEntityBadgeRankUpgrade>();
            }
        }

        /// <summary>
        /// Shows the rolled ability for the player to look at; the badge is not changed until
        /// MSG_BADGE_REFORGE_CONFIRM arrives.
        /// </summary>
        protected void HandleBadgeReforge(BinaryReader br)
        {
            uint badge = br.ReadUInt32();
            uint ability = br.ReadUInt32();

            Badge badge1 = LocalPlayer.Instance.GetDepot().GetBadge(badge);
            if (badge1 != null)
            {
                GUIEntityBadgeReforge eReforge = GUISystem.Instance.OpenEntity<GUIEntityBadgeReforge>();
                if (eReforge != null)
                    eReforge.SetData(badge1, ability);
            }
        }

        /// <summary>
        /// Confirming writes the new ability into the stored badge and refreshes the badge views.
        /// </summary>
        protected void HandleBadgeReforgeConfirm(BinaryReader br)
        {
            uint id = br.ReadUInt32();
            uint ability = br.ReadUInt32();

            Badge badge1 = LocalPlayer.Instance.GetDepot().GetBadge(id);
            if (badge1 != null)
            {
                badge1.GetInstance().mStats.mAbility = ability;

                GUIEntityBadge eBadge = GUISystem.Instance.GetEntity<GUIEntityBadge>();
                if (eBadge != null)
                    eBadge.HandleBadgesChanged();
                GUIEntityBadgeSelect eBadgeSelect = GUISystem.Instance.GetEntity<GUIEntityBadgeSelect>();
                if (eBadgeSelect != null)
                    eBadgeSelect.HandleBadgeReforge();
            }
        }

        /// <summary>
        /// The salvage reward is shown before the badge is removed, then both badge views refresh
        /// without it. An unknown badge ID shows nothing and removes nothing.
        /// </summary>
        protected void HandleBadgeSalvage(BinaryReader br)
        {
            uint badge = br.ReadUInt32();
            CurrencyType currencyType = (CurrencyType)br.ReadUInt16();
            long currencyAmount = br.ReadInt64();

            Badge badge1 = LocalPlayer.Instance.GetDepot().GetBadge(badge);
            if (badge1 != null)
            {
                GUIEntityRewardNotify eNotify = GUISystem.Instance.OpenEntity<GUIEntityRewardNotify>();
                if (eNotify != null)
                    eNotify.HandleReward(new Reward[] { new Reward(RewardType.RT_MOENY, new uint[] { (uint)currencyType, (uint)currencyAmount }) });

                LocalPlayer.Instance.GetDepot().RemoveBadge(badge);

                GUIEntityBadge eBadge = GUISystem.Instance.GetEntity<GUIEntityBadge>();
                if (eBadge != null)
                    eBadge.HandleBadgesChanged();
                GUIEntityBadgeSelect eBadgeSelect = GUISystem.Instance.GetEntity<GUIEntityBadgeSelect>();
                if (eBadgeSelect != null)
                    eBadgeSelect.HandleBadgeSalvage();
            }
        }

        /// <summary>
        /// Reads slot and badge pairs only when the character is known. Nothing is read after them,
        /// so skipping them does not shift any other field.
        /// </summary>
        protected void HandleBadgeSelect(BinaryReader br)
        {
            uint id = br.ReadUInt32();

            CharacterInstance character = LocalPlayer.Instance.GetCharacterManager().GetCharacter(id);
            if (character != null)
            {
                ushort num = br.ReadUInt16();
                for (ushort i = 0; i < num; ++i)
                {
                    ushort slot = br.ReadUInt16();
                    uint badge = br.ReadUInt32();

                    // The slot number indexes the character's badge array directly, and the badge
                    // ID replaces what that slot held.
                    character.mBadges[slot] = badge;
                }
            }

            GUIEntityBadge eBadge = GUISystem.Instance.GetEntity<GUIEntityBadge>();
            if (eBadge != null)
                eBadge.HandleBadgesChanged();
            GUIEntityBadgeSelect eBadgeSelect = GUISystem.Instance.GetEntity<GUIEntityBadgeSelect>();
            if (eBadgeSelect != null)
                eBadgeSelect.HandleBadgeSelect();
        }

        /// <summary>
        /// Batched skin list, handled like the chest list.
        /// </summary>
        protected void HandleSkinsGet(BinaryReader br)
        {
            NetPacketBatchFlags nBatchFlags = (NetPacketBatchFlags)br.ReadUInt32();
            if ((nBatchFlags & NetPacketBatchFlags.NPBF_HEAD) != 0)
                LocalPlayer.Instance.GetDepot().ClearSkins();

            uint num = br.ReadUInt32();
            for (uint i = 0; i < num; ++i)
            {
                SkinInstance instance = new SkinInstance();
                instance.Read(br);
                Skin skin = new Skin(instance);
                LocalPlayer.Instance.GetDepot().StoreSkin(skin);
            }

            if ((nBatchFlags & NetPacketBatchFlags.NPBF_TAIL) != 0)
            {

            }
        }

        protected void HandleSkinAdd(BinaryReader br)
        {
            SkinInstance instance = new SkinInstance();
            instance.Read(br);
            Skin skin = new Skin(instance);
            LocalPlayer.Instance.GetDepot().StoreSkin(skin);
        }

        /// <summary>
        /// Replaces a known skin's instance data; an unknown ID is ignored.
        /// </summary>
        protected void HandleSkinUpdate(BinaryReader br)
        {
            SkinInstance instance = new SkinInstance();
            instance.Read(br);
            Skin skin = LocalPlayer.Instance.GetDepot().GetSkin(instance.mID);
            if (skin != null)
                skin.SetInstance(instance);
        }

        /// <summary>
        /// Shows a skin reward of count 1 using the kind of the stored skin, which must already be
        /// in the depot, usually through an earlier MSG_SKIN_ADD.
        /// </summary>
        protected void HandleSkinPurchase(BinaryReader br)
        {
            uint id = br.ReadUInt32();

            Skin skin = LocalPlayer.Instance.GetDepot().GetSkin(id);
            if (skin != null)
            {
                GUIEntityRewardNotify eNotify = GUISystem.Instance.OpenEntity<GUIEntityRewardNotify>();
                if (eNotify != null)
                    eNotify.HandleReward(new Reward[] { new Reward(RewardType.RT_SKIN, new uint[] { skin.GetInstance().mStats.mKind, 1 }) });
            }
        }

        /// <summary>
        /// Reads a count-prefixed list of skin IDs to remove, then a count-prefixed list of
        /// currency type and amount pairs shown as money rewards. Both lists are read in full
        /// before any view is touched.
        /// </summary>
        protected void HandleSkinSalvage(BinaryReader br)
        {
            ushort numIDs = br.ReadUInt16();
            for (int i = 0; i < numIDs; ++i)
            {
                uint skin = br.ReadUInt32();
                LocalPlayer.Instance.GetDepot().RemoveSkin(skin);
            }

            ushort numCurrency = br.ReadUInt16();
            List<Reward> rewards = new List<Reward>();
            for (int i = 0; i < numCurrency; ++i)
            {
                ushort type = br.ReadUInt16();
                ulong amount = br.ReadUInt64();

                // The type stays a ushort and the amount is narrowed from UInt64 to uint to fit
                // the Reward data array.
                Reward reward = new Reward(RewardType.RT_MOENY, new uint[] { type, (uint)amount });
                rewards.Add(reward);
            }


            GUIEntityCustomizableItem eReforge = GUISystem.Instance.GetEntity<GUIEntityCustomizableItem>();
            if (eReforge != null)
                eReforge.HandleSkinSalvaged();

            GUIEntityRewardNotify eReward = GUISystem.Instance.OpenEntity<GUIEntityRewardNotify>();
            if (eReward != null)
                eReward.HandleReward(rewards.ToArray());
        }

        /// <summary>
        /// Updates the skin and refreshes the system bar as well as the reforge view; the bar
        /// refresh is presumably there because reforging changes a balance.
        /// </summary>
        protected void HandleSkinReforge(BinaryReader br)
        {
            SkinInstance instance = new SkinInstance();
            instance.Read(br);
            Skin skin = LocalPlayer.Instance.GetDepot().GetSkin(instance.mID);
            if (skin != null)
                skin.SetInstance(instance);

            GUIEntitySystemBar eSystemBar = GUISystem.Instance.GetEntity<GUIEntitySystemBar>();
            if (eSystemBar != null)
                eSystemBar.RefreshPlayer();

            GUIEntityReforge eReforge = GUISystem.Instance.GetEntity<GUIEntityReforge>();
            if (eReforge != null)
                eReforge.HandleReforged();
        }

        /// <summary>
        /// Rebuilds the applied-skin table from a count-prefixed list.
        /// </summary>
        protected void HandleSkinAppliesGet(BinaryReader br)
        {
            LocalPlayer.Instance.GetSkinApplyManager().ClearSkins();

            uint num = br.ReadUInt32();
            for (uint i = 0; i < num; ++i)
            {
                SkinApply apply = new SkinApply();
                apply.Read(br);
                LocalPlayer.Instance.GetSkinApplyManager().ApplySkin(apply);
            }
        }

        /// <summary>
        /// Applies one skin to a target through LocalPlayer and tells the customization view.
        /// </summary>
        protected void HandleSkinApply(BinaryReader br)
        {
            uint id = br.ReadUInt32();
            SkinApplicableType type = (SkinApplicableType)br.ReadUInt16();
            uint target = br.ReadUInt32();
            uint skin = br.ReadUInt32();

            LocalPlayer.Instance.ApplySkin(id, type, target, skin);

            GUIEntityCustomizableItem eItemCustomization = GUISystem.Instance.GetEntity<GUIEntityCustomizableItem>();
            if (eItemCustomization != null)
                eItemCustomization.HandleSkinEquipped();
        }

        /// <summary>
        /// Updates a friend's status when the GUID is a known friend; the social view refreshes
        /// with false either way, a lighter refresh than the true used when the friend list itself
        /// changes.
        /// </summary>
        protected void HandleContactStatus(BinaryReader br)
        {
            uint guid = br.ReadUInt32();
            SocialStatus status = new SocialStatus();
            status.Read(br);

            FriendInfo friend = LocalPlayer.Instance.GetSocial().GetFriend(guid);
            if (friend != null)
                friend.mStatus = status;

            GUIEntitySocial eSocial = GUISystem.Instance.GetEntity<GUIEntitySocial>();
            if (eSocial != null)
                eSocial.Refresh(false);
        }

        /// <summary>
        /// Rebuilds the friend list from a count-prefixed list and fully refreshes the social view.
        /// </summary>
        protected void HandleGetFriends(BinaryReader br)
        {
            LocalPlayer.Instance.GetSocial().ClearFriends();

            uint num = br.ReadUInt32();
            for (uint i = 0; i < num; ++i)
            {
                FriendInfo friend = new FriendInfo();
                friend.Read(br);
                LocalPlayer.Instance.GetSocial().AddFriend(friend);
            }

            GUIEntitySocial eSocial = GUISystem.Instance.GetEntity<GUIEntitySocial>();
            if (eSocial != null)
                eSocial.Refresh(true);
        }

        /// <summary>
        /// Removes one friend by GUID and fully refreshes the social view.
        /// </summary>
        protected void HandleFriendRemove(BinaryReader br)
        {
            uint guid = br.ReadUInt32();
            LocalPlayer.Instance.GetSocial().RemoveFriend(guid);

            GUIEntitySocial eSocial = GUISystem.Instance.GetEntity<GUIEntitySocial>();
            if (eSocial != null)
                eSocial.Refresh(true);
        }

        /// <summary>
        /// Batched list of incoming friend requests. The head flag clears them, and the tail flag
        /// adds a notification for every stored request and refreshes the notification views once
        /// per request.
        /// </summary>
        protected void HandleGetFriendApplies(BinaryReader br)
        {
            NetPacketBatchFlags nBatchFlags = (NetPacketBatchFlags)br.ReadUInt32();
            if ((nBatchFlags & NetPacketBatchFlags.NPBF_HEAD) != 0)
                LocalPlayer.Instance.GetSocial().ClearFriendApplies();

            uint num = br.ReadUInt32();
            for (uint i = 0; i < num; ++i)
            {
                FriendApply apply = new FriendApply();
                apply.Read(br);
                LocalPlayer.Instance.GetSocial().AddFriendApply(apply);
            }

            if ((nBatchFlags & NetPacketBatchFlags.NPBF_TAIL) != 0)
            {
                foreach (KeyValuePair<uint, FriendApply> pair in LocalPlayer.Instance.GetSocial().GetFriendApplies())
                {
                    Notification notification = new NotificationFriendApply(pair.Value.mGUID, pair.Value.mName);
                    LocalPlayer.Instance.GetNotificationManager().AddNotification(notification);

                    GUIEntityNotification eNotification = GUISystem.Instance.GetEntity<GUIEntityNotification>();
                    if (eNotification != null)
                        eNotification.Refresh();

                    GUIEntitySocialBar eSocialBar = GUISystem.Instance.GetEntity<GUIEntitySocialBar>();
                    if (eSocialBar != null)
                        eSocialBar.Refresh();

                    GUIEntitySocialSwitch eSocialSwitch = GUISystem.Instance.GetEntity<GUIEntitySocialSwitch>();
                    if (eSocialSwitch != null)
                        eSocialSwitch.RefreshNotification();
                }
            }
        }

        /// <summary>
        /// A new incoming request is always stored, but a notification is created and popped only
        /// if none exists yet for that GUID, so a repeated request does not pop twice.
        /// </summary>
        protected void HandleFriendApply(BinaryReader br)
        {
            FriendApply apply = new FriendApply();
            apply.Read(br);
            LocalPlayer.Instance.GetSocial().AddFriendApply(apply);

            if (LocalPlayer.Instance.GetNotificationManager().GetFriendApplyNotification(apply.mGUID) == null)
            {
                Notification notification = new NotificationFriendApply(apply.mGUID, apply.mName);
                LocalPlayer.Instance.GetNotificationManager().AddNotification(notification);

                GUIEntityNotification eNotification = GUISystem.Instance.GetEntity<GUIEntityNotification>();
                if (eNotification != null)
                    eNotification.Refresh();

                GUIEntityNotificationBox eNotificationBox = GUISystem.Instance.GetEntity<GUIEntityNotificationBox>();
                if (eNotificationBox != null)
                    eNotificationBox.Pop(notification);

                GUIEntitySocialBar eSocialBar = GUISystem.Instance.GetEntity<GUIEntitySocialBar>();
                if (eSocialBar != null)
                    eSocialBar.Refresh();

                GUIEntitySocialSwitch eSocialSwitch = GUISystem.Instance.GetEntity<GUIEntitySocialSwitch>();
                if (eSocialSwitch != null)
                    eSocialSwitch.RefreshNotification();
            }
        }

        /// <summary>
        /// Reply to a request this player sent. Success reads the target's GUID and name and
        /// records the outgoing request; a missing player shows text 10204; any other code reads
        /// and shows nothing.
        /// </summary>
        protected void HandleFriendApplied(BinaryReader br)
        {
            NetErrorCode ec = (NetErrorCode)br.ReadUInt16();

            if (NetErrorCode.ERR_NULL == ec)
            {
                uint guid = br.ReadUInt32();
                ushort nameLength = br.ReadUInt16();
                // The length is a byte count of UTF-16 little-endian text, so a three-character
                // name arrives with a length of 6.
                string name = System.Text.Encoding.Unicode.GetString(br.ReadBytes(nameLength));

                LocalPlayer.Instance.GetSocial().AddFriendApplied(guid, name);

                GUIEntitySystemMessage eMsg = GUISystem.Instance.GetEntity<GUIEntitySystemMessage>();
                if (eMsg != null)
                    eMsg.Pop(TextDataManager.Instance.GetData(10203), Defines.SystemMessageNormal, true);
            }
            else if (ec == NetErrorCode.ERR_PLAYER_NOT_EXIST)
            {
                GUIEntitySystemMessage eMsg = GUISystem.Instance.GetEntity<GUIEntitySystemMessage>();
                if (eMsg != null)
                    eMsg.Pop(TextDataManager.Instance.GetData(10204), Defines.SystemMessageNormal, true);
            }
        }

        /// <summary>
        /// Approval reply. Success reads a FriendInfo and adds the friend; a full friend list reads
        /// only the GUID. The outgoing and incoming request records and any request notification
        /// for that GUID are then removed in either case.
        /// </summary>
        protected void HandleFriendApplyApprove(BinaryReader br)
        {
            NetErrorCode ec = (NetErrorCode)br.ReadUInt16();
            // For codes other than the two handled, no GUID is read and this initial value is what
            // the removal calls below receive.
            uint guid = Defines.INVALID_ID;

            if (NetErrorCode.ERR_NULL == ec)
            {
                FriendInfo friend = new FriendInfo();
                friend.Read(br);
                guid = friend.mGUID;
                LocalPlayer.Instance.GetSocial().AddFriend(friend);

                GUIEntitySocial eSocial = GUISystem.Instance.GetEntity<GUIEntitySocial>();
                if (eSocial != null)
                    eSocial.Refresh(true);

                GUIEntitySystemMessage eMsg = GUISystem.Instance.GetEntity<GUIEntitySystemMessage>();
                if (eMsg != null)
                    eMsg.Pop(string.Format(TextDataManager.Instance.GetData(10205), friend.mStats.mName), Defines.SystemMessageNormal, true);
            }
            else if (NetErrorCode.ERR_FRIEND_FRIEND_FULL == ec)
            {
                guid = br.ReadUInt32();

                GUIEntitySystemMessage eMsg = GUISystem.Instance.GetEntity<GUIEntitySystemMessage>();
                if (eMsg != null)
                    eMsg.Pop(TextDataManager.Instance.GetData(10206), Defines.SystemMessageNormal, true);
            }

            // Both directions are cleared, since approval ends the request whichever side sent it.
            LocalPlayer.Instance.GetSocial().RemoveFriendApplied(guid);
            LocalPlayer.Instance.GetSocial().RemoveFriendApply(guid);

            Notification notification = LocalPlayer.Instance.GetNotificationManager().GetFriendApplyNotification(guid);
            if (notification != null)
            {
                LocalPlayer.Instance.GetNotificationManager().RemoveNotification(notification);

                GUIEntityNotification eNotification = GUISystem.Instance.GetEntity<GUIEntityNotification>();
                if (eNotification != null)
                    eNotification.Refresh();

                GUIEntityNotificationBox eNotficationBox = GUISystem.Instance.GetEntity<GUIEntityNotificationBox>();
                if (eNotficationBox != null)
                    eNotficationBox.Remove(notification);

                GUIEntitySocialBar eSocialBar = GUISystem.Instance.GetEntity<GUIEntitySocialBar>();
                if (eSocialBar != null)
                    eSocialBar.Refresh();

                GUIEntitySocialSwitch eSocialSwitch = GUISystem.Instance.GetEntity<GUIEntitySocialSwitch>();
                if (eSocialSwitch != null)
                    eSocialSwitch.RefreshNotification();
            }
        }

        /// <summary>
        /// Removes the outgoing request record for the given GUID.
        /// </summary>
        protected void HandleFriendApplyReject(BinaryReader br)
        {
            uint guid = br.ReadUInt32();

            LocalPlayer.Instance.GetSocial().RemoveFriendApplied(guid);
        }

        /// <summary>
        /// Removes the incoming request record for the given GUID.
        /// </summary>
        protected void HandleFriendApplyRejected(BinaryReader br)
        {
            uint guid = br.ReadUInt32();

            LocalPlayer.Instance.GetSocial().RemoveFriendApply(guid);
        }

        /// <summary>
        /// Incoming party invitation: reads the inviter's GUID and social stats and, if no
        /// invitation notification for that GUID exists, creates one and pops it.
        /// </summary>
        protected void HandlePartyInvite(BinaryReader br)
        {
            uint guid = br.ReadUInt32();
            SocialStats stats = new SocialStats();
            stats.Read(br);

            if (LocalPlayer.Instance.GetNotificationManager().GetPartyInviteNotification(guid) == null)
            {
                Notification notification = new NotificationPartyInvite(guid, stats);
                LocalPlayer.Instance.GetNotificationManager().AddNotification(notification);

                GUIEntityNotification eNotification = GUISystem.Instance.GetEntity<GUIEntityNotification>();
                if (eNotification != null)
                    eNotification.Refresh();

                GUIEntityNotificationBox eNotificationBox = GUISystem.Instance.GetEntity<GUIEntityNotificationBox>();
                if (eNotificationBox != null)
                    eNotificationBox.Pop(notification);

                GUIEntitySocialBar eSocialBar = GUISystem.Instance.GetEntity<GUIEntitySocialBar>();
                if (eSocialBar != null)
                    eSocialBar.Refresh();

                GUIEntitySocialSwitch eSocialSwitch = GUISystem.Instance.GetEntity<GUIEntitySocialSwitch>();
                if (eSocialSwitch != null)
                    eSocialSwitch.RefreshNotification();
            }
        }

        /// <summary>
        /// Only offline and invalid-target codes produce a message, each naming the target by its
        /// cached name; other codes are read and ignored.
        /// </summary>
        protected void HandlePartyInviteResp(BinaryReader br)
        {
            NetErrorCode errCode = (NetErrorCode)br.ReadUInt16();
            uint guid = br.ReadUInt32();

            GUIEntitySystemMessage eMsg = GUISystem.Instance.GetEntity<GUIEntitySystemMessage>();
            if (eMsg != null)
            {
                if (NetErrorCode.ERR_SOCIAL_TARGET_NOT_ONLINE == errCode)
                    eMsg.Pop(string.Format(TextDataManager.Instance.GetData(10207), LocalPlayer.Instance.GetSocial().GetPlayerNameFromCache(guid)), Defines.SystemMessageNormal, true);
                if (NetErrorCode.ERR_SOCIAL_TARGET_NOT_VALID == errCode)
                    eMsg.Pop(string.Format(TextDataManager.Instance.GetData(10208), LocalPlayer.Instance.GetSocial().GetPlayerNameFromCache(guid)), Defines.SystemMessageNormal, true);
            }
        }

        /// <summary>
        /// Shows that the invited player declined, using the cached name for the GUID.
        /// </summary>
        protected void HandlePartyReject(BinaryReader br)
        {
            uint guid = br.ReadUInt32();

            GUIEntitySystemMessage eMsg = GUISystem.Instance.GetEntity<GUIEntitySystemMessage>();
            if (eMsg != null)
                eMsg.Pop(string.Format(TextDataManager.Instance.GetData(10209), LocalPlayer.Instance.GetSocial().GetPlayerNameFromCache(guid)), Defines.SystemMessageNormal, true);
        }

        /// <summary>
        /// Accepted invitation. Zero here means success, and then the party is cleared and rebuilt
        /// from a two-byte member count, the members and a leader GUID. The in-queue error pops
        /// text 10210; other codes do nothing.
        /// </summary>
        protected void HandlePartyAcceptResp(BinaryReader br)
        {
            ushort errCode = br.ReadUInt16();

            if (0 == errCode)
            {
                // Clearing first means the roster mirrors the packet, with no members left over
                // from an earlier party.
                LocalPlayer.Instance.GetParty().Clear();

                ushort size = br.ReadUInt16();
                for (ushort i = 0; i < size; ++i)
                {
                    PartyMember member = new PartyMember();
                    member.Read(br);
                    LocalPlayer.Instance.GetParty().AddMember(member);
                }

                uint leader = br.ReadUInt32();
                LocalPlayer.Instance.GetParty().SetLeader(leader);

                // A preferred mode that does not allow parties is replaced with
                // Defines.PartyPreferedBattleMode, so a new party is not left with a solo-only
                // choice.
                if (!Utility.IsPartyableBattleMode(LocalPlayer.Instance.GetPreferedBattleMode()))
                    LocalPlayer.Instance.SetPreferedBattleMode(Defines.PartyPreferedBattleMode);

                StageHall stage = StageManager.Instance.GetCurrentStage() as StageHall;
                // Teammate dressing rooms are rebuilt only once the hall has reached Processing or
                // a later state; earlier states skip the rebuild.
                if (stage != null && stage.GetState() >= StageHall.State.Processing)
                    stage.GetCamp().RebuildTeammateDressingRooms();

                GUIEntityParty eParty = GUISystem.Instance.GetEntity<GUIEntityParty>();
                if (eParty != null)
                    eParty.Refresh(true);
                GUIEntityBattleBar eBattleBar = GUISystem.Instance.GetEntity<GUIEntityBattleBar>();
                if (eBattleBar != null)
                {
                    eBattleBar.RefreshOperation();
                    eBattleBar.RefreshMode();
                }
            }
            else if ((ushort)NetErrorCode.ERR_PARTY_ACTION_IN_BATTLE_QUEUE == errCode)
            {
                GUIEntitySystemMessage eMsg = GUISystem.Instance.GetEntity<GUIEntitySystemMessage>();
                if (eMsg != null)
                    eMsg.Pop(TextDataManager.Instance.GetData(10210), Defines.SystemMessageNormal, true);
            }
        }

        /// <summary>
        /// The payload depends on local state: an empty party receives the full roster and leader,
        /// while a party that already has members receives just the one joining member. The
        /// client's party state must stay in step with the server for this to parse.
        /// </summary>
        protected void HandlePartyJoin(BinaryReader br)
        {
            Party party = LocalPlayer.Instance.GetParty();
            // Captured before any member is added, because the later mode and battle-bar decisions
            // must reflect whether this join formed the party.
            bool isEmpty = party.IsEmpty();

            if (isEmpty)
            {
                ushort size = br.ReadUInt16();
                for (ushort i = 0; i < size; ++i)
                {
                    PartyMember member = new PartyMember();
                    member.Read(br);
                    LocalPlayer.Instance.GetParty().AddMember(member);
                }

                uint leader = br.ReadUInt32();
                LocalPlayer.Instance.GetParty().SetLeader(leader);
            }
            else
            {
                PartyMember member = new PartyMember();
                member.Read(br);
                party.AddMember(member);
            }

            // The preferred mode is adjusted only when this join formed the party, as
            // HandlePartyAcceptResp does for the accepting player.
            if (isEmpty && !Utility.IsPartyableBattleMode(LocalPlayer.Instance.GetPreferedBattleMode()))
                LocalPlayer.Instance.SetPreferedBattleMode(Defines.PartyPreferedBattleMode);

            StageHall stage = StageManager.Instance.GetCurrentStage() as StageHall;
            if (stage != null && stage.GetState() >= StageHall.State.Processing)
                stage.GetCamp().RebuildTeammateDressingRooms();

            GUIEntityParty eParty = GUISystem.Instance.GetEntity<GUIEntityParty>();
            if (eParty != null)
                eParty.Refresh(true);
            GUIEntityBattleBar eBattleBar = GUISystem.Instance.GetEntity<GUIEntityBattleBar>();
            if (eBattleBar != null)
            {
                eBattleBar.RefreshOperation();
                // The mode display is refreshed only when the party was just formed; a single
                // member joining does not change the mode.
                if (isEmpty)
                    eBattleBar.RefreshMode();
            }
        }

        /// <summary>
        /// If the leaving GUID is this player's own sub DUID, the party is cleared and nothing more
        /// is read. Otherwise the member is removed, and a boolean tells whether a new leader GUID
        /// follows.
        /// </summary>
        protected void HandlePartyLeave(BinaryReader br)
        {
            uint guid = br.ReadUInt32();

            if (guid == LocalPlayer.Instance.GetDUID().GetSub())
                LocalPlayer.Instance.GetParty().Clear();
            else
            {
                LocalPlayer.Instance.GetParty().RemoveMember(guid);
                bool reconstructLeader = br.ReadBoolean();
                if (reconstructLeader)
                {
                    uint leader = br.ReadUInt32();
                    LocalPlayer.Instance.GetParty().SetLeader(leader);
                }
                // A party left with one member is dissolved: in a party of two, when the other
                // member leaves, the size drops to 1 and the party is cleared.
                if (LocalPlayer.Instance.GetParty().GetSize() <= 1)
                    LocalPlayer.Instance.GetParty().Clear();
            }

            StageHall stage = StageManager.Instance.GetCurrentStage() as StageHall;
            if (stage != null && stage.GetState() >= StageHall.State.Processing)
                stage.GetCamp().RebuildTeammateDressingRooms();

            GUIEntityParty entity = GUISystem.Instance.GetEntity<GUIEntityParty>();
            if (entity != null)
                entity.Refresh(true);
            GUIEntityBattleBar eBattleBar = GUISystem.Instance.GetEntity<GUIEntityBattleBar>();
            if (eBattleBar != null)
                eBattleBar.RefreshOperation();
        }

        /// <summary>
        /// Same rules as a leave, except that a kick never carries a new leader, and a kick of this
        /// player also pops text 10211.
        /// </summary>
        protected void HandlePartyKick(BinaryReader br)
        {
            uint guid = br.ReadUInt32();

            if (guid == LocalPlayer.Instance.GetDUID().GetSub())
            {
                LocalPlayer.Instance.GetParty().Clear();
                GUIEntitySystemMessage eMsg = GUISystem.Instance.GetEntity<GUIEntitySystemMessage>();
                if (eMsg != null)
                    eMsg.Pop(TextDataManager.Instance.GetData(10211), Defines.SystemMessageNormal, true);
            }
            else
            {
                LocalPlayer.Instance.GetParty().RemoveMember(guid);
                if (LocalPlayer.Instance.GetParty().GetSize() <= 1)
                    LocalPlayer.Instance.GetParty().Clear();
            }

            StageHall stage = StageManager.Instance.GetCurrentStage() as StageHall;
            if (stage != null && stage.GetState() >= StageHall.State.Processing)
                stage.GetCamp().RebuildTeammateDressingRooms();

            GUIEntityParty entity = GUISystem.Instance.GetEntity<GUIEntityParty>();
            if (entity != null)
                entity.Refresh(true);
            GUIEntityBattleBar eBattleBar = GUISystem.Instance.GetEntity<GUIEntityBattleBar>();
            if (eBattleBar != null)
                eBattleBar.RefreshOperation();
        }

        /// <summary>
        /// Sets the status of a known member, cast from two bytes to PartyMemberStatus, and
        /// refreshes the party view lightly plus the battle bar's operation controls.
        /// </summary>
        protected void HandlePartyMemberStatus(BinaryReader br)
        {
            uint guid = br.ReadUInt32();
            ushort status = br.ReadUInt16();

            PartyMember member = LocalPlayer.Instance.GetParty().GetMember(guid);
            if (member != null)
                member.SetStatus((PartyMemberStatus)status);

            GUIEntityParty eParty = GUISystem.Instance.GetEntity<GUIEntityParty>();
            if (eParty != null)
                eParty.Refresh(false);
            GUIEntityBattleBar eBattleBar = GUISystem.Instance.GetEntity<GUIEntityBattleBar>();
            if (eBattleBar != null)
                eBattleBar.RefreshOperation();
        }

        /// <summary>
        /// ChatCache.CacheChat parses the chat from the reader and reports an error code. On
        /// success the newest cached chat goes to both chat views; on failure they get a system
        /// message.
        /// </summary>
        protected void HandleChat(BinaryReader br)
        {
            ChatCache cache = LocalPlayer.Instance.GetChatCache();
            NetErrorCode errCode = cache.CacheChat(br);
            if (NetErrorCode.ERR_NULL == errCode)
            {
                ChatCache.Chat lastChat = cache.GetLastChat();

                GUIEntityChat eChat = GUISystem.Instance.GetEntity<GUIEntityChat>();
                if (eChat != null)
                    eChat.HandleChat(lastChat);

                GUIEntityBattleMessage eBattleMessage = GUISystem.Instance.GetEntity<GUIEntityBattleMessage>();
                if (eBattleMessage != null)
                    eBattleMessage.HandleChat(lastChat);
            }
            else
            {
                // The message stays empty for every failure except ERR_PLAYER_OFFLINE, and the
                // empty string is still passed to both views.
                string sysMsg = string.Empty;
                if (NetErrorCode.ERR_PLAYER_OFFLINE == errCode)
                    sysMsg = TextDataManager.Instance.GetData(10290);

                GUIEntityChat eChat = GUISystem.Instance.GetEntity<GUIEntityChat>();
                if (eChat != null)
                    eChat.HandleSystemMessage(sysMsg);
                
                GUIEntityBattleMessage eBattleMessage = GUISystem.Instance.GetEntity<GUIEntityBattleMessage>();
                if (eBattleMessage != null)
                    eBattleMessage.HandleSystemMessage(sysMsg);
            }
        }

        /// <summary>
        /// Opens the player info view for the given GUID and fills it with the stats read.
        /// </summary>
        protected void HandlePlayerStats(BinaryReader br)
        {
            uint guid = br.ReadUInt32();
            PlayerStats stats = new PlayerStats();
            stats.Read(br);

            GUIEntityPlayerInfo eInfo = GUISystem.Instance.OpenEntity<GUIEntityPlayerInfo>();
            if (eInfo != null)
                eInfo.SetStats(guid, stats);
        }

        /// <summary>
        /// Reads a length-prefixed UTF-16 announcement and trims it with Utility.TrimString.
        /// </summary>
        protected void HandleAnnouncement(BinaryReader br)
        {
            ushort msgLength = br.ReadUInt16();
            string msg = System.Text.Encoding.Unicode.GetString(br.ReadBytes(msgLength));
            msg = Utility.TrimString(msg);
        }

        /// <summary>
        /// Recharge notice: the amount is added as gold, a first-recharge status still at NULL
        /// moves to NONEED, the record is added to the recharge list, and the views that show
        /// balances or recharge progress refresh.
        /// </summary>
        protected void HandleRecharge(BinaryReader br)
        {
            RechargeInfo info = new RechargeInfo();
            info.Read(br);

            LocalPlayer.Instance.ModifyMoney(CurrencyType.CRT_GOLD, info.mMoney);
            if (LocalPlayer.Instance.GetAccountInfo().mFirstRechargeStatus == Defines.FIRST_RECHARGE_STATUS_NULL)
                LocalPlayer.Instance.GetAccountInfo().mFirstRechargeStatus = Defines.FIRST_RECHARGE_STATUS_NONEED;

            LocalPlayer.Instance.GetRechargeManager().AddRecharge(info);

            GUIEntitySystemBar eSysBar = GUISystem.Instance.GetEntity<GUIEntitySystemBar>();
            if (eSysBar != null)
                eSysBar.RefreshPlayer();
            
            GUIEntitySystemMessage eMsg = GUISystem.Instance.GetEntity<GUIEntitySystemMessage>();
            if (eMsg != null)
                eMsg.Pop(TextDataManager.Instance.GetData(10162), Defines.SystemMessageNormal, true);

            GUIEntityFirstRecharge eFirstRecharge = GUISystem.Instance.GetEntity<GUIEntityFirstRecharge>();
            if (eFirstRecharge != null)
                eFirstRecharge.Refresh();

            GUIEntityEvent eEvent = GUISystem.Instance.GetEntity<GUIEntityEvent>();
            if (eEvent != null)
            {
                GUIEntityEvent.EventPanelRechargeAccumulate ePanel = eEvent.GetPanel<GUIEntityEvent.EventPanelRechargeAccumulate>();
                if (ePanel != null)
                    ePanel.Refresh();
            }
        }

        /// <summary>
        /// Leaderboard page: the period flag, board type and page number come first, then a
        /// two-byte item count and the items. The player's own rank follows only for the current
        /// period.
        /// </summary>
        protected void HandleLeaderboardGet(BinaryReader br)
        {
            ushort prev = br.ReadUInt16();
            ushort type = br.ReadUInt16();
            ushort page = br.ReadUInt16();

            List<LeaderboardItem> items = new List<LeaderboardItem>();
            ushort size = br.ReadUInt16();
            for (ushort i = 0; i < size; ++i)
            {
                LeaderboardItem item = new LeaderboardItem();
                item.Read(br);
                items.Add(item);
            }

            ushort rankMe = 0;
            // Only the current period (prev 0) adds this player's own rank after the items. For
            // the previous period rankMe stays 0.
            if (0 == prev)
                rankMe = br.ReadUInt16();

            GUIEntityLeaderboard eLeaderboard = GUISystem.Instance.GetEntity<GUIEntityLeaderboard>();
            if (eLeaderboard != null)
            {
                // The period, type and page are passed along so the view can place the items, and
                // the view's own rank is set only for the current period.
                eLeaderboard.SetPage(prev, type, page, items);
                if (0 == prev)
                    eLeaderboard.SetMyRank(rankMe);
            }

            GUIEntityEvent eEvent = GUISystem.Instance.GetEntity<GUIEntityEvent>();
            if (eEvent != null)
            {
                GUIEntityEvent.EventPanelRechargeLeaderboard ePanel = eEvent.GetPanel<GUIEntityEvent.EventPanelRechargeLeaderboard>();
                // The recharge leaderboard panel gets the same items and rank, which is 0 for the
                // previous period.
                if (ePanel != null)
                    ePanel.HandleReceiveLeaderboard(items, rankMe);
            }
        }

        /// <summary>
        /// The category indexes the reward-received flags directly and marks that category as
        /// claimed, then the previous-period group and the notification markers refresh.
        /// </summary>
        protected void HandleLeaderboardRewardReceive(BinaryReader br)
        {
            ushort category = br.ReadUInt16();

            LocalPlayer.Instance.GetPlayerInfo().mLeaderboardInfo.mRewardReceived[category] = true;

            GUIEntityLeaderboard eLeaderboard = GUISystem.Instance.GetEntity<GUIEntityLeaderboard>();
            if (eLeaderboard != null)
            {
                eLeaderboard.RefreshPrevGroup();
                eLeaderboard.RefreshNotification();
            }

            GUIEntitySystemBar eSystemBar = GUISystem.Instance.GetEntity<GUIEntitySystemBar>();
            if (eSystemBar != null)
                eSystemBar.RefreshNotification();

            GUIEntitySystemMessage eMsg = GUISystem.Instance.GetEntity<GUIEntitySystemMessage>();
            if (eMsg != null)
                eMsg.Pop(TextDataManager.Instance.GetData(10161), Defines.SystemMessageNormal, true);
        }

        /// <summary>
        /// Stores the next daily reset time and reloads the whole leaderboard info block, so
        /// counters that HandleBattleResult had been raising locally are replaced by the server's
        /// values.
        /// </summary>
        protected void HandleLeaderboardResetDaily(BinaryReader br)
        {
            mServerInfo.mLeaderboardResetTimeDaly = br.ReadInt64();
            LocalPlayer.Instance.GetPlayerInfo().mLeaderboardInfo.Read(br);

            GUIEntityLeaderboard eLeaderboard = GUISystem.Instance.GetEntity<GUIEntityLeaderboard>();
            if (eLeaderboard != null)
            {
                eLeaderboard.RefreshItemMe();
                eLeaderboard.RefreshPrevGroup();
                eLeaderboard.RefreshNotification();
            }

            GUIEntitySystemBar eSystemBar = GUISystem.Instance.GetEntity<GUIEntitySystemBar>();
            if (eSystemBar != null)
                eSystemBar.RefreshNotification();
        }

        /// <summary>
        /// Monthly counterpart, storing the monthly reset time and reloading the same block.
        /// </summary>
        protected void HandleLeaderboardResetMonthly(BinaryReader br)
        {
            mServerInfo.mLeaderboardResetTimeMonthly = br.ReadInt64();
            LocalPlayer.Instance.GetPlayerInfo().mLeaderboardInfo.Read(br);

            GUIEntityLeaderboard eLeaderboard = GUISystem.Instance.GetEntity<GUIEntityLeaderboard>();
            if (eLeaderboard != null)
            {
                eLeaderboard.RefreshItemMe();
                eLeaderboard.RefreshPrevGroup();
                eLeaderboard.RefreshNotification();
            }

            GUIEntitySystemBar eSystemBar = GUISystem.Instance.GetEntity<GUIEntitySystemBar>();
            if (eSystemBar != null)
                eSystemBar.RefreshNotification();
        }

        /// <summary>
        /// Stores the 32-bit wealth value; nothing is refreshed.
        /// </summary>
        protected void HandleWealthUpdate(BinaryReader br)
        {
            LocalPlayer.Instance.GetPlayerInfo().mWealth = br.ReadUInt32();
        }

        /// <summary>
        /// Stores the two-byte nameplate and tells the stats view.
        /// </summary>
        protected void HandleNameplateUpdate(BinaryReader br)
        {
            LocalPlayer.Instance.GetPlayerInfo().mNameplate = br.ReadUInt16();

            GUIEntityPlayerStats ePlayerStats = GUISystem.Instance.GetEntity<GUIEntityPlayerStats>();
            if (ePlayerStats != null)
                ePlayerStats.HandleNameplateUpdate();
        }

        /// <summary>
        /// Clears and rebuilds the quest list from a count-prefixed list.
        /// </summary>
        protected void HandleQuestsGet(BinaryReader br)
        {
            LocalPlayer.Instance.GetQuestManager().Clear();
            uint nNumCount = br.ReadUInt32();
            for (uint i = 0; i < nNumCount; ++i)
            {
                QuestInstance instance = new QuestInstance();
                instance.Read(br);
                Quest quest = new Quest(instance);
                LocalPlayer.Instance.GetQuestManager().StoreQuest(quest);
            }           
        }

        /// <summary>
        /// A newly added quest triggers at most one notice: a ready message when it is not
        /// completed but progress equals the goal, or a reward display when it arrives completed.
        /// </summary>
        protected void HandleQuestAdd(BinaryReader br)
        {
            QuestInstance instance = new QuestInstance();
            instance.Read(br);
            Quest quest = new Quest(instance);
            LocalPlayer.Instance.GetQuestManager().StoreQuest(quest);

            // 就绪状态
            QuestData prototype = QuestDataManager.Instance.GetData(instance.mKind);
            if (!instance.mCompleted && quest.GetInstance().mProgression == prototype.mObjective.mGoal)
            {
                // The ready message goes to the battle message view when one exists, which keeps
                // it inside the battle screen; otherwise it becomes a system message.
                GUIEntityBattleMessage eMsg = GUISystem.Instance.GetEntity<GUIEntityBattleMessage>();
                if (eMsg != null)
                    eMsg.HandleSystemMessage(TextDataManager.Instance.GetData(15069));
                else
                {
                    GUIEntitySystemMessage eMsg1 = GUISystem.Instance.GetEntity<GUIEntitySystemMessage>();
                    if (eMsg1 != null)
                        eMsg1.Pop(TextDataManager.Instance.GetData(15069), Defines.SystemMessageNormal, true);
                }
            }
            else if (instance.mCompleted)
            {
                GUIEntityRewardNotify eReward = GUISystem.Instance.OpenEntity<GUIEntityRewardNotify>();
                if (eReward != null)
                    eReward.HandleReward(new Reward[] { prototype.mReward });
            }

            GUIEntityQuest eQuest = GUISystem.Instance.GetEntity<GUIEntityQuest>();
            if (eQuest != null)
                eQuest.Refresh();
        }

        /// <summary>
        /// The update is compared with the stored copy so notices fire only on a change. With a
        /// goal of 10, stored progress 9 and new progress 10 give one ready message, and the next
        /// update starts from a stored 10 and gives none.
        /// </summary>
        protected void HandleQuestUpdate(BinaryReader br)
        {
            QuestInstance instance = new QuestInstance();
            instance.Read(br);
            Quest quest = LocalPlayer.Instance.GetQuestManager().GetQuest(instance.mKind);
            if (quest != null)
            {
                QuestData prototype = QuestDataManager.Instance.GetData(instance.mKind);
                // 就绪状态
                if (!instance.mCompleted && quest.GetInstance().mProgression != prototype.mObjective.mGoal && instance.mProgression == prototype.mObjective.mGoal)
                {
                    GUIEntityBattleMessage eMsg = GUISystem.Instance.GetEntity<GUIEntityBattleMessage>();
                    if (eMsg != null)
                        eMsg.HandleSystemMessage(TextDataManager.Instance.GetData(15069));
                    else
                    {
                        GUIEntitySystemMessage eMsg1 = GUISystem.Instance.GetEntity<GUIEntitySystemMessage>();
                        if (eMsg1 != null)
                            eMsg1.Pop(TextDataManager.Instance.GetData(15069), Defines.SystemMessageNormal, true);
                    }
                }
                else if (!quest.GetInstance().mCompleted && instance.mCompleted)
                {
                    GUIEntityRewardNotify eReward = GUISystem.Instance.OpenEntity<GUIEntityRewardNotify>();
                    if (eReward != null)
                        eReward.HandleReward(new Reward[] { prototype.mReward });
                }
                // Only these three fields are copied into the stored instance, and only after the
                // comparisons above, which need the old values.
                quest.GetInstance().mResetTime = instance.mResetTime;
                quest.GetInstance().mProgression = instance.mProgression;
                quest.GetInstance().mCompleted = instance.mCompleted;
            }

            GUIEntityQuest eQuest = GUISystem.Instance.GetEntity<GUIEntityQuest>();
            if (eQuest != null)
                eQuest.Refresh();
        }

        /// <summary>
        /// Stores the sign time and count, then shows the rewards whose record is looked up by the
        /// updated count, so the rewards match the sign just made.
        /// </summary>
        protected void HandleSign(BinaryReader br)
        {
            LocalPlayer.Instance.GetPlayerInfo().mSignTime = br.ReadInt64();
            LocalPlayer.Instance.GetPlayerInfo().mSignTimes = br.ReadUInt16();
            GUIEntityRewardNotify eNotify = GUISystem.Instance.OpenEntity<GUIEntityRewardNotify>();
            if(eNotify != null)
            {
                SignData data = SignDataManager.Instance.GetData(LocalPlayer.Instance.GetPlayerInfo().mSignTimes);
                eNotify.HandleReward(data.mRewards.ToArray());
            }

            GUIEntitySign eSign = GUISystem.Instance.GetEntity<GUIEntitySign>();
            if (eSign != null)
                eSign.Refresh();
        }

        /// <summary>
        /// Batched mail list. The head flag clears the mailbox, and the mail views refresh only
        /// when the tail arrives, after the full list is stored.
        /// </summary>
        protected void HandleMailsGet(BinaryReader br)
        {
            NetPacketBatchFlags nBatchFlags = (NetPacketBatchFlags)br.ReadUInt32();
            if ((nBatchFlags & NetPacketBatchFlags.NPBF_HEAD) != 0)
                LocalPlayer.Instance.GetMailManager().ClearMails();

            uint num = br.ReadUInt32();
            for (uint i = 0; i < num; ++i)
            {
                MailInstance mail = new MailInstance();
                mail.Read(br);
                LocalPlayer.Instance.GetMailManager().AddMail(mail);
            }

            if ((nBatchFlags & NetPacketBatchFlags.NPBF_TAIL) != 0)
            {
                GUIEntityMail eMail = GUISystem.Instance.GetEntity<GUIEntityMail>();
                if (eMail != null)
                    eMail.Refresh();

                GUIEntitySocialBar eSocialBar = GUISystem.Instance.GetEntity<GUIEntitySocialBar>();
                if (eSocialBar != null)
                    eSocialBar.RefreshMail();
            }
        }

        /// <summary>
        /// Sets the read flag of a known mail to the value sent and refreshes the mail views; an
        /// unknown mail is ignored.
        /// </summary>
        protected void HandleMailRead(BinaryReader br)
        {
            ulong guid = br.ReadUInt64();
            bool read = br.ReadBoolean();

            MailInstance mail = LocalPlayer.Instance.GetMailManager().GetMail(guid);
            if (mail != null)
            {
                mail.mRead = read;

                GUIEntityMail eMail = GUISystem.Instance.GetEntity<GUIEntityMail>();
                if (eMail != null)
                    eMail.Refresh();

                GUIEntitySocialBar eSocialBar = GUISystem.Instance.GetEntity<GUIEntitySocialBar>();
                if (eSocialBar != null)
                    eSocialBar.RefreshMail();
            }
        }

        /// <summary>
        /// Attachments are shown from the stored mail before it is removed, then the mail views
        /// refresh without it.
        /// </summary>
        protected void HandleMailAttachmentsReceive(BinaryReader br)
        {
            ulong guid = br.ReadUInt64();

            MailInstance mail = LocalPlayer.Instance.GetMailManager().GetMail(guid);
            if (mail != null)
            {
                GUIEntityRewardNotify eReward = GUISystem.Instance.OpenEntity<GUIEntityRewardNotify>();
                if (eReward != null)
                    eReward.HandleReward(mail.mAttachments);

                LocalPlayer.Instance.GetMailManager().RemoveMail(guid);

                GUIEntityMail eMail = GUISystem.Instance.GetEntity<GUIEntityMail>();
                if (eMail != null)
                    eMail.Refresh();

                GUIEntitySocialBar eSocialBar = GUISystem.Instance.GetEntity<GUIEntitySocialBar>();
                if (eSocialBar != null)
                    eSocialBar.RefreshMail();
            }
        }

        /// <summary>
        /// Marks the gift pack as bought and shows the rewards of the kind named by
        /// GIFT_PACK_AVAILABLE_KIND; the packet body is not read.
        /// </summary>
        protected void HandleGiftPackPurchase(BinaryReader br)
        {
            LocalPlayer.Instance.GetPlayerInfo().mGiftPackPurchased = true;

            GiftPackData prototype = GiftPackDataManager.Instance.GetData(Defines.GIFT_PACK_AVAILABLE_KIND);
            if (prototype != null)
            {
                GUIEntityRewardNotify eNotify = GUISystem.Instance.OpenEntity<GUIEntityRewardNotify>();
                if (eNotify != null)
                    eNotify.HandleReward(prototype.mRewards);
            }
        }

        /// <summary>
        /// Batched recharge history, cleared on the head packet like the other batched lists.
        /// </summary>
        protected void HandleRechargesGet(BinaryReader br)
        {
            NetPacketBatchFlags nBatchFlags = (NetPacketBatchFlags)br.ReadUInt32();
            if ((nBatchFlags & NetPacketBatchFlags.NPBF_HEAD) != 0)
                LocalPlayer.Instance.GetRechargeManager().Clear();

            uint num = br.ReadUInt32();
            for (uint i = 0; i < num; ++i)
            {
                RechargeInfo info = new RechargeInfo();
                info.Read(br);
                LocalPlayer.Instance.GetRechargeManager().AddRecharge(info);
            }

            if ((nBatchFlags & NetPacketBatchFlags.NPBF_TAIL) != 0)
            {

            }
        }

        /// <summary>
        /// Stores the login-day count and refreshes the login-bonus panel if the event view shows
        /// it.
        /// </summary>
        protected void HandleLoginDaysUpdate(BinaryReader br)
        {
            ushort days = br.ReadUInt16();
            LocalPlayer.Instance.GetPlayerInfo().mLoginDays = days;

            GUIEntityEvent eEvent = GUISystem.Instance.GetEntity<GUIEntityEvent>();
            if (eEvent != null)
            {
                GUIEntityEvent.EventPanelLoginBonus ePanel = eEvent.GetPanel<GUIEntityEvent.EventPanelLoginBonus>();
                if (ePanel != null)
                    ePanel.Refresh();
            }
        }

        /// <summary>
        /// The mask replaces the whole received mask as the server sends it rather than being
        /// merged with the old one, and the rewards shown come from the bonus kind read first.
        /// </summary>
        protected void HandleLoginBonusReceive(BinaryReader br)
        {
            uint kind = br.ReadUInt32();
            uint mask = br.ReadUInt32();

            LocalPlayer.Instance.GetPlayerInfo().mLoginBonusReceived = mask;

            LoginBonusData prototype = LoginBonusDataManager.Instance.GetData(kind);
            if (prototype != null)
            {
                GUIEntityRewardNotify eNotify = GUISystem.Instance.OpenEntity<GUIEntityRewardNotify>();
                if (eNotify != null)
                    eNotify.HandleReward(prototype.mRewards);
            }
        }

        /// <summary>
        /// Stores the receive time and shows the rewards of the default online-bonus kind.
        /// </summary>
        protected void HandleOnlineBonusReceive(BinaryReader br)
        {
            long time = br.ReadInt64();
            LocalPlayer.Instance.GetPlayerInfo().mOnlineBonusReceiveTime = time;

            OnlineBonusData prototype = OnlineBonusDataManager.Instance.GetData(Defines.ONLINE_BONUS_DEFAULT_KIND);
            if (prototype != null)
            {
                GUIEntityRewardNotify eNotify = GUISystem.Instance.OpenEntity<GUIEntityRewardNotify>();
                if (eNotify != null)
                    eNotify.HandleReward(prototype.mRewards);
            }
        }

        /// <summary>
        /// Stores the receive time and shows the rewards of the default daily recharge bonus kind.
        /// </summary>
        protected void HandleRechargeDailyBonusReceive(BinaryReader br)
        {
            long time = br.ReadInt64();
            LocalPlayer.Instance.GetPlayerInfo().mRechargeDailyBonusReceiveTime = time;

            RechargeDailyBonusData prototype = RechargeDailyBonusDataManager.Instance.GetData(Defines.RECHARGE_DAILY_BONUS_DEFAULT_KIND);
            if (prototype != null)
            {
                GUIEntityRewardNotify eNotify = GUISystem.Instance.OpenEntity<GUIEntityRewardNotify>();
                if (eNotify != null)
                    eNotify.HandleReward(prototype.mRewards);
            }
        }

        /// <summary>
        /// Same pattern as the login bonus: the mask replaces the stored one and the kind selects
        /// the rewards shown.
        /// </summary>
        protected void HandleRechargeAccumulateBonusReceive(BinaryReader br)
        {
            uint kind = br.ReadUInt32();
            uint mask = br.ReadUInt32();

            LocalPlayer.Instance.GetPlayerInfo().mRechargeAccumulateBonusReceived = mask;

            RechargeAccumulateBonusData prototype = RechargeAccumulateBonusDataManager.Instance.GetData(kind);
            if (prototype != null)
            {
                GUIEntityRewardNotify eNotify = GUISystem.Instance.OpenEntity<GUIEntityRewardNotify>();
                if (eNotify != null)
                    eNotify.HandleReward(prototype.mRewards);
            }
        }

        /// <summary>
        /// Raffle reply: a validity flag, one Reward, then point total, draw count, free draws and
        /// last free time, read in that order. The counters overwrite the player info and the
        /// reward goes to the raffle panel.
        /// </summary>
        protected void HandleRaffle(BinaryReader br)
        {
            bool valid = br.ReadBoolean();
            Reward reward = new Reward();
            reward.Read(br);
            uint point = br.ReadUInt32();
            uint times = br.ReadUInt32();
            uint freeTimes = br.ReadUInt32();
            long freeLast = br.ReadInt64();

            uint pointCost = point <= 0 ? 0 : point - LocalPlayer.Instance.GetPlayerInfo().mRafflePoint;

            LocalPlayer.Instance.GetPlayerInfo().mRafflePoint = point;
            LocalPlayer.Instance.GetPlayerInfo().mRaffleTimes = times;
            LocalPlayer.Instance.GetPlayerInfo().mRaffleFreeTimes = freeTimes;
            LocalPlayer.Instance.GetPlayerInfo().mRaffleLastFreeTime = freeLast;

            GUIEntityEvent eEvent = GUISystem.Instance.GetEntity<GUIEntityEvent>();
            if (eEvent != null)
            {
                GUIEntityEvent.EventPanelRaffle ePanel = eEvent.GetPanel<GUIEntityEvent.EventPanelRaffle>();
                if (ePanel != null)
                    ePanel.HandleRaffleReward(reward);
            }
        }

        /// <summary>
        /// Removes the rent view and shows one reward per weapon listed in
        /// GUIEntityWeaponRent.Weapons, each with count 1; the packet body is not read.
        /// </summary>
        protected void HandleWeaponRent(BinaryReader br)
        {
            GUISystem.Instance.RemoveEntity<GUIEntityWeaponRent>();

            // The array length comes from the client-side weapon list, so changing that list
            // changes what is shown here.
            Reward[] rewards = new Reward[GUIEntityWeaponRent.Weapons.Length];
            for (int i = 0; i < rewards.Length; ++i)
            {
                rewards[i] = new Reward();
                rewards[i].mType = 2;
                rewards[i].mData[0] = GUIEntityWeaponRent.Weapons[i];
                rewards[i].mData[1] = 1;
            }

            GUIEntityRewardNotify eNotify = GUISystem.Instance.OpenEntity<GUIEntityRewardNotify>();
            if (eNotify != null)
                eNotify.HandleReward(rewards);
        }

        /// <summary>
        /// Stamps the time of the latest packet; OnReceive calls this after every dispatch.
        /// </summary>
        protected void HandleServerReply()
        {
            mLastReplyTime = UnityEngine.Time.realtimeSinceStartup;
        }

        /// <summary>
        /// Same teardown as a disconnect in the hall or battle: every proxy is dropped, the stage
        /// returns to login and text 10108 is shown.
        /// </summary>
        protected void HandleTimeOut()
        {
            ServerProxyManager.Instance.DisconnectAll();
            StageManager.Instance.SetCurrentStage<StageLogin>();
            MessageboxManager.Instance.Show(TextDataManager.Instance.GetData(10108), Messagebox.Buttons.None);            
        }

        /// <summary>
        /// Fires when more seconds than CONNECTION_TIME_OUT have passed since the last packet. If
        /// the limit were 30, a last reply at 100.0 would trigger at a check made at 130.1 but not
        /// at 130.0.
        /// </summary>
        protected void TimeOutCheck()
        {
            if (UnityEngine.Time.realtimeSinceStartup - mLastReplyTime > Defines.CONNECTION_TIME_OUT)
            {
                HandleTimeOut();
                UnityEngine.Debug.Log("Time is out, connection break");
            }
        }

        /// <summary>
        /// Resets the reply time and sets the gate, but only on Android or iPhone; elsewhere this
        /// does nothing and no timeout is checked.
        /// </summary>
        public void StartTimeOutCheck()
        {
            if (UnityEngine.Application.platform == RuntimePlatform.Android || UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer)
            {
                // The reply time is reset before the gate opens so the gap since an older packet
                // cannot cause an immediate timeout.
                mLastReplyTime = UnityEngine.Time.realtimeSinceStartup;
                mTimeoutCheckFlag = true;
            }
        }

        /// <summary>
        /// Only lowers the gate; the reply time is left as it was and is reset the next time
        /// StartTimeOutCheck runs.
        /// </summary>
        public void StopTimeOutCheck()
        {
            mTimeoutCheckFlag = false;
        }
    }
}
