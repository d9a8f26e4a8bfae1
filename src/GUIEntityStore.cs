/*
 * Hosts the store window. It shows the player's gold and silver balances and a tab strip that
 * swaps between the recharge and currency-exchange panels, which are added and removed as separate
 * GUI entities. Initialise wires the close, exchange and recharge buttons and the tabs, then
 * selects Recharge. SetTab removes both child panels before adding the one for the new tab, so at
 * most one is present. Balances are read in Initialise and again only when SetMoneyShow is called.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

namespace CS
{
    public class GUIEntityStore : GUIEntity, GUIEntity.IModal, GUIEntity.IPopup
    {
        /// <summary>
        /// Tab values double as indices into mTabs and mTabTitles, and Count sizes those arrays.
        /// None (-1) is only the starting state.
        /// </summary>
        public enum Tab
        {
            None = -1,

            Recharge = 0,
            CurrencyExchange,

            Count
        }

        protected GameObject mWindow;

        protected Text mTextMoneyPremium;
        protected Text mTextMoney;

        protected Button[] mTabs = new Button[(int)Tab.Count];
        protected Text[] mTabTitles = new Text[(int)Tab.Count];

        /// <summary>
        /// Starting at None lets the first SetTab(Recharge) pass the change check and build its
        /// panel.
        /// </summary>
        protected Tab mTab = Tab.None;

        public override void Initialise()
        {
            mWindow = GameObject.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("Store"));
            mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);

            {
                Button buttonClose = mWindow.transform.Find("Background/ButtonClose").GetComponent<Button>();
                buttonClose.gameObject.AddComponent<ButtonSoundHandler>();
                buttonClose.onClick.AddListener(HandleButtonCloseClicked);
            }

            mTextMoneyPremium = mWindow.transform.Find("Background/Money_Premium/Text").GetComponent<Text>();
            mTextMoneyPremium.text = LocalPlayer.Instance.GetMoney(CurrencyType.CRT_GOLD).ToString("N0");

            mTextMoney = mWindow.transform.Find("Background/Money_0/Text").GetComponent<Text>();
            mTextMoney.text = LocalPlayer.Instance.GetMoney(CurrencyType.CRT_SILVER).ToString("N0");

            {
                Button buttonCurrencyExchange = mWindow.transform.Find("Background/Money_0/ButtonCurrencyExchange").GetComponent<Button>();
                buttonCurrencyExchange.gameObject.AddComponent<ButtonSoundHandler>();
                buttonCurrencyExchange.onClick.AddListener(HandleButtonCurrencyExchangeClicked);
            }

            {
                Button buttonRecharge = mWindow.transform.Find("Background/Money_Premium/ButtonRecharge").GetComponent<Button>();
                buttonRecharge.gameObject.AddComponent<ButtonSoundHandler>();
                buttonRecharge.onClick.AddListener(HandleButtonRechargeClicked);
            }

            {
                // These two arrays must follow the Tab enum order, because they are read at the
                // tab's index.
                string[] tabs = { "TabRecharge", "TabCurrencyExchange" };
                uint[] titles = { 15298, 15299 };

                for (int i = 0; i < (int)Tab.Count; ++i)
                {
                    // A per-iteration copy for the lambdas. Capturing i instead would use the
                    // single loop variable, which equals Count after the loop ends.
                    Tab tab = (Tab)i;

                    mTabs[i] = mWindow.transform.Find("TabGroup/" + tabs[i]).GetComponent<Button>();
                    mTabs[i].gameObject.AddComponent<ButtonSoundHandler>();
                    mTabs[i].onClick.AddListener(() =>
                    {
                        // if is 7k7k channel, open its recharge page
                        // else jump to store page
                        if(tab == Tab.Recharge &&
                            Defines.PUBLISHER == Publisher.PUB_YQ_UNITED && Utility.IsChannel(LocalPlayer.Instance.GetCachedInfo().mLastLoginAccountChannel, Defines.CHANNEL_7k7k))
                        {
                            // On the matching publisher and channel, the Recharge tab opens an
                            // external recharge URL instead. mTab and the panels stay unchanged.
                            Environment.Instance.OpenWindow(LocalPlayer.Instance.GenerateRechargeUrl());
                            return;
                        }

                        SetTab(tab);
                    });
                    // Hover highlights a tab; HandleTabPointerExit keeps the highlight if that tab
                    // is the active one.
                    mTabs[i].gameObject.AddComponent<PointerEnterHandler>().handler.AddListener((UnityEngine.EventSystems.PointerEventData a) => { HandleTabPointerEnter(tab); });
                    mTabs[i].gameObject.AddComponent<PointerExitHandler>().handler.AddListener((UnityEngine.EventSystems.PointerEventData a) => { HandleTabPointerExit(tab); });

                    mTabTitles[i] = mTabs[i].transform.Find("Text").GetComponent<Text>();
                    mTabTitles[i].text = TextDataManager.Instance.GetData(titles[i]);
                }

                // Builds the recharge panel and highlights its tab when the store opens.
                SetTab(Tab.Recharge);
            }
        }

        /// <summary>
        /// Re-reads both balances into the labels. Nothing else here refreshes them after
        /// Initialise.
        /// </summary>
        public void SetMoneyShow()
        {
            mTextMoneyPremium.text = LocalPlayer.Instance.GetMoney(CurrencyType.CRT_GOLD).ToString("N0");
            mTextMoney.text = LocalPlayer.Instance.GetMoney(CurrencyType.CRT_SILVER).ToString("N0");
        }

        public override void Destroy()
        {
            // Child panels are removed before the window, so no recharge or exchange panel
            // outlives the store.
            ClearEntitiesReferenced();
            GameObject.Destroy(mWindow);
        }

        public override void Update(float deltaTime)
        {
        }

        public void SetTab(Tab tab)
        {
            // Selecting the current tab again does nothing, so the panel is not rebuilt.
            if (mTab != tab)
            {
                mTab = tab;

                for (int i = 0; i < (int)Tab.Count; ++i)
                {
                    SetTabHighlighting((Tab)i, i == (int)mTab);
                }

                // Clears whichever panel exists before adding the new one, keeping at most one
                // child panel.
                ClearEntitiesReferenced();

                if (mTab == Tab.Recharge)
                {
                    GUISystem.Instance.AddEntity<GUIEntityRecharge>();
                }
                else if (mTab == Tab.CurrencyExchange)
                {
                    GUISystem.Instance.AddEntity<GUIEntityCurrencyExchange>();
                }
            }
        }

        protected void SetTabHighlighting(Tab tab, bool highlighting)
        {
            if (highlighting)
            {
                mTabs[(int)tab].image.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>("CS_UI_PlayerInfo_Button_Tab_Select");
                // Alpha is integer arithmetic: 255 / 5 = 51, × 4 = 204.
                mTabTitles[(int)tab].color = new Color32(0, 0, 0, 255 / 5 * 4);
            }
            else
            {
                mTabs[(int)tab].image.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>("CS_UI_PlayerInfo_Button_Tab_Normal");
                mTabTitles[(int)tab].color = Color.white;
            }
        }

        protected void ClearEntitiesReferenced()
        {
            GUISystem.Instance.RemoveEntity<GUIEntityRecharge>();
            GUISystem.Instance.RemoveEntity<GUIEntityCurrencyExchange>();
        }

        protected void HandleTabPointerEnter(Tab tab)
        {
            SetTabHighlighting(tab, true);
        }

        protected void HandleTabPointerExit(Tab tab)
        {
            // The active tab keeps its highlight when the pointer leaves it.
            if (mTab != tab)
            {
                SetTabHighlighting(tab, false);
            }
        }

        protected void HandleButtonCloseClicked()
        {
            // Closing switches the system bar to Home; if no system bar exists, the click does
            // nothing.
            GUIEntitySystemBar systembar = GUISystem.Instance.GetEntity<GUIEntitySystemBar>();
            if (systembar != null)
            {
                systembar.SetTab(GUIEntitySystemBar.Tab.Home);
            }
        }

        protected void HandleButtonCurrencyExchangeClicked()
        {
            // The system bar is switched to its Recharge tab first. Then the store registered in
            // GUISystem, if any, is moved to the exchange tab.
            GUIEntitySystemBar systembar = GUISystem.Instance.GetEntity<GUIEntitySystemBar>();
            if (systembar != null)
            {
                systembar.SetTab(GUIEntitySystemBar.Tab.Recharge);
            }

            GUIEntityStore store = GUISystem.Instance.GetEntity<GUIEntityStore>();
            if (store != null)
            {
                store.SetTab(GUIEntityStore.Tab.CurrencyExchange);
            }
        }

        protected void HandleButtonRechargeClicked()
        {
            // if is 7k7k channel, open its recharge page
            if (Defines.PUBLISHER == Publisher.PUB_YQ_UNITED && Utility.IsChannel(LocalPlayer.Instance.GetCachedInfo().mLastLoginAccountChannel, Defines.CHANNEL_7k7k))
            {
                // This opens the external recharge URL instead of changing any tab.
                Environment.Instance.OpenWindow(LocalPlayer.Instance.GenerateRechargeUrl());
            }
            else
            {
                // Otherwise the same two steps run as for the exchange button, ending on the
                // Recharge tab.
                GUIEntitySystemBar systembar = GUISystem.Instance.GetEntity<GUIEntitySystemBar>();
                if (systembar != null)
                {
                    systembar.SetTab(GUIEntitySystemBar.Tab.Recharge);
                }

                GUIEntityStore store = GUISystem.Instance.GetEntity<GUIEntityStore>();
                if (store != null)
                {
                    store.SetTab(GUIEntityStore.Tab.Recharge);
                }
            }
        }
    }
}
