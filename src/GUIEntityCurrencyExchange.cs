/*
 * Builds a scrollable row of currency-exchange cards, one for each entry in
 * Defines.CurrencyExchangeCurrency, and sends the chosen exchange to the world server. Initialise
 * instantiates the window and calls SetupItems, which creates one Item per index. Each Item reads
 * its amount, bonus and price from the Defines arrays at that same index, so the bonus and price
 * arrays must be at least as long as the currency array. Clicking a card opens a confirmation box.
 * On OK the card checks the player's gold against the price and, if it is enough, calls the static
 * RequestCurrencyExchange with its index.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace CS
{
    public class GUIEntityCurrencyExchange : GUIEntity
    {
        protected GameObject mWindow;
        protected Transform mItemGroup;

        protected Transform mContent;

        /// <summary>
        /// Cards created by SetupItems. Their objects are parented under mContent inside mWindow,
        /// so destroying mWindow also removes them.
        /// </summary>
        protected List<Item> mItems = new List<Item>();

        public override void Initialise()
        {
            mWindow = GameObject.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("CurrencyExchange"));
            mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);

            mItemGroup = mWindow.transform;

            // Cards are parented to this transform, so the prefab must contain this exact path;
            // Transform.Find returns null if the path is missing.
            mContent = mItemGroup.Find("Scroll View/Viewport/Content");

            SetupItems();
        }

        public override void Destroy()
        {
            GameObject.Destroy(mWindow);
        }

        protected void SetupItems()
        {
            // Cards sit in one row at y -599. x starts at 196 and grows by 371 per card, so i = 2
            // is placed at x 938.
            float x = 196.0f;

            // The ushort index becomes the card's option, which is the index into every Defines
            // exchange array.
            for (ushort i = 0; i < Defines.CurrencyExchangeCurrency.Length; ++i)
            {
                Item item = new Item();

                item.Setup(i, mContent, new Vector2(x, -599.0f));

                mItems.Add(item);

                x += 371.0f;
            }
        }

        /// <summary>
        /// One exchange card. It keeps its option index and the UI parts that Refresh fills from
        /// the Defines arrays.
        /// </summary>
        public class Item
        {
            protected GameObject mGroup;

            protected Button mButton;

            protected Text mCurrency;
            protected Image mIcon;

            protected Text mBonus;

            protected RectTransform mPriceGroup;
            protected Text mPrice;

            private TweenRunner<EaseTween> mTweenRunner;

            /// <summary>
            /// Index into the Defines exchange arrays and the suffix of the icon sprite name.
            /// </summary>
            protected ushort mOption;

            public void Setup(ushort option, Transform parent, Vector2 location)
            {
                mOption = option;

                mGroup = GameObject.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("CurrencyExchangeItem"));
                mGroup.transform.SetParent(parent, false);
                (mGroup.transform as RectTransform).anchoredPosition = location;

                mButton = mGroup.GetComponent<Button>();
                mButton.gameObject.AddComponent<ButtonSoundHandler>();

                mButton.gameObject.AddComponent<PointerEnterHandler>().handler.AddListener(HandlePointerEnter);
                mButton.gameObject.AddComponent<PointerExitHandler>().handler.AddListener(HandlePointerExit);

                mButton.onClick.AddListener(HandleClicked);

                mCurrency = mGroup.transform.Find("Currency").GetComponent<Text>();

                // The name label always shows silver, because every exchange card yields silver.
                mGroup.transform.Find("CurrencyName").GetComponent<Text>().text = TextDataManager.Instance.GetData(Utility.GetCurrencyName(CurrencyType.CRT_SILVER));

                mIcon = mGroup.transform.Find("Icon").GetComponent<Image>();

                mBonus = mGroup.transform.Find("Bonus").GetComponent<Text>();

                mPriceGroup = mGroup.transform.Find("PriceGroup") as RectTransform;
                mPrice = mPriceGroup.Find("Price").GetComponent<Text>();

                // The tween runner must exist before any hover event fires. Setup then ends with
                // Refresh, so the card shows its values at once.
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
                // "N0" formats with group separators and no decimal places.
                mCurrency.text = Defines.CurrencyExchangeCurrency[mOption].ToString("N0");

                // The sprite is chosen by option index, so option 2 loads
                // "CS_UI_CurrencyExchange_Icon_2".
                mIcon.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>("CS_UI_CurrencyExchange_Icon_" + mOption.ToString());

                // The bonus line appears only for a positive bonus; zero leaves the label empty.
                if (Defines.CurrencyExchangeBonus[mOption] > 0)
                {
                    mBonus.text = string.Format(TextDataManager.Instance.GetData(10237), Defines.CurrencyExchangeBonus[mOption].ToString("N0"), TextDataManager.Instance.GetData(Utility.GetCurrencyName(CurrencyType.CRT_SILVER)));
                }
                else
                {
                    mBonus.text = string.Empty;
                }

                mPrice.text = Defines.CurrencyExchangePrice[mOption].ToString("N0");

                // The price group's width follows its text: 50 plus the text's preferred width
                // (text 64 wide gives 114). The height is kept.
                mPriceGroup.sizeDelta = new Vector2(50.0f + mPrice.preferredWidth, mPriceGroup.sizeDelta.y);
            }

            protected void HandlePointerEnter(PointerEventData eventData)
            {
                EaseTween tween = new EaseTween();

                // The duration is proportional to the distance left. From scale 1.0 it is 0.1 ×
                // 1.8 = 0.18; if an exit interrupted the card at 1.05, it is 0.09. The growth rate
                // stays the same either way.
                tween.duration = Mathf.Abs(1.1f - mGroup.transform.localScale.x) * 1.8f;
                tween.startValue = mGroup.transform.localScale.x;
                tween.targetValue = 1.1f;
                tween.ease = Ease.Linear;

                // Each tween step sets x and y to the same value and keeps z at 1.
                tween.AddOnChangedCallback((float value) =>
                {
                    mGroup.transform.localScale = new Vector3(value, value, 1.0f);
                });

                mTweenRunner.StartTween(tween);
            }

            protected void HandlePointerExit(PointerEventData eventData)
            {
                EaseTween tween = new EaseTween();

                // This mirrors HandlePointerEnter, shrinking back to 1.0 at the same rate. From
                // 1.1 it takes 0.18.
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
                // The cost text is the gold currency name followed by the price, formatted through
                // the TEXT_X_COUNT template.
                string costString = TextDataManager.Instance.GetData(Utility.GetCurrencyName(CurrencyType.CRT_GOLD)) + string.Format(TextDataManager.Instance.GetData(TextDefines.TEXT_X_COUNT), Defines.CurrencyExchangePrice[mOption].ToString("N0"));

                // The amount received includes the bonus. For example, an amount of 1000 with a
                // bonus of 100 shows 1,100.
                string obtainString = TextDataManager.Instance.GetData(Utility.GetCurrencyName(CurrencyType.CRT_SILVER)) + string.Format(TextDataManager.Instance.GetData(TextDefines.TEXT_X_COUNT), (Defines.CurrencyExchangeCurrency[mOption] + Defines.CurrencyExchangeBonus[mOption]).ToString("N0"));

                string text = string.Format(TextDataManager.Instance.GetData(15300), costString, obtainString);

                Messagebox messagebox = MessageboxManager.Instance.Show(text, Messagebox.Buttons.None);
                // The box's answer arrives in HandleExchangeConfirm.
                messagebox.HandleResult += HandleExchangeConfirm;        
            }

            protected void HandleExchangeConfirm(Messagebox.Result res, System.Object data)
            {
                // Any result other than OK ends here without a request.
                if (res == Messagebox.Result.OK)
                {
                    // If player's money isn't enough then bring up a pop-up informing user.
                    if (LocalPlayer.Instance.GetMoney(CurrencyType.CRT_GOLD) < Defines.CurrencyExchangePrice[mOption])
                    {
                        MessageboxManager.Instance.Show(string.Format(TextDataManager.Instance.GetData(TextDefines.TEXT_NOT_ENOUGH_MONEY), TextDataManager.Instance.GetData(Utility.GetCurrencyName(CurrencyType.CRT_GOLD))), Messagebox.Buttons.OK);

                        // Returning after the notice ensures no request is sent when gold is
                        // short.
                        return;
                    }

                    GUIEntityCurrencyExchange.RequestCurrencyExchange(mOption);
                }
            }
        }

        /// <summary>
        /// Sends one exchange request. The packet holds ushort 168 followed by the option index.
        /// UpdateHeader runs after both pushes so the header reflects the full payload, and the
        /// packet's Base is then sent through the world server proxy.
        /// </summary>
        public static void RequestCurrencyExchange(ushort option)
        {
            NetPacket packet = new NetPacket();
            packet.Push((ushort)168);
            packet.Push(option);

            packet.UpdateHeader();

            ServerProxyManager.Instance.GetWorldServerProxy().Send(packet.Base);
        }
    }
}
