/*
 * Drives a leaderboard window. Initialise clones the window from the GUI asset bundle, looks up
 * its buttons and texts, and wires their clicks. SetTab and SetSubTab turn the chosen mode tab,
 * stat button and daily or monthly child into a LeaderboardType, then send a page request to the
 * world server. SetPage and SetMyRank write the returned rows and the local rank into five
 * ListItem rows plus one row for the local player. Every handler reads the shared fields mTab,
 * mType, mPage and mPrev, so mType must be settled before the refresh and request calls that
 * follow it. Clicking a row opens a small menu by sliding the other rows apart, and
 * ShowMenu(false) undoes that.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace CS
{
public class GUIEntityLeaderboard : GUIEntity, GUIEntity.IModal, GUIEntity.IPopup
{
	// Const
	protected const ushort LEADERBOARD_PAGE_SIZE = 5;
	/// <summary>
	/// Sentinel child index for SetSubTab: it means keep the stored child and show the child
	/// buttons. Any real child index below it selects that child and hides them.
	/// </summary>
	protected const ushort SUBTAB_CHILD_MAX = 100;

	// Window Main
	protected GameObject mWindow;
	/// <summary>
	/// One entry per Tab value, filled by index in Initialise from the objects named Tabs/Tab_0 to
	/// Tabs/Tab_3.
	/// </summary>
	protected Button[] mTabs = new Button[(int)Tab.Count];
	protected Text[] mTabTitles = new Text[(int)Tab.Count];
	protected Transform[] mTabGroups = new Transform[(int)Tab.Count];
	/// <summary>
	/// Dropdown groups per tab. Initialise adds one SubButton to each tab, so element 0 is the one
	/// whose titles SetSubTab rewrites.
	/// </summary>
	protected List<SubButton>[] mSubTabs = new List<SubButton>[(int)Tab.Count];
	/// <summary>
	/// Badge under each tab button. It may be null if the prefab lacks one, which
	/// RefreshNotification checks.
	/// </summary>
	protected Transform[] mNotifications = new Transform[(int)Tab.Count];

	// Window List
	protected Text mColumnName0;
	protected Text mColumnName1;
	protected Text mColumnName2;
	protected RectTransform mColumnHighlight;
	protected Text mPageText;
	protected Transform mBottomGroup;
	protected Button mButtonListPrev;
	protected Text mButtonListPrevText;
	protected Button mButtonListCurrent;
	protected Text mButtonListCurrentText;
	protected Transform mCurrentGroup;
	protected Text mResetTime;
	protected Transform mPrevGroup;
	protected Text mRewardSilver;
	protected Button mButtonReceive;
	protected Text mButtonReceiveText;

	// Window List Items
	protected ListItem[] mListItems = new ListItem[LEADERBOARD_PAGE_SIZE];
	/// <summary>
	/// Row with the local player's own rank and stats, bound to List/Item_10 in Initialise.
	/// </summary>
	protected ListItem mListItemMe = new ListItem();

	// Window Reward Tips
	protected Transform mRewardTipsGroup;
	/// <summary>
	/// Amount text for each reward tier column of Defines.LeaderboardReward, indices 0 to 4.
	/// </summary>
	protected Text[] mRewardTipsSilvers = new Text[LEADERBOARD_PAGE_SIZE];

	// Window Menu
	protected GameObject mMenu;
	/// <summary>
	/// Entry of the row whose menu is open. The stats and add-friend handlers read it, and it is
	/// null after an empty row is clicked.
	/// </summary>
	protected LeaderboardItem mMenuItem;
	/// <summary>
	/// Object names of the five list rows, top to bottom. An index here is also the vertical slot
	/// used by RecoverItemPositon and SetItemPositon.
	/// </summary>
	private string[] mNameArray = new string[] { "Item_0", "Item_1", "Item_2", "Item_3", "Item_4" };

	// Values
	protected Tab mTab = Tab.Count;
	/// <summary>
	/// Active TabType button (Tab1 or Tab2) inside the current tab. It indexes mSubTabChildIndex
	/// and mTabImage.
	/// </summary>
	protected ushort mSubTabIndex;
	/// <summary>
	/// Remembered daily or monthly child for each TabType button. SetTab resets both entries to 0.
	/// </summary>
	protected ushort[] mSubTabChildIndex = new ushort[(int)TabType.Count];
	/// <summary>
	/// Last child picked through a child button. It is reapplied when the user switches between the
	/// two buttons in Tab_Group_4.
	/// </summary>
	protected ushort mChildIndx;
	/// <summary>
	/// Stays LT_COUNT until SetSubTab maps a real type.
	/// </summary>
	protected LeaderboardType mType = LeaderboardType.LT_COUNT;
	protected ushort mPage;
	/// <summary>
	/// True while the previous period's board is shown instead of the current one. It decides which
	/// bottom group is visible and which prev flag is sent.
	/// </summary>
	protected bool mPrev;

    /// <summary>
    /// Background images of the two TabType buttons, tinted by SetTabColor.
    /// </summary>
    protected Image[] mTabImage = new Image[2];

	public GUIEntityLeaderboard()
	{
	}

	/// <summary>
	/// Must run before any other method, because every handler uses the transforms and texts found
	/// here. All Find paths are relative to the cloned prefab, so renaming a prefab child breaks
	/// the matching lookup.
	/// </summary>
	public override void Initialise()
	{
		// Window
		mWindow = GameObject.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("Leaderboard"));
        // Passing false keeps the prefab's own local layout under the GUI root.
        mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);

		// Event
		Button buttonClose = mWindow.transform.Find("Background/ButtonClose").GetComponent<Button>();
		buttonClose.gameObject.AddComponent<ButtonSoundHandler>();
		buttonClose.onClick.AddListener(HandleButtonCloseClicked);

		Text gemCount = mWindow.transform.Find("Background/Money_Premium/Text").GetComponent<Text>();
		// Balances are written once here in N0 format; in an English culture 1234567 shows as
		// 1,234,567.
		gemCount.text = LocalPlayer.Instance.GetMoney(CurrencyType.CRT_GOLD).ToString("N0");

		Text coinCount = mWindow.transform.Find("Background/Money_0/Text").GetComponent<Text>();
		coinCount.text = LocalPlayer.Instance.GetMoney(CurrencyType.CRT_SILVER).ToString("N0");

		Button buttonCurrencyExchange = mWindow.transform.Find("Background/Money_0/ButtonCurrencyExchange").GetComponent<Button>();
		buttonCurrencyExchange.gameObject.AddComponent<ButtonSoundHandler>();
		buttonCurrencyExchange.onClick.AddListener(HandleButtonCurrencyExchangeClicked);

		Button buttonRecharge = mWindow.transform.Find("Background/Money_Premium/ButtonRecharge").GetComponent<Button>();
		buttonRecharge.gameObject.AddComponent<ButtonSoundHandler>();
		buttonRecharge.onClick.AddListener(HandleButtonRechargeClicked);

        uint[] SubTabTitles = {
            15001
			,Utility.GetBattleModeName(BattleMode.BM_SURVIVAL_SOLO)
			,Utility.GetBattleModeName(BattleMode.BM_SURVIVAL_DUO)
			,Utility.GetBattleModeName(BattleMode.BM_SURVIVAL_SQUAD)
		};

        // Wires the two TabType buttons in Tab_Group_4. A click tints that button and reopens its
        // sub-tab with mChildIndx, which also hides the child buttons.
        for (ushort i = 0; i < (ushort)TabType.Count; i++)
        {
            // Copying the loop variable gives each click closure its own button index instead of
            // the final value of i.
            ushort index = i;
            Button TabBtn = mWindow.transform.Find("Tab_Group_4/Tab_" + i).GetComponent<Button>();
            mTabImage[index] = TabBtn.GetComponent<Image>();

            TabBtn.onClick.AddListener(() =>
            {
                SetTabColor(index);
                SetSubTab(index, mChildIndx);
            });
        }
			

		// Menu - Tab
		for (int i = 0; i < (int)Tab.Count; i++)
		{
			// Captured per iteration for the same reason as index above.
			Tab tab = (Tab)i;

			mTabs[i] = mWindow.transform.Find("Tabs/Tab_" + i).GetComponent<Button>();
			mTabs[i].gameObject.AddComponent<ButtonSoundHandler>();
			mTabs[i].onClick.AddListener(() => { SetTab(tab); });
			mTabTitles[i] = mTabs[i].transform.Find("Text").GetComponent<Text>();
			mTabGroups[i] = mWindow.transform.Find("Tab_Group_" + i);
			mSubTabs[i] = new List<SubButton>();
			mNotifications[i] = mTabs[i].transform.Find("NotificationBadge");
		}

		// The trailing names become child buttons. The Info tab has none, so SetSubTab never
		// changes its type or title through a child.
		mSubTabs[(int)Tab.Info].Add(new SubButton(mTabGroups[(int)Tab.Info], "Tab_0_0"));
		mSubTabs[(int)Tab.Solo].Add(new SubButton(mTabGroups[(int)Tab.Solo], "Tab_1_0", "Tab_1_0_0", "Tab_1_0_1"));
		mSubTabs[(int)Tab.Duo].Add(new SubButton(mTabGroups[(int)Tab.Duo], "Tab_2_0", "Tab_2_0_0", "Tab_2_0_1"));
		mSubTabs[(int)Tab.Squad].Add(new SubButton(mTabGroups[(int)Tab.Squad], "Tab_3_0", "Tab_3_0_0", "Tab_3_0_1"));

		for (int i = 0; i < (int)Tab.Count; i++)
		{
			for (ushort j = 0; j < mSubTabs[i].Count; j++)
			{
				ushort indx = j;
				// A parent click passes the sentinel, which keeps the stored child and shows the
				// child buttons. It passes mSubTabIndex, the active TabType, not j.
				mSubTabs[i][j].mParent.onClick.AddListener(() => { SetSubTab(mSubTabIndex, SUBTAB_CHILD_MAX); });

				for (ushort k = 0; k < mSubTabs[i][j].mChildren.Count; k++)
				{
					ushort k1 = k;
					mSubTabs[i][j].mChildren[k].onClick.AddListener(() =>
					{
						// Saved so that a later TabType button click reapplies the same daily or
						// monthly choice.
						mChildIndx = k1;
						SetSubTab(mSubTabIndex, k1);
					});
				}
			}
		}

		mSubTabs[(int)Tab.Info][0].mParentTitle.text = TextDataManager.Instance.GetData(15002);
		mSubTabs[(int)Tab.Duo][0].mParentTitle.text = TextDataManager.Instance.GetData(15003);
		// Child titles are indexed by LeaderboardPrevDaily values, the same values SetSubTab
		// compares the stored child against.
		mSubTabs[(int)Tab.Duo][0].mChildrenTitle[(int)LeaderboardPrevDaily.PD_TRUE].text = TextDataManager.Instance.GetData(15005);
		mSubTabs[(int)Tab.Duo][0].mChildrenTitle[(int)LeaderboardPrevDaily.PD_FALSE].text = TextDataManager.Instance.GetData(15006);

		// List
		Text title0 = mWindow.transform.Find("List/Column/Rank").GetComponent<Text>();
		title0.text = TextDataManager.Instance.GetData(15007);

		Text title1 = mWindow.transform.Find("List/Column/Name").GetComponent<Text>();
		title1.text = TextDataManager.Instance.GetData(15008);

		mColumnName0 = mWindow.transform.Find("List/Column/Data_0").GetComponent<Text>();
		mColumnName1 = mWindow.transform.Find("List/Column/Data_1").GetComponent<Text>();
		mColumnName2 = mWindow.transform.Find("List/Column/Data_2").GetComponent<Text>();

		// SetPage moves this bar sideways so it sits over the emphasised column.
		mColumnHighlight = mWindow.transform.Find("List/HighColumn") as RectTransform;

		mPageText = mWindow.transform.Find("List/Page").GetComponent<Text>();
		mBottomGroup = mWindow.transform.Find("Bottom");

		// List Items
		for (int i = 0; i < LEADERBOARD_PAGE_SIZE; i++)
		{
			mListItems[i] = new ListItem();
			mListItems[i].Setup(mWindow.transform.Find("List/Item_" + i));
		}

		// Item_10 is outside Item_0..Item_4, so the row shifting in RecoverItemPositon and
		// SetItemPositon never moves it.
		mListItemMe.Setup(mWindow.transform.Find("List/Item_10"));
		mListItemMe.SetLocalData();

		// List Pages
		Button buttonPagePrev = mWindow.transform.Find("List/ButtonPagePrev").GetComponent<Button>();
		buttonPagePrev.gameObject.AddComponent<ButtonSoundHandler>();
		buttonPagePrev.onClick.AddListener(() => { PagePrev(); });

		Button buttonPageNext = mWindow.transform.Find("List/ButtonPageNext").GetComponent<Button>();
		buttonPageNext.gameObject.AddComponent<ButtonSoundHandler>();
		buttonPageNext.onClick.AddListener(() => { PageNext(); });

		// List Buttons
		mButtonListPrev = mWindow.transform.Find("Bottom/ButtonPrev").GetComponent<Button>();
		mButtonListPrevText = mButtonListPrev.transform.Find("Text").GetComponent<Text>();
		mButtonListPrevText.text = TextDataManager.Instance.GetData(15014);
		// Both bottom buttons go through ListPrev: true selects the previous period and false the
		// current one.
		mButtonListPrev.onClick.AddListener(() => { ListPrev(true); });

		mButtonListCurrent = mWindow.transform.Find("Bottom/ButtonCurrent").GetComponent<Button>();
		mButtonListCurrentText = mButtonListCurrent.transform.Find("Text").GetComponent<Text>();
		mButtonListCurrentText.text = TextDataManager.Instance.GetData(15015);
		mButtonListCurrent.onClick.AddListener(() => { ListPrev(false); });

		// List Reward Group
		mCurrentGroup = mWindow.transform.Find("Bottom/Current");
		mResetTime = mCurrentGroup.Find("ResetTime").GetComponent<Text>();

		mPrevGroup = mWindow.transform.Find("Bottom/Prev");
		mRewardSilver = mPrevGroup.Find("Money_0/Text").GetComponent<Text>();
		mButtonReceive = mPrevGroup.Find("ButtonReceive").GetComponent<Button>();
		mButtonReceiveText = mPrevGroup.Find("ButtonReceive/Text").GetComponent<Text>();

		// Hovering either reward group shows the reward tips, and leaving it hides them. Both
		// groups share the same two handlers.
		PointerEnterHandler currentEnterHandler = mCurrentGroup.gameObject.AddComponent<PointerEnterHandler>();
		currentEnterHandler.handler.AddListener(HandleRewardTipsEnter);

		PointerExitHandler currentExitHandler = mCurrentGroup.gameObject.AddComponent<PointerExitHandler>();
		currentExitHandler.handler.AddListener(HandleRewardTipsExit);

		PointerEnterHandler prevEnterHandler = mPrevGroup.gameObject.AddComponent<PointerEnterHandler>();
		prevEnterHandler.handler.AddListener(HandleRewardTipsEnter);

		PointerExitHandler prevExitHandler = mPrevGroup.gameObject.AddComponent<PointerExitHandler>();
		prevExitHandler.handler.AddListener(HandleRewardTipsExit);

		mButtonReceive.onClick.AddListener(() => { ReceiveReward(); });

		// Menu
		mMenu = mWindow.transform.Find("SocialMenu").gameObject;

		Button menuButtonStats = mMenu.transform.Find("MenuItem_0").GetComponent<Button>();
		Utility.AssembleStandardButton(menuButtonStats, TextDataManager.Instance.GetData(10262));
		menuButtonStats.onClick.AddListener(HandleMenuItemStatsClicked);

		Button menuButtonAddFriend = mMenu.transform.Find("MenuItem_1").GetComponent<Button>();
		Utility.AssembleStandardButton(menuButtonAddFriend, TextDataManager.Instance.GetData(10199));
		menuButtonAddFriend.onClick.AddListener(HandleMenuItemAddFriendClicked);

		Button menuButtonCancel = mMenu.transform.Find("MenuItem_2").GetComponent<Button>();
		Utility.AssembleStandardButton(menuButtonCancel, TextDataManager.Instance.GetData(TextDefines.TEXT_CANCEL));
		menuButtonCancel.onClick.AddListener(HandleMenuItemCancelClicked);

		// Reward Tips
		mRewardTipsGroup = mWindow.transform.Find("RewardTips");

		Text rewardTipsTitle = mRewardTipsGroup.Find("RewardTipsTitle").GetComponent<Text>();
		rewardTipsTitle.text = TextDataManager.Instance.GetData(15016);

		for (int i = 0; i < mRewardTipsSilvers.Length; i++)
		{
			mRewardTipsSilvers[i] = mRewardTipsGroup.transform.Find(string.Format("MenuItem_{0}/Money_0/Text", i)).GetComponent<Text>();
		}

		// Order matters here. mMenu and the reward texts are assigned above, and SetTab(Solo)
		// reaches SetSubTab, which calls ShowMenu and sends the first request.
		SetTab(Tab.Solo);
		ShowMenu(false);
		ShowRewardTips(false);
		RefreshNotification();
	}

	/// <summary>
	/// Destroying mWindow also destroys its children and the handler components Initialise added to
	/// them.
	/// </summary>
	public override void Destroy()
	{
        GameObject.Destroy(mWindow);
	}

    /// <summary>
    /// Dims the other TabType button to alpha 100 and sets the chosen one to full alpha. With only
    /// two buttons, the branch picks whichever is not index.
    /// </summary>
    protected void SetTabColor(ushort index)
    {
        if (index == (ushort)TabType.Tab1)
            mTabImage[(ushort)TabType.Tab2].color = new Color32(171, 171, 171, 100);
        else
            mTabImage[(ushort)TabType.Tab1].color = new Color32(171, 171, 171, 100);

        mTabImage[index].color = new Color32(171, 171, 171, 255);
    }

	/// <summary>
	/// Swaps the sprites and group visibility of every tab on each call. Sub-tab state is reset and
	/// a request is sent only when the tab actually changes, so clicking the current tab again
	/// sends nothing.
	/// </summary>
	protected void SetTab(Tab tab)
	{
		for (int i = 0; i < (int)Tab.Count; i++)
		{
			if (i == (int)tab)
			{
				mTabs[i].image.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>("CS_UI_PlayerInfo_Button_Tab_Select");
				mTabGroups[i].gameObject.SetActive(true);
			}
			else
			{
				mTabs[i].image.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>("CS_UI_PlayerInfo_Button_Tab_Normal");
				mTabGroups[i].gameObject.SetActive(false);
			}
		}

		if (mTab != tab)
		{
			mTab = tab;
			// A new tab starts on the first TabType button, with child 0 stored for both buttons.
			mSubTabIndex = 0;
            mSubTabChildIndex[(int)TabType.Tab1] = 0;
            mSubTabChildIndex[(int)TabType.Tab2] = 0;

            SetTabColor(mSubTabIndex);
			// Both stored children were just zeroed, so mChildIndx becomes 0 as well.
			mChildIndx = mSubTabChildIndex[(int)mSubTabIndex];
			SetSubTab(mSubTabIndex, mSubTabChildIndex[(int)TabType.Tab1]);
		}
	}

	/// <summary>
	/// Maps mTab, the TabType index and the stored child to mType, then refreshes the bottom area
	/// and the local row and requests page 0. A childIndx equal to SUBTAB_CHILD_MAX keeps the
	/// stored child and shows the child buttons. Any other value is stored, copied into the parent
	/// title, and the child buttons are hidden. Example: Duo tab, index 1, child PD_FALSE gives
	/// LT_MOST_KILLS_DUO_MONTHLY. If the stored child matches neither LeaderboardPrevDaily value,
	/// mType keeps its previous value.
	/// </summary>
	protected void SetSubTab(ushort index, ushort childIndx)
	{
		mSubTabIndex = index;
		mSubTabChildIndex[(int)index] = childIndx == SUBTAB_CHILD_MAX ? mSubTabChildIndex[(int)index] : childIndx;
		// Every sub-tab change starts again at the first page.
		mPage = 0;

		if (mTab == Tab.Info)
		{
			mType = LeaderboardType.LT_RESET_COUNT;
		}
		else if (mTab == Tab.Solo)
		{
			if (mSubTabIndex == (int)TabType.Tab1)
			{
				if (mSubTabChildIndex[(int)index] == (int)LeaderboardPrevDaily.PD_TRUE)
				{
					mType = LeaderboardType.LT_WINS_SOLO_DAILY;
				}
				else if (mSubTabChildIndex[(int)index] == (int)LeaderboardPrevDaily.PD_FALSE)
				{
					mType = LeaderboardType.LT_WINS_SOLO_MONTHLY;
				}
			}
			else if (mSubTabIndex == (int)TabType.Tab2)
			{
				if (mSubTabChildIndex[(int)index] == (int)LeaderboardPrevDaily.PD_TRUE)
				{
					mType = LeaderboardType.LT_MOST_KILLS_SOLO_DAILY;
				}
				else if (mSubTabChildIndex[(int)index] == (int)LeaderboardPrevDaily.PD_FALSE)
				{
					mType = LeaderboardType.LT_MOST_KILLS_SOLO_MONTHLY;
				}
			}
		}
		else if (mTab == Tab.Duo)
		{
			if (mSubTabIndex == 0)
			{
				if (mSubTabChildIndex[(int)index] == (int)LeaderboardPrevDaily.PD_TRUE)
				{
					mType = LeaderboardType.LT_WINS_DUO_DAILY;
				}
				else if (mSubTabChildIndex[(int)index] == (int)LeaderboardPrevDaily.PD_FALSE)
				{
					mType = LeaderboardType.LT_WINS_DUO_MONTHLY;
				}
			}
			else if (mSubTabIndex == 1)
			{
				if (mSubTabChildIndex[(int)index] == (int)LeaderboardPrevDaily.PD_TRUE)
				{
					mType = LeaderboardType.LT_MOST_KILLS_DUO_DAILY;
				}
				else if (mSubTabChildIndex[(int)index] == (int)LeaderboardPrevDaily.PD_FALSE)
				{
					mType = LeaderboardType.LT_MOST_KILLS_DUO_MONTHLY;
				}
			}
		}
		else if (mTab == Tab.Squad)
		{
			if (mSubTabIndex == 0)
			{
				if (mSubTabChildIndex[(int)index] == (int)LeaderboardPrevDaily.PD_TRUE)
				{
					mType = LeaderboardType.LT_WINS_SQUAD_DAILY;
				}
				else if (mSubTabChildIndex[(int)index] == (int)LeaderboardPrevDaily.PD_FALSE)
				{
					mType = LeaderboardType.LT_WINS_SQUAD_MONTHLY;
				}
			}
			else if (mSubTabIndex == 1)
			{
				if (mSubTabChildIndex[(int)index] == (int)LeaderboardPrevDaily.PD_TRUE)
				{
					mType = LeaderboardType.LT_MOST_KILLS_SQUAD_DAILY;
				}
				else if (mSubTabChildIndex[(int)index] == (int)LeaderboardPrevDaily.PD_FALSE)
				{
					mType = LeaderboardType.LT_MOST_KILLS_SQUAD_MONTHLY;
				}
			}
		}

		// The board opens on the previous period while its reward for this type can still be
		// claimed, and on the current period otherwise.
		mPrev = LocalPlayer.Instance.LeaderboardReceivable((ushort)mType);
		// The Info group has no children, so Count is 0 and its title stays as Initialise set it.
		if (childIndx != SUBTAB_CHILD_MAX && childIndx < mSubTabs[(int)mTab][0].mChildrenTitle.Count)
		{
			mSubTabs[(int)mTab][0].mParentTitle.text = mSubTabs[(int)mTab][0].mChildrenTitle[childIndx].text;
		}

		for (int i = 0; i < mSubTabs[(int)mTab].Count; i++)
		{
			if (mSubTabs[(int)mTab][i].mParentUpArrow != null)
			{
				mSubTabs[(int)mTab][i].mParentUpArrow.color = new Color32(255, 255, 255, 255);
			}

			for (int j = 0; j < mSubTabs[(int)mTab][i].mChildren.Count; j++)
			{
				// Children are visible only in the expanded state that the sentinel requests.
				mSubTabs[(int)mTab][i].mChildren[j].gameObject.SetActive(childIndx == SUBTAB_CHILD_MAX);
				mSubTabs[(int)mTab][i].mChildrenTitle[j].gameObject.SetActive(childIndx == SUBTAB_CHILD_MAX);
			}
		}

		// These three calls use the mType and mPrev just computed, so they must stay after the
		// mapping above.
		RefreshPrevGroup();
		RefreshItemMe();
		ShowMenu(false);
		RequestLeaderboard((ushort)(mPrev ? LeaderboardPrev.PRE_TRUE : LeaderboardPrev.PRE_FALSE), (ushort)mType, mPage);
	}

	/// <summary>
	/// Sends one request with fields in this order: message id, prev flag, type, page. UpdateHeader
	/// runs after the last Push. SetPage takes the same prev, type and page triple.
	/// </summary>
	public static void RequestLeaderboard(ushort prev, ushort type, ushort page)
	{
		NetPacket packet = new NetPacket();
		packet.Push((ushort)NetMessage.MSG_LEADERBOARD_GET);
		packet.Push(prev);
		packet.Push(type);
		packet.Push(page);
		packet.UpdateHeader();
		ServerProxyManager.Instance.GetWorldServerProxy().Send(packet.Base);
	}

	/// <summary>
	/// Writes one page of rows and overwrites mPage, mType and mPrev with the given values. Types
	/// below LT_RESET_COUNT show the bottom period and reward area, and the rest hide it. Wins
	/// types label the columns with texts 15010, 15011 and 15012, and most-kills types swap the
	/// first two. SetLocalLeaderboardData fills the local row in the same order.
	/// </summary>
	public void SetPage(ushort prev, ushort type, ushort page, List<LeaderboardItem> items)
	{
		mPage = page;
		mType = (LeaderboardType)type;
		mPrev = (prev != (ushort)LeaderboardPrev.PRE_FALSE);

		if (type < (ushort)LeaderboardType.LT_RESET_COUNT)
		{
			mBottomGroup.gameObject.SetActive(true);
		}
		else
		{
			mBottomGroup.gameObject.SetActive(false);
		}

		if (type == (ushort)LeaderboardType.LT_RESET_COUNT)
		{
			mColumnName0.text = string.Empty;
			mColumnName1.text = string.Empty;
			mColumnName2.text = TextDataManager.Instance.GetData(15009);
			Vector2 pos = mColumnHighlight.anchoredPosition;
			// Puts the highlight over the third column, the only one filled for this type; the
			// other types place it at 542.
			pos.x = 1014;
			mColumnHighlight.anchoredPosition = pos;
		}
		else if (type == (ushort)LeaderboardType.LT_WINS_SOLO_DAILY || type == (ushort)LeaderboardType.LT_WINS_SOLO_MONTHLY || type == (ushort)LeaderboardType.LT_WINS_DUO_DAILY || type == (ushort)LeaderboardType.LT_WINS_DUO_MONTHLY || type == (ushort)LeaderboardType.LT_WINS_SQUAD_DAILY || type == (ushort)LeaderboardType.LT_WINS_SQUAD_MONTHLY)
		{
			mColumnName0.text = TextDataManager.Instance.GetData(15010);
			mColumnName1.text = TextDataManager.Instance.GetData(15011);
			mColumnName2.text = TextDataManager.Instance.GetData(15012);
			Vector2 pos = mColumnHighlight.anchoredPosition;
			pos.x = 542;
			mColumnHighlight.anchoredPosition = pos;
		}
		else if (type == (ushort)LeaderboardType.LT_MOST_KILLS_SOLO_DAILY || type == (ushort)LeaderboardType.LT_MOST_KILLS_SOLO_MONTHLY || type == (ushort)LeaderboardType.LT_MOST_KILLS_DUO_DAILY || type == (ushort)LeaderboardType.LT_MOST_KILLS_DUO_MONTHLY || type == (ushort)LeaderboardType.LT_MOST_KILLS_SQUAD_DAILY || type == (ushort)LeaderboardType.LT_MOST_KILLS_SQUAD_MONTHLY)
		{
			mColumnName0.text = TextDataManager.Instance.GetData(15011);
			mColumnName1.text = TextDataManager.Instance.GetData(15010);
			mColumnName2.text = TextDataManager.Instance.GetData(15012);
			Vector2 pos = mColumnHighlight.anchoredPosition;
			pos.x = 542;
			mColumnHighlight.anchoredPosition = pos;
		}

		// Shows the page one-based over the total page count. Integer division drops any partial
		// last page.
		mPageText.text = string.Format("{0}/{1}", page + 1, Defines.LEADERBOARD_SIZE / LEADERBOARD_PAGE_SIZE);

		// Each slot shows its absolute rank even when empty: page 2, slot 3 gives 2 * 5 + 3 + 1 =
		// 14. Slots past items.Count get null, which hides the name and data but keeps the rank
		// number.
		for (int i = 0; i < LEADERBOARD_PAGE_SIZE; i++)
		{
			if (i < items.Count)
			{
				mListItems[i].SetData(type, (ushort)(page * LEADERBOARD_PAGE_SIZE + i + 1), items[i]);
			}
			else
			{
				mListItems[i].SetData(type, (ushort)(page * LEADERBOARD_PAGE_SIZE + i + 1), null);
			}
		}
	}

	/// <summary>
	/// Sets only the rank text of the local row. RefreshItemMe supplies its stats.
	/// </summary>
	public void SetMyRank(ushort rank)
	{
		mListItemMe.SetRank(rank);
	}

	/// <summary>
	/// Closes the menu first, because the row beside it is about to be replaced. On page 0 nothing
	/// is requested.
	/// </summary>
	protected void PagePrev()
	{
		ShowMenu(false);

		if (mPage > 0)
		{
			mPage--;
			RequestLeaderboard((ushort)(mPrev ? LeaderboardPrev.PRE_TRUE : LeaderboardPrev.PRE_FALSE), (ushort)mType, mPage);
		}
	}

	protected void PageNext()
	{
		ShowMenu(false);

		// The last valid page is the total page count minus one, and clicks past it send nothing.
		if (mPage < (Defines.LEADERBOARD_SIZE / LEADERBOARD_PAGE_SIZE) - 1)
		{
			mPage++;
			RequestLeaderboard((ushort)(mPrev ? LeaderboardPrev.PRE_TRUE : LeaderboardPrev.PRE_FALSE), (ushort)mType, mPage);
		}
	}

	/// <summary>
	/// Switches between the previous and current boards, keeping the same type and page. Clicking
	/// the button that is already active only closes the menu.
	/// </summary>
	protected void ListPrev(bool prev)
	{
		ShowMenu(false);

		if (mPrev != prev)
		{
			mPrev = prev;
			RefreshPrevGroup();
			RefreshItemMe();
			RequestLeaderboard((ushort)(mPrev ? LeaderboardPrev.PRE_TRUE : LeaderboardPrev.PRE_FALSE), (ushort)mType, mPage);
		}
	}

	/// <summary>
	/// Returns early for LT_RESET_COUNT and higher, whose bottom area SetPage hides. In previous
	/// mode it highlights the previous button and shows the claimable reward. In current mode it
	/// highlights the current button and shows when the daily or monthly board resets.
	/// </summary>
	public void RefreshPrevGroup()
	{
		if (mType >= LeaderboardType.LT_RESET_COUNT)
		{
			return;
		}

		if (mPrev)
		{
			ColorBlock cb = mButtonListPrev.colors;
			cb.normalColor = new Color32(10, 197, 255, 255);
			mButtonListPrev.colors = cb;
			mButtonListPrevText.color = new Color32(0, 0, 0, 204);

			cb = mButtonListCurrent.colors;
			cb.normalColor = new Color32(200, 200, 200, 255);
			mButtonListCurrent.colors = cb;
			mButtonListCurrentText.color = new Color32(255, 255, 255, 255);

			mPrevGroup.gameObject.SetActive(true);
			mCurrentGroup.gameObject.SetActive(false);

			// The reward tier comes from last period's rank. Rank 0 shows 0, ranks 1 to 3 use
			// columns 0 to 2, ranks 4 to 20 use column 3, and anything above 20 uses column 4.
			// Example: rank 15 reads Defines.LeaderboardReward[type, 3].
			ushort rank = LocalPlayer.Instance.GetPlayerInfo().mLeaderboardInfo.mRankPrev[(int)mType];
			if (rank == 0)
			{
				mRewardSilver.text = "0";
			}
			else if (rank == 1)
			{
				mRewardSilver.text = Defines.LeaderboardReward[(int)mType, 0].ToString("N0");
			}
			else if (rank == 2)
			{
				mRewardSilver.text = Defines.LeaderboardReward[(int)mType, 1].ToString("N0");
			}
			else if (rank == 3)
			{
				mRewardSilver.text = Defines.LeaderboardReward[(int)mType, 2].ToString("N0");
			}
			else if (rank <= 20)
			{
				mRewardSilver.text = Defines.LeaderboardReward[(int)mType, 3].ToString("N0");
			}
			else
			{
				mRewardSilver.text = Defines.LeaderboardReward[(int)mType, 4].ToString("N0");
			}

			bool received = LocalPlayer.Instance.GetPlayerInfo().mLeaderboardInfo.mRewardReceived[(int)mType];

			// The reward can be claimed only with a nonzero rank and no earlier claim. The label
			// switches between texts 10141 and 10142 on the received flag.
			mButtonReceive.interactable = (rank != 0 && !received);
			if (received)
			{
				mButtonReceiveText.text = TextDataManager.Instance.GetData(10142);
			}
			else
			{
				mButtonReceiveText.text = TextDataManager.Instance.GetData(10141);
			}
		}
		else
		{
			ColorBlock cb = mButtonListCurrent.colors;
			cb.normalColor = new Color32(10, 197, 255, 255);
			mButtonListCurrent.colors = cb;
			mButtonListCurrentText.color = new Color32(0, 0, 0, 204);

			cb = mButtonListPrev.colors;
			cb.normalColor = new Color32(200, 200, 200, 255);
			mButtonListPrev.colors = cb;
			mButtonListPrevText.color = new Color32(255, 255, 255, 255);

			mPrevGroup.gameObject.SetActive(false);
			mCurrentGroup.gameObject.SetActive(true);

			if (mType == LeaderboardType.LT_WINS_SOLO_DAILY ||
				mType == LeaderboardType.LT_MOST_KILLS_SOLO_DAILY || mType == LeaderboardType.LT_WINS_DUO_DAILY || mType == LeaderboardType.LT_MOST_KILLS_DUO_DAILY || mType == LeaderboardType.LT_WINS_SQUAD_DAILY || mType == LeaderboardType.LT_MOST_KILLS_SQUAD_DAILY)
			{
				WorldServerProxy world = ServerProxyManager.Instance.GetWorldServerProxy();
				// The reset time is the server's seconds since the Unix epoch plus its hour
				// offset; an offset of 8 adds 28,800 seconds. Both the sentence format and the
				// date pattern come from text data.
				System.DateTime time = new System.DateTime(1970, 1, 1, 0, 0, 0, 0).AddSeconds(world.GetServerInfo().mLeaderboardResetTimeDaly + (world.GetTimeZone() * 3600));
				mResetTime.text = string.Format(TextDataManager.Instance.GetData(15017), time.ToString(TextDataManager.Instance.GetData(15018)));
			}
			else if (mType == LeaderboardType.LT_WINS_SOLO_MONTHLY || mType == LeaderboardType.LT_MOST_KILLS_SOLO_MONTHLY || mType == LeaderboardType.LT_WINS_DUO_MONTHLY || mType == LeaderboardType.LT_MOST_KILLS_DUO_MONTHLY || mType == LeaderboardType.LT_WINS_SQUAD_MONTHLY || mType == LeaderboardType.LT_MOST_KILLS_SQUAD_MONTHLY)
			{
				WorldServerProxy world = ServerProxyManager.Instance.GetWorldServerProxy();
				System.DateTime time = new System.DateTime(1970, 1, 1, 0, 0, 0, 0).AddSeconds(world.GetServerInfo().mLeaderboardResetTimeMonthly + (world.GetTimeZone() * 3600));
				mResetTime.text = string.Format(TextDataManager.Instance.GetData(15017), time.ToString(TextDataManager.Instance.GetData(15018)));
			}
		}
	}

	/// <summary>
	/// A ListItem calls this on pointer down. A row with an entry opens the menu beside it, and an
	/// empty row closes any open menu.
	/// </summary>
	public void HandleItemClicked(Transform ItemTrans, LeaderboardItem item)
	{
		if (item != null)
		{
			mMenuItem = item;
			LocateMenu(ItemTrans);
			ShowMenu(true);
		}
		else
		{
			mMenuItem = null;
			ShowMenu(false);
		}
	}

	protected void HandleMenuItemStatsClicked()
	{
		// Relies on mMenuItem, which HandleItemClicked sets whenever it shows the menu, and it
		// shows the menu only for a non-null entry.
		GUIEntitySocial.RequestPlayerStats(mMenuItem.mGUID);
		ShowMenu(false);
	}

	protected void HandleMenuItemAddFriendClicked()
	{
		GUIEntitySocial.AddFriend(mMenuItem.mSocialStats.mName);
		ShowMenu(false);
	}

	protected void HandleMenuItemCancelClicked()
	{
		ShowMenu(false);
	}

	/// <summary>
	/// Hiding the menu always restores the five rows to their slots, so every path that closes it
	/// also removes the gap made by SetItemPositon.
	/// </summary>
	protected void ShowMenu(bool visible)
	{
        if (!visible)
        {
            RecoverItemPositon(mWindow.transform.Find("List"));
        }
		mMenu.SetActive(visible);
	}

	/// <summary>
	/// Puts row i and its Background(i+1) at y = -177 - 83 * i, which gives -177, -260, -343, -426
	/// and -509. Then it shows the first and last rows again.
	/// </summary>
	protected void RecoverItemPositon(Transform parent)
	{
		for (int i = 0; i < mNameArray.Length; i++)
		{
			Transform item = parent.Find(mNameArray[i]);
			item.localPosition = new Vector3(item.localPosition.x, -177 + (-i) * 83, item.localPosition.z);

			item = parent.Find("Background" + (i + 1));
			item.localPosition = new Vector3(item.localPosition.x, -177 + (-i) * 83, item.localPosition.z);
		}

		parent.Find(mNameArray[0]).gameObject.SetActive(true);
		parent.Find(mNameArray[mNameArray.Length - 1]).gameObject.SetActive(true);
	}

	/// <summary>
	/// Opens an 83-unit gap for the menu next to the clicked row. For the bottom row, rows 0 to 4
	/// all move up by 83 and row 0 is hidden. For any other row, the rows below it move down by 83
	/// and the bottom row is hidden. Example: clicking Item_1 moves Item_2 to Item_4 down and hides
	/// Item_4. Names outside Item_0..Item_4 change nothing.
	/// </summary>
	protected void SetItemPositon(Transform ItemTrans)
	{
		string name = ItemTrans.name;
		int index = -1;
		switch (name)
		{
			case "Item_0":
				index = 0;
				break;
			case "Item_1":
				index = 1;
				break;
			case "Item_2":
				index = 2;
				break;
			case "Item_3":
				index = 3;
				break;
			case "Item_4":
				index = 4;
				break;
		}

		if (index == -1)
		{
			return;
		}

		if (index == mNameArray.Length - 1)
		{
			// Here index is the last slot, so every i passes the index >= i test.
			for (int i = 0; i < mNameArray.Length; i++)
			{
				if (index != -1 && index >= i)
				{
					Transform item = ItemTrans.parent.Find(mNameArray[i]);
					item.localPosition = new Vector3(item.localPosition.x, item.localPosition.y + 83, item.localPosition.z);

					item = ItemTrans.parent.Find("Background" + (i + 1));
					item.localPosition = new Vector3(item.localPosition.x, item.localPosition.y + 83, item.localPosition.z);
				}
			}

			ItemTrans.parent.Find(mNameArray[0]).gameObject.SetActive(false);
		}
		else
		{
			for (int i = 0; i < mNameArray.Length; i++)
			{
				if (index != -1 && index < i)
				{
					Transform item = ItemTrans.parent.Find(mNameArray[i]);
					item.localPosition = new Vector3(item.localPosition.x, item.localPosition.y - 83, item.localPosition.z);

					item = ItemTrans.parent.Find("Background" + (i + 1));
					item.localPosition = new Vector3(item.localPosition.x, item.localPosition.y - 83, item.localPosition.z);
				}
			}

			ItemTrans.parent.Find(mNameArray[mNameArray.Length - 1]).gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Rows are reset before shifting, so successive clicks do not stack offsets. The menu is
	/// placed from the row's position after the shift, offset by (1187, -143).
	/// </summary>
	protected void LocateMenu(Transform ItemTrans)
	{
		RecoverItemPositon(mWindow.transform.Find("List"));
		SetItemPositon(ItemTrans);

        RectTransform ItemRT = (RectTransform)ItemTrans;
        RectTransform menuRT = (RectTransform)mMenu.transform;
        menuRT.anchoredPosition = new Vector2(ItemRT.anchoredPosition.x + 1187,ItemRT.anchoredPosition.y - 143);
	}

	/// <summary>
	/// In previous mode the rank comes from the stored mRankPrev for the type, and the stat columns
	/// are hidden. In current mode the rank is left to SetMyRank, and the columns show live local
	/// stats.
	/// </summary>
	public void RefreshItemMe()
	{
		if (mPrev)
		{
			ushort rank = LocalPlayer.Instance.GetPlayerInfo().mLeaderboardInfo.mRankPrev[(int)mType];
			mListItemMe.SetRank(rank);
		}

		mListItemMe.SetLocalLeaderboardData(mPrev, (ushort)mType);
	}

	/// <summary>
	/// Fills all five tier amounts for mType, the same tiers RefreshPrevGroup picks from.
	/// </summary>
	protected void RefreshRewardTips()
	{
		for (int i = 0; i < mRewardTipsSilvers.Length; i++)
		{
			mRewardTipsSilvers[i].text = Defines.LeaderboardReward[(int)mType, i].ToString("N0");
		}
	}

	protected void ShowRewardTips(bool visible)
	{
		mRewardTipsGroup.gameObject.SetActive(visible);
		if (visible)
		{
			RefreshRewardTips();
		}
	}

	protected void HandleRewardTipsEnter(PointerEventData eventData)
	{
		ShowRewardTips(true);
	}

	protected void HandleRewardTipsExit(PointerEventData eventData)
	{
		ShowRewardTips(false);
	}

	/// <summary>
	/// Checks the claimed flag again, so a repeat click sends nothing once the reward is received.
	/// RefreshPrevGroup sets the button's own enabled state.
	/// </summary>
	protected void ReceiveReward()
	{
		bool received = LocalPlayer.Instance.GetPlayerInfo().mLeaderboardInfo.mRewardReceived[(int)mType];

		if (!received)
		{
			RequestRewardReceive((ushort)mType);
		}
	}

	public static void RequestRewardReceive(ushort type)
	{
		NetPacket packet = new NetPacket();
		packet.Push((ushort)NetMessage.MSG_LEADERBOARD_REWARD_RECEIVE);
		packet.Push(type);
		packet.UpdateHeader();
		ServerProxyManager.Instance.GetWorldServerProxy().Send(packet.Base);
	}

	/// <summary>
	/// The Info badge is left untouched. Each other tab shows its badge if any of its four wins or
	/// most-kills daily and monthly types is claimable. hasReceivable is reset for each tab.
	/// </summary>
	public void RefreshNotification()
	{
		for (ushort i = 0; i < (ushort)Tab.Count; i++)
		{
			bool hasReceivable = false;
			if (i == (ushort)Tab.Info)
			{
				continue;
			}

			if (i == (ushort)Tab.Solo)
			{
				hasReceivable = LocalPlayer.Instance.LeaderboardReceivable((ushort)LeaderboardType.LT_WINS_SOLO_DAILY) ||
					LocalPlayer.Instance.LeaderboardReceivable((ushort)LeaderboardType.LT_WINS_SOLO_MONTHLY) ||
					LocalPlayer.Instance.LeaderboardReceivable((ushort)LeaderboardType.LT_MOST_KILLS_SOLO_DAILY) ||
					LocalPlayer.Instance.LeaderboardReceivable((ushort)LeaderboardType.LT_MOST_KILLS_SOLO_MONTHLY);
			}

			if (i == (ushort)Tab.Duo)
			{
				hasReceivable = LocalPlayer.Instance.LeaderboardReceivable((ushort)LeaderboardType.LT_WINS_DUO_DAILY) ||
					LocalPlayer.Instance.LeaderboardReceivable((ushort)LeaderboardType.LT_WINS_DUO_MONTHLY) ||
					LocalPlayer.Instance.LeaderboardReceivable((ushort)LeaderboardType.LT_MOST_KILLS_DUO_DAILY) ||
					LocalPlayer.Instance.LeaderboardReceivable((ushort)LeaderboardType.LT_MOST_KILLS_DUO_MONTHLY);
			}

			if (i == (ushort)Tab.Squad)
			{
				hasReceivable = LocalPlayer.Instance.LeaderboardReceivable((ushort)LeaderboardType.LT_WINS_SQUAD_DAILY) ||
					LocalPlayer.Instance.LeaderboardReceivable((ushort)LeaderboardType.LT_WINS_SQUAD_MONTHLY) ||
					LocalPlayer.Instance.LeaderboardReceivable((ushort)LeaderboardType.LT_MOST_KILLS_SQUAD_DAILY) ||
					LocalPlayer.Instance.LeaderboardReceivable((ushort)LeaderboardType.LT_MOST_KILLS_SQUAD_MONTHLY);
			}

			if (mNotifications[i] != null)
			{
				mNotifications[i].gameObject.SetActive(hasReceivable);
			}
		}
	}

	/// <summary>
	/// Closing switches the system bar to its Home tab; nothing here hides or destroys the window
	/// directly.
	/// </summary>
	protected void HandleButtonCloseClicked()
	{
		GUIEntitySystemBar entity = GUISystem.Instance.GetEntity<GUIEntitySystemBar>();
		if (entity != null)
		{
			entity.SetTab(GUIEntitySystemBar.Tab.Home);
		}
	}

	protected void HandleButtonRechargeClicked()
	{
		// For one publisher and account channel pair, the recharge page opens outside the game and
		// the in-game store is skipped.
		if (Defines.PUBLISHER == Publisher.PUB_YQ_UNITED && 
		Utility.IsChannel( LocalPlayer.Instance.GetCachedInfo().mLastLoginAccountChannel, Defines.CHANNEL_7k7k ))
		{
			Environment.Instance.OpenWindow(LocalPlayer.Instance.GenerateRechargeUrl());
			return;
		}
		
		// Either entity may be missing, and each one is switched only if it is found.
		GUIEntitySystemBar systemBar = GUISystem.Instance.GetEntity<GUIEntitySystemBar>();
		if (systemBar != null)
		{
			systemBar.SetTab(GUIEntitySystemBar.Tab.Recharge);
		}

		GUIEntityStore modalStore = GUISystem.Instance.GetEntity<GUIEntityStore>();
		if (modalStore != null)
		{
			modalStore.SetTab(GUIEntityStore.Tab.Recharge);
		}
	}

	/// <summary>
	/// Same route as recharge, but it lands on the store's currency exchange tab and has no
	/// external page case.
	/// </summary>
	protected void HandleButtonCurrencyExchangeClicked()
	{
		GUIEntitySystemBar systemBar = GUISystem.Instance.GetEntity<GUIEntitySystemBar>();
		if (systemBar != null)
		{
			systemBar.SetTab(GUIEntitySystemBar.Tab.Recharge);
		}

		GUIEntityStore modalStore = GUISystem.Instance.GetEntity<GUIEntityStore>();
		if (modalStore != null)
		{
			modalStore.SetTab(GUIEntityStore.Tab.CurrencyExchange);
		}
	}

	/// <summary>
	/// These values index mTabs, mTabGroups, mSubTabs and mNotifications. Count sizes those arrays
	/// and also marks mTab as unset.
	/// </summary>
	public enum Tab
	{
		Info = 0,
		Solo,
		Duo,
		Squad,
		Count,
	}

    /// <summary>
    /// The two stat buttons within a tab. SetSubTab maps Tab1 to the wins types and Tab2 to the
    /// most-kills types.
    /// </summary>
    public enum TabType
    { 
        Tab1 = 0,
        Tab2 = 1,
        Count = 2
    }

	/// <summary>
	/// A dropdown: a parent button whose title shows the current choice, and child buttons whose
	/// titles keep the order their names were given in.
	/// </summary>
	public class SubButton
	{
		public Button mParent;
		public Text mParentTitle;
		public Image mParentUpArrow;
		public List<Button> mChildren = new List<Button>();
		public List<Text> mChildrenTitle = new List<Text>();

		public SubButton(Transform group, string name, params string[] subName)
		{
			mParent = group.transform.Find(name).GetComponent<Button>();
			mParentTitle = mParent.transform.Find("Text").GetComponent<Text>();
			// The arrow is optional, and SetSubTab checks mParentUpArrow for null.
			Transform UpArrow = mParent.transform.Find("UpArrow");
			if (UpArrow != null)
			{
				mParentUpArrow = UpArrow.GetComponent<Image>();
			}

			for (int i = 0; i < subName.Length; i++)
			{
				Button child = group.transform.Find(subName[i]).GetComponent<Button>();
				Text title = child.transform.Find("Text").GetComponent<Text>();
				mChildren.Add(child);
				mChildrenTitle.Add(title);
			}
		}
	}

	/// <summary>
	/// One leaderboard row: rank, player name and three data columns, plus the entry it shows so a
	/// click can report it.
	/// </summary>
	public class ListItem
	{
		protected GameObject mGroup;
		protected Button mButton;
		protected Text mRank;
		protected Transform mRankBG;
		protected PlayerName mName;
		protected Text mData0;
		protected Text mData1;
		protected Text mData2;
		protected LeaderboardItem mItem;

		public void Setup(Transform trans)
		{
			mGroup = trans.gameObject;
			mRank = trans.Find("Rank").GetComponent<Text>();
			mRankBG = trans.Find("RankBG");

			mName = new PlayerName();
			mName.Setup(trans.Find("Name").GetComponent<Text>());

			mData0 = trans.Find("Data_0").GetComponent<Text>();
			mData1 = trans.Find("Data_1").GetComponent<Text>();
			mData2 = trans.Find("Data_2").GetComponent<Text>();

			// Only rows with a Button child become clickable, and the handler fires on pointer
			// down, not on click.
			if (trans.Find("Button"))
			{
				mButton = trans.Find("Button").GetComponent<Button>();
				PointerDownHandler handler = mButton.gameObject.AddComponent<PointerDownHandler>();
				handler.handler.AddListener(HandleClicked);
			}

			// Rows start blank until SetData or the local-row setters fill them.
			mRank.text = string.Empty;
			mName.SetActive(false);
			mData0.gameObject.SetActive(false);
			mData1.gameObject.SetActive(false);
			mData2.gameObject.SetActive(false);
		}

		protected void HandleClicked(PointerEventData eventData)
		{
			// The click is routed through the GUI system's leaderboard entity, not through a
			// stored owner reference.
			GUIEntityLeaderboard entity = GUISystem.Instance.GetEntity<GUIEntityLeaderboard>();
			if (entity != null)
			{
				entity.HandleItemClicked(mGroup.transform, mItem);
			}
		}

		public void SetData(ushort type, ushort rank, LeaderboardItem item)
		{
			mItem = item;

			mRank.text = rank.ToString();
			// The top three ranks get a shadow, a background and white text; the rest are grey
			// without them. This also applies to empty slots.
			if (rank <= 3)
			{
				Shadow shadow = mRank.GetComponent<Shadow>();
				if (shadow != null)
				{
					shadow.enabled = true;
				}
				if (mRankBG != null)
					mRankBG.gameObject.SetActive(true);

				mRank.color = new Color32(255, 255, 255, 255);
			}
			else
			{
				Shadow shadow = mRank.GetComponent<Shadow>();
				if (shadow != null)
				{
					shadow.enabled = false;
				}
				if(mRankBG != null)
					mRankBG.gameObject.SetActive(false);

				mRank.color = new Color32(171, 171, 171, 255);
			}

			if (item == null)
			{
				mName.SetActive(false);
				mData0.gameObject.SetActive(false);
				mData1.gameObject.SetActive(false);
				mData2.gameObject.SetActive(false);
				return;
			}

			mName.SetActive(true);
			mData0.gameObject.SetActive(true);
			mData1.gameObject.SetActive(true);
			mData2.gameObject.SetActive(true);

			mName.SetData(item.mSocialStats);

			// The reset-count type shows one value in the third column, formatted by
			// GetTenThousandText. Every other type shows three N0 numbers.
			if (type == (ushort)LeaderboardType.LT_RESET_COUNT)
			{
				mData0.text = string.Empty;
				mData1.text = string.Empty;
				mData2.text = Utility.GetTenThousandText(item.mData[0]);
			}
			else
			{
				mData0.text = item.mData[0].ToString("N0");
				mData1.text = item.mData[1].ToString("N0");
				mData2.text = item.mData[2].ToString("N0");
			}
		}

		/// <summary>
		/// Fills only the local row's name; SetRank and SetLocalLeaderboardData supply the rank and
		/// stats later.
		/// </summary>
		public void SetLocalData()
		{
			mName.SetActive(true);
			mName.SetData(LocalPlayer.Instance.GetPlayerInfo().mName, LocalPlayer.Instance.GetQQBlueVipInfo(), LocalPlayer.Instance.GetQQYellowVipInfo());
		}

		public void SetRank(ushort rank)
		{
			mRank.text = Utility.GetLeaderboardRank(rank);
		}

		/// <summary>
		/// Column order follows SetPage's headers: wins types show wins, most kills, then kills,
		/// and most-kills types swap the first two. LT_RESET_COUNT shows the player's wealth in the
		/// third column. A type that matches no branch still makes the columns visible but leaves
		/// their previous texts.
		/// </summary>
		public void SetLocalLeaderboardData(bool prev, ushort type)
		{
			if (prev)
			{
				mData0.gameObject.SetActive(false);
				mData1.gameObject.SetActive(false);
				mData2.gameObject.SetActive(false);
			}
			else
			{
				mData0.gameObject.SetActive(true);
				mData1.gameObject.SetActive(true);
				mData2.gameObject.SetActive(true);

				if (type == (ushort)LeaderboardType.LT_WINS_SOLO_DAILY)
				{
					mData0.text = LocalPlayer.Instance.GetPlayerInfo().mLeaderboardInfo.mWinsSoloDaily.ToString("N0");
					mData1.text = LocalPlayer.Instance.GetPlayerInfo().mLeaderboardInfo.mMostKillsSoloDaily.ToString("N0");
					mData2.text = LocalPlayer.Instance.GetPlayerInfo().mLeaderboardInfo.mKillsSoloDaily.ToString("N0");
				}
				else if (type == (ushort)LeaderboardType.LT_MOST_KILLS_SOLO_DAILY)
				{
					mData0.text = LocalPlayer.Instance.GetPlayerInfo().mLeaderboardInfo.mMostKillsSoloDaily.ToString("N0");
					mData1.text = LocalPlayer.Instance.GetPlayerInfo().mLeaderboardInfo.mWinsSoloDaily.ToString("N0");
					mData2.text = LocalPlayer.Instance.GetPlayerInfo().mLeaderboardInfo.mKillsSoloDaily.ToString("N0");
				}
				else if (type == (ushort)LeaderboardType.LT_WINS_SOLO_MONTHLY)
				{
					mData0.text = LocalPlayer.Instance.GetPlayerInfo().mLeaderboardInfo.mWinsSoloMonthly.ToString("N0");
					mData1.text = LocalPlayer.Instance.GetPlayerInfo().mLeaderboardInfo.mMostKillsSoloMonthly.ToString("N0");
					mData2.text = LocalPlayer.Instance.GetPlayerInfo().mLeaderboardInfo.mKillsSoloMonthly.ToString("N0");
				}
				else if (type == (ushort)LeaderboardType.LT_MOST_KILLS_SOLO_MONTHLY)
				{
					mData0.text = LocalPlayer.Instance.GetPlayerInfo().mLeaderboardInfo.mMostKillsSoloMonthly.ToString("N0");
					mData1.text = LocalPlayer.Instance.GetPlayerInfo().mLeaderboardInfo.mWinsSoloMonthly.ToString("N0");
					mData2.text = LocalPlayer.Instance.GetPlayerInfo().mLeaderboardInfo.mKillsSoloMonthly.ToString("N0");
				}
				else if (type == (ushort)LeaderboardType.LT_WINS_DUO_DAILY)
				{
					mData0.text = LocalPlayer.Instance.GetPlayerInfo().mLeaderboardInfo.mWinsDuoDaily.ToString("N0");
					mData1.text = LocalPlayer.Instance.GetPlayerInfo().mLeaderboardInfo.mMostKillsDuoDaily.ToString("N0");
					mData2.text = LocalPlayer.Instance.GetPlayerInfo().mLeaderboardInfo.mKillsDuoDaily.ToString("N0");
				}
				else if (type == (ushort)LeaderboardType.LT_MOST_KILLS_DUO_DAILY)
				{
					mData0.text = LocalPlayer.Instance.GetPlayerInfo().mLeaderboardInfo.mMostKillsDuoDaily.ToString("N0");
					mData1.text = LocalPlayer.Instance.GetPlayerInfo().mLeaderboardInfo.mWinsDuoDaily.ToString("N0");
					mData2.text = LocalPlayer.Instance.GetPlayerInfo().mLeaderboardInfo.mKillsDuoDaily.ToString("N0");
				}
				else if (type == (ushort)LeaderboardType.LT_WINS_DUO_MONTHLY)
				{
					mData0.text = LocalPlayer.Instance.GetPlayerInfo().mLeaderboardInfo.mWinsDuoMonthly.ToString("N0");
					mData1.text = LocalPlayer.Instance.GetPlayerInfo().mLeaderboardInfo.mMostKillsDuoMonthly.ToString("N0");
					mData2.text = LocalPlayer.Instance.GetPlayerInfo().mLeaderboardInfo.mKillsDuoMonthly.ToString("N0");
				}
				else if (type == (ushort)LeaderboardType.LT_MOST_KILLS_DUO_MONTHLY)
				{
					mData0.text = LocalPlayer.Instance.GetPlayerInfo().mLeaderboardInfo.mMostKillsDuoMonthly.ToString("N0");
					mData1.text = LocalPlayer.Instance.GetPlayerInfo().mLeaderboardInfo.mWinsDuoMonthly.ToString("N0");
					mData2.text = LocalPlayer.Instance.GetPlayerInfo().mLeaderboardInfo.mKillsDuoMonthly.ToString("N0");
				}
				else if (type == (ushort)LeaderboardType.LT_WINS_SQUAD_DAILY)
				{
					mData0.text = LocalPlayer.Instance.GetPlayerInfo().mLeaderboardInfo.mWinsSquadDaily.ToString("N0");
					mData1.text = LocalPlayer.Instance.GetPlayerInfo().mLeaderboardInfo.mMostKillsSquadDaily.ToString("N0");
					mData2.text = LocalPlayer.Instance.GetPlayerInfo().mLeaderboardInfo.mKillsSquadDaily.ToString("N0");
				}
				else if (type == (ushort)LeaderboardType.LT_MOST_KILLS_SQUAD_DAILY)
				{
					mData0.text = LocalPlayer.Instance.GetPlayerInfo().mLeaderboardInfo.mMostKillsSquadDaily.ToString("N0");
					mData1.text = LocalPlayer.Instance.GetPlayerInfo().mLeaderboardInfo.mWinsSquadDaily.ToString("N0");
					mData2.text = LocalPlayer.Instance.GetPlayerInfo().mLeaderboardInfo.mKillsSquadDaily.ToString("N0");
				}
				else if (type == (ushort)LeaderboardType.LT_WINS_SQUAD_MONTHLY)
				{
					mData0.text = LocalPlayer.Instance.GetPlayerInfo().mLeaderboardInfo.mWinsSquadMonthly.ToString("N0");
					mData1.text = LocalPlayer.Instance.GetPlayerInfo().mLeaderboardInfo.mMostKillsSquadMonthly.ToString("N0");
					mData2.text = LocalPlayer.Instance.GetPlayerInfo().mLeaderboardInfo.mKillsSquadMonthly.ToString("N0");
				}
				else if (type == (ushort)LeaderboardType.LT_MOST_KILLS_SQUAD_MONTHLY)
				{
					mData0.text = LocalPlayer.Instance.GetPlayerInfo().mLeaderboardInfo.mMostKillsSquadMonthly.ToString("N0");
					mData1.text = LocalPlayer.Instance.GetPlayerInfo().mLeaderboardInfo.mWinsSquadMonthly.ToString("N0");
					mData2.text = LocalPlayer.Instance.GetPlayerInfo().mLeaderboardInfo.mKillsSquadMonthly.ToString("N0");
				}
				else if (type == (ushort)LeaderboardType.LT_RESET_COUNT)
				{
					mData0.text = string.Empty;
					mData1.text = string.Empty;
					mData2.text = Utility.GetTenThousandText(LocalPlayer.Instance.GetPlayerInfo().mWealth);
				}
			}
		}
	}
}
}
