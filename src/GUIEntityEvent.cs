/*
 * Builds and runs the events window, with one tab for each entry of Events down one side and a
 * content panel for the selected event. GUIEntityEvent creates the window and an EventTab per
 * event. On each Update every tab shows or hides itself from LocalPlayer.IsEventAvailable, and the
 * visible tabs are restacked whenever that changes. Choosing a tab destroys the current EventPanel
 * and builds the subclass for that event. The new panel instantiates its own prefab, mostly reads
 * LocalPlayer each frame to pick which receive marker to show, and sends claim or raffle requests
 * to the world server as NetPackets. The public GetPanel<T>, HandleRaffleReward and
 * HandleReceiveLeaderboard let other code pass results to whichever panel is live.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace CS
{
    /// <summary>
    /// Owns the window GameObject, the tab list and at most one live panel. Initialise must run
    /// before Update or SetTab, because both use the objects it creates.
    /// </summary>
    public class GUIEntityEvent : GUIEntity
    {
        /// <summary>
        /// The order here sets both the top-to-bottom order of the tabs and the preference PickTab
        /// uses for the opening tab. Each entry has a matching branch in SetTab that creates its
        /// panel.
        /// </summary>
        public static EventType[] Events = new EventType[] {
            EventType.ET_LOGIN_BONUS,
            EventType.ET_ONLINE_BONUS,
            EventType.ET_RECHARGE_DAILY,
            EventType.ET_RECHARGE_ACCUMULATE,
            EventType.ET_RECHARGE_LEADERBOARD,
            EventType.ET_RAFFLE,
        };

        /// <summary>
        /// Root of the instantiated window. The tab and panel containers are found under it, so
        /// destroying it also removes every tab and the panel's own group.
        /// </summary>
        protected GameObject mWindow;
        protected RectTransform mTabGroup;
        protected RectTransform mPanelGroup;

        /// <summary>
        /// Filled in Events order by Initialise. RelocateTabs and SetTab walk it in that order.
        /// </summary>
        protected List<EventTab> mTabs = new List<EventTab>();
        /// <summary>
        /// The single panel for mTab. It is replaced, never stacked, when the tab changes.
        /// </summary>
        protected EventPanel mPanel;
        /// <summary>
        /// The event whose panel is currently built. SetTab compares against it to decide whether a
        /// rebuild is needed.
        /// </summary>
        protected EventType mTab;

        public GUIEntityEvent() {}
        
        public override void Initialise()
        {
            // The prefab comes from the GUI asset bundle. Passing false to SetParent keeps the
            // prefab's local layout under the GUI root instead of preserving its world position.
            mWindow = GameObject.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("Event"));
            mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);

            // Assign events.
            Button buttonClose = mWindow.transform.Find("Panel/ButtonClose/Button").GetComponent<Button>();
            buttonClose.gameObject.AddComponent<ButtonSoundHandler>();
            buttonClose.onClick.AddListener(HandleButtonCloseClicked);


            Text title = mWindow.transform.Find("Panel/TitleBar/Title").GetComponent<Text>();
            // The window title is looked up in TextDataManager by a numeric text id.
            title.text = TextDataManager.Instance.GetData(15126u, true);

            // Tabs are parented to mTabGroup and panels to mPanelGroup. Both are children of
            // mWindow, so their lifetime follows the window's.
            mTabGroup = mWindow.transform.Find("Panel/PanelTab") as RectTransform;
            mPanelGroup = mWindow.transform.Find("Panel/PanelEvent") as RectTransform;

            // One EventTab per event. Each tab loads its own prefab and title, and sits wherever
            // the prefab puts it until RelocateTabs positions it.
            foreach (var evt in Events) {
                var tab = new EventTab();
                tab.Setup(mTabGroup, evt);
                mTabs.Add(tab);
            }
            // Stacks whichever tabs are active right after creation. Update repeats this whenever
            // a tab's availability flips.
            RelocateTabs();

            // PickTab chooses the first available event. SetTab then highlights its tab and builds
            // its panel.
            SetTab(PickTab());
        }

        /// <summary>
        /// The panel is destroyed first, because its pop-up windows (raffle preview, full
        /// leaderboard) hang from the GUI root rather than from mWindow and would survive the
        /// window otherwise.
        /// </summary>
        public override void Destroy()
        {
            if (mPanel != null) mPanel.Destroy();
            mPanel = null;

            GameObject.Destroy(mWindow);
        }

        /// <summary>
        /// Runs once per frame while the window exists. Tab availability is polled before the panel
        /// updates.
        /// </summary>
        public override void Update(float deltaTime)
        {
            bool changed = false;
            foreach (var tab in mTabs) {
                // The non-short-circuit |= makes every tab's Update run. With || the loop would
                // stop calling Update after the first change, and later tabs would keep stale
                // visibility and badges for that frame.
                changed |= tab.Update(deltaTime);
            }
            // The layout is only redone when at least one tab was shown or hidden, so the
            // positions are not rewritten every frame.
            if (changed) RelocateTabs();

            if (mPanel != null) mPanel.Update(deltaTime);
        }

        /// <summary>
        /// Gives the live panel only if it is of type T. While another tab is active the result is
        /// null, so callers must check before using it.
        /// </summary>
        public T GetPanel<T>() where T : EventPanel
        {
            if (mPanel is T) return mPanel as T;
            return null;
        }

        /// <summary>
        /// Highlight state is reapplied to every tab on every call, so exactly the tab matching the
        /// argument is drawn selected.
        /// </summary>
        protected void SetTab(EventType tab)
        {
            foreach (var x in mTabs) {
                x.SetSelected (x.GetEvent () == tab);
            }
            // The panel is rebuilt only when the selection actually changes. Clicking the already
            // active tab just reapplies highlights and keeps the panel's state.
            if (mTab != tab) {
                mTab = tab; 
                // The old panel is torn down before the new one is created, so two panels never
                // share mPanelGroup.
                if (mPanel != null) mPanel.Destroy();
                mPanel = null;
                if (mTab == EventType.ET_LOGIN_BONUS) mPanel = new EventPanelLoginBonus();
                else if (mTab == EventType.ET_ONLINE_BONUS) mPanel = new EventPanelOnlineBonus();
                else if (mTab == EventType.ET_RECHARGE_DAILY) mPanel = new EventPanelRechargeDaily();
                else if (mTab == EventType.ET_RECHARGE_ACCUMULATE) mPanel = new EventPanelRechargeAccumulate();
                else if (mTab == EventType.ET_RECHARGE_LEADERBOARD) mPanel = new EventPanelRechargeLeaderboard();
                else if (mTab == EventType.ET_RAFFLE) mPanel = new EventPanelRaffle();
                // The panel constructors are empty. All prefab loading and wiring happens in
                // Setup, under the panel container.
                mPanel.Setup(mPanelGroup);
            }
        }

        /// <summary>
        /// Stacks the visible tabs from the top with no gaps for hidden ones. For example, with
        /// three tabs where the second is hidden, the first goes to (10, -9) and the third to (10,
        /// -97), because pos.y drops by 88 only after an active tab is placed.
        /// </summary>
        protected void RelocateTabs()
        {
            var pos = new Vector2(10f, -9f);
            foreach (var x in mTabs) {
                if (x.IsActive()) {
                    x.SetLocation(pos);
                    pos.y -= 88f;
                }
            }
        }

        /// <summary>
        /// Asks GUISystem to remove this entity instead of destroying the window directly, so the
        /// removal goes through the GUI system.
        /// </summary>
        protected void HandleButtonCloseClicked()
        {
            GUISystem.Instance.RemoveEntity<GUIEntityEvent>();
        }

        /// <summary>
        /// Public because each EventTab's click listener finds this entity through GUISystem and
        /// calls in here rather than holding a reference to it.
        /// </summary>
        public void HandleTabClicked(EventType tab)
        {
            SetTab(tab);
        }

        /// <summary>
        /// Scans Events in order and stops at the first event LocalPlayer reports as available.
        /// ET_NONE is returned only when none are available. For example, if only online bonus and
        /// raffle are available, online bonus wins because it comes earlier in Events.
        /// </summary>
        protected EventType PickTab()
        {
            var tab = EventType.ET_NONE;
            foreach (var evt in Events) {
                if (LocalPlayer.Instance.IsEventAvailable(evt)) {
                    tab = evt;
                    break;
                }
            }
            return tab;
        }

        /// <summary>
        /// One button in the tab column, tied to a single event. It tracks that event's
        /// availability to show or hide itself and its claimable flag to show a badge.
        /// </summary>
        public class EventTab
        {
            protected GameObject mGroup;
            protected Button mButton;
            protected Text mTitle;
            protected Image mNotification;
            /// <summary>
            /// Fixed by Setup. GetEvent exposes it so SetTab can match the selection.
            /// </summary>
            protected EventType mEvent;

            public EventTab() {}
            public void Setup(RectTransform parent, EventType evt)
            {
                mEvent = evt;
                // Each tab loads its own copy of the EventTab prefab, parented under the tab
                // container with its local layout kept.
                mGroup = GameObject.Instantiate (AssetBundleManager.Instance.Retrieve (AssetBundleNames.GUI).GetAsset<GameObject> ("EventTab"));
                mGroup.transform.SetParent (parent, false);

                mButton = mGroup.GetComponent<Button>();
                mButton.gameObject.AddComponent<ButtonSoundHandler>();
                // The entity is looked up at click time, and the click does nothing if no
                // GUIEntityEvent is currently registered with GUISystem.
                mButton.onClick.AddListener (() => {
                    var entity = GUISystem.Instance.GetEntity<GUIEntityEvent>();
                    if (entity != null) entity.HandleTabClicked(mEvent);
                });

                mTitle = mButton.transform.Find("Text").GetComponent<Text>();
                // The label text id comes from Utility.GetEventName for this tab's event.
                mTitle.text = TextDataManager.Instance.GetData(Utility.GetEventName(mEvent), true);
                // The badge Image is toggled by Update to flag a claimable bonus for this event.
                mNotification = mButton.transform.Find("NotificationBadge").GetComponent<Image>();
            }

            public void Destroy()
            {
                GameObject.Destroy (mGroup);
            }

            /// <summary>
            /// Returns true only when the tab's active state flipped this frame. The owner uses
            /// that to decide whether to restack the column.
            /// </summary>
            public bool Update(float deltaTime)
            {
                bool changed = false;
                bool activated = LocalPlayer.Instance.IsEventAvailable(mEvent);
                if (mGroup.activeSelf != activated) {
                    mGroup.SetActive (activated);
                    changed = true;
                }
                // The badge is only re-evaluated while the tab is visible. A hidden tab keeps
                // whatever badge state it had when it was hidden.
                if (mGroup.activeSelf) {
                    bool receivable = LocalPlayer.Instance.GetEventBonusStatusReceivable (mEvent);
                    // Writing only on change avoids touching the Image every frame when nothing
                    // changed.
                    if (mNotification.enabled != receivable) {
                        mNotification.enabled = receivable;
                    }
                }
                return changed;
            }

            public EventType GetEvent()
            {
                return mEvent;
            }

            /// <summary>
            /// Reads activeSelf, the same flag Update sets, so RelocateTabs sees availability as of
            /// the last Update or as instantiated.
            /// </summary>
            public bool IsActive()
            {
                return mGroup.activeSelf;
            }

            /// <summary>
            /// Sets the anchored position, which is relative to the tab container's anchors, not a
            /// world position.
            /// </summary>
            public void SetLocation(Vector2 location)
            {
                (mGroup.transform as RectTransform).anchoredPosition = location;
            }

            /// <summary>
            /// Switches between the selected and unselected sprites and dims or restores the button
            /// and label. Only the alpha of the normal colour changes: 1.0 when selected, 0.5
            /// otherwise.
            /// </summary>
            public void SetSelected(bool selected)
            {
                if (selected) {

                    mButton.image.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite> ("CS_UI_Common_Panel_7");
                    // Button.colors is a ColorBlock struct, so a copy is edited and then assigned
                    // back. Editing the copy alone would not affect the button.
                    var color = mButton.colors;
                    var temp = color.normalColor;
                    color.normalColor = new Color(temp.r, color.normalColor.g, color.normalColor.b, 1.0f);
                    mButton.colors = color;

                    // The selected label is opaque white. The unselected one below uses a grey
                    // (175, 180, 184), also fully opaque.
                    mTitle.color = new Color32(255, 255, 255, 255);
                } else {
                    mButton.image.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite> ("CS_UI_Common_Panel_6");
                    var color = mButton.colors;
                    var temp = color.normalColor;
                    color.normalColor = new Color(temp.r, color.normalColor.g, color.normalColor.b, 0.5f);
                    mButton.colors = color;

                    mTitle.color = new Color32(175, 180, 184, 255);
                }
            }
        }

        /// <summary>
        /// Base for every panel type. SetTab only calls Setup, Update and Destroy through it, and
        /// each defaults to doing nothing.
        /// </summary>
        public class EventPanel
        {
            public EventPanel() {}
            public virtual void Setup(RectTransform parent) {}
            public virtual void Destroy() {}
            public virtual void Update(float deltaTime) {}
        }

        /// <summary>
        /// Lists every login bonus tier in a scroll view, one row per data entry, each with its own
        /// receive state.
        /// </summary>
        public class EventPanelLoginBonus : EventPanel
        {
            protected GameObject mGroup;
            /// <summary>
            /// Shows the player's login day count. It is filled by Refresh, not by Update.
            /// </summary>
            protected Text mLoginDays;
            protected RectTransform mItemGroup;
            protected List<Item> mItems = new List<Item>();

            public EventPanelLoginBonus() {}

            public override void Setup(RectTransform parent)
            {
                mGroup = GameObject.Instantiate (AssetBundleManager.Instance.Retrieve (AssetBundleNames.GUI).GetAsset<GameObject> ("EventPanelLoginBonus"));
                mGroup.transform.SetParent (parent, false);

                Text title = mGroup.transform.Find("Title").GetComponent<Text>();
                title.text = TextDataManager.Instance.GetData(Utility.GetEventName(EventType.ET_LOGIN_BONUS), true);

                Text description = mGroup.transform.Find("Description").GetComponent<Text>();
                description.text = TextDataManager.Instance.GetData(TextDefines.TEXT_LOGIN_BONUS_DESCRIPTION, true);

                var loginDays = mGroup.transform.Find("LoginDaysGroup");
                var loginDaysTitle = loginDays.Find("Title").GetComponent<Text>();
                loginDaysTitle.text = TextDataManager.Instance.GetData(TextDefines.TEXT_LOGIN_BONUS_LOGIN_DAYS, true);

                mLoginDays = loginDays.Find("Days").GetComponent<Text>();

                // Rows go into the scroll view's content rect, which is resized below to fit them.
                mItemGroup = mGroup.transform.Find("Scroll View/Viewport/Content") as RectTransform;

                // Rows start at y 0 and step down 130 each. For example, four tiers are placed at
                // y 0, -130, -260 and -390, leaving location.y at -520.
                var location = new Vector2(4f, 0f);
                foreach (var x in LoginBonusDataManager.Instance.GetDataList()) {
                    var item = new Item();
                    item.Setup(mItemGroup, location, x.Value);
                    mItems.Add(item);
                    location.y -= 130f;
                }

                // Content height becomes the total row span, 130 times the row count, so the
                // scroll view can scroll through all rows. With no data the height is 0.
                mItemGroup.sizeDelta = new Vector2(mItemGroup.sizeDelta.x, Mathf.Abs(location.y));
                // Fills the login-day label once at setup. Later changes need another call to
                // Refresh.
                Refresh();
            }

            public override void Destroy()
            {
                GameObject.Destroy(mGroup);
            }

            public override void Update(float deltaTime)
            {
                // Each row checks its own status every frame. The panel itself keeps no status.
                foreach (var x in mItems) {
                    x.Update(deltaTime);
                }
            }
                
            public void Refresh()
            {
                // The localized pattern's placeholder is filled with mLoginDays from the local
                // player info.
                mLoginDays.text = string.Format(TextDataManager.Instance.GetData(TextDefines.TEXT_LOGIN_BONUS_S_DAYS, true), LocalPlayer.Instance.GetPlayerInfo().mLoginDays);
            }

            /// <summary>
            /// Static so it can be called without a panel instance. The packet carries the message
            /// id as a ushort and then the tier kind. UpdateHeader is called after all pushes and
            /// before sending.
            /// </summary>
            public static void RequestReceiveBonus(uint kind)
            {
                var packet = new NetPacket();
                packet.Push((ushort)NetMessage.MSG_LOGIN_BONUS_RECEIVE);
                packet.Push(kind);
                packet.UpdateHeader();
                ServerProxyManager.Instance.GetWorldServerProxy().Send(packet.Base);
            }

            /// <summary>
            /// One row: the day requirement, its non-empty rewards, and three mutually exclusive
            /// status widgets.
            /// </summary>
            public class Item
            {
                protected GameObject mGroup;
                protected Button mButtonReceive;
                protected Text mReceived;
                protected Text mUnReceivable;
                protected LoginBonusData mData;

                public Item() {}

                public void Setup(RectTransform parent, Vector2 location, LoginBonusData data)
                {
                    mData = data;
                    mGroup = GameObject.Instantiate (AssetBundleManager.Instance.Retrieve (AssetBundleNames.GUI).GetAsset<GameObject> ("EventLoginBonusItem"));
                    mGroup.transform.SetParent (parent, false);
                    (mGroup.transform as RectTransform).anchoredPosition = location;

                    var days = mGroup.transform.Find("Days").GetComponent<Text>();
                    // The day label fills the tier's mDays into the localized day pattern.
                    days.text = string.Format(TextDataManager.Instance.GetData(TextDefines.TEXT_DAY_S, true), mData.mDays);

                    // Reward icons start at x 190 and step 123. Entries with mType 0 are skipped
                    // without using a slot, so three real rewards land at 190, 313 and 436.
                    Vector2 itemLocation = new Vector2(190f, -7f);
                    foreach (var x in mData.mRewards) {
                        if (x.mType != 0) {
                            var item = new RewardItem();
                            item.Setup(mGroup.transform, itemLocation, "RewardItem2");
                            item.SetReward (x);
                            item.SetNameVisible(false);
                            itemLocation.x += 123f;
                        }
                    }

                    mButtonReceive = mGroup.transform.Find("ButtonReceive").GetComponent<Button>();
                    Utility.AssembleStandardButton(mButtonReceive, TextDataManager.Instance.GetData(TextDefines.TEXT_AC_RECEIVE, true));
                    // The listener captures this row, so each button claims its own tier's kind.
                    mButtonReceive.onClick.AddListener(HandleButtonReceiveClicked);

                    mReceived = mGroup.transform.Find("Received").GetComponent<Text>();
                    mReceived.text = TextDataManager.Instance.GetData(TextDefines.TEXT_AC_RECEIVED, true);

                    mUnReceivable = mGroup.transform.Find("UnReceivable").GetComponent<Text>();
                    mUnReceivable.text = TextDataManager.Instance.GetData(TextDefines.TEXT_AC_NOT_RECEIVABLE, true);
                }

                public void Update(float deltaTime)
                {
                    // Status comes from LocalPlayer for this tier's kind and decides which single
                    // widget shows.
                    RewardStatus status = LocalPlayer.Instance.GetLoginBonusStatus(mData.mKind);

                    // Only one of button, received text and not-receivable text is visible for a
                    // given status. Any other status hides all three.
                    bool receivable = (status == RewardStatus.RTS_RECEIVABLE);
                    if (mButtonReceive.gameObject.activeSelf != receivable) {
                        mButtonReceive.gameObject.SetActive(receivable);
                    }

                    bool received = (status == RewardStatus.RTS_RECEIVED);
                    if (mReceived.enabled != received) {
                        mReceived.enabled = received;
                    }

                    bool unReceivable = (status == RewardStatus.RTS_UNRECEIVABLE);
                    if (mUnReceivable.enabled != unReceivable) {
                        mUnReceivable.enabled = unReceivable;
                    }
                }

                /// <summary>
                /// Sends the claim and changes nothing locally. The row changes once LocalPlayer
                /// reports a new status.
                /// </summary>
                protected void HandleButtonReceiveClicked()
                {
                    RequestReceiveBonus(mData.mKind);
                }
            }
        }

        /// <summary>
        /// One online-time bonus: it shows today's online time and the rewards of the default kind,
        /// with the same three-way receive state as the login rows.
        /// </summary>
        public class EventPanelOnlineBonus : EventPanel
        {
            protected GameObject mGroup;
            protected Text mTime;
            protected Button mButtonReceive;
            protected Text mReceived;
            protected Text mUnReceivable;

            public EventPanelOnlineBonus() {}

            public override void Setup(RectTransform parent)
            {
                mGroup = GameObject.Instantiate (AssetBundleManager.Instance.Retrieve (AssetBundleNames.GUI).GetAsset<GameObject> ("EventPanelOnlineBonus"));
                mGroup.transform.SetParent (parent, false);

                Text title = mGroup.transform.Find("Title").GetComponent<Text>();
                title.text = TextDataManager.Instance.GetData(Utility.GetEventName(EventType.ET_ONLINE_BONUS), true);

                Text description = mGroup.transform.Find("Description").GetComponent<Text>();
                description.text = TextDataManager.Instance.GetData(TextDefines.TEXT_ONLINE_BONUS_DESCRIPTION, true);

                Text titleBarText = mGroup.transform.Find("TitleBar/Text").GetComponent<Text>();
                titleBarText.text = TextDataManager.Instance.GetData(TextDefines.TEXT_ONLINE_BONUS_ONLINE_TIME_TODAY, true);

                mTime = mGroup.transform.Find("Time").GetComponent<Text>();

                mButtonReceive = mGroup.transform.Find("ButtonReceive").GetComponent<Button>();
                Utility.AssembleStandardButton(mButtonReceive, TextDataManager.Instance.GetData(TextDefines.TEXT_AC_RECEIVE, true));
                mButtonReceive.onClick.AddListener(HandleButtonReceiveClicked);

                mReceived = mGroup.transform.Find("Received").GetComponent<Text>();
                mReceived.text = TextDataManager.Instance.GetData(TextDefines.TEXT_AC_RECEIVED, true);

                mUnReceivable = mGroup.transform.Find("UnReceivable").GetComponent<Text>();
                mUnReceivable.text = TextDataManager.Instance.GetData(TextDefines.TEXT_AC_NOT_RECEIVABLE, true);

                // Only the kind Defines.ONLINE_BONUS_DEFAULT_KIND is shown. If no data exists for
                // it, no reward icons are created.
                OnlineBonusData bonusData = OnlineBonusDataManager.Instance.GetData(Defines.ONLINE_BONUS_DEFAULT_KIND);
                if (bonusData != null) {
                    // Non-empty rewards are counted first so the row can be centred before any
                    // icon is placed.
                    int rewardCount = 0;
                    foreach (Reward reward in bonusData.mRewards)
                    {
                        if (reward.mType != 0)
                            ++rewardCount;
                    }
                    // The row width is count×113 plus 10 per gap, and the leftover width is split
                    // evenly. For example, in an 800-wide panel with 3 rewards the row is 339 + 20
                    // = 359 wide and starts at (800 − 359) / 2 = 220.5. The 123 step below equals
                    // 113 + 10.
                    float offset = ((mGroup.transform as RectTransform).sizeDelta.x - (rewardCount * 113 + Mathf.Max(rewardCount - 1, 0) * 10)) * 0.5f;
                    Vector2 pos = new Vector2(offset, -300);
                    foreach (Reward reward in bonusData.mRewards)
                    {
                        if (reward.mType != 0)
                        {
                            var item = new RewardItem();
                            item.Setup(mGroup.transform, pos, "RewardItem2");
                            item.SetReward(reward);
                            item.SetNameVisible(false);
                            pos.x += 123;
						}
                    }
                }
            }

            public override void Destroy()
            {
                GameObject.Destroy(mGroup);
            }

            public override void Update(float deltaTime)
            {
                // Recomputed every frame, so the time label ticks while the panel is open.
                long seconds = LocalPlayer.Instance.CalcOnlineTimeDaily();
                mTime.text = Utility.GetTimeString(seconds);

                // Takes no kind, unlike the login rows. LocalPlayer gives one status for the whole
                // online bonus.
                RewardStatus status = LocalPlayer.Instance.GetOnlineBonusStatus();

                bool receivable = (status == RewardStatus.RTS_RECEIVABLE);
                if (mButtonReceive.gameObject.activeSelf != receivable) {
                    mButtonReceive.gameObject.SetActive(receivable);
                }

                bool received = (status == RewardStatus.RTS_RECEIVED);
                if (mReceived.enabled != received) {
                    mReceived.enabled = received;
                }

                bool unReceivable = (status == RewardStatus.RTS_UNRECEIVABLE);
                if (mUnReceivable.enabled != unReceivable) {
                    mUnReceivable.enabled = unReceivable;
                }
            }

            protected void HandleButtonReceiveClicked()
            {
                RequestReceiveBonus();
            }

            /// <summary>
            /// The packet holds only the message id, with no kind or other payload.
            /// </summary>
            public static void RequestReceiveBonus()
            {
                var packet = new NetPacket();
                packet.Push((ushort)NetMessage.MSG_ONLINE_BONUS_RECEIVE);
                packet.UpdateHeader();
                ServerProxyManager.Instance.GetWorldServerProxy().Send(packet.Base);
            }
        }
        
        /// <summary>
        /// The raffle panel: a point bar, paid and free draw buttons, a reward-preview pop-up, and
        /// floating icons for won rewards.
        /// </summary>
        public class EventPanelRaffle : EventPanel
        {
            protected GameObject mGroup;
            protected Text mRafflePoint;
            protected Image mRafflePointBar;
            /// <summary>
            /// The bar's full width, read once from the prefab. Refresh scales from this stored
            /// value, because reading the current width back would compound the shrinking.
            /// </summary>
            protected float mRafflePointBarWidth;
            protected Text mRaffleFreeTimes;
            protected GameObject mRewardsPreviewWindow;
            /// <summary>
            /// HandleRaffleReward turns these ids into a list of rewards when a reward of type 8 is
            /// handled.
            /// </summary>
            public static uint[] FinalRewards = { 22013, 22229, 22424, 22623, 22812 };
            /// <summary>
            /// A short-lived floating icon for one won reward. It animates itself and reports
            /// through IsAlive when it can be destroyed.
            /// </summary>
            public class RewardEntry
            {
                protected GameObject mGroup;
                /// <summary>
                /// Set to false only by the completion callback of the movement tween. The panel's
                /// Update destroys the entry after that.
                /// </summary>
                protected bool mAlive = true;

                public RewardEntry() {}

                public void Setup(RectTransform parent, Reward reward)
                {
                    mGroup = GameObject.Instantiate (AssetBundleManager.Instance.Retrieve (AssetBundleNames.GUI).GetAsset<GameObject> ("EventRaffleReward"));
                    mGroup.transform.SetParent (parent, false);

                    var icon = mGroup.transform.Find("Icon").GetComponent<Image>();
                    Utility.ApplyRewardIcon(icon.rectTransform, reward, true);

                    var count = mGroup.transform.Find("Count").GetComponent<Text>();
                    // The count label fills Utility.GetRewardCount into the localized count
                    // pattern.
                    count.text = string.Format(TextDataManager.Instance.GetData(TextDefines.TEXT_X_COUNT, true), Utility.GetRewardCount(reward, true));

                    StartAnimations();
                }

                public void Destroy()
                {
                    GameObject.Destroy(mGroup);
                }

                public bool IsAlive()
                {
                    return mAlive;
                }

                /// <summary>
                /// Starts three tween chains at once on separate runners: movement, scaling and
                /// fading. Movement and fading both finish 1.28 s after start (0.15 + 1.13 and 0.5
                /// + 0.78), so the icon is fully transparent when mAlive is cleared.
                /// </summary>
                protected void StartAnimations()
                {
                    var rect = mGroup.transform as RectTransform;
                    var canvasGroup = mGroup.GetComponent<CanvasGroup>();

                    // Moving
                    {
                        // Starts at y -410, keeping the prefab's x. The second movement tween then
                        // rises to -250.
                        rect.anchoredPosition = new Vector2(rect.anchoredPosition.x, -410.0f);
                        TweenRunner<EaseTween> tweenRunner = new TweenRunner<EaseTween>();
                        // Each runner is given a MonoBehaviour found in the entry's prefab to run
                        // on.
                        tweenRunner.Init(mGroup.GetComponentInChildren<MonoBehaviour>());
                        // This first tween has no change callback, so it only delays the rise by
                        // 0.15 s.
                        var tween = new EaseTween() { duration = 0.15f, ease = Ease.Linear };
                        tween.AddOnCompleteCallback(new UnityAction(delegate() {
                            var tween1 = new EaseTween() { duration = 1.13f, startValue = -410.0f, targetValue = -250.0f, ease = Ease.Linear, };
                            tween1.AddOnChangedCallback((float value) => {
                                rect.anchoredPosition = new Vector2(rect.anchoredPosition.x, value);
                            });
                            // This is the only place mAlive changes, so an entry whose tween never
                            // completes is never removed by Update.
                            tween1.AddOnCompleteCallback(() => { mAlive = false; });
                            tweenRunner.StartTween(tween1);
                        }));
                        tweenRunner.StartTween(tween);
                    }

                    // Scaling
                    {
                        TweenRunner<EaseTween> tweenRunner = new TweenRunner<EaseTween>();
                        tweenRunner.Init(mGroup.GetComponentInChildren<MonoBehaviour>());
                        // Scales down from 1.7 to 0.7 over 0.1 s, then the follow-up tween scales
                        // back to 1.0.
                        var tween = new EaseTween() { duration = 0.1f, startValue = 1.7f, targetValue = 0.7f, ease = Ease.Linear };
                        tween.AddOnChangedCallback((float value) => { rect.localScale = new Vector3(value, value, value); });
                        tween.AddOnCompleteCallback(new UnityAction(delegate() {
                            // The duration works out to 0.035 s.
                            var tween1 = new EaseTween() { duration = 0.095f - 0.06f, startValue = 0.7f, targetValue = 1.0f, ease = Ease.Linear, };
                            tween1.AddOnChangedCallback((float value) => { rect.localScale = new Vector3(value, value, value); });
                            tweenRunner.StartTween(tween1);
                        }));
                        tweenRunner.StartTween(tween);
                    }

                    // Fading
                    {
                        TweenRunner<EaseTween> tweenRunner = new TweenRunner<EaseTween>();
                        tweenRunner.Init(mGroup.GetComponentInChildren<MonoBehaviour>());
                        // Fully opaque for 0.5 s before the 0.78 s fade from alpha 1 to 0 on the
                        // CanvasGroup.
                        var tween = new EaseTween() { duration = 0.5f, ease = Ease.Linear };
                        tween.AddOnCompleteCallback(new UnityAction(delegate() {
                            var tween1 = new EaseTween() { duration = 0.78f, startValue = 1.0f, targetValue = 0.0f, ease = Ease.Linear, };
                            tween1.AddOnChangedCallback((float value) =>  { canvasGroup.alpha = value; });
                            tweenRunner.StartTween(tween1);
                        }));
                        tweenRunner.StartTween(tween);
                    }
                }
            }
            /// <summary>
            /// Live floating reward icons. HandleRaffleReward adds to it and Update removes
            /// finished entries.
            /// </summary>
            protected List<RewardEntry> mRewards = new List<RewardEntry>();

            public EventPanelRaffle() {}

            public override void Setup(RectTransform parent)
            {
                mGroup = GameObject.Instantiate (AssetBundleManager.Instance.Retrieve (AssetBundleNames.GUI).GetAsset<GameObject> ("EventPanelRaffle"));
                mGroup.transform.SetParent (parent, false);

                Text title = mGroup.transform.Find("Title").GetComponent<Text>();
                title.text = TextDataManager.Instance.GetData(Utility.GetEventName(EventType.ET_RAFFLE), true);

                Text description = mGroup.transform.Find("Description").GetComponent<Text>();
                description.text = TextDataManager.Instance.GetData(TextDefines.TEXT_RAFFLE_DESCRIPTION, true);

                var rafflePoint = mGroup.transform.Find("RafflePoint");
                mRafflePoint = rafflePoint.Find("Title").GetComponent<Text>();
                mRafflePointBar = rafflePoint.transform.Find("BarGroup/Bar").GetComponent<Image>();
                // Captured before Refresh runs, so it holds the prefab's full width.
                mRafflePointBarWidth = mRafflePointBar.rectTransform.sizeDelta.x;

                var buttonRewards = mGroup.transform.Find("ButtonRewards").GetComponent<Button>();
                Utility.AssembleStandardButton(buttonRewards, TextDataManager.Instance.GetData(TextDefines.TEXT_RAFFLE_REWARDS, true));
                buttonRewards.onClick.AddListener(HandleButtonRewardsClicked);

                var buttonRaffle = mGroup.transform.Find("ButtonRaffle").GetComponent<Button>();
                buttonRaffle.gameObject.AddComponent<ButtonSoundHandler>();
                buttonRaffle.onClick.AddListener(HandleButtonRaffleClicked);
                var buttonRaffleText = buttonRaffle.transform.Find("Text").GetComponent<Text>();
                buttonRaffleText.text = TextDataManager.Instance.GetData(TextDefines.TEXT_RAFFLE_RAFFLE, true);
                var buttonRaffleCost = buttonRaffle.transform.Find("Cost").GetComponent<Text>();
                // "N0" gives a thousands-grouped integer with no decimals in the current culture,
                // for example 12345 becomes "12,345" in en-US.
                buttonRaffleCost.text = Defines.RAFFLE_PRICE.ToString("N0");

                var buttonRaffleFree = mGroup.transform.Find("ButtonRaffleFree").GetComponent<Button>();
                buttonRaffleFree.gameObject.AddComponent<ButtonSoundHandler>();
                buttonRaffleFree.onClick.AddListener(HandleButtonRaffleFreeClicked);
                var buttonRaffleFreeText = buttonRaffleFree.transform.Find("Text").GetComponent<Text>();
                buttonRaffleFreeText.text = TextDataManager.Instance.GetData(TextDefines.TEXT_RAFFLE_RAFFLE_FREE, true);
                // Filled by Refresh from mRaffleFreeTimes.
                mRaffleFreeTimes = buttonRaffleFree.transform.Find("FreeTimes").GetComponent<Text>();

                // Fills the points, bar and free-draw count from the local player info.
                Refresh();
            }

            /// <summary>
            /// The preview window is parented to the GUI root rather than mGroup, so it needs its
            /// own Destroy call here.
            /// </summary>
            public override void Destroy()
            {
                GameObject.Destroy(mGroup);
                GameObject.Destroy(mRewardsPreviewWindow);
            }

            /// <summary>
            /// Removes finished floating icons in place.
            /// </summary>
            public override void Update(float deltaTime)
            {
                for (int i = 0; i < mRewards.Count; ++i)
                {
                    RewardEntry reward = mRewards[i];
                    if (!reward.IsAlive())
                    {
                        reward.Destroy();
                        // After RemoveAt, the next entry moves down into slot i, so i is
                        // decremented to check that slot again. For example, with entries [dead,
                        // dead, alive], both dead ones are removed and the alive one is kept.
                        mRewards.RemoveAt(i);
                        --i;
                    }
                }
            }

            /// <summary>
            /// Decides how a won reward is shown. Type 2 goes to the reward notify window, type 8
            /// expands into FinalRewards for that window, and every other type becomes a floating
            /// icon on this panel.
            /// </summary>
            public void HandleRaffleReward(Reward reward)
            {
                if (reward.mType == 2)
                {
                    GUIEntityRewardNotify rewardNotify = GUISystem.Instance.OpenEntity<GUIEntityRewardNotify>();
                    // The notification is only delivered if OpenEntity returns an entity.
                    // Otherwise this reward is not shown.
                    if (rewardNotify != null) rewardNotify.HandleReward(new Reward[] { reward });
                }
                else if (reward.mType == 8)
                {
                    var rewards = new List<Reward>();
                    // Builds one type-2 Reward per FinalRewards id, with mData[0] set to the id
                    // and mData[1] set to 1. All five go to the notify window as one array.
                    for (ushort i = 0; i < FinalRewards.Length; ++i)
                    {
                        var _reward = new Reward();
                        _reward.mType = 2;
                        _reward.mData[0] = FinalRewards[i];
                        _reward.mData[1] = 1;
                        rewards.Add(_reward);
                    }
                    GUIEntityRewardNotify rewardNotify = GUISystem.Instance.OpenEntity<GUIEntityRewardNotify>();
                    if (rewardNotify != null) rewardNotify.HandleReward(rewards.ToArray());
                }
                else
                {
                    // Floating icons are parented to the panel root and stack up until their
                    // animations end.
                    var entry = new RewardEntry();
                    entry.Setup(mGroup.transform as RectTransform, reward);
                    mRewards.Add(entry);
                }
                // Refreshes after every branch, because a draw changes the points and possibly the
                // free-draw count.
                Refresh();
            }

            /// <summary>
            /// Redraws the point text, the bar fill and the free-draw count from the current player
            /// info.
            /// </summary>
            public void Refresh()
            {
                mRafflePoint.text = string.Format(TextDataManager.Instance.GetData(TextDefines.TEXT_RAFFLE_S_DIV_S, true), LocalPlayer.Instance.GetPlayerInfo().mRafflePoint, Defines.RAFFLE_MAX_POINT);
                // The fill fraction is clamped to 0..1 before scaling the stored full width. For
                // example, 150 points of a 300 maximum gives 0.5 and half the width, and any value
                // past the maximum just fills the bar.
                float percent = Mathf.Clamp01((float)LocalPlayer.Instance.GetPlayerInfo().mRafflePoint / (float)Defines.RAFFLE_MAX_POINT);
                mRafflePointBar.rectTransform.sizeDelta = new Vector2(mRafflePointBarWidth * percent, mRafflePointBar.rectTransform.sizeDelta.y);

                mRaffleFreeTimes.text = string.Format(TextDataManager.Instance.GetData(TextDefines.TEXT_RAFFLE_FREE_S_TIMES, true), LocalPlayer.Instance.GetPlayerInfo().mRaffleFreeTimes);
            }

            /// <summary>
            /// Opens at most one preview. Once its close button destroys it, Unity's null
            /// comparison reports the field as null, so it can be opened again.
            /// </summary>
            protected void HandleButtonRewardsClicked()
            {
                if (mRewardsPreviewWindow == null)
                {
                    SetupRewardsPreview();
                }
            }

            /// <summary>
            /// The gold balance is checked locally against RAFFLE_PRICE before anything is sent.
            /// </summary>
            protected void HandleButtonRaffleClicked()
            {
                long cost = Defines.RAFFLE_PRICE;
                if (LocalPlayer.Instance.GetMoney(CurrencyType.CRT_GOLD) < cost)
                {
                    // The warning only shows if a system message entity exists. Either way the
                    // draw is not requested.
                    GUIEntitySystemMessage systemMessage = GUISystem.Instance.GetEntity<GUIEntitySystemMessage>();
                    if (systemMessage != null)
                    {
                        systemMessage.Pop(string.Format(TextDataManager.Instance.GetData(TextDefines.TEXT_NOT_ENOUGH_MONEY, true), TextDataManager.Instance.GetData(Utility.GetCurrencyName(CurrencyType.CRT_GOLD), true)), Defines.SystemMessageNormal, true);
                    }
                    return;
                }
                // The sound plays only after the check passes, just before the paid request is
                // sent.
                SoundSystem.Instance.QuickPlay(SoundType.Sound, AssetBundleManager.Instance.Retrieve(AssetBundleNames.Sound).GetAsset<AudioClip>("CS_Sound_Chest_Open"));
                EventPanelRaffle.RequestRaffle(false);
            }

            protected void HandleButtonRaffleFreeClicked()
            {
                // A count of zero or less blocks the free draw and shows a message instead of
                // sending.
                if (LocalPlayer.Instance.GetPlayerInfo().mRaffleFreeTimes <= 0)
                {
                    GUIEntitySystemMessage systemMessage = GUISystem.Instance.GetEntity<GUIEntitySystemMessage>();
                    if (systemMessage != null)
                    {
                        systemMessage.Pop(TextDataManager.Instance.GetData(TextDefines.TEXT_RAFFLE_NOT_FREE, true), Defines.SystemMessageNormal, true);
                    }
                    return;
                }
                SoundSystem.Instance.QuickPlay(SoundType.Sound, AssetBundleManager.Instance.Retrieve(AssetBundleNames.Sound).GetAsset<AudioClip>("CS_Sound_Chest_Open"));
                EventPanelRaffle.RequestRaffle(true);
            }

            /// <summary>
            /// Builds the preview window under the GUI root with one icon for every reward of the
            /// default raffle kind whose chance is above zero.
            /// </summary>
            protected void SetupRewardsPreview()
            {
                mRewardsPreviewWindow = GameObject.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("EventRaffleRewards"));
                mRewardsPreviewWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);

                Button buttonClose = mRewardsPreviewWindow.transform.Find("Panel/ButtonClose/Button").GetComponent<Button>();
                buttonClose.gameObject.AddComponent<ButtonSoundHandler>();
                buttonClose.onClick.AddListener(HandleRewardsPreviewButtonCloseClicked);
                Text title = mRewardsPreviewWindow.transform.Find("Panel/Title").GetComponent<Text>();
                title.text = TextDataManager.Instance.GetData(TextDefines.TEXT_RAFFLE_REWARDS, true);

                RaffleData raffleData = RaffleDataManager.Instance.GetData(Defines.RAFFLE_DEFAULT_KIND);
                if (raffleData != null)
                {
                    Transform itemGroup = mRewardsPreviewWindow.transform.Find("Panel/ItemGroup");
                    // A three-column grid. After each icon x grows by 118 and wraps back to 8 once
                    // it passes 244, so the columns sit at x 8, 126 and 244, and a new row starts
                    // 118 lower.
                    float offsetX = 8;
                    float offsetY = -8;
                    foreach (RaffleRewardData item in raffleData.mRewards)
                    {
                        // Rewards with zero or negative chance are left out of the preview and use
                        // no grid slot.
                        if (item.mChance > 0)
                        {
                            var ri = new RewardItem();
                            ri.Setup(itemGroup, new Vector2(offsetX, offsetY), "RewardItem2");
                            ri.SetReward(item.mReward);
                            ri.SetNameVisible(false);
                            offsetX += 118;
                            if (offsetX > 244)
                            {
                                offsetX = 8;
                                offsetY -= 118;
                            }
                        }
                    }
                }
            }

            protected void HandleRewardsPreviewButtonCloseClicked()
            {
                GameObject.Destroy(mRewardsPreviewWindow);
            }

            /// <summary>
            /// The packet carries the message id and then the free flag. A paid draw and a free
            /// draw use the same message.
            /// </summary>
            public static void RequestRaffle(bool free)
            {
                var packet = new NetPacket();
                packet.Push((ushort)NetMessage.MSG_RAFFLE);
                packet.Push(free);
                packet.UpdateHeader();
                ServerProxyManager.Instance.GetWorldServerProxy().Send(packet.Base);
            }
        }

        /// <summary>
        /// Lists every accumulated-recharge tier as a scrolling row and shows the player's recharge
        /// total within the event's time window.
        /// </summary>
        public class EventPanelRechargeAccumulate : EventPanel
        {
            protected GameObject mGroup;
            protected Text mRecharge;
            protected RectTransform mItemGroup;
            protected List<Item> mItems = new List<Item>();

            public EventPanelRechargeAccumulate() {}

            public override void Setup(RectTransform parent)
            {
                mGroup = GameObject.Instantiate (AssetBundleManager.Instance.Retrieve (AssetBundleNames.GUI).GetAsset<GameObject> ("EventPanelRechargeAccumulate"));
                mGroup.transform.SetParent (parent, false);

                Text title = mGroup.transform.Find("Title").GetComponent<Text>();
                title.text = TextDataManager.Instance.GetData(Utility.GetEventName(EventType.ET_RECHARGE_ACCUMULATE), true);

                Text description = mGroup.transform.Find("Description").GetComponent<Text>();
                description.text = TextDataManager.Instance.GetData(TextDefines.TEXT_RECHARGE_ACCUMULATE_DESCRIPTION, true);

                var recharge = mGroup.transform.Find("RechargeGroup");
                var rechargeTitle = recharge.Find("Title").GetComponent<Text>();
                rechargeTitle.text = TextDataManager.Instance.GetData(TextDefines.TEXT_RECHARGE_ACCUMULATE_RECHARGE, true);

                mRecharge = recharge.Find("Recharge").GetComponent<Text>();

                mItemGroup = mGroup.transform.Find("Scroll View/Viewport/Content") as RectTransform;

                // Same stacking as the login panel: rows 130 apart from y 0, with the content
                // height set to the total span.
                var location = new Vector2(4f, 0f);
                foreach (var x in RechargeAccumulateBonusDataManager.Instance.GetDataList()) {
                    var item = new Item();
                    item.Setup(mItemGroup, location, x.Value);
                    mItems.Add(item);
                    location.y -= 130f;
                }

                mItemGroup.sizeDelta = new Vector2(mItemGroup.sizeDelta.x, Mathf.Abs(location.y));
                Refresh();
            }

            public override void Destroy()
            {
                GameObject.Destroy(mGroup);
            }

            public override void Update(float deltaTime)
            {
                foreach (var x in mItems) {
                    x.Update(deltaTime);
                }
            }

            /// <summary>
            /// Sums the player's recharge between the event's begin and end times. The label shows
            /// 0 when there is no world server proxy or the event is not available.
            /// </summary>
            public void Refresh()
            {
                long recharge = 0L;
                var proxy = ServerProxyManager.Instance.GetWorldServerProxy();
                if (proxy != null) {
                    var evt = proxy.GetAvailableEvent(EventType.ET_RECHARGE_ACCUMULATE);
                    if (evt != null) {
                        recharge = LocalPlayer.Instance.GetRechargeManager().GetTotalRecharge(evt.mBeginTime, evt.mEndTime);
                    }
                }
                mRecharge.text = recharge.ToString("N0");
            }

            /// <summary>
            /// Same packet layout as the login claim: message id, then the tier kind.
            /// </summary>
            public static void RequestReceiveBonus(uint kind)
            {
                var packet = new NetPacket();
                packet.Push((ushort)NetMessage.MSG_RECHARGE_ACCUMULATE_BONUS_RECEIVE);
                packet.Push(kind);
                packet.UpdateHeader();
                ServerProxyManager.Instance.GetWorldServerProxy().Send(packet.Base);
            }

            /// <summary>
            /// One tier row with the same three-way status widgets as the login rows, keyed by this
            /// tier's kind.
            /// </summary>
            public class Item
            {
                protected GameObject mGroup;
                protected Button mButtonReceive;
                protected Text mReceived;
                protected Text mUnReceivable;
                protected RechargeAccumulateBonusData mData;

                public Item() {}

                public void Setup(RectTransform parent, Vector2 location, RechargeAccumulateBonusData data)
                {
                    mData = data;
                    mGroup = GameObject.Instantiate (AssetBundleManager.Instance.Retrieve (AssetBundleNames.GUI).GetAsset<GameObject> ("EventRechargeAccumulateItem"));
                    mGroup.transform.SetParent (parent, false);
                    (mGroup.transform as RectTransform).anchoredPosition = location;

                    var recharge = mGroup.transform.Find("Recharge").GetComponent<Text>();
                    // The threshold label fills the tier's mRecharge amount and the localized gold
                    // currency name into the pattern.
                    recharge.text = string.Format(TextDataManager.Instance.GetData(TextDefines.TEXT_RECHARGE_ACCUMULATE_S_CURRENCY, true), mData.mRecharge, TextDataManager.Instance.GetData(Utility.GetCurrencyName(CurrencyType.CRT_GOLD), true));

                    // Reward icons start further right than in the login rows, at x 230, and step
                    // 123 the same way.
                    Vector2 itemLocation = new Vector2(230f, -7f);
                    foreach (var x in mData.mRewards) {
                        if (x.mType != 0) {
                            var item = new RewardItem();
                            item.Setup(mGroup.transform, itemLocation, "RewardItem2");
                            item.SetReward (x);
                            item.SetNameVisible(false);
                            itemLocation.x += 123f;
                        }
                    }

                    mButtonReceive = mGroup.transform.Find("ButtonReceive").GetComponent<Button>();
                    Utility.AssembleStandardButton(mButtonReceive, TextDataManager.Instance.GetData(TextDefines.TEXT_AC_RECEIVE, true));
                    mButtonReceive.onClick.AddListener(HandleButtonReceiveClicked);

                    mReceived = mGroup.transform.Find("Received").GetComponent<Text>();
                    mReceived.text = TextDataManager.Instance.GetData(TextDefines.TEXT_AC_RECEIVED, true);

                    mUnReceivable = mGroup.transform.Find("UnReceivable").GetComponent<Text>();
                    mUnReceivable.text = TextDataManager.Instance.GetData(TextDefines.TEXT_AC_NOT_RECEIVABLE, true);
                }

                /// <summary>
                /// The status is re-read every frame and only changed widgets are written.
                /// </summary>
                public void Update(float deltaTime)
                {
                    RewardStatus status = LocalPlayer.Instance.GetRechargeAccumulateBonusStatus(mData.mKind);

                    bool receivable = (status == RewardStatus.RTS_RECEIVABLE);
                    if (mButtonReceive.gameObject.activeSelf != receivable) {
                        mButtonReceive.gameObject.SetActive(receivable);
                    }

                    bool received = (status == RewardStatus.RTS_RECEIVED);
                    if (mReceived.enabled != received) {
                        mReceived.enabled = received;
                    }

                    bool unReceivable = (status == RewardStatus.RTS_UNRECEIVABLE);
                    if (mUnReceivable.enabled != unReceivable) {
                        mUnReceivable.enabled = unReceivable;
                    }
                }

                protected void HandleButtonReceiveClicked()
                {
                    RequestReceiveBonus(mData.mKind);
                }
            }
        }

        /// <summary>
        /// The daily recharge bonus: one reward row for the default kind, centred like the online
        /// bonus, with the same three status widgets.
        /// </summary>
        public class EventPanelRechargeDaily : EventPanel
        {
            protected GameObject mGroup;
            protected Button mButtonReceive;
            protected Text mReceived;
            protected Text mUnReceivable;

            public EventPanelRechargeDaily() {}

            public override void Setup(RectTransform parent)
            {
                mGroup = GameObject.Instantiate (AssetBundleManager.Instance.Retrieve (AssetBundleNames.GUI).GetAsset<GameObject> ("EventPanelRechargeDaily"));
                mGroup.transform.SetParent (parent, false);

                Text title = mGroup.transform.Find("Title").GetComponent<Text>();
                title.text = TextDataManager.Instance.GetData(Utility.GetEventName(EventType.ET_RECHARGE_DAILY), true);

                Text description = mGroup.transform.Find("Description").GetComponent<Text>();
                description.text = TextDataManager.Instance.GetData(TextDefines.TEXT_RECHARGE_DAILY_DESCRIPTION, true);

                Text titleBarText = mGroup.transform.Find("TitleBar/Text").GetComponent<Text>();
                titleBarText.text = TextDataManager.Instance.GetData(TextDefines.TEXT_RECHARGE_DAILY_TODAY_RECHARGE, true);

                mButtonReceive = mGroup.transform.Find("ButtonReceive").GetComponent<Button>();
                Utility.AssembleStandardButton(mButtonReceive, TextDataManager.Instance.GetData(TextDefines.TEXT_AC_RECEIVE, true));
                mButtonReceive.onClick.AddListener(HandleButtonReceiveClicked);

                mReceived = mGroup.transform.Find("Received").GetComponent<Text>();
                mReceived.text = TextDataManager.Instance.GetData(TextDefines.TEXT_AC_RECEIVED, true);

                mUnReceivable = mGroup.transform.Find("UnReceivable").GetComponent<Text>();
                mUnReceivable.text = TextDataManager.Instance.GetData(TextDefines.TEXT_AC_NOT_RECEIVABLE, true);

                // Only the default daily kind is shown. If no data exists for it, the panel has no
                // reward icons.
                RechargeDailyBonusData bonusData = RechargeDailyBonusDataManager.Instance.GetData(Defines.RECHARGE_DAILY_BONUS_DEFAULT_KIND);
                if (bonusData != null) {
                    int rewardCount = 0;
                    foreach (Reward reward in bonusData.mRewards)
                    {
                        if (reward.mType != 0)
                            ++rewardCount;
                    }
                    // Same centring as the online bonus. For example, 2 rewards in a 600-wide
                    // panel span 236 and start at 182.
                    float offset = ((mGroup.transform as RectTransform).sizeDelta.x - (rewardCount * 113 + Mathf.Max(rewardCount - 1, 0) * 10)) * 0.5f;
                    Vector2 pos = new Vector2(offset, -300);
                    foreach (Reward reward in bonusData.mRewards)
                    {
                        if (reward.mType != 0)
                        {
                            var item = new RewardItem();
                            item.Setup(mGroup.transform, pos, "RewardItem2");
                            item.SetReward(reward);
                            item.SetNameVisible(false);
                            pos.x += 123;
                        }
                    }
                }
            }

            public override void Destroy()
            {
                GameObject.Destroy(mGroup);
            }

            public override void Update(float deltaTime)
            {
                // One status for the whole daily bonus, with no kind argument.
                RewardStatus status = LocalPlayer.Instance.GetRechargeDailyBonusStatus();

                bool receivable = (status == RewardStatus.RTS_RECEIVABLE);
                if (mButtonReceive.gameObject.activeSelf != receivable) {
                    mButtonReceive.gameObject.SetActive(receivable);
                }

                bool received = (status == RewardStatus.RTS_RECEIVED);
                if (mReceived.enabled != received) {
                    mReceived.enabled = received;
                }

                bool unReceivable = (status == RewardStatus.RTS_UNRECEIVABLE);
                if (mUnReceivable.enabled != unReceivable) {
                    mUnReceivable.enabled = unReceivable;
                }
            }

            protected void HandleButtonReceiveClicked()
            {
                RequestReceiveBonus();
            }

            /// <summary>
            /// The packet carries only the message id.
            /// </summary>
            public static void RequestReceiveBonus()
            {
                var packet = new NetPacket();
                packet.Push((ushort)NetMessage.MSG_RECHARGE_DAILY_BONUS_RECEIVE);
                packet.UpdateHeader();
                ServerProxyManager.Instance.GetWorldServerProxy().Send(packet.Base);
            }
        }
        
        /// <summary>
        /// Recharge leaderboard panel: reward tiers, the three top names and the player's own rank,
        /// plus an optional full-leaderboard pop-up. All of these wait for data passed in through
        /// HandleReceiveLeaderboard.
        /// </summary>
        public class EventPanelRechargeLeaderboard : EventPanel
        {
            protected GameObject mGroup;
            protected Text mLocalRank;
            protected GameObject mLeaderboardWindow;
            protected Text mLeaderboardLocalRank;
            protected PlayerName mLeaderboardLocalName;
            protected Image mLeaderboardLocalCurrency;
            protected Text mLeaderboardLocalRecharge;
            /// <summary>
            /// Null until the first HandleReceiveLeaderboard call. The pop-up cannot open before
            /// then.
            /// </summary>
            protected List<LeaderboardItem> mLeaderboard;
            protected ushort mRank;
            /// <summary>
            /// Exactly three slots, matching the Reward_0 to Reward_2 groups in the prefab, filled
            /// from the first three leaderboard entries.
            /// </summary>
            protected PlayerName[] mTopName = new PlayerName[3];
            /// <summary>
            /// These four arrays are indexed together, one slot per row Item_1..Item_N of the
            /// pop-up. SetupLeaderboard fills them and RefreshLeaderboard writes into them.
            /// </summary>
            protected Text[] mLeaderboardRank = new Text[Defines.LEADERBOARD_PAGE_SIZE];
            protected PlayerName[] mLeaderboardName = new PlayerName[Defines.LEADERBOARD_PAGE_SIZE];
            protected Image[] mLeaderboardCurrency = new Image[Defines.LEADERBOARD_PAGE_SIZE];
            protected Text[] mLeaderboardRecharge = new Text[Defines.LEADERBOARD_PAGE_SIZE];

            public EventPanelRechargeLeaderboard() {}

            public override void Setup(RectTransform parent)
            {
                mGroup = GameObject.Instantiate (AssetBundleManager.Instance.Retrieve (AssetBundleNames.GUI).GetAsset<GameObject> ("EventPanelRechargeLeaderboard"));
                mGroup.transform.SetParent (parent, false);

                Text title = mGroup.transform.Find("Title").GetComponent<Text>();
                title.text = TextDataManager.Instance.GetData(Utility.GetEventName(EventType.ET_RECHARGE_LEADERBOARD), true);

                Text description = mGroup.transform.Find("Description").GetComponent<Text>();
                description.text = TextDataManager.Instance.GetData(TextDefines.TEXT_RECHARGE_LEADERBOARD_DESCRIPTION, true);

                mLocalRank = mGroup.transform.Find("RankGroup/LocalRank").GetComponent<Text>();
                // Left blank until leaderboard data arrives and Refresh fills it.
                mLocalRank.text = string.Empty;

                Button buttonLeaderboard = mGroup.transform.Find("RankGroup/ButtonLeaderboard").GetComponent<Button>();
                Utility.AssembleStandardButton(buttonLeaderboard, TextDataManager.Instance.GetData(TextDefines.TEXT_RECHARGE_LEADERBOARD_ENTIRE, true));
                buttonLeaderboard.onClick.AddListener(HandleButtonLeaderboardClicked);

                // The three top-rank groups each get a rank label, a PlayerName bound to their
                // Name text, and a reward description.
                Transform reward_0 = mGroup.transform.Find("Reward_0");
                Text reward_0_Rank = reward_0.Find("Rank").GetComponent<Text>();
                reward_0_Rank.text = TextDataManager.Instance.GetData(TextDefines.TEXT_RECHARGE_LEADERBOARD_TIMON, true);
                mTopName[0] = new PlayerName();
                mTopName[0].Setup(reward_0.Find("Name").GetComponent<Text>());
                Text reward_0_Description = reward_0.Find("Description").GetComponent<Text>();
                reward_0_Description.text = TextDataManager.Instance.GetData(TextDefines.TEXT_RECHARGE_LEADERBOARD_REWARD_TIMON, true);
                
                Transform reward_1 = mGroup.transform.Find("Reward_1");
                Text reward_1_Rank = reward_1.Find("Rank").GetComponent<Text>();                
                reward_1_Rank.text = TextDataManager.Instance.GetData(TextDefines.TEXT_RECHARGE_LEADERBOARD_PUMBA, true);
                mTopName[1] = new PlayerName();
                mTopName[1].Setup(reward_1.Find("Name").GetComponent<Text>());
                Text reward_1_Description = reward_1.Find("Description").GetComponent<Text>();
                reward_1_Description.text = TextDataManager.Instance.GetData(TextDefines.TEXT_RECHARGE_LEADERBOARD_REWARD_PUMBA, true);

                Transform reward_2 = mGroup.transform.Find("Reward_2");
                Text reward_2_Rank = reward_2.Find("Rank").GetComponent<Text>();                
                reward_2_Rank.text = TextDataManager.Instance.GetData(TextDefines.TEXT_RECHARGE_LEADERBOARD_TIMON_AND_PUMBA, true);
                mTopName[2] = new PlayerName();
                mTopName[2].Setup(reward_2.Find("Name").GetComponent<Text>());
                Text reward_2_Description = reward_2.Find("Description").GetComponent<Text>();
                reward_2_Description.text = TextDataManager.Instance.GetData(TextDefines.TEXT_RECHARGE_LEADERBOARD_REWARD_TIMON_AND_PUMBA, true);

                // This tier has no name slot. Its reward icons are laid out from x 190 in steps of
                // 123, skipping empty rewards.
                Transform reward_10 = mGroup.transform.Find("Reward_10");
                Text reward_10_Rank = reward_10.Find("Rank").GetComponent<Text>();
                reward_10_Rank.text = TextDataManager.Instance.GetData(TextDefines.TEXT_RECHARGE_LEADERBOARD_11_TO_30, true);
                Text reward_10_Description = reward_10.Find("Description").GetComponent<Text>();
                reward_10_Description.text = TextDataManager.Instance.GetData(TextDefines.TEXT_RECHARGE_LEADERBOARD_REWARD_11_TO_30, true);
                RechargeLeaderboardBonusData bonusData = RechargeLeaderboardBonusDataManager.Instance.GetData(Defines.RECHARGE_LEADERBOARD_BONUS_DEFAULT_KIND);
                if (bonusData != null) {
                    Vector2 itemLocation = new Vector2(190, -7);
                    foreach (Reward item in bonusData.mRewards)
                    {
                        if (item.mType != 0)
                        {
                            var reward_item = new RewardItem();
                            reward_item.Setup(reward_10, itemLocation, "RewardItem2");
                            reward_item.SetReward(item);
                            reward_item.SetNameVisible(false);
                            itemLocation.x += 123;
                        }
                    }
                }
                // The leaderboard is requested once, when the panel is built. Results reach this
                // panel only through HandleReceiveLeaderboard.
                GUIEntityLeaderboard.RequestLeaderboard(0, 13, 0);
            }

            /// <summary>
            /// The full leaderboard pop-up sits under the GUI root, not mGroup, so it is destroyed
            /// separately.
            /// </summary>
            public override void Destroy()
            {
                GameObject.Destroy(mGroup);
                GameObject.Destroy(mLeaderboardWindow);
            }

            /// <summary>
            /// Nothing runs per frame. The view changes only when new leaderboard data arrives.
            /// </summary>
            public override void Update(float deltaTime)
            {
            }

            /// <summary>
            /// Keeps the list and rank, updates the panel, and updates the pop-up as well if it is
            /// open.
            /// </summary>
            public void HandleReceiveLeaderboard(List<LeaderboardItem> leaderboard, ushort rank)
            {
                mLeaderboard = leaderboard;
                mRank = rank;
                Refresh();

                if (mLeaderboardWindow != null) RefreshLeaderboard();
            }

            /// <summary>
            /// Fills the local rank line and the three top names. Slots beyond the list length get
            /// a placeholder name, so a list of one entry fills slot 0 and marks slots 1 and 2 with
            /// the placeholder.
            /// </summary>
            protected void Refresh()
            {
                mLocalRank.text = string.Format(TextDataManager.Instance.GetData(TextDefines.TEXT_RECHARGE_LEADERBOARD_RANKING_LOCAL, true), Utility.GetLeaderboardRank(mRank));
                
                for (ushort i = 0; i < mTopName.Length; ++i)
                {
                    if (i < mLeaderboard.Count)
                    {
                        mTopName[i].SetData(mLeaderboard[i].mSocialStats);
                    }
                    else
                    {
                        mTopName[i].SetData(new SocialStats { mName = TextDataManager.Instance.GetData(TextDefines.TEXT_NAN, true) });
                    }
                }
            }

            /// <summary>
            /// The pop-up opens only once data exists and none is already open. Setup builds blank
            /// rows and RefreshLeaderboard fills them straight away.
            /// </summary>
            protected void HandleButtonLeaderboardClicked()
            {
                if (mLeaderboard != null && mLeaderboardWindow == null)
                {
                    SetupLeaderboard();
                    RefreshLeaderboard();
                }
            }

            /// <summary>
            /// Creates the pop-up under the GUI root and caches each row's widgets, hidden or
            /// blank, so RefreshLeaderboard only has to fill them.
            /// </summary>
            protected void SetupLeaderboard()
            {
                mLeaderboardWindow = GameObject.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("EventRechargeLeaderboard"));
                mLeaderboardWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);

                Button buttonClose = mLeaderboardWindow.transform.Find("Panel/ButtonClose/Button").GetComponent<Button>();
                buttonClose.gameObject.AddComponent<ButtonSoundHandler>();
                buttonClose.onClick.AddListener(HandleLeaderboardButtonCloseClicked);
                Text title = mLeaderboardWindow.transform.Find("Panel/Title").GetComponent<Text>();
                // The pop-up title is looked up by a numeric text id.
                title.text = TextDataManager.Instance.GetData(15160u, true);

                Text titleTop = mLeaderboardWindow.transform.Find("Panel/ItemGroup/Header_0").GetComponent<Text>();
                titleTop.text = TextDataManager.Instance.GetData(TextDefines.TEXT_RECHARGE_LEADERBOARD_RANKINGS, true);
                Text titleName = mLeaderboardWindow.transform.Find("Panel/ItemGroup/Header_1").GetComponent<Text>();
                titleName.text = TextDataManager.Instance.GetData(TextDefines.TEXT_RECHARGE_LEADERBOARD_NAME, true);
                Text titleRecharge = mLeaderboardWindow.transform.Find("Panel/ItemGroup/Header_2").GetComponent<Text>();
                titleRecharge.text = TextDataManager.Instance.GetData(TextDefines.TEXT_RECHARGE_LEADERBOARD_RECHARGE, true);

                for (int i = 0; i < Defines.LEADERBOARD_PAGE_SIZE; ++i)
                {
                    // The prefab must contain children named Item_1 through Item_N, where N is
                    // LEADERBOARD_PAGE_SIZE. Index 0 maps to Item_1.
                    Transform itemGroup = mLeaderboardWindow.transform.Find("Panel/ItemGroup/Item_" + (i + 1));

                    mLeaderboardRank[i] = itemGroup.Find("Rank").GetComponent<Text>();
                    mLeaderboardRank[i].text = string.Empty;
                    mLeaderboardName[i] = new PlayerName();
                    mLeaderboardName[i].Setup(itemGroup.Find("Name").GetComponent<Text>());
                    mLeaderboardName[i].SetActive(false);
                    mLeaderboardCurrency[i] = itemGroup.Find("Currency").GetComponent<Image>();
                    mLeaderboardCurrency[i].enabled = false;
                    mLeaderboardRecharge[i] = itemGroup.Find("Recharge").GetComponent<Text>();
                    mLeaderboardRecharge[i].text = string.Empty;
                }

                // A separate row for the local player under the ranked rows, blank and hidden
                // until RefreshLeaderboard.
                Transform itemLocal = mLeaderboardWindow.transform.Find("Panel/ItemGroup/Item_Local");
                mLeaderboardLocalRank = itemLocal.Find("Rank").GetComponent<Text>();
                mLeaderboardLocalRank.text = string.Empty;
                mLeaderboardLocalName = new PlayerName();
                mLeaderboardLocalName.Setup(itemLocal.Find("Name").GetComponent<Text>());
                mLeaderboardLocalName.SetActive(false);
                mLeaderboardLocalCurrency = itemLocal.Find("Currency").GetComponent<Image>();
                mLeaderboardLocalCurrency.enabled = false;
                mLeaderboardLocalRecharge = itemLocal.Find("Recharge").GetComponent<Text>();
                mLeaderboardLocalRecharge.text = string.Empty;
            }

            /// <summary>
            /// Fills ranked rows up to the list length. Rows past it are not touched and keep their
            /// blank state from SetupLeaderboard or whatever an earlier refresh wrote.
            /// </summary>
            protected void RefreshLeaderboard()
            {
                for (ushort i = 0; i < mLeaderboardRank.Length; ++i)
                {
                    if (i < mLeaderboard.Count)
                    {
                        // Ranks are shown from the list position, 1-based, not from a rank field
                        // on the entry.
                        mLeaderboardRank[i].text = (i + 1).ToString();
                        mLeaderboardName[i].SetData(mLeaderboard[i].mSocialStats);
                        mLeaderboardName[i].SetActive(true);
                        mLeaderboardCurrency[i].enabled = true;
                        // The first data slot of each entry is shown as its recharge amount,
                        // thousands-grouped.
                        mLeaderboardRecharge[i].text = mLeaderboard[i].mData[0].ToString("N0");
                    }
                }
                mLeaderboardLocalRank.text = Utility.GetLeaderboardRank(mRank);
                // The local row uses the player's own info and account data, not a leaderboard
                // entry, so it shows even when the player is not in the list.
                mLeaderboardLocalName.SetData(LocalPlayer.Instance.GetPlayerInfo().mName, LocalPlayer.Instance.GetAccountInfo().mQQBlueVipInfo, LocalPlayer.Instance.GetAccountInfo().mQQYellowVipInfo);
                mLeaderboardLocalName.SetActive(true);
                mLeaderboardLocalCurrency.enabled = true;
                // The local amount is computed on the client from the recharge manager over the
                // event's time window, and shows 0 without a proxy or active event.
                long recharge = 0L;
                var proxy = ServerProxyManager.Instance.GetWorldServerProxy();
                if (proxy != null) {
                    var evt = proxy.GetAvailableEvent(EventType.ET_RECHARGE_LEADERBOARD);
                    if (evt != null) {
                        recharge = LocalPlayer.Instance.GetRechargeManager().GetTotalRecharge(evt.mBeginTime, evt.mEndTime);
                    }
                }
                mLeaderboardLocalRecharge.text = recharge.ToString("N0");
            }

            /// <summary>
            /// Only the pop-up is destroyed. The cached row widgets stay in the arrays until
            /// SetupLeaderboard overwrites them the next time the pop-up opens.
            /// </summary>
            protected void HandleLeaderboardButtonCloseClicked()
            {
                GameObject.Destroy(mLeaderboardWindow);
            }
        }
    }
}
