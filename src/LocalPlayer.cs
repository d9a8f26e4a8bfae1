/*
 * Holds one shared in-memory copy of the signed-in player's account, player, inventory, social and
 * battle data, and works out reward and availability states from it. Other code reaches it through
 * Instance and reads or replaces its parts through getters and setters; Reset swaps most parts for
 * fresh empty objects. Most reward checks compare timestamps and bit masks stored in PlayerInfo
 * with the world server proxy's current time and time zone, and fall back to a fixed answer when
 * no proxy exists. Skin queries join the skin apply records with the depot and the static skin
 * data tables to find what a character wears.
 */
using System;
using System.Collections.Generic;

namespace CS
{
	public class LocalPlayer
	{
		/// <summary>
		/// Built once when the type is first used; with the private constructor this is the only
		/// instance, so LocalPlayer.Instance and this are the same object inside every method here.
		/// </summary>
		private static readonly LocalPlayer instance = new LocalPlayer();

		// state
		protected PlayerState mState;
		/// <summary>
		/// State and battle state change only through their setters and Reset; this class itself
		/// never reads them.
		/// </summary>
		protected PlayerBattleState mBattleState;
		/// <summary>
		/// Set only through SetNoticePopped and cleared by Reset.
		/// </summary>
		protected bool mNoticePopped;

		// data
		protected DUID mDUID = new DUID(Defines.INVALID_SERVER_ID, Defines.INVALID_ID);
		protected AccountInfo mAccountInfo = new AccountInfo();
		protected PlayerInfo mPlayerInfo = new PlayerInfo();
		protected CharacterManager mCharacterMgr = new CharacterManager();
		protected CharacterSkinManager mCharacterSkinMgr = new CharacterSkinManager();
		protected Depot mDepot = new Depot();
		protected SkinApplyManager mSkinApplyMgr = new SkinApplyManager();
		protected Social mSocial = new Social();
		protected Party mParty = new Party();
		protected ChatCache mChatCache = new ChatCache();
		protected QuestManager mQuestManager = new QuestManager();
		protected MailManager mMailMgr = new MailManager();
		protected RechargeManager mRechargeMgr = new RechargeManager();

		/// <summary>
		/// Starts at BM_COUNT, but Reset sets it to BM_SURVIVAL_SOLO, so the value before any Reset
		/// differs from the value after one.
		/// </summary>
		protected BattleMode mPreferedBattleMode = BattleMode.BM_COUNT;
		protected BattleServerInfo mBattleServerInfo = new BattleServerInfo();
		protected uint mBattleID = Defines.INVALID_ID;
		protected BattleInfo mBattle = new BattleInfo();
		protected BattleReportManager mBattleReportMgr = new BattleReportManager();
		protected NotificationManager mNotificationMgr = new NotificationManager();
		protected CachedLocalPlayerInfo mCachedInfo = new CachedLocalPlayerInfo();

		private LocalPlayer()
		{

		}

		public static LocalPlayer Instance
		{
			get
			{
				return instance;
			}
		}

		/// <summary>
		/// Replaces state and data with fresh objects, but mCharacterMgr, mCharacterSkinMgr and
		/// mCachedInfo are not replaced, so their contents survive a Reset.
		/// </summary>
		public void Reset()
		{
			mState = PlayerState.PS_NONE;
			mBattleState = PlayerBattleState.PBS_NONE;
			mDUID = new DUID(Defines.INVALID_SERVER_ID, Defines.INVALID_ID);
			mAccountInfo = new AccountInfo();
			mPlayerInfo = new PlayerInfo();
			mDepot = new Depot();
			mSkinApplyMgr = new SkinApplyManager();
			mSocial = new Social();
			mParty = new Party();
			mChatCache = new ChatCache();
			mQuestManager = new QuestManager();
			mMailMgr = new MailManager();
			mRechargeMgr = new RechargeManager();
			mPreferedBattleMode = BattleMode.BM_SURVIVAL_SOLO;
			mBattleServerInfo = new BattleServerInfo();
			mBattleID = Defines.INVALID_ID;
			mBattle = new BattleInfo();
			mBattleReportMgr = new BattleReportManager();
			mNotificationMgr = new NotificationManager();
			mNoticePopped = false;
		}

		public PlayerState GetState()
		{
			return mState;
		}

		public void SetState(PlayerState ps)
		{
			mState = ps;
		}

		public PlayerBattleState GetBattleState()
		{
			return mBattleState;
		}

		public void SetBattleState(PlayerBattleState bs)
		{
			mBattleState = bs;
		}
		
		public DUID GetDUID()
		{
			return mDUID;
		}
		#region Account

		public AccountInfo GetAccountInfo()
		{
			return mAccountInfo;
		}

		public void SetAccountInfo(AccountInfo info)
		{
			mAccountInfo = info;
		}

		public long GetAccountCreateTime()
		{
			return mAccountInfo.mCreateTime;
		}

		public void SetAccountCreateTime(long t)
		{
			mAccountInfo.mCreateTime = t;
		}

		public long GetLastLoginTime()
		{
			return mAccountInfo.mLastLoginTime;
		}

		public void SetLastLoginTime(long t)
		{
			mAccountInfo.mLastLoginTime = t;
		}

		public long GetLastLogoutTime()
		{
			return mAccountInfo.mLastLogoutTime;
		}

		public void SetLastLogoutTime(long t)
		{
			mAccountInfo.mLastLogoutTime = t;
		}

		public QQBlueVipInfo GetQQBlueVipInfo()
		{
			return mAccountInfo.mQQBlueVipInfo;
		}

		public QQYellowVipInfo GetQQYellowVipInfo()
		{
			return mAccountInfo.mQQYellowVipInfo;
		}

		#endregion

		#region Player

		public PlayerInfo GetPlayerInfo()
		{
			return mPlayerInfo;
		}

