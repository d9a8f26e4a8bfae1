/*
 * Builds the badge window for the local player's character and keeps it in step with the depot.
 * Initialise instantiates the "Badge" prefab from the GUI asset bundle, parents it under the GUI
 * root, and binds three per-slot widgets (button, stat group, ability) plus a set label to named
 * children. Refresh reads the character's badge ids, hands each slot's Badge or null to its three
 * widgets, and counts badges per set to choose the active set. A slot button click comes back
 * through GUISystem to HandleItemBadgeClicked. The window, widgets and character are assigned only
 * in Initialise, so it must run before any other member.
 */
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;

namespace CS
{
    public class GUIEntityBadge : GUIEntity
    {
        protected GameObject mWindow;
        protected Text mName;

        protected ItemBadgeSet mBadgeSet;
        protected CharacterInstance mCharacter;

        /// <summary>
        /// The three arrays share one index: slot i of each shows the badge whose id is
        /// mCharacter.mBadges[i]. Refresh loops over mBadges.Length, so the character's badge array
        /// must hold at least that many entries.
        /// </summary>
        protected ItemBadge[] mBadges = new ItemBadge[3];
        protected ItemBadgeStats[] mBadgeStats = new ItemBadgeStats[3];
        protected ItemBadgeAbility[] mBadgeAbilities = new ItemBadgeAbility[3];

        public GUIEntityBadge()
        {
        }

        public override void Initialise()
        {
            mWindow = (GameObject)Object.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("Badge"));
            mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);

            // Child paths must match the prefab. Find returns null for a missing child, so the
            // GetComponent call on it throws.
            mName = mWindow.transform.Find("Name").GetComponent<Text>();
            mWindow.transform.Find("Panel_Badges/Title").GetComponent<Text>().text = TextDataManager.Instance.GetData(15213u, true);

            // The tooltip trigger is added at runtime. The button's tooltip text comes from the
            // userData entries, which StandardTooltip reads by key.
            TooltipTrigger trigger = mWindow.transform.Find("Panel_Badges/ButtonTooltip").gameObject.AddComponent<TooltipTrigger>();
            trigger.tooltipName = StandardTooltip.Name;
            trigger.userData[StandardTooltip.DataTitle] = TextDataManager.Instance.GetData(15332u, true);
            trigger.userData[StandardTooltip.DataDescription] = TextDataManager.Instance.GetData(15333u, true);
            trigger.userData[StandardTooltip.DataMaxWidth] = 500f;

            for (ushort i = 0; i < mBadges.Length; i++)
            {
                mBadges[i] = new ItemBadge();
                // The child name comes from the index, giving Badge_0 to Badge_2. The slot number
                // is stored so a click can report which slot was pressed.
                mBadges[i].Setup(mWindow.transform.Find("Panel_Badges/Badge_" + i) as RectTransform, i);
            }

            for (ushort i = 0; i < mBadgeStats.Length; i++)
            {
                mBadgeStats[i] = new ItemBadgeStats();
                mBadgeStats[i].Setup(mWindow.transform.Find("Panel_Stat/StatGroup_" + i) as RectTransform);
            }

            for (ushort i = 0; i < mBadgeAbilities.Length; i++)
            {
                mBadgeAbilities[i] = new ItemBadgeAbility();
                mBadgeAbilities[i].Setup(mWindow.transform.Find("Panel_Stat/Ability_" + i) as RectTransform);
            }

            mBadgeSet = new ItemBadgeSet();
            mBadgeSet.Setup(mWindow.transform.Find("Panel_Set") as RectTransform);

            // The character is looked up once here, and RefreshCharacter and Refresh reuse this
            // instance rather than querying again.
            mCharacter = LocalPlayer.Instance.GetCharacterManager().GetCharacter(LocalPlayer.Instance.GetPlayerInfo().mCharacter);

