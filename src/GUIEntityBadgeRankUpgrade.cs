/*
 * Shows a confirmation window for raising a badge's rank by one. Two badge cards show the badge at
 * its current rank and at the next rank, and cost rows list the silver and materials that step
 * needs. SetBadge must follow Initialise; it stores the badge and rebuilds the cards and cost
 * rows. OK checks every cost in the next-rank data against the player's money, then either shows a
 * not-enough message or sends an upgrade request to the world server; Close and Cancel only remove
 * the window. Nested ItemBadge fills one card for a given rank, and ItemCost owns one instantiated
 * cost row.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;


namespace CS
{

// Class definition ////////////////////////////////////////////////////////////////////////////////
public class GUIEntityBadgeRankUpgrade : GUIEntity
{
    protected GameObject            mWindow;
    protected ItemBadge             mItemBadge;
    protected ItemBadge             mItemDestBadge;
    protected Transform             mCostGroup;
    protected Badge                 mBadge;
    /// <summary>
    /// Cost rows currently shown. Refresh destroys and rebuilds them, and they are children of
    /// mCostGroup inside mWindow, so destroying the window removes them too.
    /// </summary>
    protected List<ItemCost>        mItemCosts = new List<ItemCost>();

    
// Public functions ////////////////////////////////////////////////////////////////////////////////
public override void Initialise()
{
    mWindow = GameObject.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("BadgeRankUpgrade")) as GameObject;
    mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);

    mWindow.transform.Find("Panel/Background/Title").GetComponent<Text>().text = TextDataManager.Instance.GetData(15243);

    Button buttonClose = mWindow.transform.Find("Panel/Background/ButtonClose").GetComponent<Button>();
    buttonClose.gameObject.AddComponent<ButtonSoundHandler>();
    buttonClose.onClick.AddListener(HandleButtonCloseClicked);

    Button buttonOK = mWindow.transform.Find("Panel/ButtonOK").GetComponent<Button>();
    Utility.AssembleStandardButton(buttonOK, TextDataManager.Instance.GetData(TextDefines.TEXT_OK));
    buttonOK.onClick.AddListener(HandleButtonOKClicked);

    Button buttonCancel = mWindow.transform.Find("Panel/ButtonCancel").GetComponent<Button>();
    Utility.AssembleStandardButton(buttonCancel, TextDataManager.Instance.GetData(TextDefines.TEXT_CANCEL));
    buttonCancel.onClick.AddListener(HandleButtonCancelClicked);

    // The left card shows the current rank and the right card, from BadgeGroup_Next, shows the
    // next rank.
    RectTransform badgeGroup = mWindow.transform.Find("Panel/BadgeGroup") as RectTransform;
    mItemBadge = new ItemBadge();
    mItemBadge.Setup(badgeGroup);
    RectTransform badgeDestGroup = mWindow.transform.Find("Panel/BadgeGroup_Next") as RectTransform;
    mItemDestBadge = new ItemBadge();
    mItemDestBadge.Setup(badgeDestGroup);

    mCostGroup = mWindow.transform.Find("Panel/CostGroup");
}
//----------------------------------------------------------------------------------------------------
public override void Destroy()
{
    GameObject.Destroy(mWindow);
}
//----------------------------------------------------------------------------------------------------
public override void Update(float deltaTime)
{
}
//----------------------------------------------------------------------------------------------------
public void SetBadge(Badge badge)
{
    mBadge = badge;
    Refresh();
}


// Protected functions /////////////////////////////////////////////////////////////////////////////
protected void Refresh()
{
    BadgeData badgeData = BadgeDataManager.Instance.GetData(mBadge.GetInstance().mStats.mKind);
    // Rank-upgrade data is looked up by the badge's quality, its slot and the target rank, which
    // is the current rank plus one.
    ushort rank = (ushort)(mBadge.GetInstance().mStats.mRank + 1);
    BadgeRankUpgradeData dataRank = BadgeRankUpgradeDataManager.Instance.GetData(badgeData.mQuality, badgeData.mSlot, rank);

    // Both cards show the same badge's level and stats; only the rank differs, which changes the
    // stars, max level, border and ability text.
    mItemBadge.SetData(mBadge, mBadge.GetInstance().mStats.mRank);
    mItemDestBadge.SetData(mBadge, rank);

    // Old rows are destroyed first, so a repeated SetBadge does not stack rows.
    foreach (var itemCost in mItemCosts)
    {
        itemCost.Destroy();
    }
    mItemCosts.Clear();
    {
        // Six currencies are checked in a fixed order, and only those with a cost above zero get a
        // row.
        CurrencyType[] costTypes = new CurrencyType[] { CurrencyType.CRT_SILVER, CurrencyType.CRT_BADGE_RANK_UPGRADE_MATERIAL_0, CurrencyType.CRT_BADGE_RANK_UPGRADE_MATERIAL_1, CurrencyType.CRT_BADGE_RANK_UPGRADE_MATERIAL_2, CurrencyType.CRT_BADGE_RANK_UPGRADE_MATERIAL_3, CurrencyType.CRT_BADGE_RANK_UPGRADE_MATERIAL_4 };
        // Rows start at y = -235 and step down 35 each. For example, silver plus two materials
        // land at -235, -270 and -305.
        float locationY = -235.0f;
        foreach (var costType in costTypes)
        {
            long cost = BadgeRankUpgradeDataManager.Instance.GetUpgradeCost(dataRank, costType);
            if (cost > 0)
            {
                ItemCost itemCost = new ItemCost();
                itemCost.Setup(mCostGroup, new Vector2(0.0f, locationY));
                itemCost.SetData(costType, cost);
                mItemCosts.Add(itemCost);
                locationY -= 35.0f;
            }
        }
    }
}
//----------------------------------------------------------------------------------------------------
protected void HandleButtonCloseClicked()
{
    GUISystem.Instance.RemoveEntity<GUIEntityBadgeRankUpgrade>();
}
//----------------------------------------------------------------------------------------------------
protected void HandleButtonOKClicked()
{
    // Rebuilds the same next-rank data as Refresh from the badge's current stats.
    BadgeData badgeData = BadgeDataManager.Instance.GetData(mBadge.GetInstance().mStats.mKind);
    ushort rank = (ushort)(mBadge.GetInstance().mStats.mRank + 1);
    BadgeRankUpgradeData dataRank = BadgeRankUpgradeDataManager.Instance.GetData(badgeData.mQuality, badgeData.mSlot, rank);

    // mCost and mCostType are read as parallel arrays. The first currency the player lacks shows a
    // message and stops, so no request is sent.
    for (ushort typeIndex = 0; typeIndex < dataRank.mCost.Length; ++typeIndex)
    {
        if (dataRank.mCost[typeIndex] > 0 && LocalPlayer.Instance.GetMoney((CurrencyType)dataRank.mCostType[typeIndex]) < dataRank.mCost[typeIndex])
        {
            MessageboxManager.Instance.Show(
                string.Format(TextDataManager.Instance.GetData(TextDefines.TEXT_NOT_ENOUGH_MONEY), TextDataManager.Instance.GetData(Utility.GetCurrencyName((CurrencyType)dataRank.mCostType[typeIndex]))), 
                Messagebox.Buttons.OK);
            return;
        }
    }

    // The window is not closed here; only the request is sent.
    RequestBadgeRankUpgrade(mBadge.GetInstance().mID);
}
//----------------------------------------------------------------------------------------------------
protected void HandleButtonCancelClicked()
{
    GUISystem.Instance.RemoveEntity<GUIEntityBadgeRankUpgrade>();
}
//----------------------------------------------------------------------------------------------------
public static void RequestBadgeRankUpgrade(uint badge)
{
    // The packet carries the ushort 190 followed by the badge id. UpdateHeader runs after all
    // pushes and before sending.
    NetPacket packet = new NetPacket();
    packet.Push((ushort)190);
    packet.Push(badge);
    packet.UpdateHeader();

    ServerProxyManager.Instance.GetWorldServerProxy().Send(packet.Base);
}


// Class definition ////////////////////////////////////////////////////////////////////////////////
public class ItemBadge
{
    protected RectTransform         mGroup;

    protected Text                  mName;
    protected RectTransform         mRankGroup;
    /// <summary>
    /// One star background and one fill image per possible rank, up to BADGE_MAX_RANKS.
    /// </summary>
    protected Image[]               mRankBG;
    protected Image[]               mRank;
    protected Text                  mLevel;
    protected Image                 mBorder;
    protected Image                 mIcon;
    /// <summary>
    /// One text per stat slot, found as StatGroup/Stat_0 onward.
    /// </summary>
    protected Text[]                mStat = new Text[(int)Defines.BADGE_MAX_STATS];
    protected Text                  mAbilityTitle;
    protected Text                  mAbilityDescription;

    protected Badge                 mBadge;
    /// <summary>
    /// The rank this card displays, which can differ from the badge's actual rank; the next-rank
    /// card passes rank plus one.
    /// </summary>
    protected ushort                mBadgeRank;


    // Public functions ////////////////////////////////////////////////////////////////////////////////
    public void Setup(RectTransform group)
    {
        // Must be called before SetData. It finds every widget by child path under the given
        // group.
        mGroup = group;
        mName = mGroup.transform.Find("Name").GetComponent<Text>();
        mRankGroup = mGroup.transform.Find("RankGroup") as RectTransform;

        mRankBG = new Image[(int)Defines.BADGE_MAX_RANKS];
        mRank = new Image[mRankBG.Length];
        for (ushort index = 0; index < mRankBG.Length; ++index)
        {
            // Each StarBG_n holds a child Star image, which is the filled star.
            mRankBG[index] = mRankGroup.Find("StarBG_" + index.ToString()).GetComponent<Image>();
            mRank[index] = mRankBG[index].transform.Find("Star").GetComponent<Image>();
        }

        mLevel = mGroup.transform.Find("Level").GetComponent<Text>();
        mBorder = mGroup.transform.Find("IconGroup").GetComponent<Image>();
        mIcon = mBorder.transform.Find("Icon").GetComponent<Image>();

        for (ushort index = 0; index < mStat.Length; ++index)
        {
            mStat[index] = mGroup.transform.Find("StatGroup/Stat_" + index.ToString()).GetComponent<Text>();
        }

        mAbilityTitle = mGroup.transform.Find("StatGroup/Ability/Title").GetComponent<Text>();
        mAbilityDescription = mGroup.transform.Find("StatGroup/Ability/Ability").GetComponent<Text>();
    }
    //----------------------------------------------------------------------------------------------------
    public void SetData(Badge badge, ushort rank)
    {
        mBadge = badge;
        mBadgeRank = rank;
        Refresh();
    }
    

    // Protected functions /////////////////////////////////////////////////////////////////////////////
    protected void Refresh()
    {
        BadgeData badgeData = BadgeDataManager.Instance.GetData(mBadge.GetInstance().mStats.mKind);
        BadgeAbilityData badgeAbilityData = BadgeAbilityDataManager.Instance.GetData(mBadge.GetInstance().mStats.mAbility);

        mName.text = badgeData.mName;

        // Shows the level as current over max, where the max comes from the displayed rank and is
        // wrapped in the highlight color.
        string levelText = mBadge.GetInstance().mStats.mLevel.ToString();
        string maxLevelText = string.Format(TextDataManager.Instance.GetData(TextDefines.TEXT_COLORED_TEXT),
            Utility.GetHexColor(Defines.ColorBadgeStatHighlighting),
            Utility.GetBadgeMaxLevel(mBadgeRank).ToString());
        mLevel.text = string.Format(TextDataManager.Instance.GetData(TextDefines.TEXT_BADGE_LEVEL),
            levelText + "/" + maxLevelText);

        int badgeMaxRank = 0;
        ushort rankIndex;
        for (rankIndex = 0; rankIndex < mRankBG.Length; ++rankIndex)
        {
            // A background is shown for each rank below the kind's max rank, and a filled star for
            // each rank below the displayed rank. Visible backgrounds are counted for centering.
            mRankBG[rankIndex].enabled = rankIndex < badgeData.mMaxRank;
            mRank[rankIndex].enabled = rankIndex < mBadgeRank;

            if (mRankBG[rankIndex].enabled)
            {
                ++badgeMaxRank;
            }
        }
        // Centers the visible stars 36 px apart. For 5 stars, x starts at -72, giving -72, -36, 0,
        // 36 and 72. Max keeps the start at 0 when no star is visible.
        float x = -System.Math.Max(0, badgeMaxRank - 1) * 36.0f * 0.5f;
        for (ushort index = 0; index < mRankBG.Length; ++index)
        {
            if (mRankBG[index].enabled)
            {
                mRankBG[index].rectTransform.anchoredPosition = new Vector2(x, mRankBG[index].rectTransform.anchoredPosition.y);
                x += 36f;
            }
        }

        mBorder.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>(Utility.GetBadgeBorder(badgeData, mBadgeRank));
        mIcon.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>(badgeData.mIcon);

        for (ushort index = 0; index < mStat.Length; ++index)
        {
            // Empty stat slots are blanked. Filled slots show the value at the current level over
            // the value at the displayed rank's max level.
            if (mBadge.GetInstance().mStats.mStat[index].mType != (ushort)BadgeStat.None)
            {
                string statName = Utility.GetBadgeStatName((BadgeStat)mBadge.GetInstance().mStats.mStat[index].mType);
                string statValue = BadgeStatDataManager.Instance.FormatStat((BadgeStat)mBadge.GetInstance().mStats.mStat[index].mType, mBadge.GetInstance().mStats.mLevel);
                string statMaxValue = string.Format(TextDataManager.Instance.GetData(TextDefines.TEXT_COLORED_TEXT),
                    Utility.GetHexColor(Defines.ColorBadgeStatHighlighting),
                    BadgeStatDataManager.Instance.FormatStat((BadgeStat)mBadge.GetInstance().mStats.mStat[index].mType, Utility.GetBadgeMaxLevel(mBadgeRank)));
                string statText = statValue + "/" + statMaxValue;
                mStat[index].text = string.Format(TextDataManager.Instance.GetData(TextDefines.TEXT_BADGE_STAT), statName, statText);
            }
            else
            {
                mStat[index].text = string.Empty;
            }
        }

        // The ability title is formatted with an empty argument; only the description depends on
        // the displayed rank.
        mAbilityTitle.text = string.Format(TextDataManager.Instance.GetData(TextDefines.TEXT_BADGE_ABILITY), string.Empty);
        mAbilityDescription.text = Utility.GetBadgeAbilityDescription(badgeAbilityData, mBadgeRank);
    }
}
//----------------------------------------------------------------------------------------------------

// Class definition ////////////////////////////////////////////////////////////////////////////////
public class ItemCost
{
    protected GameObject            mGroup;
    protected Text                  mCostTitle;
    protected Image                 mCostCurrency;
    protected Text                  mCost;


    // Public functions ////////////////////////////////////////////////////////////////////////////
    public void Setup(Transform parent, Vector2 location)
    {
        // Each row is its own prefab instance, parented to the cost group at the given anchored
        // position.
        mGroup = GameObject.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("BadgeRankUpgradeCost")) as GameObject;
        mGroup.transform.SetParent(parent, false);
        (mGroup.transform as RectTransform).anchoredPosition = location;
        mCostTitle = mGroup.transform.Find("CostTitle").GetComponent<Text>();
        mCostTitle.text = TextDataManager.Instance.GetData(15241);
        mCostCurrency = mGroup.transform.Find("CostCurrency").GetComponent<Image>();
        mCost = mGroup.transform.Find("Cost").GetComponent<Text>();
    }
    //----------------------------------------------------------------------------------------------------
    public void Destroy()
    {
        // Destroys this row's instance.
        GameObject.Destroy(mGroup);
    }
    //----------------------------------------------------------------------------------------------------
    public void SetData(CurrencyType currency, long amount)
    {
        mCostCurrency.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>(Utility.GetCurrencyIcon(currency));
        mCost.text = amount.ToString("N0");
        // Red is the only color set here; rows are recreated by each Refresh rather than updated.
        if (amount > LocalPlayer.Instance.GetMoney(currency))
        {
            mCost.color = Color.red;
        }
    }
}
}
//----------------------------------------------------------------------------------------------------
}  // namespace CS