		public void SetPlayerInfo(PlayerInfo info)
		{
			mPlayerInfo = info;
		}

		public long GetPlayerCreateTime()
		{
			return mPlayerInfo.mCreateTime;
		}

		public void SetPlayerCreateTime(long t)
		{
			mPlayerInfo.mCreateTime = t;
		}

		/// <summary>
		/// Currencies below CRT_COUNT index the per-player money array; CRT_GOLD can only reach its
		/// branch when it is not below CRT_COUNT, and it then reads the account-wide balance. Any
		/// other value returns 0.
		/// </summary>
		public long GetMoney(CurrencyType currency)
		{
			long money = 0;
			if (currency < CurrencyType.CRT_COUNT)
			{
				money = mPlayerInfo.mMoney[(ushort)currency];
			}
			else if (currency == CurrencyType.CRT_GOLD)
			{
				money = mAccountInfo.mMoney;
			}
			return money;
		}

		/// <summary>
		/// Uses the same currency split as GetMoney; a currency matching neither branch changes no
		/// balance, yet the chest and store windows are still told to redraw their money display if
		/// they exist.
		/// </summary>
		public void ModifyMoney(CurrencyType currency, long diff)
		{
			if (currency < CurrencyType.CRT_COUNT)
			{
				mPlayerInfo.mMoney[(ushort)currency] += diff;
			}
			else if (currency == CurrencyType.CRT_GOLD)
			{
				mAccountInfo.mMoney += diff;
			}

			GUIEntityChest entityChest = GUISystem.Instance.GetEntity<GUIEntityChest>();
			if (entityChest != null)
			{
				entityChest.SetMoneyShow();
			}

			GUIEntityStore entityStore = GUISystem.Instance.GetEntity<GUIEntityStore>();
			if (entityStore != null)
			{
				entityStore.SetMoneyShow();
			}
		}

		/// <summary>
		/// A first recharge status of 1 means receivable, 2 means received, and any other value
		/// means unreceivable.
		/// </summary>
		public RewardStatus GetFirstRechargeRewardStatus()
		{
			RewardStatus status = RewardStatus.RTS_UNRECEIVABLE;
			if (LocalPlayer.Instance.GetAccountInfo().mFirstRechargeStatus == 1)
			{
				status = RewardStatus.RTS_RECEIVABLE;
			}
			else if (LocalPlayer.Instance.GetAccountInfo().mFirstRechargeStatus == 2)
			{
				status = RewardStatus.RTS_RECEIVED;
			}
			return status;
		}

		/// <summary>
		/// The stored daily count is valid only while the last zombie battle time falls on the
		/// current server day; otherwise, or when there is no proxy, the answer is 0.
		/// </summary>
		public uint GetBattleZombieTimesDaily()
		{
			WorldServerProxy proxy = ServerProxyManager.Instance.GetWorldServerProxy();
			if (proxy != null && Utility.IsSameDay(mPlayerInfo.mBattleZombieTime, proxy.GetRealTime(), proxy.GetTimeZone()))
			{
				return mPlayerInfo.mBattleZombieTimesDaily;
			}
			return 0;
		}

		/// <summary>
		/// Starts from a price of 0 silver, which is returned for unknown chest types and for
		/// normal chests when there is no proxy.
		/// </summary>
		public KeyValuePair<CurrencyType, long> GetChestPrice(ChestData chest)
		{
			KeyValuePair<CurrencyType, long> price = new KeyValuePair<CurrencyType, long>(CurrencyType.CRT_SILVER, 0);
			if (chest.mType == (ushort)ChestType.CT_NORMAL)
			{
				WorldServerProxy proxy = ServerProxyManager.Instance.GetWorldServerProxy();
				if (proxy != null)
				{
					long t = mPlayerInfo.mChestPurchaseTime0;
					ushort n = mPlayerInfo.mChestPurchaseTimesDaily0;
					long now = proxy.GetRealTime();
					// A purchase count from an earlier day no longer applies, so pricing restarts
					// from the base price.
					if (!Utility.IsSameDay(t, now, proxy.GetTimeZone()))
					{
						n = 0;
					}
					// Price is base times growth to the power of today's purchases, capped at the
					// third entry. For example, with entries 100, 2, 3 and five purchases today,
					// the power is min(5, 3) = 3, so the price is 100 * 2^3 = 800; the cast to
					// long truncates any fraction.
					long price0 = (long)(chest.mPrice[0] * Math.Pow(chest.mPrice[1], Math.Min(n, chest.mPrice[2])));
					price = new KeyValuePair<CurrencyType, long>(CurrencyType.CRT_SILVER, price0);
				}
			}
			else if (chest.mType == (ushort)ChestType.CT_PREMIUM)
			{
				// Premium chests cost gold at the flat first entry, with no daily growth.
				price = new KeyValuePair<CurrencyType, long>(CurrencyType.CRT_GOLD, (long)chest.mPrice[0]);
			}
			return price;
		}

		public QQBlueVipRewardInfo GetQQBlueVipRewardInfo()
		{
			return mPlayerInfo.mQQBlueVipRewardInfo;
		}

		public bool IsQQBlueVipRewardBeginnerReceived()
		{
			return GetQQBlueVipRewardInfo().mBeginnerReceived;
		}

