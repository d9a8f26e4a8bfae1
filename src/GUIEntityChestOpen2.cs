/*
 * Drives the chest-opening popup. Initialise builds the window from the ChestOpen2 prefab, caches
 * its child widgets and sets up a ChestOpen scene; it must run before Open or HandleChestOpen.
 * Open shows the premium guarantee counter for type-101 chests, hides the loot and attribute
 * panels and plays the scene. It also starts two tweens that change no value and act as timers:
 * one plays the opening sound at 1.35 s and the other sends the open request at 1.6 s.
 * HandleChestOpen then fills in the reward passed to it, adds skin badges and stats, and pops the
 * loot group in. Destroy tears down the scene and the window.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System;
using System.Collections.Generic;

namespace CS
{
    /// <summary>
    /// A popup that is also modal. Initialise fills all of its widget fields, and every other
    /// method dereferences them without checks.
    /// </summary>
    public class GUIEntityChestOpen2 : GUIEntity, GUIEntity.IModal, GUIEntity.IPopup
    {
        protected GameObject mWindow;
        protected UnityEngine.UI.Text mGuarantee;
        protected CanvasGroup mGuaranteeCanvasGroup;
        protected RectTransform mLootGroup;
        protected CanvasGroup mLootCanvasGroup;
        protected RectTransform mLootIcon;
        protected Text mLootName;
        protected Button mButtonBack;
        protected GameObject mLootNew;
        protected GameObject mLootWealthUp;
        protected RectTransform mAttributeGroup;
        protected TooltipTrigger mInfoTooltip;
        protected Text mValueTitle;
        protected Text mValue;
        /// <summary>
        /// Initialise fills indices 0 to 3 of both arrays from named children, and
        /// SetAttributePanel reads every slot up to MAX_SKIN_ATTRIBUTES.
        /// </summary>
        protected Text[] mAttributeTitle = new Text[(int)Defines.MAX_SKIN_ATTRIBUTES];
        protected Text[] mAttributeData = new Text[(int)Defines.MAX_SKIN_ATTRIBUTES];
        protected ChestOpen mScene;

        public GUIEntityChestOpen2()
        {
        }

        public override void Initialise()
        {
            mWindow = GameObject.Instantiate<GameObject>(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("ChestOpen2"));
            // Passing worldPositionStays false keeps the prefab's local layout under the GUI root
            // instead of its world placement.
            mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);

            mGuarantee = mWindow.transform.Find("Guarantee").GetComponent<Text>();
            mGuaranteeCanvasGroup = mGuarantee.GetComponent<CanvasGroup>();

            mLootGroup = mWindow.transform.Find("Loot") as RectTransform;
            mLootCanvasGroup = mLootGroup.GetComponent<CanvasGroup>();

            mLootIcon = mLootGroup.Find("LootIcon") as RectTransform;
            mLootName = mLootGroup.Find("LootName").GetComponent<Text>();

            mLootNew = mLootGroup.Find("New").gameObject;
            mLootWealthUp = mLootGroup.Find("WealthUp").gameObject;

            // The label text is set before the layout below because preferredWidth depends on it.
            mLootWealthUp.transform.GetComponent<Text>().text = TextDataManager.Instance.GetData(15009u);

            Text wealthText = mLootWealthUp.transform.GetComponent<Text>();
            Image wealthImage = mLootWealthUp.gameObject.transform.Find("Icon").GetComponent<Image>();

            // Sizes the wealth label to fit its text, a 3-unit gap and the icon, puts the label at
            // x 0 and places the icon at half the leftover width. For example, a 100-wide text and
            // a 20-wide icon give a 123-wide label and an icon x of (123 − 20) × 0.5 = 51.5.
            wealthText.alignment = TextAnchor.UpperLeft;
            wealthText.rectTransform.sizeDelta = new Vector2(wealthText.preferredWidth + 3f + wealthImage.rectTransform.sizeDelta.x, wealthText.rectTransform.sizeDelta.y);
            wealthText.rectTransform.anchoredPosition = new Vector2(0, wealthText.rectTransform.anchoredPosition.y);
            wealthImage.rectTransform.anchoredPosition = new Vector2(((wealthText.rectTransform.sizeDelta.x) - wealthImage.rectTransform.sizeDelta.x) * 0.5f, wealthImage.rectTransform.anchoredPosition.y);

            mButtonBack = mWindow.transform.Find("ButtonBack").GetComponent<Button>();
            // The click sound handler sits beside the listener that closes the popup.
            mButtonBack.gameObject.AddComponent<ButtonSoundHandler>();
            mButtonBack.onClick.AddListener(HandleButtonBackClicked);

            mAttributeGroup = mWindow.transform.Find("AttributeGroup") as RectTransform;
            mAttributeGroup.Find("Title").GetComponent<Text>().text = TextDataManager.Instance.GetData(10292u);
            mValueTitle = mAttributeGroup.Find("ValueTitle").GetComponent<Text>();
            mValue = mAttributeGroup.Find("ValueTitle/Value").GetComponent<Text>();
            // Children are found by fixed names, so renaming one in the prefab makes Find return
            // null and the GetComponent call then throws.
            mAttributeTitle[0] = mAttributeGroup.Find("AttributeTitle0").GetComponent<Text>();
            mAttributeTitle[1] = mAttributeGroup.Find("AttributeTitle1").GetComponent<Text>();
            mAttributeTitle[2] = mAttributeGroup.Find("AttributeTitle2").GetComponent<Text>();
            mAttributeTitle[3] = mAttributeGroup.Find("AttributeTitle3").GetComponent<Text>();
            mAttributeData[0] = mAttributeGroup.Find("AttributeTitle0/AttributeData0").GetComponent<Text>();
            mAttributeData[1] = mAttributeGroup.Find("AttributeTitle1/AttributeData1").GetComponent<Text>();
            mAttributeData[2] = mAttributeGroup.Find("AttributeTitle2/AttributeData2").GetComponent<Text>();
            mAttributeData[3] = mAttributeGroup.Find("AttributeTitle3/AttributeData3").GetComponent<Text>();
            // The info icon gets a text tooltip whose content is stored under
            // TextTooltip.DataText.
            mInfoTooltip = mAttributeGroup.Find("Info").gameObject.AddComponent<TooltipTrigger>();
            mInfoTooltip.tooltipName = TextTooltip.Name;
            mInfoTooltip.userData[TextTooltip.DataText] = TextDataManager.Instance.GetData(15027u);
            mValueTitle.text = TextDataManager.Instance.GetData(TextDefines.TEXT_VALUE) + TextDataManager.Instance.GetData(TextDefines.TEXT_COLON);

            // The opening scene is created once here and reused by each Open call through Play.
            mScene = new ChestOpen();
            mScene.Setup();
        }

        public override void Destroy()
        {
            mScene.Destroy();
            GameObject.Destroy(mWindow);
        }

        public override void Update(float deltaTime)
        {
        }

        /// <summary>
        /// Does nothing when the chest kind has no ChestData, so no open request is sent in that
        /// case.
        /// </summary>
        public void Open(Chest chest)
        {
            ChestData data = ChestDataManager.Instance.GetData(chest.GetInstance().mKind);
            if (null != data)
            {
                // Cleared first so that a non-premium chest, or a premium chest whose index is out
                // of range, shows no guarantee text.
                mGuarantee.text = string.Empty;
                if (101 == data.mType)
                {
                    // Index into the player's per-premium-chest open counters; a value at or past
                    // CHEST_PREMIUM_OPEN_COUNT skips the guarantee display.
                    ushort index = Utility.GetPremiumChestOpenIndex(data.mKind);
                    if (index < Defines.CHEST_PREMIUM_OPEN_COUNT)
                    {
                        // Counts this open as the next one, so times is the upcoming open's place
                        // in the guarantee cycle. With a cycle of 10 and 8 earlier opens, times is
                        // 9 and the text shows 1 remaining. With 9 earlier opens, times wraps to 0
                        // and the fixed 15318 text is shown instead.
                        uint times = LocalPlayer.Instance.GetPlayerInfo().mChestPremiumOpenTimes[index] + 1u;
                        times %= Defines.CHEST_PREMIUM_OPEN_GUARANTEE_TIMES;
                        if (0 == times)
                            mGuarantee.text = TextDataManager.Instance.GetData(15318u);
                        else
                            mGuarantee.text = string.Format(TextDataManager.Instance.GetData(15317u), Defines.CHEST_PREMIUM_OPEN_GUARANTEE_TIMES - times);

                        // Fades the guarantee text's canvas group from 0 to 1 over 0.3 s.
                        TweenRunner<EaseTween> guaranteeRunner = new TweenRunner<EaseTween>();
                        guaranteeRunner.Init(mGuarantee);

                        EaseTween guaranteeFade = new EaseTween();
                        guaranteeFade.duration = 0.3f;
                        guaranteeFade.startValue = 0f;
                        guaranteeFade.targetValue = 1f;
                        guaranteeFade.ease = Ease.Linear;
                        guaranteeFade.AddOnChangedCallback((float alpha) => { mGuaranteeCanvasGroup.alpha = alpha; });
                        guaranteeRunner.StartTween(guaranteeFade);
                    }
                }

                // Both panels stay hidden until HandleChestOpen reveals them.
                mLootCanvasGroup.alpha = 0f;
                mAttributeGroup.gameObject.SetActive(false);

                mScene.Play(data);

                // This tween changes no value and serves only as a 1.35 s timer; when it
                // completes, the opening sound plays.
                TweenRunner<EaseTween> tweenRunner1 = new TweenRunner<EaseTween>();
                tweenRunner1.Init(mLootName);

                EaseTween tiktik = new EaseTween();
                tiktik.duration = 1.35f;
                tiktik.ease = Ease.Linear;
                tiktik.AddOnCompleteCallback(() => {
                    SoundSystem.Instance.QuickPlay(SoundType.Sound, AssetBundleManager.Instance.Retrieve(AssetBundleNames.Sound).GetAsset<AudioClip>("CS_Sound_Chest_Open"));
                });
                tweenRunner1.StartTween(tiktik);

                TweenRunner<EaseTween> tweenRunner2 = new TweenRunner<EaseTween>();
                tweenRunner2.Init(mLootName);

                // A second timer of 1.6 s that sends the open request when it completes, so the
                // request follows the sound by 0.25 s.
                EaseTween tokto = new EaseTween();
                tokto.duration = 1.6f;
                tokto.ease = Ease.Linear;

                tokto.AddOnCompleteCallback(() => {
                    RequestOpenChest(chest.GetInstance().mID);
                });
                tweenRunner2.StartTween(tokto);
            }
        }

        /// <summary>
        /// Shows the reward given for the opened chest. For a skin reward, receives[0] must hold
        /// the received skin's depot ID, because it is read without a length check. Other rewards
        /// ignore receives and hide the New and WealthUp badges.
        /// </summary>
        public void HandleChestOpen(Chest chest, Reward reward, List<uint> receives)
        {
            ChestData data = ChestDataManager.Instance.GetData(chest.GetInstance().mKind);

            Utility.ApplyRewardIcon(mLootIcon, reward, false);
            mLootName.text = Utility.GetRewardName(reward);

            if (reward.mType == (byte)RewardType.RT_SKIN)
            {
                Skin skin = LocalPlayer.Instance.GetDepot().GetSkin(receives[0]);
                HandleGotSkin(skin);
            }
            else
            {
                mLootNew.SetActive(false);
                mLootWealthUp.SetActive(false);
            }


            // Pops the loot group in by scaling it from 0 to 1 with an elastic ease over 0.8 s.
            TweenRunner<EaseTween> tweenRunner = new TweenRunner<EaseTween>();
            tweenRunner.Init(mLootName);
            
            EaseTween scaleTiktik = new EaseTween();
            scaleTiktik.duration = 0.8f;
            scaleTiktik.startValue = 0f;
            scaleTiktik.targetValue = 1f;
            scaleTiktik.AddOnChangedCallback((float scale) => { mLootGroup.localScale = new Vector3(scale, scale, scale); });
            scaleTiktik.ease = Ease.EaseOutElastic;
            tweenRunner.StartTween(scaleTiktik);

            TweenRunner<EaseTween> tweenRunner2 = new TweenRunner<EaseTween>();
            tweenRunner2.Init(mLootName);

            EaseTween positionTiktik = new EaseTween();
            positionTiktik.duration = 0.8f;
            positionTiktik.startValue = -75f;
            positionTiktik.targetValue = -25f;
            
            positionTiktik.AddOnChangedCallback((float Position) => 
            {
                mLootGroup.anchoredPosition = new Vector2(242.2f, 27.93f);
            });
            positionTiktik.ease = Ease.EaseOutElastic;
            tweenRunner2.StartTween(positionTiktik);
            
            TweenRunner<EaseTween> tweenRunner3 = new TweenRunner<EaseTween>();
            tweenRunner3.Init(mLootName);

            // Makes the loot group visible almost at once, undoing the zero alpha that Open set.
            EaseTween alphaTiktik = new EaseTween();
            alphaTiktik.duration = 0.01f;
            alphaTiktik.startValue = 0f;
            alphaTiktik.targetValue = 1f;
            alphaTiktik.AddOnChangedCallback((float alpha) => { mLootCanvasGroup.alpha = alpha; });
            alphaTiktik.ease = Ease.Linear;
            tweenRunner3.StartTween(alphaTiktik);

        }

        /// <summary>
        /// Sets both badges and fills the attribute panel for a received skin. IsSkinNew and
        /// IsSkinWealthUp skip this skin by reference when they scan the depot.
        /// </summary>
        protected void HandleGotSkin(Skin skin)
        {
            mLootNew.SetActive(IsSkinNew(skin));
            mLootWealthUp.SetActive(IsSkinWealthUp(skin));
            SetAttributePanel(skin);

        }

        /// <summary>
        /// Removes this popup, then calls StoreUI(true) on the chest entity if one exists.
        /// </summary>
        protected void HandleButtonBackClicked()
        {
            GUISystem.Instance.RemoveEntity<GUIEntityChestOpen2>();

            GUIEntityChest guiChest = GUISystem.Instance.GetEntity<GUIEntityChest>();
            if (null != guiChest)
                guiChest.StoreUI(true);
        }

        /// <summary>
        /// Static, so it can be sent without a popup instance. The packet carries the open message
        /// ID followed by the chest's 32-bit ID, and UpdateHeader runs after both pushes and before
        /// sending.
        /// </summary>
        public static void RequestOpenChest(UInt32 id)
        {
            NetPacket packet = new NetPacket();
            packet.Push((UInt16)NetMessage.MSG_CHEST_OPEN);
            packet.Push(id);
            packet.UpdateHeader();
            ServerProxyManager.Instance.GetWorldServerProxy().Send(packet.Base);
        }

        public void SetAttributePanel(Skin skin)
        {
            // Sizes the panel to 144 units plus 74 per present attribute; for example, 2
            // attributes give 292.
            mAttributeGroup.gameObject.SetActive(true);
            mAttributeGroup.sizeDelta = new Vector2(mAttributeGroup.sizeDelta.x, 144 + (Utility.GetSkinNumAttributes(skin.GetInstance().mStats) * 74));

            SkinData data = SkinDataManager.Instance.GetData(skin.GetInstance().mStats.mKind);

            // Running totals of the skin's value and of the values its attributes would have at
            // the overall minimum and maximum; they are used to colour the total.
            float totalMin = 0f;
            float totalMax = 0f;
            float totalValue = 0f;

            for (int i = 0; i < (int)Defines.MAX_SKIN_ATTRIBUTES; ++i)
            {
                // An attribute type of 0 marks an empty slot, and that slot's row is hidden.
                if (0 != skin.GetInstance().mStats.mAttribute[i].mType)
                {
                    mAttributeTitle[i].gameObject.SetActive(true);

                    ushort attribute = skin.GetInstance().mStats.mAttribute[i].mType;
                    float attributeData = skin.GetInstance().mStats.mAttribute[i].mData;
                    Color32 originalColor = new Color32(198, 199, 198, 255);

                    // The same format string is used for the value and for its range, so both
                    // print alike.
                    string format = Defines.ATTRIBUTE_TOSTRING[attribute];

                    float min;
                    float max;
                    float minValue;
                    float maxValue;

                    // min and max are this skin kind's roll range, which is shown in brackets.
                    // minValue and maxValue are the attribute's overall range, which sets the
                    // colour.
                    AttributeRandomDataManager.Instance.GetMinMax(data.mAttributeRandomGroup, attribute, out min, out max);
                    minValue = AttributeRandomDataManager.Instance.GetDataMin(attribute);
                    maxValue = AttributeRandomDataManager.Instance.GetDataMax(attribute);

                    Color32 color = Utility.GetSkinAttributeDataColor(attributeData, minValue, maxValue);

                    mAttributeTitle[i].text = string.Format(TextDataManager.Instance.GetData(TextDefines.TEXT_COLORED_TEXT),
                        Utility.GetHexColor(color), TextDataManager.Instance.GetData(Utility.GetSkinAttributeName((SkinAttribute)attribute)) + TextDataManager.Instance.GetData(TextDefines.TEXT_COLON));

                    // The data line is the coloured value with a plus sign, followed by the grey
                    // range; for example, a value of 12 in a range of 10 to 15 reads +12(10-15).
                    mAttributeData[i].text = string.Format(TextDataManager.Instance.GetData(TextDefines.TEXT_COLORED_TEXT),
                        Utility.GetHexColor(color), "+" + attributeData.ToString(format))
                    + string.Format(TextDataManager.Instance.GetData(TextDefines.TEXT_COLORED_TEXT), Utility.GetHexColor(originalColor), "(" + min.ToString(format) + "-" + max.ToString(format) + ")");

                    // Each attribute adds COEF_A + COEF_B × data; with A 1 and B 2, a value of 3
                    // adds 7. The two bounds use the same formula on minValue and maxValue.
                    totalValue += Defines.CALCULATE_VALUE_COEF_A[attribute] + Defines.CALCULATE_VALUE_COEF_B[attribute] * attributeData;
                    totalMin += Defines.CALCULATE_VALUE_COEF_A[attribute] + Defines.CALCULATE_VALUE_COEF_B[attribute] * minValue;
                    totalMax += Defines.CALCULATE_VALUE_COEF_A[attribute] + Defines.CALCULATE_VALUE_COEF_B[attribute] * maxValue;
                }
                else
                {
                    mAttributeTitle[i].gameObject.SetActive(false);
                }
            }

            // The value title and the total share one colour, graded by where the total lies
            // between totalMin and totalMax.
            Color valueColor = Utility.GetSkinAttributeDataColor(totalValue, totalMin, totalMax);
            mValueTitle.color = valueColor;
            mValue.text = string.Format(TextDataManager.Instance.GetData(TextDefines.TEXT_COLORED_TEXT), Utility.GetHexColor(valueColor), 
                Utility.GetTenThousandText(totalValue));
        }

        /// <summary>
        /// Returns true only when no other depot skin has the same kind. Other skins are told apart
        /// by reference, so the received skin itself is skipped, and an empty depot gives true.
        /// </summary>
        protected bool IsSkinNew(Skin skin)
        {
            List<Skin> skins = LocalPlayer.Instance.GetDepot().GetSkins();
            foreach (Skin entry in skins)
            {
                // Assuming that skin have unique ID,
                // If there's any skin that have same Kind with different ID, 
                // It's not new
                if ((object)entry != (object)skin)
                {
                    if (entry.GetInstance().mStats.mKind == skin.GetInstance().mStats.mKind)
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns false if any other depot skin of the same kind has an equal or higher value, so
        /// a tie does not count as an increase. With no other skin of that kind, it returns true.
        /// </summary>
        protected bool IsSkinWealthUp(Skin skin)
        {
            List<Skin> skins = LocalPlayer.Instance.GetDepot().GetSkins();
            foreach (Skin entry in skins)
            {
                // if skin have higher Value
                if ((object)entry != (object)skin)
                {
                    if (entry.GetInstance().mStats.mKind == skin.GetInstance().mStats.mKind && entry.GetValue() >= skin.GetValue())
                    {
                        return false;
                    }
                }
            }
            return true;
        }
    }
}
