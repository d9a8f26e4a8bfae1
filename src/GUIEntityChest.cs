/*
 * Builds and drives the chest screen: a row of store offers for purchasable chests and a depot
 * column with one entry per chest kind the local player owns, plus currency labels and buttons
 * that hand off to the system bar and store screens. Initialise instantiates the window and caches
 * its widgets, then builds both lists and the purchase-count text. Update ticks every store item
 * and rewrites the count each frame. The depot list is rebuilt wholesale by Refresh,
 * HandleChestAdd and StoreUI(true), and each rebuild destroys the old item objects first.
 * Purchases are sent through the static RequestPurchaseChest, which the nested StoreItem also
 * calls.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace CS
{
    public partial class GUIEntityChest : GUIEntity, GUIEntity.IModal, GUIEntity.IPopup
    {
        protected GameObject mWindow;

        protected Transform mStoreItemGroup;
        /// <summary>
        /// Store offer wrappers, filled by RebuildStoreItems; like the depot list, it is cleared
        /// only after every wrapper's Destroy has run, so no widget is left behind on a rebuild.
        /// </summary>
        protected List<StoreItem> mStoreItems = new List<StoreItem>();
        protected Text mChestPurchaseTimes;
        protected Transform mDepotItemGroup;
        protected List<DepotItem> mDepotItems = new List<DepotItem>();
        protected Text mTextMoneyPremium;
        protected Text mTextMoney;
        protected Transform mStore;

        public override void Initialise()
        {
            mWindow = GameObject.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("Chest")) as GameObject;
            mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);
            mStore = mWindow.transform.Find("Store");
            Button closeBtn = mWindow.transform.Find("Background/ButtonClose").GetComponent<Button>();
            closeBtn.gameObject.AddComponent<ButtonSoundHandler>();
            closeBtn.onClick.AddListener(HandleButtonCloseClicked);

            mTextMoneyPremium = mWindow.transform.Find("Background/Money_Premium/Text").GetComponent<Text>();
            mTextMoneyPremium.text = LocalPlayer.Instance.GetMoney(CurrencyType.CRT_GOLD).ToString("N0");
            mTextMoney = mWindow.transform.Find("Background/Money_0/Text").GetComponent<Text>();
            mTextMoney.text = LocalPlayer.Instance.GetMoney(CurrencyType.CRT_SILVER).ToString("N0");
            Button btnCurrencyExchange = mWindow.transform.Find("Background/Money_0/ButtonCurrencyExchange").GetComponent<Button>();
            btnCurrencyExchange.gameObject.AddComponent<ButtonSoundHandler>();
            btnCurrencyExchange.onClick.AddListener(HandleButtonCurrencyExchangeClicked);
            Button btnRecharge = mWindow.transform.Find("Background/Money_Premium/ButtonRecharge").GetComponent<Button>();
            btnRecharge.gameObject.AddComponent<ButtonSoundHandler>();
            btnRecharge.onClick.AddListener(HandleButtonRechargeClicked);

            Text storeTitle = mWindow.transform.Find("Store/TitleBG/Title").GetComponent<Text>();
            storeTitle.text = TextDataManager.Instance.GetData(10072);

            mChestPurchaseTimes = mWindow.transform.Find("Store/TitleBG/Times").GetComponent<Text>();
            mChestPurchaseTimes.enabled = false;
            mStoreItemGroup = mWindow.transform.Find("Store/ItemGroup");

            Text depotTitle = mWindow.transform.Find("Depot/TitleBG/Title").GetComponent<Text>();
            depotTitle.text = TextDataManager.Instance.GetData(10080);

            mDepotItemGroup = mWindow.transform.Find("Depot/ItemGroup");

            RebuildStoreItems();
            RebuildDepotItems();
            RefreshPurchaseTimes();
        }

        public override void Destroy()
        {
            GameObject.Destroy(mWindow);
        }

        public override void Update(float deltaTime)
        {
            // Each frame the store items recheck their price and extra-button state, and the daily
            // count is recomputed, because the day boundary can pass while the screen is open.
            UpdateStoreItems(deltaTime);
            RefreshPurchaseTimes();
        }

        /// <summary>
        /// The added chest is not inspected; the whole depot list is rebuilt from the depot itself.
        /// </summary>
        public void HandleChestAdd(Chest chest)
        {
            RebuildDepotItems();
        }

        public void Refresh()
        {
            RebuildDepotItems();
        }

        /// <summary>
        /// Shows or hides only the store panel. Showing it also rebuilds the depot, so counts that
        /// changed while it was hidden are picked up, such as after a depot item has opened a
        /// chest.
        /// </summary>
        public void StoreUI(bool bShow)
        {
            mStore.gameObject.SetActive(bShow);

            if (bShow)
            {
                Refresh();
            }
        }

        protected void RebuildStoreItems()
        {
            foreach (StoreItem item in mStoreItems)
            {
                item.Destroy();
            }
            mStoreItems.Clear();

            List<ChestData> chests = new List<ChestData>();
            foreach (var kvp in ChestDataManager.Instance.GetDataList())
            {
                if (kvp.Value.mPurchasable)
                {
                    chests.Add(kvp.Value);
                }
            }

            // Orders offers by ascending quality; List.Sort is not stable, so offers of equal
            // quality may appear in any order.
            chests.Sort((a, b) =>
            {
                return a.mQuality - b.mQuality;
            });

            // Offers are spaced 633 apart, and the first starts at minus (count - 1) * 633 * 0.46.
            // With three chests, x runs -582.36, 50.64, 683.64. Max clamps the factor at zero, so
            // a single chest sits at 0 and an empty list places nothing.
            float x = -Mathf.Max(chests.Count - 1, 0) * 633.0f * 0.46f;
            foreach (ChestData chest in chests)
            {
                StoreItem item = new StoreItem();
                item.Setup(chest.mKind, mStoreItemGroup, new Vector2(x, -382.0f));
                mStoreItems.Add(item);
                x += 633.0f;
            }
        }

        protected void UpdateStoreItems(float deltaTime)
        {
            foreach (StoreItem item in mStoreItems)
            {
                item.Update(deltaTime);
            }
        }

        protected void RebuildDepotItems()
        {
            foreach (DepotItem item in mDepotItems)
            {
                item.Destroy();
            }
            mDepotItems.Clear();

            // Collects each distinct chest kind once, so three chests of one kind give a single
            // entry; the item reads their count from the depot.
            List<uint> chests = new List<uint>();
            foreach (Chest chest in LocalPlayer.Instance.GetDepot().GetChests())
            {
                if (!chests.Contains(chest.GetInstance().mKind))
                {
                    chests.Add(chest.GetInstance().mKind);
                }
            }

            // Sorts by descending quality, with ties broken by descending kind; both lookups
            // expect chest data for every owned kind.
            chests.Sort((a, b) =>
            {
                ChestData ca = ChestDataManager.Instance.GetData(a);
                ChestData cb = ChestDataManager.Instance.GetData(b);
                if (ca.mQuality != cb.mQuality)
                {
                    return cb.mQuality - ca.mQuality;
                }

                return (int)b - (int)a;
            });

            // Walking the sorted list backwards puts the lowest quality and kind at the top. Kinds
            // 3 (quality 1), 7 (quality 1) and 5 (quality 2) sort to 5, 7, 3, and are then placed
            // as 3 at y -155, 7 at -410 and 5 at -665, each 255 below the item added before it.
            for (int i = chests.Count - 1; i >= 0; i--)
            {
                DepotItem item = new DepotItem();
                item.Setup(chests[i], mDepotItemGroup, new Vector2(175.0f, -155 - mDepotItems.Count * 255));
                mDepotItems.Add(item);
            }
        }

        protected void RefreshPurchaseTimes()
        {
            // Starts from the stored daily count, but shows 0 when the last recorded purchase
            // falls on a different day from the server's real time in the server's time zone,
            // because that count belongs to an earlier day. With no world proxy, the stored count
            // is shown unchanged.
            ushort chestPurchaseTimesDaily1 = LocalPlayer.Instance.GetPlayerInfo().mChestPurchaseTimesDaily1;
            WorldServerProxy world = ServerProxyManager.Instance.GetWorldServerProxy();
            if (world != null)
            {
                long currentTime = world.GetRealTime();
                if (!Utility.IsSameDay(LocalPlayer.Instance.GetPlayerInfo().mChestPurchaseTime1, currentTime, world.GetTimeZone()))
                {
                    chestPurchaseTimesDaily1 = 0;
                }
            }
            mChestPurchaseTimes.text = string.Format(TextDataManager.Instance.GetData(15093), chestPurchaseTimesDaily1, Defines.MAX_CHEST_PURCHASE_TIMES_DAILY);
        }

        public void SetMoneyShow()
        {
            // Apart from Initialise, this is the only place the currency labels are written, and
            // nothing in this class calls it, so callers must invoke it after a balance change.
            mTextMoneyPremium.text = LocalPlayer.Instance.GetMoney(CurrencyType.CRT_GOLD).ToString("N0");
            mTextMoney.text = LocalPlayer.Instance.GetMoney(CurrencyType.CRT_SILVER).ToString("N0");  
        }

        public static void RequestPurchaseChest(uint kind, ChestPurchaseBatch batch)
        {
            // The packet body is a ushort message id, the uint chest kind and the batch as a
            // ushort, pushed in that order; UpdateHeader is called after the last push.
            NetPacket packet = new NetPacket();
            packet.Push((ushort)NetMessage.MSG_CHEST_PURCHASE);
            packet.Push(kind);
            packet.Push((ushort)batch);
            packet.UpdateHeader();

            ServerProxyManager.Instance.GetWorldServerProxy().Send(packet.Base);
        }

        protected void HandleButtonCloseClicked()
        {
            GUIEntitySystemBar entity = GUISystem.Instance.GetEntity<GUIEntitySystemBar>();
            if (entity != null)
            {
                entity.SetTab(GUIEntitySystemBar.Tab.Home);
            }
        }

        protected void HandleButtonCurrencyExchangeClicked()
        {
            GUIEntitySystemBar systemBar = GUISystem.Instance.GetEntity<GUIEntitySystemBar>();
            if (systemBar != null)
            {
                systemBar.SetTab(GUIEntitySystemBar.Tab.Recharge);
            }

            GUIEntityStore store = GUISystem.Instance.GetEntity<GUIEntityStore>();
            if (store != null)
            {
                store.SetTab(GUIEntityStore.Tab.CurrencyExchange);
            }
        }

        protected void HandleButtonRechargeClicked()
        {
            // For the publisher and last-login channel checked here, recharge opens an external
            // window at the URL the player generates, instead of switching to the in-game store;
            // otherwise it takes the same two tab steps as currency exchange.
            if (Defines.PUBLISHER == Publisher.PUB_YQ_UNITED
            && Utility.IsChannel(LocalPlayer.Instance.GetCachedInfo().mLastLoginAccountChannel, Defines.CHANNEL_7k7k))
            {
                Environment.Instance.OpenWindow(LocalPlayer.Instance.GenerateRechargeUrl());
            }
            else
            {
                GUIEntitySystemBar systemBar = GUISystem.Instance.GetEntity<GUIEntitySystemBar>();
                if (systemBar != null)
                {
                    systemBar.SetTab(GUIEntitySystemBar.Tab.Recharge);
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