		/// <summary>
		/// Receivable only for a VIP who has not yet taken the one-time beginner reward.
		/// </summary>
		public bool IsQQBlueVipRewardBeginnerReceivable()
		{
			// non-vip
			if (!GetQQBlueVipInfo().mVip)
			{
				return false;
			}

			// already received
			if (IsQQBlueVipRewardBeginnerReceived())
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Received means the last daily claim is on the current server day; with no proxy this
		/// reports received, which makes the matching receivable check false.
		/// </summary>
		public bool IsQQBlueVipRewardDailyReceived()
		{
			WorldServerProxy proxy = ServerProxyManager.Instance.GetWorldServerProxy();
			return proxy == null || Utility.IsSameDay(GetQQBlueVipRewardInfo().mDailyReceiveTime, proxy.GetRealTime(), proxy.GetTimeZone());
		}

		public bool IsQQBlueVipRewardDailyReceivable()
		{
			// non-vip
			if (!GetQQBlueVipInfo().mVip)
			{
				return false;
			}

			// already received
			if (IsQQBlueVipRewardDailyReceived())
			{
				return false;
			}

			return true;
		}

		public bool IsQQBlueVipRewardYearDailyReceived()
		{
			WorldServerProxy proxy = ServerProxyManager.Instance.GetWorldServerProxy();
			return proxy == null || Utility.IsSameDay(GetQQBlueVipRewardInfo().mYearDailyReceiveTime, proxy.GetRealTime(), proxy.GetTimeZone());
		}

		/// <summary>
		/// The yearly reward needs both the VIP and year flags.
		/// </summary>
		public bool IsQQBlueVipRewardYearDailyReceivable()
		{
			// non-vipyear
			if (!GetQQBlueVipInfo().mVip || !GetQQBlueVipInfo().mYear)
			{
				return false;
			}

			// already received
			if (IsQQBlueVipRewardYearDailyReceived())
			{
				return false;
			}

			return true;
		}

		public bool IsQQBlueVipRewardSuperDailyReceived()
		{
			WorldServerProxy proxy = ServerProxyManager.Instance.GetWorldServerProxy();
			return proxy == null || Utility.IsSameDay(GetQQBlueVipRewardInfo().mSuperDailyReceiveTime, proxy.GetRealTime(), proxy.GetTimeZone());
		}

		/// <summary>
		/// The super reward needs both the VIP and super flags.
		/// </summary>
		public bool IsQQBlueVipRewardSuperDailyReceivable()
		{
			// non-vipsuper
			if (!GetQQBlueVipInfo().mVip || !GetQQBlueVipInfo().mSuper)
			{
				return false;
			}

			// already received
			if (IsQQBlueVipRewardSuperDailyReceived())
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Non-VIPs are always unreceivable; for a VIP, any one receivable reward of the four makes
		/// the whole status receivable, otherwise it is received.
		/// </summary>
		public RewardStatus GetQQBlueVipRewardStatus()
		{
			RewardStatus status = RewardStatus.RTS_UNRECEIVABLE;
			if (GetQQBlueVipInfo().mVip)
			{
				if (IsQQBlueVipRewardBeginnerReceivable() || IsQQBlueVipRewardDailyReceivable() || IsQQBlueVipRewardYearDailyReceivable() || IsQQBlueVipRewardSuperDailyReceivable())
				{
					status = RewardStatus.RTS_RECEIVABLE;
				}
				else
				{
					status = RewardStatus.RTS_RECEIVED;
				}
			}
			return status;
		}

		/// <summary>
		/// The yellow VIP checks below mirror the blue VIP ones field for field, reading the yellow
		/// account and reward info.
		/// </summary>
		public QQYellowVipRewardInfo GetQQYellowVipRewardInfo()
		{
			return mPlayerInfo.mQQYellowVipRewardInfo;
		}

		public bool IsQQYellowVipRewardBeginnerReceived()
		{
			return GetQQYellowVipRewardInfo().mBeginnerReceived;
		}
		
		public bool IsQQYellowVipRewardBeginnerReceivable()
		{
			// non-vip
			if (!GetQQYellowVipInfo().mVip)
			{
				return false;
			}
			
			// already received
			if (IsQQYellowVipRewardBeginnerReceived())
			{
				return false;
			}
			
			return true;
		}
		
		public bool IsQQYellowVipRewardDailyReceived()
		{
			WorldServerProxy proxy = ServerProxyManager.Instance.GetWorldServerProxy();
			return proxy == null || Utility.IsSameDay(GetQQYellowVipRewardInfo().mDailyReceiveTime, proxy.GetRealTime(), proxy.GetTimeZone());
		}
		
		public bool IsQQYellowVipRewardDailyReceivable()
		{
			// non-vip
			if (!GetQQYellowVipInfo().mVip)
			{
				return false;
			}
			
			// already received
			if (IsQQYellowVipRewardDailyReceived())
			{
				return false;
			}
			
			return true;
		}

		public bool IsQQYellowVipRewardYearDailyReceived()
		{
			WorldServerProxy proxy = ServerProxyManager.Instance.GetWorldServerProxy();
			return proxy == null || Utility.IsSameDay(GetQQYellowVipRewardInfo().mYearDailyReceiveTime, proxy.GetRealTime(), proxy.GetTimeZone());
		}

		public bool IsQQYellowVipRewardYearDailyReceivable()
		{
			// non-vipyear
			if (!GetQQYellowVipInfo().mVip || !GetQQYellowVipInfo().mYear)
			{
				return false;
			}

			// already received
			if (IsQQYellowVipRewardYearDailyReceived())
			{
				return false;
			}

			return true;
		}

		public bool IsQQYellowVipRewardSuperDailyReceived()
		{
			WorldServerProxy proxy = ServerProxyManager.Instance.GetWorldServerProxy();
			return proxy == null || Utility.IsSameDay(GetQQYellowVipRewardInfo().mSuperDailyReceiveTime, proxy.GetRealTime(), proxy.GetTimeZone());
		}
		
		public bool IsQQYellowVipRewardSuperDailyReceivable()
		{
			// non-vipsuper
			if (!GetQQYellowVipInfo().mVip || !GetQQYellowVipInfo().mSuper)
			{
				return false;
			}
			
			// already received
			if (IsQQYellowVipRewardSuperDailyReceived())
			{
				return false;
			}
			
			return true;
		}

		public RewardStatus GetQQYellowVipRewardStatus()
		{
			RewardStatus status = RewardStatus.RTS_UNRECEIVABLE;
			if (GetQQYellowVipInfo().mVip)
			{
				if (IsQQYellowVipRewardBeginnerReceivable() || IsQQYellowVipRewardDailyReceivable() || IsQQYellowVipRewardYearDailyReceivable() || IsQQYellowVipRewardSuperDailyReceivable())
				{
					status = RewardStatus.RTS_RECEIVABLE;
				}
				else
				{
					status = RewardStatus.RTS_RECEIVED;
				}
			}
			return status;
		}

		public QQGameRewardInfo GetQQGameRewardInfo()
		{
			return mPlayerInfo.mQQGameRewardInfo;
		}

		public bool IsQQGameRewardBeginnerReceived()
		{
			return GetQQGameRewardInfo().mBeginnerReceived;
		}

		/// <summary>
		/// Unlike the VIP rewards, this has no membership condition; only a prior claim blocks it.
		/// </summary>
		public bool IsQQGameRewardBeginnerReceivable()
		{
			// already received
			if (IsQQGameRewardBeginnerReceived())
			{
				return false;
			}
			
			return true;
		}

		public bool IsQQGameRewardDailyReceived()
		{
			WorldServerProxy proxy = ServerProxyManager.Instance.GetWorldServerProxy();
			return proxy == null || Utility.IsSameDay(GetQQGameRewardInfo().mDailyReceiveTime, proxy.GetRealTime(), proxy.GetTimeZone());
		}
		
		public bool IsQQGameRewardDailyReceivable()
		{
			// already received
			if (IsQQGameRewardDailyReceived())
			{
				return false;
			}
			
			return true;
		}

		/// <summary>
		/// Both branches overwrite the starting value, so this status is only ever receivable or
		/// received.
		/// </summary>
		public RewardStatus GetQQGameRewardStatus()
		{
			RewardStatus status = RewardStatus.RTS_UNRECEIVABLE;
			if (LocalPlayer.Instance.IsQQGameRewardBeginnerReceivable() || LocalPlayer.Instance.IsQQGameRewardDailyReceivable())
			{
				status = RewardStatus.RTS_RECEIVABLE;
			}
			else
			{
				status = RewardStatus.RTS_RECEIVED;
			}
			return status;
		}

		/// <summary>
		/// Counts only solo and duo battles; a player stays a beginner while their sum is below
		/// BEGINNER_BATTLES.
		/// </summary>
		public bool IsBeginner()
		{
			return mPlayerInfo.mBattlesSolo + mPlayerInfo.mBattlesDuo < Defines.BEGINNER_BATTLES;
		}

		public CharacterManager GetCharacterManager()
		{
			return mCharacterMgr;
		}

		public bool HasCharacter(uint character)
		{
			return mCharacterMgr.GetCharacter(character) != null;
		}

		public CharacterSkinManager GetCharacterSkinManager()
		{
			return mCharacterSkinMgr;
		}

		public Depot GetDepot()
		{
			return mDepot;
		}

		public SkinApplyManager GetSkinApplyManager()
		{
			return mSkinApplyMgr;
		}

		/// <summary>
		/// A kind with no skin data counts as owned. A kind that is the default skin for any body
		/// type of its own applicable type and kind also counts as owned, since defaults need no
		/// depot item; otherwise at least one depot skin of that kind is needed.
		/// </summary>
		public bool HasSkin(uint kind)
		{
			SkinData skin0 = SkinDataManager.Instance.GetData(kind);
			if (skin0 == null)
			{
				return true;
			}
			for (ushort bt = 0; bt < (ushort)BodyType.BT_COUNT; ++bt)
			{
				SkinData skin = Utility.GetDefaultSkin((SkinApplicableType)skin0.mApplicableType, skin0.mApplicableKind, (BodyType)bt);
				if (skin != null && skin.mKind == kind)
				{
					return true;
				}
			}

			if (mDepot.GetSkinsByKind(kind).Count != 0)
			{
				return true;
			}
			
			return false;
		}

		/// <summary>
		/// Returns the first apply record for the character whose depot skin has data with the
		/// given applicable type and kind, or null. Records whose skin is missing from the depot or
		/// has no data are skipped.
		/// </summary>
		public Skin GetSkinApplying(uint character, SkinApplicableType type, uint kind)
		{
			Skin skinApplying = null;
			foreach (SkinApply sa in mSkinApplyMgr.GetSkins())
			{
				if (sa.mCharacter != character)
				{
					continue;
				}
				Skin s1 = mDepot.GetSkin(sa.mSkin);
				if (s1 != null)
				{
					SkinData data = SkinDataManager.Instance.GetData(s1.GetInstance().mStats.mKind);
					if (data != null && data.mApplicableType == (ushort)type && data.mApplicableKind == kind)
					{
						skinApplying = s1;
						break;
					}
				}
			}
			return skinApplying;
		}

		/// <summary>
		/// With no applied skin in that slot, falls back to the default skin for the body type of
		/// the character's default character skin, or BT_DEFAULT when the character has no unit
		/// data; returns INVALID_KIND when no default exists either.
		/// </summary>
		public uint GetSkinKindApplying(uint character, SkinApplicableType type, uint kind)
		{
			uint skin = Defines.INVALID_KIND;

			Skin skinApplying = GetSkinApplying(character, type, kind);
			if (skinApplying != null)
			{
				skin = skinApplying.GetInstance().mStats.mKind;
			}

			if (skin == Defines.INVALID_KIND)
			{
				BodyType bt = BodyType.BT_DEFAULT;
				UnitData ud = UnitDataManager.Instance.GetData(character);
				if (ud != null)
				{
					CharacterSkinData csd = CharacterSkinDataManager.Instance.GetData(ud.mDefaultSkin);
					bt = (BodyType)csd.mBodyType;
				}
				SkinData s2 = Utility.GetDefaultSkin(type, kind, bt);
				if (s2 != null)
				{
					skin = s2.mKind;
				}
			}

			return skin;
		}

		/// <summary>
		/// Lists kinds in apply record order, leaving out records whose skin is not in the depot.
		/// </summary>
		public List<uint> GetSkinKindsApplying(uint character)
		{
			List<uint> kinds = new List<uint>();

			foreach (SkinApply sa in mSkinApplyMgr.GetSkins())
			{
				if (sa.mCharacter != character)
				{
					continue;
				}
				Skin s = mDepot.GetSkin(sa.mSkin);
				if (s != null)
				{
					kinds.Add(s.GetInstance().mStats.mKind);
				}
			}
			
			return kinds;
		}

		public void ApplySkin(uint character, SkinApplicableType applicableType, uint applicableKind, uint skinID)
		{
			Skin skinApplying = null;

			// Repeats until no applied skin remains in the slot, so several records for the same
			// character, type and kind are all removed; the loop ends only when UnapplySkin
			// removes each match it is given.
			do
			{
				skinApplying = GetSkinApplying(character, applicableType, applicableKind);
				if (skinApplying != null)
				{
					mSkinApplyMgr.UnapplySkin(character, skinApplying.GetInstance().mID);
				}
			}
			while (skinApplying != null);

			// The new record is added only if the depot holds skinID; otherwise the slot is left
			// empty after the removal above.
			Skin s1 = mDepot.GetSkin(skinID);
			if (s1 != null)
			{
				SkinApply sa = new SkinApply();
				sa.mCharacter = character;
				sa.mSkin = skinID;
				mSkinApplyMgr.ApplySkin(sa);
			}
		}

		/// <summary>
		/// A kind counts only if it is applied on this character and its depot instance has no
		/// expiry (0) or expires after the current server time.
		/// </summary>
		public bool IsSkinAvailableForSkinSet(uint character, uint kind)
		{
			bool available = false;

			long time = Utility.GetServerTime();
			
			foreach (SkinApply sa in mSkinApplyMgr.GetSkins())
			{
				if (sa.mCharacter != character)
				{
					continue;
				}
				Skin s0 = mDepot.GetSkin(sa.mSkin);
				if (s0 != null && s0.GetInstance().mStats.mKind == kind)
				{
					if (s0.GetInstance().mExpireTime == 0 || s0.GetInstance().mExpireTime > time)
					{
						available = true;
						break;
					}
				}
			}

			return available;
		}

		/// <summary>
		/// Counts the set's entries that pass IsSkinAvailableForSkinSet; a kind listed twice in the
		/// set is counted twice. An unknown set gives 0.
		/// </summary>
		public ushort GetSkinSetAvailableSkins(uint character, uint set)
		{
			ushort n = 0;

			SkinSetData data = SkinSetDataManager.Instance.GetData(set);
			if (data != null)
			{
				foreach (SkinData sd in data.mSkins)
				{
					if (IsSkinAvailableForSkinSet(character, sd.mKind))
					{
						++n;
					}
				}
			}

			return n;
		}

		/// <summary>
		/// True when every entry of the set is available; an unknown set is false, while a known
		/// set with no entries is true because 0 &gt;= 0.
		/// </summary>
		public bool IsSkinSetAvailable(uint character, uint set)
		{
			bool available = false;

			SkinSetData data = SkinSetDataManager.Instance.GetData(set);
			if (data != null)
			{
				available = GetSkinSetAvailableSkins(character, set) >= data.mSkins.Count;
			}

			return available;
		}

		/// <summary>
		/// Copies only the name and the blue VIP info into the stats object.
		/// </summary>
		public void PopulateSocialStats(SocialStats stats)
		{
			stats.mName = mPlayerInfo.mName;
			stats.mQQBlueVipInfo = mAccountInfo.mQQBlueVipInfo;
		}

		public Social GetSocial()
		{
			return mSocial;
		}

		public Party GetParty()
		{
			return mParty;
		}

		public ChatCache GetChatCache()
		{
			return mChatCache;
		}

		public QuestManager GetQuestManager()
		{
			return mQuestManager;
		}

		public MailManager GetMailManager()
		{
			return mMailMgr;
		}

		public RechargeManager GetRechargeManager()
		{
			return mRechargeMgr;
		}

		public BattleMode GetPreferedBattleMode()
		{
			return mPreferedBattleMode;
		}

		public void SetPreferedBattleMode(BattleMode mode)
		{
			mPreferedBattleMode = mode;
		}

		public BattleServerInfo GetBattleServerInfo()
		{
			return mBattleServerInfo;
		}

		public uint GetBattleID()
		{
			return mBattleID;
		}

		public void SetBattleID(uint battleID)
		{
			mBattleID = battleID;
		}

		public BattleInfo GetBattle()
		{
			return mBattle;
		}

		public void SetBattle(BattleInfo b)
		{
			mBattle = b;
		}

		public BattleReportManager GetBattleReportManager()
		{
			return mBattleReportMgr;
		}

		public NotificationManager GetNotificationManager()
		{
			return mNotificationMgr;
		}

		public CachedLocalPlayerInfo GetCachedInfo()
		{
			return mCachedInfo;
		}

		public bool IsNoticePopped()
		{
			return mNoticePopped;
		}

		public void SetNoticePopped(bool poped)
		{
			mNoticePopped = poped;
		}

		/// <summary>
		/// A previous rank of 0 is treated as not ranked; the reward is receivable only when ranked
		/// and not yet taken. Out-of-range types return false before any array access.
		/// </summary>
		public bool LeaderboardReceivable(ushort type)
		{
			if (type >= (ushort)LeaderboardType.LT_COUNT)
			{
				return false;
			}
			return mPlayerInfo.mLeaderboardInfo.mRankPrev[type] != 0 && !mPlayerInfo.mLeaderboardInfo.mRewardReceived[type];
		}

		/// <summary>
		/// A link is built only for the one publisher and login channel checked here, filling the
		/// second cached account tag into the template; every other case gives an empty string.
		/// </summary>
		public string GenerateRechargeUrl()
		{
			string url = string.Empty;

			if (Defines.PUBLISHER == Publisher.PUB_YQ_UNITED && Utility.IsChannel(GetCachedInfo().mLastLoginAccountChannel, Defines.CHANNEL_7k7k))
			{
				url = string.Format(Defines.RECHARGE_URL_7k7k, GetCachedInfo().mLastLoginAccountTags[1]);
			}

			return url;
		}

		/// <summary>
		/// Only the three wealth nameplates have conditions: wealth of at least 16660000, or a
		/// previous composite rank from 1 to 100, or from 1 to 10, where rank 0 means unranked. Any
		/// other nameplate is valid.
		/// </summary>
		public bool IsNameplateValid(Nameplate nameplate)
		{
			if (nameplate == Nameplate.NP_WEALTH_16M)
			{
				if (mPlayerInfo.mWealth < 16660000)
				{
					return false;
				}
			}
			else if (nameplate == Nameplate.NP_WEALTH_RANK_100)
			{
				ushort rank = mPlayerInfo.mLeaderboardInfo.mRankPrev[(int)LeaderboardType.LT_COMPOSITE];
				if (rank == 0 || rank > 100)
				{
					return false;
				}
			}
			else if (nameplate == Nameplate.NP_WEALTH_RANK_10)
			{
				ushort rank = mPlayerInfo.mLeaderboardInfo.mRankPrev[(int)LeaderboardType.LT_COMPOSITE];
				if (rank == 0 || rank > 10)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Returns the next daily reset as epoch seconds, or 0 without a proxy.
		/// </summary>
		public long GetQuestDailyResetTime()
		{
			long reset = 0;
			WorldServerProxy proxy = ServerProxyManager.Instance.GetWorldServerProxy();
			if (proxy != null)
			{
				long now = proxy.GetRealTime();
				// Shifting to local time and back by the reset hour makes this date the day the
				// current quest period started. If the reset hour were 5, local 03:00 on day D
				// shifts to 22:00 on D-1, and local 06:00 on D shifts to 01:00 on D.
				DateTime time = new DateTime(1970, 01, 01, 0, 0, 0).AddSeconds(now + proxy.GetTimeZone() * 3600 - Defines.QUEST_DAILY_RESET_HOUR * 3600);
				// Midnight of that date plus 24 hours plus the reset hour is the next reset: D-1
				// 00:00 + 29h gives D 05:00 for the 03:00 case, and D 00:00 + 29h gives D+1 05:00
				// for the 06:00 case.
				DateTime next = new DateTime(time.Year, time.Month, time.Day, 0, 0, 0).AddSeconds((24 + Defines.QUEST_DAILY_RESET_HOUR) * 3600);
				// Subtracting an epoch moved by the time zone turns the local reset time back into
				// UTC epoch seconds.
				reset = (long)(next - new DateTime(1970, 01, 01, 0, 0, 0).AddSeconds(proxy.GetTimeZone() * 3600)).TotalSeconds;
			}
			return reset;
		}

		public long GetQuestWeeklyResetTime()
		{
			long reset = 0;
			WorldServerProxy proxy = ServerProxyManager.Instance.GetWorldServerProxy();
			if (proxy != null)
			{
				long now = proxy.GetRealTime();
				// Adding 24 minus the reset hour to local time makes this date the day after the
				// current period began. If the reset were Monday at 05:00, local Sunday 10:00
				// becomes Monday 05:00 and local Monday 06:00 becomes Tuesday 01:00.
				DateTime time = new DateTime(1970, 01, 01, 0, 0, 0).AddSeconds(now + proxy.GetTimeZone() * 3600 + (24 - Defines.QUEST_WEEKLY_RESET_HOUR) * 3600);
				// DayOfWeek counts Sunday as 0, so this gives 1 to 7: for the cases above, Monday
				// gives 1 + (7 + 1 - 1) % 7 = 1 and Tuesday gives 1 + (7 + 1 - 2) % 7 = 7.
				int nextday = 1 + (7 + Defines.QUEST_WEEKLY_RESET_WDAY - (int)time.DayOfWeek) % 7;
				// Adds nextday - 1 whole days plus the reset hour: Monday 00:00 + 5h stays Monday
				// 05:00, and Tuesday 00:00 + 6 days + 5h becomes the next Monday 05:00.
				DateTime next = new DateTime(time.Year, time.Month, time.Day, 0, 0, 0).AddSeconds((24 * nextday - 24 + Defines.QUEST_WEEKLY_RESET_HOUR) * 3600);
				reset = (long)(next - new DateTime(1970, 01, 01, 0, 0, 0).AddSeconds(proxy.GetTimeZone() * 3600)).TotalSeconds;
			}
			return reset;
		}

		/// <summary>
		/// Calls CheckResetTime on each quest before testing it, so the test sees refreshed
		/// progress; returns receivable for the first unfinished quest whose progress equals its
		/// goal. Quests without data are skipped, and this never returns received.
		/// </summary>
		public RewardStatus GetQuestStatus()
		{
			foreach (Quest q in mQuestManager.GetQuests())
			{
				QuestData qd = QuestDataManager.Instance.GetData(q.GetInstance().mKind);
				if (qd != null)
				{
					q.CheckResetTime();

					if (!q.GetInstance().mCompleted && q.GetInstance().mProgression == qd.mObjective.mGoal)
					{
						return RewardStatus.RTS_RECEIVABLE;
					}
				}
			}

			return RewardStatus.RTS_UNRECEIVABLE;
		}

		/// <summary>
		/// Never signing in makes the reward receivable; reaching MAX_SIGN_DAYS makes it
		/// unreceivable even without a proxy. Otherwise a sign on the current server day means
		/// received and an older one means receivable; with no proxy the answer is unreceivable.
		/// </summary>
		public RewardStatus GetSignStatus()
		{
			if (mPlayerInfo.mSignTime == 0)
			{
				return RewardStatus.RTS_RECEIVABLE;
			}

			if (mPlayerInfo.mSignTimes >= Defines.MAX_SIGN_DAYS)
			{
				return RewardStatus.RTS_UNRECEIVABLE;
			}
			
			WorldServerProxy proxy = ServerProxyManager.Instance.GetWorldServerProxy();
			if (proxy != null)
			{
				long now = proxy.GetRealTime();

				if (!Utility.IsSameDay(mPlayerInfo.mSignTime, now, proxy.GetTimeZone()))
				{
					return RewardStatus.RTS_RECEIVABLE;
				}

				return RewardStatus.RTS_RECEIVED;
			}
			return RewardStatus.RTS_UNRECEIVABLE;
		}

		/// <summary>
		/// Unreceivable unless the gift pack event is active; during it the purchased flag picks
		/// received or receivable.
		/// </summary>
		public RewardStatus GetGiftPackStatus()
		{
			RewardStatus status = RewardStatus.RTS_UNRECEIVABLE;
			WorldServerProxy ws = ServerProxyManager.Instance.GetWorldServerProxy();
			if (ws != null && ws.GetAvailableEvent(EventType.ET_GIFT_PACK) != null)
			{
				if (Instance.GetPlayerInfo().mGiftPackPurchased)
				{
					status = RewardStatus.RTS_RECEIVED;
				}
				else
				{
					status = RewardStatus.RTS_RECEIVABLE;
				}
			}
			return status;
		}

		/// <summary>
		/// True as soon as any listed event is active on the server. The login bonus event also
		/// needs at least one login day and at least one configured bonus kind still unclaimed; it
		/// does not compare login days with each bonus's required days.
		/// </summary>
		public bool IsEventAvailable(params EventType[] events)
		{
			bool available = false;

			WorldServerProxy proxy = ServerProxyManager.Instance.GetWorldServerProxy();
			if (proxy != null)
			{
				foreach (EventType t in events)
				{
					if (proxy.GetAvailableEvent(t) != null)
					{
						if (t == EventType.ET_LOGIN_BONUS)
						{
							if (mPlayerInfo.mLoginDays > 0)
							{
								int mask = 0;
								foreach (KeyValuePair<uint, LoginBonusData> p in LoginBonusDataManager.Instance.GetDataList())
								{
									// Kind k sets bit k-1: with kinds 1, 2 and 3 the mask is
									// 0b111, and with 0b011 received, ~received & mask is 0b100,
									// so the event is available.
									int m = 1 << (int)(p.Value.mKind - 1);
									mask |= m;
								}
								
								if (((~mPlayerInfo.mLoginBonusReceived) & mask) != 0)
								{
									available = true;
									break;
								}
							}
						}
						else
						{
							available = true;
							break;
						}
					}
				}
			}

			return available;
		}

		/// <summary>
		/// Returns true if any listed event has a reward receivable now, using the per-event status
		/// methods; event types without a branch here are ignored.
		/// </summary>
		public bool GetEventBonusStatusReceivable(params EventType[] events)
		{
			foreach (EventType t in events)
			{
				if (t == EventType.ET_LOGIN_BONUS)
				{
					foreach (KeyValuePair<uint, LoginBonusData> p in LoginBonusDataManager.Instance.GetDataList())
					{
						if (GetLoginBonusStatus((uint)p.Value.mKind) == RewardStatus.RTS_RECEIVABLE)
						{
							return true;
						}
					}
				}
				else if (t == EventType.ET_ONLINE_BONUS)
				{
					if (GetOnlineBonusStatus() == RewardStatus.RTS_RECEIVABLE)
					{
						return true;
					}
				}
				else if (t == EventType.ET_RECHARGE_DAILY)
				{
					if (GetRechargeDailyBonusStatus() == RewardStatus.RTS_RECEIVABLE)
					{
						return true;
					}
				}
				else if (t == EventType.ET_RECHARGE_ACCUMULATE)
				{
					foreach (KeyValuePair<uint, RechargeAccumulateBonusData> p in RechargeAccumulateBonusDataManager.Instance.GetDataList())
					{
						if (GetRechargeAccumulateBonusStatus((uint)p.Value.mKind) == RewardStatus.RTS_RECEIVABLE)
						{
							return true;
						}
					}
				}
				else if (t == EventType.ET_RAFFLE)
				{
					if (GetRaffleStatus() == RewardStatus.RTS_RECEIVABLE)
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Needs the event active, known bonus data and enough login days; then bit kind - 1 of the
		/// received mask picks received or receivable, so kind 3 tests bit value 4.
		/// </summary>
		public RewardStatus GetLoginBonusStatus(uint kind)
		{
			WorldServerProxy proxy = ServerProxyManager.Instance.GetWorldServerProxy();
			if (proxy != null)
			{
				EventData e0 = proxy.GetAvailableEvent(EventType.ET_LOGIN_BONUS);
				if (e0 == null)
				{
					return RewardStatus.RTS_UNRECEIVABLE;
				}
				LoginBonusData lbd = LoginBonusDataManager.Instance.GetData(kind);
				if (lbd == null)
				{
					return RewardStatus.RTS_UNRECEIVABLE;
				}
				if (mPlayerInfo.mLoginDays < lbd.mDays)
				{
					return RewardStatus.RTS_UNRECEIVABLE;
				}
				int m = 1 << (int)(kind - 1);
				if (((~mPlayerInfo.mLoginBonusReceived) & m) != 0)
				{
					return RewardStatus.RTS_RECEIVABLE;
				}
				return RewardStatus.RTS_RECEIVED;
			}

			return RewardStatus.RTS_UNRECEIVABLE;
		}

		/// <summary>
		/// Needs the event active and today's online time of at least ONLINE_BONUS_DURATION; a
		/// claim on the current server day then means received.
		/// </summary>
		public RewardStatus GetOnlineBonusStatus()
		{
			WorldServerProxy proxy = ServerProxyManager.Instance.GetWorldServerProxy();
			if (proxy != null)
			{
				EventData e0 = proxy.GetAvailableEvent(EventType.ET_ONLINE_BONUS);
				if (e0 == null)
				{
					return RewardStatus.RTS_UNRECEIVABLE;
				}
				if (CalcOnlineTimeDaily() < Defines.ONLINE_BONUS_DURATION)
				{
					return RewardStatus.RTS_UNRECEIVABLE;
				}
				if (Utility.IsSameDay(mPlayerInfo.mOnlineBonusReceiveTime, proxy.GetRealTime(), proxy.GetTimeZone()))
				{
					return RewardStatus.RTS_RECEIVED;
				}
				return RewardStatus.RTS_RECEIVABLE;
			}
			return RewardStatus.RTS_UNRECEIVABLE;
		}

		/// <summary>
		/// Adds time from earlier sessions only when the last login and logout fall on the same
		/// day, then adds the current session length. For example, a stored 1200 s plus a login at
		/// 10:00 with now 10:30 gives 1200 + 1800 = 3000.
		/// </summary>
		public long CalcOnlineTimeDaily()
		{
			long time = 0;
			WorldServerProxy proxy = ServerProxyManager.Instance.GetWorldServerProxy();
			if (proxy != null)
			{
				if (Utility.IsSameDay(mAccountInfo.mLastLoginTime, mAccountInfo.mLastLogoutTime, proxy.GetTimeZone()))
				{
					time += mPlayerInfo.mOnlineTimeDaily;
				}
				long now = proxy.GetRealTime();
				if (Utility.IsSameDay(mAccountInfo.mLastLoginTime, now, proxy.GetTimeZone()))
				{
					time += (now - mAccountInfo.mLastLoginTime);
				}
				else
				{
					// A login from an earlier day replaces the total with the span from
					// Utility.GetThisDay(now) to now, dropping any earlier stored time.
					time = (now - Utility.GetThisDay(now, proxy.GetTimeZone()));
				}
			}
			return time;
		}

		/// <summary>
		/// Sums recharges between GetThisDay and GetNextDay for the current time; the sum must be
		/// strictly above RECHARGE_DAILY_BONUS_MONEY, and a claim on the same day then means
		/// received.
		/// </summary>
		public RewardStatus GetRechargeDailyBonusStatus()
		{
			WorldServerProxy proxy = ServerProxyManager.Instance.GetWorldServerProxy();
			if (proxy != null)
			{
				EventData e0 = proxy.GetAvailableEvent(EventType.ET_RECHARGE_DAILY);
				if (e0 == null)
				{
					return RewardStatus.RTS_UNRECEIVABLE;
				}
				long now = proxy.GetRealTime();
				long recharge = LocalPlayer.Instance.GetRechargeManager().GetTotalRecharge(Utility.GetThisDay(now, proxy.GetTimeZone()), Utility.GetNextDay(now, proxy.GetTimeZone()));
				if (recharge <= Defines.RECHARGE_DAILY_BONUS_MONEY)
				{
					return RewardStatus.RTS_UNRECEIVABLE;
				}
				if (Utility.IsSameDay(mPlayerInfo.mRechargeDailyBonusReceiveTime, now, proxy.GetTimeZone()))
				{
					return RewardStatus.RTS_RECEIVED;
				}
				return RewardStatus.RTS_RECEIVABLE;
			}
			return RewardStatus.RTS_UNRECEIVABLE;
		}

		/// <summary>
		/// Sums recharges within the event's begin and end times and needs at least the tier's
		/// amount; unlike the login mask, a set bit kind - 1 here means already received.
		/// </summary>
		public RewardStatus GetRechargeAccumulateBonusStatus(uint kind)
		{
			WorldServerProxy proxy = ServerProxyManager.Instance.GetWorldServerProxy();
			if (proxy != null)
			{
				EventData e0 = proxy.GetAvailableEvent(EventType.ET_RECHARGE_ACCUMULATE);
				if (e0 == null)
				{
					return RewardStatus.RTS_UNRECEIVABLE;
				}
				RechargeAccumulateBonusData racrb = RechargeAccumulateBonusDataManager.Instance.GetData(kind);
				if (racrb == null)
				{
					return RewardStatus.RTS_UNRECEIVABLE;
				}
				long recharge = LocalPlayer.Instance.GetRechargeManager().GetTotalRecharge(e0.mBeginTime, e0.mEndTime);
				if (recharge < racrb.mRecharge)
				{
					return RewardStatus.RTS_UNRECEIVABLE;
				}
				int m = 1 << (int)(kind - 1);
				if ((mPlayerInfo.mRechargeAccumulateBonusReceived & m) != 0)
				{
					return RewardStatus.RTS_RECEIVED;
				}
				return RewardStatus.RTS_RECEIVABLE;
			}
			return RewardStatus.RTS_UNRECEIVABLE;
		}

		/// <summary>
		/// Receivable only during the raffle event while free draws remain; there is no received
		/// state.
		/// </summary>
		public RewardStatus GetRaffleStatus()
		{
			WorldServerProxy proxy = ServerProxyManager.Instance.GetWorldServerProxy();
			if (proxy != null)
			{
				EventData e0 = proxy.GetAvailableEvent(EventType.ET_RAFFLE);
				if (e0 == null)
				{
					return RewardStatus.RTS_UNRECEIVABLE;
				}
				if (mPlayerInfo.mRaffleFreeTimes > 0)
				{
					return RewardStatus.RTS_RECEIVABLE;
				}
				return RewardStatus.RTS_UNRECEIVABLE;
			}
			return RewardStatus.RTS_UNRECEIVABLE;
		}

		#endregion
	}
}
