/*
 * Wraps one store offer: a widget for a chest kind that shows its data, keeps its price and extra
 * button current each frame, grows while hovered and starts a purchase on click. Setup caches the
 * chest data once, instantiates and wires the widget, and fills the static parts through Refresh,
 * leaving the price to Update. Normal chests are bought one at a time after a confirmation box and
 * a local balance check, through the outer RequestPurchaseChest. Premium chests go to a separate
 * purchase screen.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace CS
{
    public partial class GUIEntityChest
    {
        public class StoreItem
        {
            protected GameObject mGroup;
            protected Button mButton;
            protected Image mQuality;
            protected Image mIcon;
            protected Text mName;
            protected Text mDescription;
            protected Image mCurrency;
            protected Text mPrice;
            protected Image mHighlight;
            protected Button mButtonInfo;
            protected TooltipTrigger mInfoTooltip;
            protected Button mButtonExtra;
            private TweenRunner<EaseTween> mTweenRunner;
            /// <summary>
            /// Chest data looked up once in Setup; every later price lookup and handler reads this
            /// cached entry.
            /// </summary>
            protected ChestData mChest;

            public void Setup(uint kind, Transform parent, Vector2 location)
            {
                mChest = ChestDataManager.Instance.GetData(kind);

                mGroup = GameObject.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("ChestStoreItem")) as GameObject;
                mGroup.transform.SetParent(parent, false);
                (mGroup.transform as RectTransform).anchoredPosition = location;

                mButton = mGroup.GetComponent<Button>();
                mButton.gameObject.AddComponent<ButtonSoundHandler>();
                mButton.gameObject.AddComponent<PointerEnterHandler>().handler.AddListener(HandlePointerEnter);
                mButton.gameObject.AddComponent<PointerExitHandler>().handler.AddListener(HandlePointerExit);
                mButton.onClick.AddListener(HandleClicked);
                mQuality = mGroup.transform.Find("Quality").GetComponent<Image>();
                mIcon = mGroup.transform.Find("Icon").GetComponent<Image>();
                mName = mGroup.transform.Find("Name").GetComponent<Text>();
                mDescription = mGroup.transform.Find("Description").GetComponent<Text>();
                mCurrency = mGroup.transform.Find("Status/Currency").GetComponent<Image>();
                mPrice = mGroup.transform.Find("Status/Price").GetComponent<Text>();
                mHighlight = mGroup.transform.Find("Highlight").GetComponent<Image>();
                mButtonInfo = mGroup.transform.Find("ButtonInfo").GetComponent<Button>();
                mButtonInfo.gameObject.AddComponent<ButtonSoundHandler>();
                mButtonInfo.onClick.AddListener(() => {
                    GUIEntityChestPreview entityChestPreview = GUISystem.Instance.OpenEntity<GUIEntityChestPreview>();
                    entityChestPreview.SetChest(mChest);
                });
                mInfoTooltip = mButtonInfo.gameObject.AddComponent<TooltipTrigger>();
                mInfoTooltip.tooltipName = TextTooltip.Name;
                mButtonExtra = mGroup.transform.Find("Extra").GetComponent<Button>();
                mButtonExtra.gameObject.AddComponent<ButtonSoundHandler>();
                mButtonExtra.transform.Find("Text").GetComponent<Text>().text = TextDataManager.Instance.GetData(15181);
                TooltipTrigger tooltip = mButtonExtra.gameObject.AddComponent<TooltipTrigger>();
                tooltip.tooltipName = TextTooltip.Name;
                tooltip.userData[TextTooltip.DataText] = TextDataManager.Instance.GetData(15182);
            
                // Initialised against the main button before any pointer event can start a tween.
                mTweenRunner = new TweenRunner<EaseTween>();
                mTweenRunner.Init(mButton);

                Refresh();
            }

            public void Destroy()
            {
                GameObject.Destroy(mGroup);
            }

            public void Update(float deltaTime)
            {
                // The price is formatted every frame, but the label is rewritten only when the
                // text changes. Only then are the currency icon and price recentred with 6 units
                // of spacing, so the layout is not redone on every frame.
                string price = (LocalPlayer.Instance.GetChestPrice(mChest).Value).ToString("N0");
                if(string.Compare(mPrice.text, price) != 0)
                {
                    mPrice.text = price;
                    List<Graphic> children = new List<Graphic>();
                    children.Add(mCurrency);
                    children.Add(mPrice);
                    Utility.CenterAlignGraphics(children, 6.0f);
                }

                bool bExtraActive = false;
                // The extra button is shown only for premium chests whose purchase-times entry, at
                // the index Utility derives from the kind, is zero or below; for every other type
                // it stays hidden.
                if(mChest.mType == (uint)ChestType.CT_PREMIUM && LocalPlayer.Instance.GetPlayerInfo().mChestPremiumPurchaseTimes[(int)Utility.GetPremiumChestPurchaseIndex(mChest.mKind)] <= 0)
                {
                    bExtraActive = true;
                }
                if(mButtonExtra.gameObject.activeSelf != bExtraActive)
                {
                    mButtonExtra.gameObject.SetActive(bExtraActive);
                }
            }

            protected void Refresh()
            {
                mQuality.color = Utility.GetQualityColor((Quality)mChest.mQuality);
                mIcon.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>(mChest.mIcon);
                mName.text = mChest.mName;
                mDescription.text = mChest.mDescription;
                // The currency icon follows the price's currency at Setup time; the amount itself
                // is written by Update.
                mCurrency.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>(Utility.GetCurrencyIcon(LocalPlayer.Instance.GetChestPrice(mChest).Key));
                mInfoTooltip.userData[TextTooltip.DataText] = mChest.mTip;
            }

            protected void HandlePointerEnter(PointerEventData eventData)
            {
                mHighlight.enabled = true;

                EaseTween scaleTween = new EaseTween();
                // Duration scales with the distance left, so the rate is the same from any start.
                // From 1.8 the grow takes 0.1 * 1.8 = 0.18; from 1.85, after an interrupted
                // shrink, it takes 0.05 * 1.8 = 0.09. Starting from the current scale means
                // re-entering mid-animation does not jump.
                scaleTween.duration = (Mathf.Abs(1.9f - mGroup.transform.localScale.x) * 1.8f);
                scaleTween.startValue = mGroup.transform.localScale.x;
                scaleTween.targetValue = 1.9f;
                scaleTween.ease = Ease.Linear;
                scaleTween.AddOnChangedCallback((float value) => {
                    mGroup.transform.localScale = new Vector3(value, value, 1.0f);
                });
                mTweenRunner.StartTween(scaleTween);
            }

            protected void HandlePointerExit(PointerEventData eventData)
            {
                mHighlight.enabled = false;

                EaseTween scaleTween = new EaseTween();
                // The shrink mirrors the grow with the factors swapped: from 1.9 it takes 0.1 *
                // 1.9 = 0.19 to return to 1.8.
                scaleTween.duration = (Mathf.Abs(1.8f - mGroup.transform.localScale.x) * 1.9f);
                scaleTween.startValue = mGroup.transform.localScale.x;
                scaleTween.targetValue = 1.8f;
                scaleTween.ease = Ease.Linear;
                scaleTween.AddOnChangedCallback((float value) => {
                    mGroup.transform.localScale = new Vector3(value, value, 1.0f);
                });
                mTweenRunner.StartTween(scaleTween);
            }

            protected void HandleClicked()
            {
                // Normal chests ask for confirmation with the price in the text; premium chests
                // open the purchase screen with this chest's data; any other type does nothing.
                if(mChest.mType == (uint)ChestType.CT_NORMAL)
                {
                    KeyValuePair<CurrencyType, long> price = LocalPlayer.Instance.GetChestPrice(mChest);
                    Messagebox msgbox = MessageboxManager.Instance.Show(
                        string.Format(TextDataManager.Instance.GetData(10097), string.Format(TextDataManager.Instance.GetData(TextDefines.TEXT_NAME_X_COUNT), TextDataManager.Instance.GetData(Utility.GetCurrencyName(price.Key)), price.Value.ToString("N0")))
                        , Messagebox.Buttons.None);
                    // The purchase goes ahead only through this result callback on the message
                    // box.
                    msgbox.HandleResult += HandlePurchaseConfirm;
                }
                else if(mChest.mType == (uint)ChestType.CT_PREMIUM)
                {
                    GUIEntityChestPurchase entity = GUISystem.Instance.OpenEntity<GUIEntityChestPurchase>();
                    if (entity != null)
                    {
                        entity.SetData(mChest);
                    }
                }
            }

            protected void HandlePurchaseConfirm(Messagebox.Result res, object data)
            {
                if (res == Messagebox.Result.OK)
                {
                    // The price is read again because it may have changed while the box was open.
                    // The request is sent only when the current balance covers it: holding 500
                    // against a price of 800 shows the not-enough-money message instead.
                    KeyValuePair<CurrencyType, long> price = LocalPlayer.Instance.GetChestPrice(mChest);
                    if (LocalPlayer.Instance.GetMoney(price.Key) < price.Value)
                    {
                        MessageboxManager.Instance.Show(
                            string.Format(TextDataManager.Instance.GetData(TextDefines.TEXT_NOT_ENOUGH_MONEY), TextDataManager.Instance.GetData(Utility.GetCurrencyName(price.Key)))
                            , Messagebox.Buttons.OK);
                        return;
                    }
                    // A confirmed normal purchase always asks for a single chest.
                    RequestPurchaseChest(mChest.mKind, ChestPurchaseBatch.CPB_ONE);
                }
            }
        }
    }
}
