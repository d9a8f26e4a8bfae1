/*
 * Shows the recharge window. It holds up to two optional membership-purchase banners, chosen by
 * publisher and channel flags, and a row of recharge cards built from the static Price, Currency
 * and Bonus tables, which share one index per offer. Initialise instantiates the window, fills in
 * or hides each banner, then calls SetupItems. Each Item reads the tables at its option index.
 * Clicking a card opens a web page or starts an SDK payment, depending on Defines.PUBLISHER and
 * the player's last login channel; when no branch matches, the click does nothing.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace CS
{
    public class GUIEntityRecharge : GUIEntity
    {
        protected GameObject mWindow;
        protected Transform mItemGroup;

        protected Transform mContent;

        protected List<Item> mItems = new List<Item>();

        /// <summary>
        /// These three tables run in parallel by option index. Index 1 costs 28 and grants 280 plus
        /// a bonus of 20. Price is also the money amount passed to the SDK, and option + 1 is the
        /// item number used in recharge URLs and the SDK mark.
        /// </summary>
        public static long[] Price = { 6L, 28L, 98L, 158L, 288L, 588L };
        public static long[] Currency = { 60L, 280L, 980L, 1580L, 2880L, 5880L };
        public static long[] Bonus = { 0L, 20L, 100L, 200L, 400L, 1000L };

        public override void Initialise()
        {
            mWindow = GameObject.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("Recharge"));
            mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);

            // init blue vip item
            Transform blueVipTransform = mWindow.transform.Find("BlueVip");
            // The blue banner needs the publisher check with CHANNEL_QQ_QZONE false; the yellow
            // banner below needs it with the flag true. At most one banner shows, and neither
            // shows when the publisher check fails.
            if (Utility.IsQQGamePublisher(Defines.PUBLISHER) && !Defines.CHANNEL_QQ_QZONE)
            {
                blueVipTransform.Find("DescriptionBG/Text").GetComponent<Text>().text = TextDataManager.Instance.GetData(10157);

                Button buttonPurchase = blueVipTransform.Find("ButtonPurchase").GetComponent<Button>();
                // The purchase URL is formatted with the player's last login server.
                buttonPurchase.onClick.AddListener(HandleButtonBlueVipPurchase);
                buttonPurchase.transform.Find("Text").GetComponent<Text>().text = TextDataManager.Instance.GetData(10154);

                blueVipTransform.Find("Notice").GetComponent<Text>().text = TextDataManager.Instance.GetData(10158);
            }
            else
            {
                blueVipTransform.gameObject.SetActive(false);
            }

            // init yellow vip item
            Transform yellowVipTransform = mWindow.transform.Find("YellowVip");
            if (Utility.IsQQGamePublisher(Defines.PUBLISHER) && Defines.CHANNEL_QQ_QZONE)
            {
                yellowVipTransform.Find("DescriptionBG/Text").GetComponent<Text>().text = TextDataManager.Instance.GetData(15125);

                Button buttonPurchase = yellowVipTransform.Find("ButtonPurchase").GetComponent<Button>();
                buttonPurchase.onClick.AddListener(HandleButtonYellowVipPurchase);
                buttonPurchase.transform.Find("Text").GetComponent<Text>().text = TextDataManager.Instance.GetData(15122);

                yellowVipTransform.Find("Notice").GetComponent<Text>().text = TextDataManager.Instance.GetData(10158);
            }
            else
            {
                yellowVipTransform.gameObject.SetActive(false);
            }


            mItemGroup = mWindow.transform;
            // Cards are parented to this path, so the prefab must contain it.
            mContent = mItemGroup.Find("Scroll View/Viewport/Content");

            SetupItems();
        }

        public override void Destroy()
        {
            GameObject.Destroy(mWindow);
        }

        protected void HandleButtonBlueVipPurchase()
        {
            Environment.Instance.OpenWindowInWebBox(string.Format(Defines.BLUE_VIP_PURCHASE_URL, LocalPlayer.Instance.GetCachedInfo().mLastLoginServer));
        }

        protected void HandleButtonYellowVipPurchase()
        {
            Environment.Instance.OpenWindow(Defines.YELLOW_VIP_PURCHASE_URL);
        }

        protected void SetupItems()
        {
            // Layout matches the exchange panel: x starts at 196 and grows by 371 per placed card,
            // with y fixed at -599.
            float x = 196.0f;

            for (ushort i = 0; i < Currency.Length; ++i)
            {
                // Index 3 is skipped before x advances, so the row has no gap. Options 0, 1, 2, 4
                // and 5 land at x 196, 567, 938, 1309 and 1680.
                if (i == 3 /* 158 小不点尊享 */)
            {
                    continue;
                }

                Item item = new Item();

                item.Setup(i, mContent, new Vector2(x, -599.0f));

                mItems.Add(item);

                x += 371.0f;
            }
        }

        /// <summary>
        /// One recharge card. It keeps its option index and the UI parts that Refresh fills from
        /// the static tables.
        /// </summary>
        public class Item
        {
            protected GameObject mGroup;

            protected Button mButton;

            protected Text mCurrency;
            protected Image mIcon;

            protected Text mBonus;

            protected Text mPrice;

            private TweenRunner<EaseTween> mTweenRunner;

            protected ushort mOption;

            public void Setup(ushort option, Transform parent, Vector2 location)
            {
                mOption = option;

                mGroup = GameObject.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("RechargeItem"));
                mGroup.transform.SetParent(parent, false);
                (mGroup.transform as RectTransform).anchoredPosition = location;

                mButton = mGroup.GetComponent<Button>();
                mButton.gameObject.AddComponent<ButtonSoundHandler>();

                mButton.gameObject.AddComponent<PointerEnterHandler>().handler.AddListener(HandlePointerEnter);
                mButton.gameObject.AddComponent<PointerExitHandler>().handler.AddListener(HandlePointerExit);

                mButton.onClick.AddListener(HandleClicked);

                mCurrency = mGroup.transform.Find("Currency").GetComponent<Text>();

                // The name label always shows gold, because recharging grants gold.
                mGroup.transform.Find("CurrencyName").GetComponent<Text>().text = TextDataManager.Instance.GetData(Utility.GetCurrencyName(CurrencyType.CRT_GOLD));

                mIcon = mGroup.transform.Find("Icon").GetComponent<Image>();

                mBonus = mGroup.transform.Find("Bonus").GetComponent<Text>();

                mPrice = mGroup.transform.Find("Price").GetComponent<Text>();

                // The runner has to exist before hover events fire. Refresh at the end of Setup
                // shows the values immediately.
                mTweenRunner = new TweenRunner<EaseTween>();
                mTweenRunner.Init(mButton);

                Refresh();
            }

            public void Destroy()
            {
                GameObject.Destroy(mGroup);
            }

            protected void Refresh()
            {
                mCurrency.text = GUIEntityRecharge.Currency[mOption].ToString("N0");

                // The sprite is chosen by option index; option 4 loads "CS_UI_Recharge_Icon_4".
                mIcon.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>("CS_UI_Recharge_Icon_" + mOption.ToString());

                // A bonus of zero leaves the label empty, so option 0 shows no bonus line.
                if (GUIEntityRecharge.Bonus[mOption] > 0)
                {
                    mBonus.text = string.Format(TextDataManager.Instance.GetData(10237), GUIEntityRecharge.Bonus[mOption].ToString("N0"), TextDataManager.Instance.GetData(Utility.GetCurrencyName(CurrencyType.CRT_GOLD)));
                }
                else
                {
                    mBonus.text = string.Empty;
                }

                // The price is shown through a format template with the currency unit text; option
                // 2 passes "98".
                mPrice.text = string.Format(TextDataManager.Instance.GetData(10265), GUIEntityRecharge.Price[mOption].ToString("N0"), TextDataManager.Instance.GetData(TextDefines.TEXT_YUAN));
            }

            protected void HandlePointerEnter(PointerEventData eventData)
            {
                EaseTween tween = new EaseTween();

                // The duration scales with the distance left to 1.1, so growth speed is constant.
                // From 1.0 it takes 0.18; from 1.05 it takes 0.09.
                tween.duration = Mathf.Abs(1.1f - mGroup.transform.localScale.x) * 1.8f;
                tween.startValue = mGroup.transform.localScale.x;
                tween.targetValue = 1.1f;
                tween.ease = Ease.Linear;

                tween.AddOnChangedCallback((float value) =>
                {
                    mGroup.transform.localScale = new Vector3(value, value, 1.0f);
                });

                mTweenRunner.StartTween(tween);
            }

            protected void HandlePointerExit(PointerEventData eventData)
            {
                EaseTween tween = new EaseTween();

                // This mirrors the enter tween back to 1.0.
                tween.duration = Mathf.Abs(1.0f - mGroup.transform.localScale.x) * 1.8f;
                tween.startValue = mGroup.transform.localScale.x;
                tween.targetValue = 1.0f;
                tween.ease = Ease.Linear;

                tween.AddOnChangedCallback((float value) =>
                {
                    mGroup.transform.localScale = new Vector3(value, value, 1.0f);
                });

                mTweenRunner.StartTween(tween);
            }

            protected void HandleClicked()
            {
                // Branches run in order: the publisher check first (web page, with the URL chosen
                // by the channel flag), then two united-publisher channel checks against the last
                // login channel. A player matching none of them gets no action.
                if (Utility.IsQQGamePublisher(Defines.PUBLISHER))
                {
                    if (!Defines.CHANNEL_QQ_QZONE)
                    {
                        // The URL receives a 1-based item number, the last login server and the
                        // DUID's sub value. For example, option 4 passes "5".
                        string url = string.Format(Defines.RECHARGE_URL_QQGAME, (mOption + 1).ToString(), LocalPlayer.Instance.GetCachedInfo().mLastLoginServer, LocalPlayer.Instance.GetDUID().GetSub());

                        Environment.Instance.OpenWindowInWebBox(url);
                    }
                    else
                    {
                        string url = string.Format(Defines.RECHARGE_URL_QZONE, (mOption + 1).ToString(), LocalPlayer.Instance.GetCachedInfo().mLastLoginServer, LocalPlayer.Instance.GetDUID().GetSub());

                        Environment.Instance.OpenWindowInWebBox(url);
                    }
                }
                else if (Defines.PUBLISHER == Publisher.PUB_YQ_UNITED && Utility.IsChannel(LocalPlayer.Instance.GetCachedInfo().mLastLoginAccountChannel, Defines.CHANNEL_4399))
                {
                    // The SDK order for option 2 has goodsName "980" plus the gold name, money 98
                    // and mark "G3".
                    MGPayInfo info = new MGPayInfo();
                    info.goodsName = Currency[mOption].ToString() + TextDataManager.Instance.GetData(Utility.GetCurrencyName(CurrencyType.CRT_GOLD));
                    info.money = (int)Price[mOption];
                    info.server = LocalPlayer.Instance.GetCachedInfo().mLastLoginServer.ToString();
                    info.mark = "G" + (mOption + 1).ToString();

                    // The payment result is delivered to the callback below.
                    PC4399SDK.DoPay(ref info, new PayResultCallBack(PC4399PayCallback));
                }
                else if (Defines.PUBLISHER == Publisher.PUB_YQ_UNITED && Utility.IsChannel(LocalPlayer.Instance.GetCachedInfo().mLastLoginAccountChannel, Defines.CHANNEL_MXD))
                {
                    string url = string.Format(Defines.RECHARGE_URL_MXD, (mOption + 1).ToString(), LocalPlayer.Instance.GetCachedInfo().mLastLoginServer, LocalPlayer.Instance.GetDUID().GetSub());

                    Environment.Instance.OpenWindowInWebBox(url);
                }
            }

            protected void PC4399PayCallback(int res)
            {
                // Result 90002 shows nothing. Any other code is shown to the player inside the
                // 10298 message.
                if (res != 90002)
                {
                    GUIEntitySystemMessage systemMsg = GUISystem.Instance.GetEntity<GUIEntitySystemMessage>();
                    // The message is skipped if no system message entity exists.
                    if (systemMsg != null)
                    {
                        systemMsg.Pop(string.Format(TextDataManager.Instance.GetData(10298), res), Defines.SystemMessageNormal, true);
                    }
                }
            }
        }
    }
}
