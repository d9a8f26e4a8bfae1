/*
 * Builds and runs the top system bar of the hall screen. Initialise instantiates the bar prefab,
 * wires tooltips, currency labels and tab buttons, then fills them from the local player's state.
 * Tab changes go through SetTab, which removes the GUI entities of other tabs, adds the ones for
 * the chosen tab, and switches the hall camp between idle and inspect modes. Initialise must run
 * before any other method, because each of them dereferences fields it assigns. RefreshPlayer and
 * RefreshNotification re-read player state on demand, and SetShowMaterial swaps the tab buttons
 * for the key currency group.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

namespace CS
{
    public class GUIEntitySystemBar : GUIEntity
    {
        /// <summary>
        /// Values index mTabs, mTabLines, mTabTitles and mNotifications and match the order of
        /// tabPaths in Initialise, so a new tab must be inserted in both places in the same
        /// position; Count only sizes those arrays.
        /// </summary>
        public enum Tab
        {
            Home = 0,
            Customize,
            Depot,
            Chest,
            Recharge,
            Leaderboard,
            Mail,
            Weapon,

            Count,
        };

        protected GameObject mWindow = null;
        protected PlayerName mName = null;
        protected Text mPartyName = null;
        protected Text mLevel = null;
        protected Image mExperienceBar = null;
        /// <summary>
        /// Indexed by CurrencyType; only the silver, four key and CRT_NORMAL_5 slots are assigned
        /// in Initialise, and RefreshPlayer skips the null slots. The gold slot stays null, and
        /// gold is written to mMoneyPremium instead.
        /// </summary>
        protected Text[] mMoney = new Text[(int)CurrencyType.CRT_COUNT];
        protected Text mMoneyPremium = null;
        protected Button[] mTabs = new Button[(int)Tab.Count];
        protected Image[] mTabLines = new Image[(int)Tab.Count];
        protected Text[] mTabTitles = new Text[(int)Tab.Count];
        protected Transform[] mNotifications = new Transform[(int)Tab.Count];
        protected RectTransform mGroupButton = null;
        protected RectTransform mGroupMaterial = null;
        /// <summary>
        /// Starts as Home, so the SetTab(Tab.Home) call at the end of Initialise matches the
        /// current tab and returns without adding or removing any entity.
        /// </summary>
        protected Tab mTab = Tab.Home;

        public GUIEntitySystemBar()
        {
        }

        public override void Initialise()
        {
            // The instance is parented under the GUI root with worldPositionStays false, so it
            // keeps the prefab's local layout.
            mWindow = GameObject.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("SystemBar"));
            mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);

            {
                // One trigger object carries both behaviours: a click opens the player info panel,
                // and hovering shows a text tooltip.
                var triggerObj = mWindow.transform.Find("TooltipTrigger").gameObject;
                var clickHandler = triggerObj.AddComponent<PointerClickHandler>();
                clickHandler.handler.AddListener((PointerEventData data) =>
                {
                    HandlePlayerInfoClicked();
                });

                TooltipTrigger tooltipTrigger = triggerObj.AddComponent<TooltipTrigger>();
                tooltipTrigger.tooltipName = TextTooltip.Name;
                tooltipTrigger.userData[TextTooltip.DataText] = TextDataManager.Instance.GetData(10243, true);
            }

            Transform infoTransform = mWindow.transform.Find("Name");

            mName = new PlayerName();
            mName.Setup(infoTransform.transform.Find("Text").GetComponent<Text>());

            mPartyName = infoTransform.transform.Find("PartyGroup/Stat").GetComponent<Text>();

            // Falls back to the default character kind when the player has no characters;
            // otherwise the portrait uses the first entry returned by GetCharactersByBattles.
            uint portraitKind = Defines.DEFAULT_CHARACTER_KIND_1;
            List<CharacterInstance> characters = LocalPlayer.Instance.GetCharacterManager().GetCharactersByBattles();
            if (characters.Count > 0)
            {
                CharacterInstance character = characters[0];
                portraitKind = character.mKind;
            }

            {
                Image portrait = mWindow.transform.Find("Portrait/Image").GetComponent<Image>();
                // The sprite is resolved in a chain: character kind to unit data, to its default
                // skin, to that skin's portrait sprite name in the GUI bundle.
                UnitData characterData = UnitDataManager.Instance.GetData(portraitKind);
                CharacterSkinData skinData = CharacterSkinDataManager.Instance.GetData(characterData.mDefaultSkin);
                portrait.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>(skinData.mPortrait);
            }

            Transform levelTransform = mWindow.transform.Find("Level");
            mLevel = levelTransform.Find("Level").GetComponent<Text>();
            mExperienceBar = levelTransform.Find("Experience").GetComponent<Image>();

            {
                var triger = mWindow.transform.Find("Money_0").gameObject.AddComponent<TooltipTrigger>();
                triger.tooltipName = TextTooltip.Name;
                // The tooltip is the currency's description text used as a format string, with the
                // currency name filled into its placeholder.
                triger.userData[TextTooltip.DataText] = string.Format(TextDataManager.Instance.GetData(Utility.GetCurrencyDescription(CurrencyType.CRT_SILVER), true), TextDataManager.Instance.GetData(Utility.GetCurrencyName(CurrencyType.CRT_SILVER), true));
            }
            mMoney[(int)CurrencyType.CRT_SILVER] = mWindow.transform.Find("Money_0/Text").GetComponent<Text>();
            {
                Button button = mWindow.transform.Find("Money_0/ButtonCurrencyExchange").GetComponent<Button>();
                button.gameObject.AddComponent<ButtonSoundHandler>();
                button.onClick.AddListener(HandleButtonCurrencyExchangeClicked);
            }
            // These four key currency labels sit under GroupMaterial, which stays hidden until
            // SetShowMaterial(true) is called.
            mMoney[(int)CurrencyType.CRT_KEY_1] = mWindow.transform.Find("GroupMaterial/Money_1").Find("Text").GetComponent<Text>();
            mMoney[(int)CurrencyType.CRT_KEY_2] = mWindow.transform.Find("GroupMaterial/Money_2").Find("Text").GetComponent<Text>();
            mMoney[(int)CurrencyType.CRT_KEY_3] = mWindow.transform.Find("GroupMaterial/Money_3").Find("Text").GetComponent<Text>();
            mMoney[(int)CurrencyType.CRT_KEY_4] = mWindow.transform.Find("GroupMaterial/Money_4").Find("Text").GetComponent<Text>();

            {
                var triger = mWindow.transform.Find("Money_1").gameObject.AddComponent<TooltipTrigger>();
                triger.tooltipName = TextTooltip.Name;
                triger.userData[TextTooltip.DataText] = string.Format(TextDataManager.Instance.GetData(Utility.GetCurrencyDescription(CurrencyType.CRT_NORMAL_5), true), TextDataManager.Instance.GetData(Utility.GetCurrencyName(CurrencyType.CRT_NORMAL_5), true));
            }
            mMoney[(int)CurrencyType.CRT_NORMAL_5] = mWindow.transform.Find("Money_1/Text").GetComponent<Text>();
            {
                var triger = mWindow.transform.Find("Money_Premium").gameObject.AddComponent<TooltipTrigger>();
                triger.tooltipName = TextTooltip.Name;
                // Unlike the other currency tooltips, this format string receives two arguments:
                // the gold currency name and a second text entry.
                triger.userData[TextTooltip.DataText] = string.Format(TextDataManager.Instance.GetData(Utility.GetCurrencyDescription(CurrencyType.CRT_GOLD), true), TextDataManager.Instance.GetData(Utility.GetCurrencyName(CurrencyType.CRT_GOLD), true), TextDataManager.Instance.GetData(10236, true));
            }
            mMoneyPremium = mWindow.transform.Find("Money_Premium/Text").GetComponent<Text>();
            {
                Button button = mWindow.transform.Find("Money_Premium/ButtonRecharge").GetComponent<Button>();
                button.gameObject.AddComponent<ButtonSoundHandler>();
                button.onClick.AddListener(HandleButtonRechargeClicked);
            }

            mGroupButton = mWindow.transform.Find("GroupButton") as RectTransform;
            mGroupMaterial = mWindow.transform.Find("GroupMaterial") as RectTransform;
            // Entries must follow the Tab order; the Recharge tab maps to the store button.
            string[] tabPaths = { "GroupButton/ButtonHome", "GroupButton/ButtonCustomize", "GroupButton/ButtonDepot", "GroupButton/ButtonChest", "GroupButton/ButtonStore", "GroupButton/ButtonLeaderboard", "GroupButton/ButtonMail", "GroupButton/ButtonWeapon", };
            uint[] tabNames = { 10081, 10082, 15290, 10083, 10236, 10244, 10320, 10046 };
            for (int i = 0; i < (int)Tab.Count; ++i)
            {
                // A per-iteration copy is captured so that each listener sees its own tab; a
                // lambda capturing i would read the shared loop variable, which equals Count once
                // the loop ends.
                Tab tab = (Tab)i;
                mTabs[i] = mWindow.transform.Find(tabPaths[i]).GetComponent<Button>();
                // The listener is attached only when the object has a Button; the line, title and
                // badge lookups below run either way.
                if (mTabs[i] != null)
                {
                    mTabs[i].gameObject.AddComponent<ButtonSoundHandler>();
                    mTabs[i].onClick.AddListener(() =>
                        {
                            // For one publisher and login channel the Recharge tab opens an
                            // external recharge page and the bar stays on its current tab; this
                            // repeats the check in HandleButtonRechargeClicked.
                            if (tab == Tab.Recharge && Defines.PUBLISHER == Publisher.PUB_YQ_UNITED && Utility.IsChannel(LocalPlayer.Instance.GetCachedInfo().mLastLoginAccountChannel, Defines.CHANNEL_7k7k))
                            {
                                Environment.Instance.OpenWindow(LocalPlayer.Instance.GenerateRechargeUrl());
                            }
                            else
                            {
                                SetTab(tab);
                            }
                        });
                }

                mTabLines[i] = mWindow.transform.Find(tabPaths[i] + "/Line").GetComponent<Image>();
                mTabTitles[i] = mWindow.transform.Find(tabPaths[i] + "/Title").GetComponent<Text>();
                mNotifications[i] = mWindow.transform.Find(tabPaths[i] + "/NotificationBadge");
            }

            // Labels and badges are filled before the tab is applied, and the material group is
            // hidden last so the tab buttons show first.
            RefreshPlayer();
            RefreshNotification();
            SetTab(Tab.Home);
            SetShowMaterial(false);
        }

        public override void Destroy()
        {
            GameObject.Destroy(mWindow);
        }

        /// <summary>
        /// Reads every value fresh from LocalPlayer, so it can be called after any change to level,
        /// experience or money; it also refreshes the money bar entity when one is open.
        /// </summary>
        public void RefreshPlayer()
        {
            UnitData data = UnitDataManager.Instance.GetData(LocalPlayer.Instance.GetPlayerInfo().mCharacter);
            mName.SetData(LocalPlayer.Instance.GetPlayerInfo().mName, LocalPlayer.Instance.GetQQBlueVipInfo(), LocalPlayer.Instance.GetQQYellowVipInfo());
            mPartyName.text = TextDataManager.Instance.GetData(15251, true);
            mLevel.text = LocalPlayer.Instance.GetPlayerInfo().mLevel.ToString();

            long exp = LevelDataManager.Instance.GetLevelExperience(LocalPlayer.Instance.GetPlayerInfo().mLevel, LocalPlayer.Instance.GetPlayerInfo().mExperience);
            long expMax = LevelDataManager.Instance.GetLevelUpgradeExperience(LocalPlayer.Instance.GetPlayerInfo().mLevel);
            // Clamping keeps the fill at most 1: progress 250 toward a requirement of 200 becomes
            // 200/200 = 1.0, while 50 of 200 gives 0.25.
            exp = Math.Min(exp, expMax);
            float percentage = Utility.SafeDivide(exp, expMax);
            mExperienceBar.fillAmount = percentage;

            for (int i = 0; i < (int)CurrencyType.CRT_COUNT; ++i)
            {
                if (mMoney[i] != null)
                {
                    // N0 formats with group separators and no decimals, so 1234567 reads 1,234,567
                    // under a culture that uses commas.
                    mMoney[i].text = LocalPlayer.Instance.GetMoney((CurrencyType)i).ToString("N0");
                }
            }
            mMoneyPremium.text = LocalPlayer.Instance.GetMoney(CurrencyType.CRT_GOLD).ToString("N0");

            // The money bar exists only while a non-home tab has added it, so it is refreshed only
            // when present.
            GUIEntityMoneyBar entityMoneyBar = GUISystem.Instance.GetEntity<GUIEntityMoneyBar>();
            if (entityMoneyBar != null)
            {
                entityMoneyBar.Refresh();
            }
        }

        public void SetTab(Tab tab)
        {
            // Choosing the current tab again does nothing, so the open tab's entities are not
            // rebuilt.
            if (mTab != tab)
            {
                mTab = tab;

                // Remove all entities.
                GUISystem.Instance.RemoveEntity<GUIEntityProfile>();
                GUISystem.Instance.RemoveEntity<GUIEntityChest>();
                GUISystem.Instance.RemoveEntity<GUIEntityChestOpen2>();
                GUISystem.Instance.RemoveEntity<GUIEntityDepot>();
                GUISystem.Instance.RemoveEntity<GUIEntityStore>();
                GUISystem.Instance.RemoveEntity<GUIEntityLeaderboard>();
                GUISystem.Instance.RemoveEntity<GUIEntityMail>();
                // The money bar is removed with the other tab entities; only the entity for the
                // new tab is added back below.
                GUISystem.Instance.RemoveEntity<GUIEntityMoneyBar>();
                // Home restores the hall bars and shows this window; any other tab removes them
                // and hides the window. The social switch entity is removed here but not added
                // back on Home.
                if (mTab == Tab.Home)
                {
                    GUISystem.Instance.AddEntity<GUIEntityBattleBar>();
                    GUISystem.Instance.AddEntity<GUIEntityFloatBar>();
                    GUISystem.Instance.AddEntity<GUIEntitySocialBar>();
                    GUISystem.Instance.AddEntity<GUIEntityParty>();
                    GUISystem.Instance.AddEntity<GUIEntityChat>();
                    mWindow.SetActive(true);
                }
                else
                {
                    GUISystem.Instance.RemoveEntity<GUIEntityBattleBar>();
                    GUISystem.Instance.RemoveEntity<GUIEntityFloatBar>();
                    GUISystem.Instance.RemoveEntity<GUIEntitySocialBar>();
                    GUISystem.Instance.RemoveEntity<GUIEntityParty>();
                    GUISystem.Instance.RemoveEntity<GUIEntitySocialSwitch>();
                    GUISystem.Instance.RemoveEntity<GUIEntityChat>();
                    mWindow.SetActive(false);
                }

                // Home has no branch in this chain. Customize and Weapon both open the profile;
                // Weapon also selects the profile's weapon tab.
                if (mTab == Tab.Customize)
                {
                    GUISystem.Instance.AddEntity<GUIEntityProfile>();
                }
                else if (mTab == Tab.Weapon)
                {
                    GUIEntityProfile entity = GUISystem.Instance.AddEntity<GUIEntityProfile>();
                    entity.SetTab(GUIEntityProfile.Tab.Weapon);
                }
                else if (mTab == Tab.Depot)
                {
                    GUISystem.Instance.AddEntity<GUIEntityDepot>();
                }
                else if (mTab == Tab.Chest)
                {
                    GUISystem.Instance.AddEntity<GUIEntityChest>();
                }
                else if (mTab == Tab.Recharge)
                {
                    GUISystem.Instance.AddEntity<GUIEntityStore>();
                }
                else if (mTab == Tab.Leaderboard)
                {
                    GUISystem.Instance.AddEntity<GUIEntityLeaderboard>();
                }
                else if (mTab == Tab.Mail)
                {
                    GUISystem.Instance.AddEntity<GUIEntityMail>();
                }

                {
                    // The camp mode is set only when the current stage is a hall stage; for any
                    // other stage the cast gives null and this step is skipped.
                    StageHall currentStage = StageManager.Instance.GetCurrentStage() as StageHall;
                    if (currentStage != null)
                    {
                        if (mTab == Tab.Home)
                        {
                            currentStage.GetCamp().SetMode(Camp.Mode.Idle);
                        }
                        else
                        {
                            currentStage.GetCamp().SetMode(Camp.Mode.Inspect);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only the leaderboard badge is touched. It is hidden first, so it stays hidden when no
        /// leaderboard type has a receivable reward, and the loop stops at the first receivable
        /// one.
        /// </summary>
        public void RefreshNotification()
        {
            mNotifications[(int)Tab.Leaderboard].gameObject.SetActive(false);
            for (ushort i = 0; i < (int)LeaderboardType.LT_COUNT; ++i)
            {
                bool receivable = LocalPlayer.Instance.LeaderboardReceivable(i);
                if (receivable)
                {
                    mNotifications[(int)Tab.Leaderboard].gameObject.SetActive(true);
                    break;
                }
            }
        }

        /// <summary>
        /// The tab button group and the key currency group are never visible together.
        /// </summary>
        public void SetShowMaterial(bool showMaterail)
        {
            mGroupButton.gameObject.SetActive(!showMaterail);
            mGroupMaterial.gameObject.SetActive(showMaterail);
        }

        protected void HandlePlayerInfoClicked()
        {
            // The entity may come back null, so local stats are set only when the panel opened.
            GUIEntityPlayerInfo entity = GUISystem.Instance.OpenEntity<GUIEntityPlayerInfo>();
            if (entity != null)
            {
                entity.SetLocalStats();
            }
        }

        /// <summary>
        /// Same publisher and channel rule as the Recharge tab button. Otherwise SetTab runs first
        /// so the store entity exists, then the store is switched to its recharge tab; if the bar
        /// was already on Recharge, SetTab does nothing and the open store still gets the tab.
        /// </summary>
        protected void HandleButtonRechargeClicked()
        {
            if (Defines.PUBLISHER == Publisher.PUB_YQ_UNITED && Utility.IsChannel(LocalPlayer.Instance.GetCachedInfo().mLastLoginAccountChannel, Defines.CHANNEL_7k7k))
            {
                Environment.Instance.OpenWindow(LocalPlayer.Instance.GenerateRechargeUrl());
            }
            else
            {
                SetTab(Tab.Recharge);

                GUIEntityStore entity = GUISystem.Instance.GetEntity<GUIEntityStore>();
                if (entity != null)
                {
                    entity.SetTab(GUIEntityStore.Tab.Recharge);
                }
            }
        }

        /// <summary>
        /// Always goes through the in-game store, with no publisher or channel check, and selects
        /// the store's currency exchange tab.
        /// </summary>
        protected void HandleButtonCurrencyExchangeClicked()
        {
            SetTab(Tab.Recharge);

            GUIEntityStore entity = GUISystem.Instance.GetEntity<GUIEntityStore>();
            if (entity != null)
            {
                entity.SetTab(GUIEntityStore.Tab.CurrencyExchange);
            }
        }

        /// <summary>
        /// Only toggles the window; the current tab and the entities it added are left as they are.
        /// </summary>
        public void Show(bool show)
        {
            mWindow.SetActive(show);
        }
    }
}
