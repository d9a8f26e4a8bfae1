/*
 * Builds a modal player-info window with two top tabs, Profile and Battle Stats, and shows one
 * panel at a time. Initialise creates the window, hides the system bar, removes a set of other GUI
 * entities, wires the tab buttons and creates both panels, so it must run before SetStats or
 * SetLocalStats. Stats reach the panels through SetStats. SetLocalStats builds a PlayerStats from
 * the local player and then calls SetStats. The battle-stats panel has its own Solo/Squad sub-tabs
 * and rewrites its text whenever the sub-tab or the stats change. Destroy restores part of the HUD
 * unless a leaderboard entity is present.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace CS
{
    public class GUIEntityPlayerInfo : GUIEntity, GUIEntity.IModal, GUIEntity.IPopup
    {
        /// <summary>
        /// Tab values double as indices into mTabs and mTabTitles, and Count (2) sizes those
        /// arrays. None (-1) means nothing is selected, so the first SetTab call always passes its
        /// change check.
        /// </summary>
        public enum Tab
        {
            None = -1,
            Profile,
            BattleStats,

            Count
        }

        protected GameObject mWindow;

        protected UnityEngine.UI.Button[] mTabs = new Button[(int)Tab.Count];
        protected UnityEngine.UI.Text[] mTabTitles = new Text[(int)Tab.Count];

        protected PlayerInfoPanelProfile mPanelProfile;
        protected PlayerInfoPanelBattleStats mPanelBattleStats;

        /// <summary>
        /// Starts at None so that SetTab(Tab.Profile) in Initialise sees a change and paints both
        /// the highlights and the panels.
        /// </summary>
        protected Tab mTab = Tab.None;

        protected uint mGUID;
        /// <summary>
        /// The same object is handed to both panels by SetStats.
        /// </summary>
        protected PlayerStats mPlayerStats;

        protected UnityEngine.UI.Text mMoney;
        protected UnityEngine.UI.Text mMoneyPremium;

        public GUIEntityPlayerInfo()
            : base()
        {
            // Do nothing.
        }

        public override void Initialise()
        {
            mWindow = GameObject.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("PlayerInfo"));
            // Passing false to SetParent keeps the prefab's local layout under the GUI root rather
            // than preserving its world position.
            mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);

            // The system bar is only hidden, not removed, and Destroy shows it again.
            GUIEntitySystemBar systemBar = GUISystem.Instance.GetEntity<GUIEntitySystemBar>();
            if (systemBar != null)
            {
                systemBar.Show(false);
            }

            // Twelve entities are removed so this window stands alone. Destroy re-adds only the
            // battle bar, float bar, social bar, party and chat, so the rest stay closed after
            // this window goes.
            GUISystem.Instance.RemoveEntity<GUIEntityProfile>();
            GUISystem.Instance.RemoveEntity<GUIEntityChest>();
            GUISystem.Instance.RemoveEntity<GUIEntityChestOpen2>();
            GUISystem.Instance.RemoveEntity<GUIEntityDepot>();
            GUISystem.Instance.RemoveEntity<GUIEntityStore>();
            GUISystem.Instance.RemoveEntity<GUIEntityMail>();
            GUISystem.Instance.RemoveEntity<GUIEntityBattleBar>();
            GUISystem.Instance.RemoveEntity<GUIEntityFloatBar>();
            GUISystem.Instance.RemoveEntity<GUIEntitySocialBar>();
            GUISystem.Instance.RemoveEntity<GUIEntityParty>();
            GUISystem.Instance.RemoveEntity<GUIEntitySocialSwitch>();
            GUISystem.Instance.RemoveEntity<GUIEntityChat>();

            // Tab titles.
            string[] tabTitles = new string[] { "TabProfile", "TabBattleStats" };
            uint[] tabDataIDs = new uint[] { 15252, 15253 };

            // The loop index equals the Tab value, so tabTitles must list child names in enum
            // order.
            for (int i = 0; i < (int)Tab.Count; i++)
            {
                // Copying into a local gives each lambda its own tab. A for-loop variable is
                // shared across iterations, so capturing i would make every handler see i == Count
                // once the loop ends.
                Tab tab = (Tab)i;

                mTabs[i] = mWindow.transform.Find("Panel/TabGroup/" + tabTitles[i]).GetComponent<Button>();
                mTabs[i].gameObject.AddComponent<ButtonSoundHandler>();
                mTabs[i].onClick.AddListener(
                    () =>
                {
                    SetTab(tab);
                }
                );
                // Hovering gives a tab the selected look. Leaving clears it only for tabs that are
                // not selected, so the current tab keeps its look.
                mTabs[i].gameObject.AddComponent<PointerEnterHandler>().handler.AddListener(
                    (a) =>
                    {
                        HandleTabPointerEnter(tab);
                    }
                    );
                mTabs[i].gameObject.AddComponent<PointerExitHandler>().handler.AddListener(
                    (a) =>
                    {
                        HandleTabPointerExit(tab);
                    }
                    );
                // Title text whose colour SetTabHighlighting switches.
                mTabTitles[i] = mTabs[i].transform.Find("Text").GetComponent<Text>();
            }

            // Both panels must exist before SetTab below, because SetTab calls Show on each of
            // them.
            mPanelProfile = new PlayerInfoPanelProfile();
            mPanelProfile.Setup(mWindow.transform.Find("Panel/PanelProfile"));

            mPanelBattleStats = new PlayerInfoPanelBattleStats();
            mPanelBattleStats.Setup(mWindow.transform.Find("Panel/PanelBattleStats"));

            // Shows the profile panel and hides the battle-stats panel. The battle-stats panel
            // resets to Solo only when it is shown.
            SetTab(Tab.Profile);

            // A money bar is added only when none exists. The title is set only on a newly added
            // bar, so an existing bar keeps its own title.
            GUIEntityMoneyBar moneyBar = GUISystem.Instance.GetEntity<GUIEntityMoneyBar>();
            if (moneyBar == null)
            {
                moneyBar = GUISystem.Instance.AddEntity<GUIEntityMoneyBar>();
                moneyBar.SetTitleName(TextDataManager.Instance.GetData(15283, true));
            }
        }

        public override void Destroy()
        {
            GameObject.Destroy(mWindow);

            // With a leaderboard entity present, Destroy returns right after removing the window.
            // The HUD entities are not re-added and the system bar stays hidden.
            GUIEntityLeaderboard entity = GUISystem.Instance.GetEntity<GUIEntityLeaderboard>();
            if (entity != null)
            {
                return;
            }

            GUISystem.Instance.AddEntity<GUIEntityBattleBar>();
            GUISystem.Instance.AddEntity<GUIEntityFloatBar>();
            GUISystem.Instance.AddEntity<GUIEntitySocialBar>();
            GUISystem.Instance.AddEntity<GUIEntityParty>();
            GUISystem.Instance.AddEntity<GUIEntityChat>();

            GUIEntitySystemBar systemBar = GUISystem.Instance.GetEntity<GUIEntitySystemBar>();
            if (systemBar != null)
            {
                systemBar.Show(true);
            }
        }

        /// <summary>
        /// Nothing changes per frame; the display changes only through SetStats, SetTab and pointer
        /// events.
        /// </summary>
        public override void Update(float deltaTime)
        {
            // Do nothing.
        }

        /// <summary>
        /// Needs Initialise first, since both panels are created there. The battle-stats panel
        /// redraws at once for its current sub-tab. If that panel has no sub-tab yet, its values
        /// appear when Show(true) selects Solo.
        /// </summary>
        public void SetStats(uint id, PlayerStats stats)
        {
            mGUID = id;
            mPlayerStats = stats;

            mPanelProfile.SetStats(mPlayerStats);
            mPanelBattleStats.SetStats(mPlayerStats);
        }

        /// <summary>
        /// Copies each field from the local player's info into a fresh PlayerStats, fetching
        /// GetPlayerInfo again for every field. Any new stat field must be added here to show up
        /// for the local player.
        /// </summary>
        public void SetLocalStats()
        {
            PlayerStats stats = new PlayerStats();

            stats.mSocialStats.mName = LocalPlayer.Instance.GetPlayerInfo().mName;
            stats.mSocialStats.mQQBlueVipInfo = LocalPlayer.Instance.GetQQBlueVipInfo();

            stats.mLevel = LocalPlayer.Instance.GetPlayerInfo().mLevel;
            stats.mExperience = LocalPlayer.Instance.GetPlayerInfo().mExperience;

            stats.mLadderRankSolo = LocalPlayer.Instance.GetPlayerInfo().mLadderRankSolo;
            stats.mLadderPointSolo = LocalPlayer.Instance.GetPlayerInfo().mLadderPointSolo;
            stats.mLadderRankTopSolo = LocalPlayer.Instance.GetPlayerInfo().mLadderRankTopSolo;

            stats.mLadderRankSquad = LocalPlayer.Instance.GetPlayerInfo().mLadderRankSquad;
            stats.mLadderPointSquad = LocalPlayer.Instance.GetPlayerInfo().mLadderPointSquad;
            stats.mLadderRankTopSquad = LocalPlayer.Instance.GetPlayerInfo().mLadderRankTopSquad;

            stats.mBattlesSolo = LocalPlayer.Instance.GetPlayerInfo().mBattlesSolo;
            stats.mWinsSolo = LocalPlayer.Instance.GetPlayerInfo().mWinsSolo;
            stats.mTopsSolo = LocalPlayer.Instance.GetPlayerInfo().mTopsSolo;
            stats.mRatingSolo = LocalPlayer.Instance.GetPlayerInfo().mRatingSolo;
            stats.mKillsSolo = LocalPlayer.Instance.GetPlayerInfo().mKillsSolo;
            stats.mMaxKillsSingleBattleSolo = LocalPlayer.Instance.GetPlayerInfo().mMaxKillsSingleBattleSolo;
            stats.mDamageSolo = LocalPlayer.Instance.GetPlayerInfo().mDamageSolo;
            stats.mMaxDamageSingleBattleSolo = LocalPlayer.Instance.GetPlayerInfo().mMaxDamageSingleBattleSolo;
            stats.mTimeSurvivedSolo = LocalPlayer.Instance.GetPlayerInfo().mTimeSurvivedSolo;
            stats.mMaxTimeSurvivedSingleBattleSolo = LocalPlayer.Instance.GetPlayerInfo().mMaxTimeSurvivedSingleBattleSolo;
            stats.mTraveledSolo = LocalPlayer.Instance.GetPlayerInfo().mTraveledSolo;
            stats.mMaxTraveledSingleBattleSolo = LocalPlayer.Instance.GetPlayerInfo().mMaxTraveledSingleBattleSolo;
            stats.mHealSolo = LocalPlayer.Instance.GetPlayerInfo().mHealSolo;

            stats.mBattlesSquad = LocalPlayer.Instance.GetPlayerInfo().mBattlesSquad;
            stats.mWinsSquad = LocalPlayer.Instance.GetPlayerInfo().mWinsSquad;
            stats.mTopsSquad = LocalPlayer.Instance.GetPlayerInfo().mTopsSquad;
            stats.mRatingSquad = LocalPlayer.Instance.GetPlayerInfo().mRatingSquad;
            stats.mKillsSquad = LocalPlayer.Instance.GetPlayerInfo().mKillsSquad;
            stats.mMaxKillsSingleBattleSquad = LocalPlayer.Instance.GetPlayerInfo().mMaxKillsSingleBattleSquad;
            stats.mDamageSquad = LocalPlayer.Instance.GetPlayerInfo().mDamageSquad;
            stats.mMaxDamageSingleBattleSquad = LocalPlayer.Instance.GetPlayerInfo().mMaxDamageSingleBattleSquad;
            stats.mTimeSurvivedSquad = LocalPlayer.Instance.GetPlayerInfo().mTimeSurvivedSquad;
            stats.mMaxTimeSurvivedSingleBattleSquad = LocalPlayer.Instance.GetPlayerInfo().mMaxTimeSurvivedSingleBattleSquad;
            stats.mTraveledSquad = LocalPlayer.Instance.GetPlayerInfo().mTraveledSquad;
            stats.mMaxTraveledSingleBattleSquad = LocalPlayer.Instance.GetPlayerInfo().mMaxTraveledSingleBattleSquad;
            stats.mHealSquad = LocalPlayer.Instance.GetPlayerInfo().mHealSquad;

            // The first character in the list returned by GetCharactersByBattles is the one shown.
            // Its battles and wins add the solo and squad counts, e.g. 30 solo plus 12 squad
            // battles gives 42.
            List<CharacterInstance> characters = LocalPlayer.Instance.GetCharacterManager().GetCharactersByBattles();
            if (characters.Count > 0)
            {
                CharacterInstance character = characters[0];

                stats.mCharacter = character.mKind;
                stats.mCharacterBattles = character.mBattlesSolo + character.mBattlesSquad;
                stats.mCharacterWins = character.mWinsSolo + character.mWinsSquad;
            }
            else
            {
                // With no characters, the default kind and zero counts are used, so the profile
                // panel still receives a character.
                stats.mCharacter = Defines.DEFAULT_CHARACTER_KIND_1;
                stats.mCharacterBattles = 0;
                stats.mCharacterWins = 0;
            }

            SetStats(LocalPlayer.Instance.GetDUID().GetSub(), stats);
        }

        /// <summary>
        /// Does nothing when the tab is already selected. Otherwise it highlights only the chosen
        /// tab and shows only its panel, e.g. BattleStats leaves index 0 unhighlighted, highlights
        /// index 1 and hides the profile panel.
        /// </summary>
        public void SetTab(Tab tab)
        {
            if (mTab != tab)
            {
                mTab = tab;

                for (int i = 0; i < (int)Tab.Count; i++)
                {
                    SetTabHighlighting((Tab)i, i == (int)mTab);
                }

                mPanelProfile.Show(mTab == Tab.Profile);
                mPanelBattleStats.Show(mTab == Tab.BattleStats);
            }
        }

        /// <summary>
        /// The selected look is the select sprite with black text at alpha 204. The normal look is
        /// the normal sprite with opaque white text. The sprite is fetched from the GUI bundle on
        /// every call.
        /// </summary>
        protected void SetTabHighlighting(Tab tab, bool highlighting)
        {
            if (highlighting)
            {
                mTabs[(int)tab].image.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>("CS_UI_Common_Button_Tab_Select");
                mTabTitles[(int)tab].color = new Color32(0, 0, 0, 204);
            }
            else
            {
                mTabs[(int)tab].image.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>("CS_UI_Common_Button_Tab_Normal");
                mTabTitles[(int)tab].color = new Color32(255, 255, 255, 255);
            }
        }

        /// <summary>
        /// Hover reuses the selected look rather than having a separate hover style.
        /// </summary>
        protected void HandleTabPointerEnter(Tab tab)
        {
            SetTabHighlighting(tab, true);
        }

        /// <summary>
        /// Skipped for the current tab, so moving the pointer off it keeps the selected look.
        /// </summary>
        protected void HandleTabPointerExit(Tab tab)
        {
            if (mTab != tab)
            {
                SetTabHighlighting(tab, false);
            }
        }
    }

    /// <summary>
    /// Shows solo or squad statistics from one PlayerStats, chosen by two sub-tabs. Setup binds the
    /// text fields, Show and SetTab pick the mode, and Refresh writes the values.
    /// </summary>
    public class PlayerInfoPanelBattleStats
    {
        /// <summary>
        /// Same pattern as the window's tabs: values index mTabs, mTabTitles and mTabTitleBGs, and
        /// None forces the first selection through.
        /// </summary>
        public enum Tab
        {
            None = -1,
            Solo,
            Squad,

            Count
        }

        protected GameObject mPanel;

        /// <summary>
        /// Filled by Refresh from whichever mode mTab selects.
        /// </summary>
        protected Image mRatingIcon;
        protected Text mRating;
        protected Text mBattles;
        protected Text mWins;
        protected Text mKills;
        protected Text mTops;

        protected Text mMaxKillsSingleBattle;
        protected Text mMaxDamageSingleBattle;
        protected Text mAvarageDamage;

        protected Text mMaxTimeSurvivedSingleBattle;
        protected Text mAvarageTimeSurvived;

        protected Text mMaxTraveledSingleBattle;
        protected Text mAvarageTraveled;

        protected Text mHeal;

        /// <summary>
        /// Null until SetStats is called, and Refresh writes nothing while it is null.
        /// </summary>
        protected PlayerStats mPlayerStats;

        protected UnityEngine.UI.Button[] mTabs = new Button[(int)Tab.Count];
        protected UnityEngine.UI.Text[] mTabTitles = new Text[(int)Tab.Count];
        protected UnityEngine.UI.Image[] mTabTitleBGs = new Image[(int)Tab.Count];

        /// <summary>
        /// Stays None until Show(true) resets it and selects Solo.
        /// </summary>
        protected Tab mTab = Tab.None;

        public PlayerInfoPanelBattleStats()
        {
        }

        /// <summary>
        /// Binds every widget by child path under parent. Transform.Find returns null for a missing
        /// child, so the chained GetComponent call would throw on a renamed prefab node.
        /// </summary>
        public void Setup(Transform parent)
        {
            mPanel = parent.gameObject;

            // Tab titles.
            string[] tabTitles = new string[] { "TabSolo", "TabSquad" };
            uint[] tabDataIDs = new uint[] { 15286, 15287 };

            for (int i = 0; i < (int)Tab.Count; i++)
            {
                // A local copy per iteration, for the same closure reason as in the window's tab
                // loop.
                Tab tab = (Tab)i;

                mTabs[i] = mPanel.transform.Find("TabGroup/" + tabTitles[i]).GetComponent<Button>();
                mTabs[i].gameObject.AddComponent<ButtonSoundHandler>();
                mTabs[i].onClick.AddListener(
                    () =>
                    {
                        SetTab(tab);
                    }
                    );
                mTabs[i].gameObject.AddComponent<PointerEnterHandler>().handler.AddListener(
                    (a) =>
                    {
                        HandleTabPointerEnter(tab);
                    }
                    );
                mTabs[i].gameObject.AddComponent<PointerExitHandler>().handler.AddListener(
                    (a) =>
                    {
                        HandleTabPointerExit(tab);
                    }
                    );
                mTabTitles[i] = mTabs[i].transform.Find("Text").GetComponent<Text>();
                // The background image is recoloured together with the title by
                // SetTabHighlighting.
                mTabTitleBGs[i] = mTabs[i].transform.Find("TextBG").GetComponent<Image>();
            }

            // Rating and totals.
            Transform stats = mPanel.transform.Find("RatingGroup");
            mRatingIcon = stats.Find("RatingIcon").GetComponent<Image>();

            // Only the rating row and Stat_3 get titles from text data. Stat_0 to Stat_2 keep
            // whatever titles the prefab has.
            Transform goRating = stats.Find("Stat_Rating");
            goRating.Find("Title").GetComponent<Text>().text = TextDataManager.Instance.GetData(15266, true);
            mRating = goRating.Find("Stat").GetComponent<Text>();

            Transform goSat0 = stats.Find("Stat_0");
            mBattles = goSat0.Find("Stat").GetComponent<Text>();

            Transform goSat1 = stats.Find("Stat_1");
            mWins = goSat1.Find("Stat").GetComponent<Text>();

            Transform goSat2 = stats.Find("Stat_2");
            mKills = goSat2.Find("Stat").GetComponent<Text>();

            Transform goSat3 = stats.Find("Stat_3");
            goSat3.Find("Title").GetComponent<Text>().text = TextDataManager.Instance.GetData(15270, true);
            mTops = goSat3.Find("Stat").GetComponent<Text>();

            // Battle stats.
            Transform battleStats = mPanel.transform.Find("BattleStatsGroup");
            battleStats.Find("Title").GetComponent<Text>().text = TextDataManager.Instance.GetData(15271, true);
            Transform go0 = battleStats.Find("Stats/Stat_0");
            go0.Find("Title").GetComponent<Text>().text = TextDataManager.Instance.GetData(15272, true);
            mMaxKillsSingleBattle = go0.Find("Stat").GetComponent<Text>();
            Transform go1 = battleStats.Find("Stats/Stat_1");
            go1.Find("Title").GetComponent<Text>().text = TextDataManager.Instance.GetData(15273, true);
            mMaxDamageSingleBattle = go1.Find("Stat").GetComponent<Text>();
            Transform go2 = battleStats.Find("Stats/Stat_2");
            go2.Find("Title").GetComponent<Text>().text = TextDataManager.Instance.GetData(15274, true);
            mAvarageDamage = go2.Find("Stat").GetComponent<Text>();

            // Survive stats.
            Transform surviveStats = mPanel.transform.Find("SurviveStatsGroup");
            surviveStats.Find("Title").GetComponent<Text>().text = TextDataManager.Instance.GetData(15275, true);
            Transform go3 = surviveStats.Find("Stats/Stat_0");
            go3.Find("Title").GetComponent<Text>().text = TextDataManager.Instance.GetData(15276, true);
            mMaxTimeSurvivedSingleBattle = go3.Find("Stat").GetComponent<Text>();
            Transform go4 = surviveStats.Find("Stats/Stat_1");
            go4.Find("Title").GetComponent<Text>().text = TextDataManager.Instance.GetData(15277, true);
            mAvarageTimeSurvived = go4.Find("Stat").GetComponent<Text>();
            Transform go5 = surviveStats.Find("Stats/Stat_2");
            go5.Find("Title").GetComponent<Text>().text = TextDataManager.Instance.GetData(15278, true);
            mMaxTraveledSingleBattle = go5.Find("Stat").GetComponent<Text>();
            Transform go6 = surviveStats.Find("Stats/Stat_3");
            go6.Find("Title").GetComponent<Text>().text = TextDataManager.Instance.GetData(15279, true);
            mAvarageTraveled = go6.Find("Stat").GetComponent<Text>();
            Transform go7 = surviveStats.Find("Stats/Stat_4");
            go7.Find("Title").GetComponent<Text>().text = TextDataManager.Instance.GetData(15280, true);
            mHeal = go7.Find("Stat").GetComponent<Text>();
        }

        /// <summary>
        /// Resetting mTab to None before SetTab(Tab.Solo) makes the change check pass even when
        /// Solo was already current. Each time the panel is shown it therefore opens on Solo with
        /// freshly written values.
        /// </summary>
        public void Show(bool show)
        {
            mPanel.SetActive(show);

            if (show)
            {
                mTab = Tab.None;
                SetTab(Tab.Solo);
            }
        }

        /// <summary>
        /// Does nothing for the already-selected tab. Otherwise it updates the highlights and
        /// rewrites all values for the new mode.
        /// </summary>
        public void SetTab(Tab tab)
        {
            if (mTab != tab)
            {
                mTab = tab;

                for (int i = 0; i < (int)Tab.Count; i++)
                {
                    SetTabHighlighting((Tab)i, i == (int)mTab);
                }
                Refresh();
            }
        }

        /// <summary>
        /// Stores the stats and redraws at once for the current sub-tab.
        /// </summary>
        public void SetStats(PlayerStats stats)
        {
            mPlayerStats = stats;

            Refresh();
        }

        /// <summary>
        /// The Solo and Squad branches fill the same fields from their own counters, and None
        /// writes nothing.
        /// </summary>
        protected void Refresh()
        {
            if (mPlayerStats != null)
            {
                if (mTab == Tab.Solo)
                {
                    // Rating is the rating total per battle, e.g. 450 over 10 battles gives 45.
                    // Casting to long truncates, so 45.7 looks up rank 45.
                    float rating = Utility.SafeDivide(mPlayerStats.mRatingSolo, mPlayerStats.mBattlesSolo);
                    BattleRatingData ratingData = BattleRatingDataManager.Instance.GetData(BattleRatingDataManager.Instance.GetRank((long)rating));
                    // The rank's data names the icon sprite taken from the GUI bundle.
                    mRatingIcon.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>(ratingData.mIcon);
                    // "0.#" shows at most one decimal, e.g. 45.7 becomes "45.7" and 45.0 becomes
                    // "45".
                    mRating.text = rating.ToString("0.#");
                    // N0 adds culture group separators and no decimals, e.g. 12345 becomes
                    // "12,345" under en-US.
                    mBattles.text = mPlayerStats.mBattlesSolo.ToString("N0");
                    mWins.text = mPlayerStats.mWinsSolo.ToString("N0");
                    mKills.text = mPlayerStats.mKillsSolo.ToString("N0");
                    mTops.text = mPlayerStats.mTopsSolo.ToString("N0");

                    mMaxKillsSingleBattle.text = mPlayerStats.mMaxKillsSingleBattleSolo.ToString("N0");
                    mMaxDamageSingleBattle.text = mPlayerStats.mMaxDamageSingleBattleSolo.ToString("N0");
                    // Average damage is total damage per solo battle, rounded to a whole number by
                    // N0.
                    mAvarageDamage.text = Utility.SafeDivide(mPlayerStats.mDamageSolo, mPlayerStats.mBattlesSolo).ToString("N0");

                    // Both time values are divided by 60 and rounded by N0, e.g. 170 gives 2.83
                    // and then "3". A unit suffix from text data is appended.
                    mMaxTimeSurvivedSingleBattle.text = (mPlayerStats.mMaxTimeSurvivedSingleBattleSolo / 60f).ToString("N0") + TextDataManager.Instance.GetData(15281, true);
                    mAvarageTimeSurvived.text = ((Utility.SafeDivide(mPlayerStats.mTimeSurvivedSolo, mPlayerStats.mBattlesSolo) / 60f)).ToString("N0") + TextDataManager.Instance.GetData(15281, true);

                    // Distances are shown without scaling, followed by their own suffix from text
                    // data.
                    mMaxTraveledSingleBattle.text = mPlayerStats.mMaxTraveledSingleBattleSolo.ToString("N0") + TextDataManager.Instance.GetData(15282, true);
                    mAvarageTraveled.text = Utility.SafeDivide(mPlayerStats.mTraveledSolo, mPlayerStats.mBattlesSolo).ToString("N0") + TextDataManager.Instance.GetData(15282, true);

                    mHeal.text = mPlayerStats.mHealSolo.ToString("N0");
                }
                else if (mTab == Tab.Squad)
                {
                    // Mirrors the solo branch with squad counters, so a change to one branch needs
                    // the same change in the other.
                    float rating = Utility.SafeDivide(mPlayerStats.mRatingSquad, mPlayerStats.mBattlesSquad);
                    BattleRatingData ratingData = BattleRatingDataManager.Instance.GetData(BattleRatingDataManager.Instance.GetRank((long)rating));
                    mRatingIcon.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>(ratingData.mIcon);
                    mRating.text = rating.ToString("0.#");
                    mBattles.text = mPlayerStats.mBattlesSquad.ToString("N0");
                    mWins.text = mPlayerStats.mWinsSquad.ToString("N0");
                    mKills.text = mPlayerStats.mKillsSquad.ToString("N0");
                    mTops.text = mPlayerStats.mTopsSquad.ToString("N0");

                    mMaxKillsSingleBattle.text = mPlayerStats.mMaxKillsSingleBattleSquad.ToString("N0");
                    mMaxDamageSingleBattle.text = mPlayerStats.mMaxDamageSingleBattleSquad.ToString("N0");
                    mAvarageDamage.text = Utility.SafeDivide(mPlayerStats.mDamageSquad, mPlayerStats.mBattlesSquad).ToString("N0");

                    mMaxTimeSurvivedSingleBattle.text = (mPlayerStats.mMaxTimeSurvivedSingleBattleSquad / 60f).ToString("N0") + TextDataManager.Instance.GetData(15281, true);
                    mAvarageTimeSurvived.text = ((Utility.SafeDivide(mPlayerStats.mTimeSurvivedSquad, mPlayerStats.mBattlesSquad) / 60f)).ToString("N0") + TextDataManager.Instance.GetData(15281, true);

                    mMaxTraveledSingleBattle.text = mPlayerStats.mMaxTraveledSingleBattleSquad.ToString("N0") + TextDataManager.Instance.GetData(15282, true);
                    mAvarageTraveled.text = Utility.SafeDivide(mPlayerStats.mTraveledSquad, mPlayerStats.mBattlesSquad).ToString("N0") + TextDataManager.Instance.GetData(15282, true);

                    mHeal.text = mPlayerStats.mHealSquad.ToString("N0");
                }
            }
        }

        /// <summary>
        /// The selected look is a dark title on a light background, and the normal look is the
        /// reverse. Both the title text and the TextBG image are recoloured.
        /// </summary>
        protected void SetTabHighlighting(Tab tab, bool highlighting)
        {
            if (highlighting)
            {
                ColorBlock tabColors = mTabs[(int)tab].colors;
                mTabs[(int)tab].colors = tabColors;

                mTabTitles[(int)tab].color = new Color32(75, 73, 74, 255);
                mTabTitleBGs[(int)tab].color = new Color32(223, 219, 216, 255);
            }
            else
            {
                ColorBlock tabColors = mTabs[(int)tab].colors;
                mTabs[(int)tab].colors = tabColors;

                mTabTitles[(int)tab].color = new Color32(231, 230, 228, 255);
                mTabTitleBGs[(int)tab].color = new Color32(117, 117, 109, 255);
            }
        }

        /// <summary>
        /// Hover uses the selected colours.
        /// </summary>
        protected void HandleTabPointerEnter(Tab tab)
        {
            SetTabHighlighting(tab, true);
        }

        /// <summary>
        /// Skipped for the selected sub-tab, so leaving it keeps the selected colours.
        /// </summary>
        protected void HandleTabPointerExit(Tab tab)
        {
            if (mTab != tab)
            {
                SetTabHighlighting(tab, false);
            }
        }

    }
}
