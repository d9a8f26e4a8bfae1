/*
 * Shows a skin's stats, its overall value and its set progress, side by side with the skin already
 * applied in the same slot when that is a different skin. OnShow looks up the applied skin for the
 * character passed in the trigger and fills one or two SkinPanel instances; each panel lays itself
 * out and sets its own height, and OnShow then sizes the window from the panel sizes. The window
 * and both panels are created once and refilled on every show.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace CS
{
    public class SkinCompareTooltip : Tooltip
    {
        public static string Name = "SkinCompareTooltip";
        /// <summary>
        /// Both this key and DataSkin must be present in userData; this one must hold a boxed uint,
        /// because OnShow unboxes it directly.
        /// </summary>
        public static string DataCharacter = "Character";
        public static string DataSkin = "Skin";

        /// <summary>
        /// Wraps one column of the window. Setup binds its child elements once, and SetData then
        /// fills them for a skin, optionally with arrows against a second skin, and resizes the
        /// column.
        /// </summary>
        public class SkinPanel
        {
            protected GameObject mGroup;

            protected Text mApplying;

            protected Text mName;
            protected Image mIcon;

            protected Text mValue;
            protected Image mValueTitle;
            protected Image mValueArrow;

            /// <summary>
            /// Indexed by attribute slot; entries stay null when the prefab has no child for that
            /// slot.
            /// </summary>
            protected Text[] mAttributeTitle = new Text[Defines.MAX_SKIN_ATTRIBUTES];
            protected Text[] mAttribute = new Text[Defines.MAX_SKIN_ATTRIBUTES];
            protected Image[] mAttributeArrow = new Image[Defines.MAX_SKIN_ATTRIBUTES];

            protected Image mLineSet;
            /// <summary>
            /// Set texts created by the last SetData call, kept so the next call can destroy them
            /// before building new ones.
            /// </summary>
            protected List<SkinSetText> mSetTexts = new List<SkinSetText>();
            protected Image mLineSetEffect;

            /// <summary>
            /// Current and the arrow children are optional, so the two panels can differ in layout;
            /// missing ones stay null and SetData skips them. Name, Icon, ValueTitle, Value, Line_1
            /// and Line_2 are looked up without a check.
            /// </summary>
            public void Setup(GameObject group)
            {
                mGroup = group;

                if (mGroup.transform.Find("Current") != null)
                {
                    mApplying = mGroup.transform.Find("Current").GetComponent<Text>();
                }

                mName = mGroup.transform.Find("Name").GetComponent<Text>();
                mIcon = mGroup.transform.Find("Icon").GetComponent<Image>();

                mValue = mGroup.transform.Find("ValueTitle/Value").GetComponent<Text>();
                mValueTitle = mGroup.transform.Find("ValueTitle").GetComponent<Image>();
                if (mGroup.transform.Find("ValueTitle/Value/Arrow") != null)
                {
                    mValueArrow = mGroup.transform.Find("ValueTitle/Value/Arrow").GetComponent<Image>();
                }

                for (int i = 0; i < Defines.MAX_SKIN_ATTRIBUTES; ++i)
                {
                    if (mGroup.transform.Find("AttributeTitle" + i) != null)
                        mAttributeTitle[i] = mGroup.transform.Find("AttributeTitle" + i).GetComponent<Text>();

                    if (mGroup.transform.Find("AttributeTitle" + i + "/AttributeData") != null)
                        mAttribute[i] = mGroup.transform.Find("AttributeTitle" + i + "/AttributeData").GetComponent<Text>();

                    if (mGroup.transform.Find("AttributeTitle" + i + "/AttributeData/Arrow") != null)
                        mAttributeArrow[i] = mGroup.transform.Find("AttributeTitle" + i + "/AttributeData/Arrow").GetComponent<Image>();
                }

                mLineSet = mGroup.transform.Find("Line_1").GetComponent<Image>();
                mLineSetEffect = mGroup.transform.Find("Line_2").GetComponent<Image>();
            }

            public GameObject gameobject
            {
                get
                {
                    return mGroup.gameObject;
                }
            }

            /// <summary>
            /// Fills the panel for one skin. When compareSkin is given, arrows show how each
            /// attribute and the overall value compare with it. The panel height ends up at the
            /// bottom of the last row placed.
            /// </summary>
            public void SetData(bool applying, Skin skin, Skin compareSkin = null)
            {
                if (mApplying != null)
                {
                    mApplying.gameObject.SetActive(applying);
                }

                // The skin's kind leads to its static data, which supplies the quality, name, icon
                // and set id.
                SkinData skinData = SkinDataManager.Instance.GetData(skin.GetInstance().mStats.mKind);

                mName.text = Utility.GetQulityText((Quality)skinData.mQuality, skinData.mName);
                mIcon.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.Icon).GetAsset<Sprite>(skinData.mIcon);

                float value = 0f;
                float valueMin = 0f;
                float valueMax = 0f;

                // Each filled slot adds its title row and its contribution to the overall value;
                // empty slots only hide their title row.
                for (int i = 0; i < Defines.MAX_SKIN_ATTRIBUTES; ++i)
                {
                    if (skin.GetInstance().mStats.mAttribute[i].mType != 0)
                    {
                        ushort type = skin.GetInstance().mStats.mAttribute[i].mType;
                        float data = skin.GetInstance().mStats.mAttribute[i].mData;

                        string toString = Defines.ATTRIBUTE_TOSTRING[type];
                        float min = AttributeRandomDataManager.Instance.GetDataMin(type);
                        float max = AttributeRandomDataManager.Instance.GetDataMax(type);

                        // The colour for an attribute comes from where its value sits between that
                        // type's random minimum and maximum, and the same colour is used for both
                        // the title and the value.
                        string category = Utility.GetHexColor(Utility.GetSkinAttributeDataColor(data, min, max));

                        if (mAttributeTitle[i] != null)
                        {
                            mAttributeTitle[i].gameObject.SetActive(true);

                            mAttributeTitle[i].text = string.Format(TextDataManager.Instance.GetData(TextDefines.TEXT_COLORED_TEXT, true),
                                category,
                                TextDataManager.Instance.GetData(Utility.GetSkinAttributeName((SkinAttribute)type), true) + TextDataManager.Instance.GetData(TextDefines.TEXT_COLON, true));

                            mAttribute[i].text = string.Format(TextDataManager.Instance.GetData(TextDefines.TEXT_COLORED_TEXT, true),
                                category,
                                "+" + data.ToString(toString));

                            // Widths are set to the preferred widths so the text boxes fit the
                            // coloured strings just assigned.
                            mAttributeTitle[i].rectTransform.sizeDelta = new Vector2(mAttributeTitle[i].preferredWidth, mAttributeTitle[i].rectTransform.sizeDelta.y);
                            mAttribute[i].rectTransform.sizeDelta = new Vector2(mAttribute[i].preferredWidth, mAttribute[i].rectTransform.sizeDelta.y);

                            if (compareSkin != null &&
                                (mAttributeArrow[i] != null))
                            {
                                // If the other skin has no attribute of this type, the comparison
                                // is against 0.
                                float compareValue = 0f;
                                for (int j = 0; j < Defines.MAX_SKIN_ATTRIBUTES; ++j)
                                {
                                    if (compareSkin.GetInstance().mStats.mAttribute[j].mType == type)
                                    {
                                        compareValue = compareSkin.GetInstance().mStats.mAttribute[j].mData;
                                        break;
                                    }
                                }

                                Utility.SetCompareArrow(data, compareValue, mAttributeArrow[i]);
                            }
                        }

                        // Each attribute contributes linearly to the overall value, with
                        // coefficients per type; its possible range is computed the same way from
                        // the type's min and max, so the overall colour below compares the total
                        // against the summed range.
                        float val = Defines.CALCULATE_VALUE_COEF_A[type] + Defines.CALCULATE_VALUE_COEF_B[type] * data;
                        float val_min = Defines.CALCULATE_VALUE_COEF_A[type] + Defines.CALCULATE_VALUE_COEF_B[type] * min;
                        float val_max = Defines.CALCULATE_VALUE_COEF_A[type] + Defines.CALCULATE_VALUE_COEF_B[type] * max;

                        value += val;

                        valueMin += val_min;
                        valueMax += val_max;
                    }
                    else if (mAttributeTitle[i] != null)
                    {
                        mAttributeTitle[i].gameObject.SetActive(false);
                    }
                }

                // Displayed value is the sum divided by 10000 with at most two decimals, so 12345
                // shows as "1.23", followed by a localized suffix.
                Color color = Utility.GetSkinAttributeDataColor(value, valueMin, valueMax);
                mValueTitle.color = color;
                mValue.text = string.Format(TextDataManager.Instance.GetData(TextDefines.TEXT_COLORED_TEXT, true),
                    Utility.GetHexColor(color),
                    (value / 10000f).ToString("0.##") + TextDataManager.Instance.GetData(15028, true));

                mValue.rectTransform.sizeDelta = new Vector2(mValue.preferredWidth, mValue.rectTransform.sizeDelta.y);

                // The overall arrow compares against compareSkin.GetValue(), not against a sum
                // computed here.
                if (compareSkin != null &&
                    (mValueArrow != null))
                {
                    float compareValue = compareSkin.GetValue();

                    Utility.SetCompareArrow(value, compareValue, mValueArrow);
                }

                // Setup skin set infomation.
                float y = 243 + Utility.GetSkinNumAttributes(skin.GetInstance().mStats) * 19;
                // Rows start 243 units down plus 19 per filled attribute, turned negative for the
                // upward-positive anchors: 2 attributes put the first row at -281.
                y *= -1;

                // SetData runs on every show, so the previous set rows are destroyed first to keep
                // them from piling up.
                foreach (SkinSetText text in mSetTexts)
                {
                    text.Destroy();
                }

                mSetTexts.Clear();

                // Without a set, both separator lines are hidden and the height stays at the
                // attribute block's bottom.
                SkinSetData setData = SkinSetDataManager.Instance.GetData(skinData.mSet);
                if (setData != null)
                {
                    mLineSet.enabled = true;
                    mLineSet.rectTransform.anchoredPosition = new Vector2(mLineSet.rectTransform.anchoredPosition.x, y);
                    // Each row is placed at the running y and then moves y down by its own height
                    // plus 1.
                    y -= 5f;

                    foreach (SkinData _skin in setData.mSkins)
                    {
                        SkinSetText skinSetText = new SkinSetText();
                        skinSetText.Setup(mGroup.transform as RectTransform, new Vector2(0f, y));
                        skinSetText.SetText(_skin.mName);
                        // Piece and effect availability is looked up for the local player's
                        // current character.
                        skinSetText.SetActive(LocalPlayer.Instance.IsSkinAvailableForSkinSet(LocalPlayer.Instance.GetPlayerInfo().mCharacter, _skin.mKind));
                        mSetTexts.Add(skinSetText);

                        y -= skinSetText.GetHeight();
                        y -= 1f;
                    }

                    // Gap before the second separator, which divides the set pieces from the set
                    // effects.
                    y -= 4f;

                    mLineSetEffect.enabled = true;
                    mLineSetEffect.rectTransform.anchoredPosition = new Vector2(mLineSetEffect.rectTransform.anchoredPosition.x, y);
                    y -= 5f;

                    {
                        // An effect shows as active when the number of owned pieces reaches its
                        // required count.
                        ushort skins = LocalPlayer.Instance.GetSkinSetAvailableSkins(LocalPlayer.Instance.GetPlayerInfo().mCharacter, setData.mKind);
                        foreach (SkinSetEffectData effect in setData.mEffects)
                        {
                            SkinSetText skinSetText = new SkinSetText();
                            skinSetText.Setup(mGroup.transform as RectTransform, new Vector2(0f, y));
                            skinSetText.SetText(string.Format(TextDataManager.Instance.GetData(TextDefines.TEXT_SKIN_SET_EFFECT_PREFIX, true), effect.mCount) + effect.mDescription);
                            skinSetText.SetActive(skins >= effect.mCount);
                            mSetTexts.Add(skinSetText);

                            y -= skinSetText.GetHeight();
                            y -= 1f;
                        }

                        // Bottom padding below the last effect row.
                        y -= 8f;
                    }
                }
                else
                {
                    mLineSet.enabled = false;
                    mLineSetEffect.enabled = false;
                }

                // Change height.
                {
                    // The absolute final y becomes the panel height, which OnShow reads to size
                    // the window.
                    var rectTransform = mGroup.transform as RectTransform;
                    rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, Mathf.Abs(y));
                }
            }
        }

        /// <summary>
        /// Created on the first successful OnShow and reused afterwards.
        /// </summary>
        protected GameObject mWindow;

        protected SkinPanel mLeftPanel;
        protected SkinPanel mRightPanel;

        protected Text mName;
        protected Image mIcon;

        public override string GetName()
        {
            return Name;
        }

        public override GameObject GetTooltip()
        {
            return mWindow;
        }

        /// <summary>
        /// Returns false without touching the window when either key is missing or the skin entry
        /// is not a Skin.
        /// </summary>
        public override bool OnShow(TooltipTrigger trigger)
        {
            if (!trigger.userData.ContainsKey(DataSkin))
                return false;

            if (!trigger.userData.ContainsKey(DataCharacter))
                return false;

            var skin = trigger.userData[DataSkin] as Skin;
            if (skin == null)
                return false;

            // Unboxing cast: it throws if the stored value is anything other than a boxed uint.
            uint character = (uint)trigger.userData[DataCharacter];

            EnsureWindowCreated();

            SkinData skinData = SkinDataManager.Instance.GetData(skin.GetInstance().mStats.mKind);
            // The applied skin is looked up for the slot defined by this skin's applicable type
            // and kind, for the character from the trigger.
            Skin skinApplying = LocalPlayer.Instance.GetSkinApplying(character, (SkinApplicableType)skinData.mApplicableType, skinData.mApplicableKind);

            // A single column is shown when the hovered skin is the applied one or nothing is
            // applied, and it is marked as current only in the first case. The window then takes
            // the left panel's size.
            if (skinApplying == skin ||
                skinApplying == null)
            {
                mLeftPanel.SetData(skinApplying == skin, skin);
                mRightPanel.gameobject.SetActive(false);

                (mWindow.transform as RectTransform).sizeDelta =
                    new Vector2(
                        (mLeftPanel.gameobject.transform as RectTransform).sizeDelta.x,
                        (mLeftPanel.gameobject.transform as RectTransform).sizeDelta.y);
            }
            else
            {
                // When the applied skin differs, the left panel shows it as current and the right
                // panel shows the hovered skin with arrows against it. The window becomes twice
                // the left width and as tall as the taller panel.
                mLeftPanel.SetData(true, skinApplying);
                mRightPanel.SetData(false, skin, skinApplying);
                mRightPanel.gameobject.SetActive(true);

                (mWindow.transform as RectTransform).sizeDelta =
                    new Vector2(
                        (mLeftPanel.gameobject.transform as RectTransform).sizeDelta.x * 2f,
                        Mathf.Max(
                            (mLeftPanel.gameobject.transform as RectTransform).sizeDelta.y,
                            (mRightPanel.gameobject.transform as RectTransform).sizeDelta.y));
            }

            return base.OnShow(trigger);
        }

        public override bool OnHide(TooltipTrigger trigger)
        {
            return base.OnHide(trigger);
        }

        /// <summary>
        /// Both panels are bound to the Left and Right children of the same prefab instance, once,
        /// right after it is created.
        /// </summary>
        protected void EnsureWindowCreated()
        {
            if (mWindow == null)
            {
                mWindow = GameObject.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("SkinCompareTooltip"));
                mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);

                mLeftPanel = new SkinPanel();
                mLeftPanel.Setup(mWindow.transform.Find("Left").gameObject);

                mRightPanel = new SkinPanel();
                mRightPanel.Setup(mWindow.transform.Find("Right").gameObject);
            }
        }
    }
}