            // Both calls come after all widgets are set up, because Refresh writes into every slot
            // widget and the set label.
            RefreshCharacter();
            Refresh();
        }

        public override void Destroy()
        {
            Object.Destroy(mWindow);
        }

        public override void Update(float deltaTime)
        {
        }

        /// <summary>
        /// Only toggles the active state. Widgets keep their contents and are not rebuilt when
        /// shown again.
        /// </summary>
        public void SetVisible(bool visible)
        {
            mWindow.SetActive(visible);
        }

        public void HandleItemBadgeClicked(ushort slot)
        {
            // If the depot holds any badge for this slot, the selection window opens for that
            // slot. Otherwise a system message is shown instead.
            var badges = LocalPlayer.Instance.GetDepot().GetBadgesBySlot(slot);
            if (badges.Count > 0)
            {
                GUIEntityBadgeSelect select = GUISystem.Instance.OpenEntity<GUIEntityBadgeSelect>();
                if (select != null)
                {
                    select.SetSlot(slot);
                }
            }
            else
            {
                // GetEntity is used here rather than OpenEntity, so the message appears only if
                // that entity is already available.
                GUIEntitySystemMessage message = GUISystem.Instance.GetEntity<GUIEntitySystemMessage>();
                if (message != null)
                {
                    message.Pop(TextDataManager.Instance.GetData(15319u, true), Defines.SystemMessageNormal, true);
                }
            }
        }

        /// <summary>
        /// Re-reads the badges and set bonus. The character name is left as is, since only
        /// RefreshCharacter sets it.
        /// </summary>
        public void HandleBadgesChanged()
        {
            Refresh();
        }

        protected void RefreshCharacter()
        {
            UnitData data = UnitDataManager.Instance.GetData(mCharacter.mKind);
            mName.text = data.mName;
        }

        protected void Refresh()
        {
            // Maps each set to the number of equipped badges that belong to it. A badge is skipped
            // if it is missing, or if its kind or set has no data.
            Dictionary<BadgeSetData, ushort> sets = new Dictionary<BadgeSetData, ushort>();
            for (ushort i = 0; i < mBadges.Length; i++)
            {
                // An empty or unknown id that yields null makes each widget clear or hide its
                // slot.
                Badge badge = LocalPlayer.Instance.GetDepot().GetBadge(mCharacter.mBadges[i]);
                mBadges[i].SetData(badge);
                mBadgeStats[i].SetData(badge);
                mBadgeAbilities[i].SetData(badge, i);
                if (badge != null)
                {
                    BadgeData badgeData = BadgeDataManager.Instance.GetData(badge.GetInstance().mStats.mKind);
                    if (badgeData != null)
                    {
                        BadgeSetData setData = BadgeSetDataManager.Instance.GetData(badgeData.mSet);
                        if (setData != null)
                        {
                            // Example: two badges from set A and one from set B give {A:2, B:1}.
                            // With a threshold of 2, A becomes active and B does not.
                            if (!sets.ContainsKey(setData))
                            {
                                sets[setData] = 0;
                            }
                            sets[setData]++;
                        }
                    }
                }
            }

            BadgeSetData activeSet = null;
            // The first set that reaches BADGE_NUM_PER_SET wins, in dictionary enumeration order.
            // Later sets are not considered.
            foreach (KeyValuePair<BadgeSetData, ushort> pair in sets)
            {
                if (pair.Value >= Defines.BADGE_NUM_PER_SET)
                {
                    activeSet = pair.Key;
                    break;
                }
            }
            // Null is passed when no set reaches the threshold, and the label then shows the
            // not-active text.
            mBadgeSet.SetData(activeSet);
        }
        
        public class ItemBadge
        {
            protected RectTransform mGroup;
            protected Button mButton;

            protected GameObject mFrame;
            protected Image mBackground;
            protected Image mBorder;

            protected Image mIcon;
            protected Text mLevel;
            protected Image[] mRankBG;
            protected Image[] mRank;

            protected ushort mSlot;

            public ItemBadge()
            {
            }

            public void Setup(RectTransform group, ushort slot)
            {
                mSlot = slot;

                mGroup = group;
                mButton = mGroup.GetComponent<Button>();
                // The click handler finds the owning window through GUISystem instead of holding a
                // reference to it.
                mButton.onClick.AddListener(HandleClicked);

                mFrame = mGroup.Find("Frame").gameObject;
                Transform clipper = mFrame.transform.Find("Clipper");
                mBackground = clipper.Find("Background").GetComponent<Image>();
                mBorder = clipper.Find("Border").GetComponent<Image>();

                mIcon = clipper.Find("Icon").GetComponent<Image>();
                mLevel = clipper.Find("StatGroup/Level").GetComponent<Text>();
                // Both rank arrays are sized to BADGE_MAX_RANKS, so the prefab needs StarBG_0
                // through StarBG_(max-1), each with a Star child.
                mRankBG = new Image[Defines.BADGE_MAX_RANKS];
                mRank = new Image[mRankBG.Length];

                for (ushort i = 0; i < mRankBG.Length; i++)
                {
                    mRankBG[i] = clipper.Find("StatGroup/StarBG_" + i).GetComponent<Image>();
                    mRank[i] = mRankBG[i].transform.Find("Star").GetComponent<Image>();
                }
            }

            public void SetData(Badge badge)
            {
                if (badge != null)
                {
                    mFrame.SetActive(true);

                    BadgeData data = BadgeDataManager.Instance.GetData(badge.GetInstance().mStats.mKind);
                    // When the kind has no BadgeData, the frame is still shown and keeps its
                    // previous sprites and text.
                    if (data != null)
                    {
                        mBackground.color = Utility.GetBadgeBackgroundColor((BadgeQuality)data.mQuality);
                        mBorder.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>(Utility.GetBadgeBorder(data, badge.GetInstance().mStats.mRank));
                        mIcon.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>(data.mIcon);
                        mLevel.text = string.Format(TextDataManager.Instance.GetData(TextDefines.TEXT_BADGE_LEVEL, true), badge.GetInstance().mStats.mLevel);

                        for (ushort i = 0; i < mRankBG.Length; i++)
                        {
                            // Example: with mMaxRank 3 and rank 1, star backgrounds 0 to 2 are
                            // shown and only star 0 is filled. Backgrounds at or beyond mMaxRank
                            // are hidden.
                            mRankBG[i].enabled = (i < data.mMaxRank);
                            mRank[i].enabled = (i < badge.GetInstance().mStats.mRank);
                        }
                    }
                }
                else
                {
                    mFrame.SetActive(false);
                }
            }

            protected void HandleClicked()
            {
                // If the window is not registered with GUISystem, the click is ignored.
                GUIEntityBadge menu = GUISystem.Instance.GetEntity<GUIEntityBadge>();
                if (menu != null)
                {
                    menu.HandleItemBadgeClicked(mSlot);
                }
            }
        }

        public class ItemBadgeStats
        {
            protected RectTransform mGroup;
            /// <summary>
            /// SetData reads mStats.mStat[i] for each of these BADGE_MAX_STATS lines, so a badge's
            /// stat array is indexed up to that length.
            /// </summary>
            protected Text[] mStat = new Text[Defines.BADGE_MAX_STATS];

            public ItemBadgeStats()
            {
            }

            public void Setup(RectTransform group)
            {
                mGroup = group;

                for (ushort i = 0; i < mStat.Length; i++)
                {
                    mStat[i] = mGroup.Find("Stat_" + i).GetComponent<Text>();
                }
            }

            public void SetData(Badge badge)
            {
                if (badge != null)
                {
                    for (ushort i = 0; i < mStat.Length; i++)
                    {
                        // A stat of type None leaves its line blank. Other stats show their name
                        // and a value that FormatStat derives from the stat type and the badge
                        // level.
                        if (badge.GetInstance().mStats.mStat[i].mType != (uint)BadgeStat.None)
                        {
                            string name = Utility.GetBadgeStatName((BadgeStat)badge.GetInstance().mStats.mStat[i].mType);
                            string stat = BadgeStatDataManager.Instance.FormatStat((BadgeStat)badge.GetInstance().mStats.mStat[i].mType, badge.GetInstance().mStats.mLevel);

                            mStat[i].text = string.Format(TextDataManager.Instance.GetData(TextDefines.TEXT_BADGE_STAT, true), name, stat);
                        }
                        else
                        {
                            mStat[i].text = string.Empty;
                        }
                    }
                }
                else
                {
                    // A null badge blanks every line but leaves the group visible, unlike the
                    // ability widget, which hides its group.
                    for (ushort i = 0; i < mStat.Length; i++)
                    {
                        mStat[i].text = string.Empty;
                    }
                }
            }
        }

        public class ItemBadgeAbility
        {
            protected RectTransform mGroup;
            protected Text mTitle;
            protected Text mAbility;

            public ItemBadgeAbility()
            {
            }

            public void Setup(RectTransform group)
            {
                mGroup = group;
                mTitle = mGroup.transform.Find("Title").GetComponent<Text>();
                mAbility = mGroup.transform.Find("Ability").GetComponent<Text>();
            }

            public void SetData(Badge badge, ushort slot)
            {
                if (badge != null)
                {
                    mGroup.gameObject.SetActive(true);
                    // The slot is shown one-based, so slot 0 appears as 1.
                    mTitle.text = string.Format(TextDataManager.Instance.GetData(TextDefines.TEXT_BADGE_ABILITY, true), slot + 1);

                    // The ability data goes to GetBadgeAbilityDescription without a null check,
                    // together with the badge rank.
                    BadgeAbilityData data = BadgeAbilityDataManager.Instance.GetData(badge.GetInstance().mStats.mAbility);
                    mAbility.text = Utility.GetBadgeAbilityDescription(data, badge.GetInstance().mStats.mRank);
                }
                else
                {
                    mGroup.gameObject.SetActive(false);
                }
            }
        }

        public class ItemBadgeSet
        {
            protected RectTransform mGroup;
            protected Text mText;

            public ItemBadgeSet()
            {
            }

            public void Setup(RectTransform group)
            {
                mGroup = group;
                mText = mGroup.transform.Find("Text").GetComponent<Text>();
            }

            public void SetData(BadgeSetData badgeSet)
            {
                if (badgeSet != null)
                {
                    // The set label text is prefixed to the set's description.
                    mText.text = TextDataManager.Instance.GetData(TextDefines.TEXT_BADGE_SET, true)  + badgeSet.mDescription;
                    mText.color = Color.white;
                }
                else
                {
                    mText.text = TextDataManager.Instance.GetData(TextDefines.TEXT_BADGE_SET, true)  + TextDataManager.Instance.GetData(TextDefines.TEXT_NOT_ACTIVE, true);
                    // An inactive set is drawn in black at alpha 128 of 255, so it appears dimmed
                    // next to the white active text.
                    mText.color = new Color32(0, 0, 0, 128);
                }
            }
        }
    }
}
