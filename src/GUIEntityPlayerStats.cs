/*
 * Shows a player's profile window: a rotating avatar, a stats panel with tab buttons, and a
 * nameplate panel where the local player picks a nameplate. Initialise builds the window from a
 * prefab, wires the buttons and sets up the UnitBox. SetStats then fills in the data for the
 * chosen player. Moving between the stats and nameplate panels sets mTab at once and pushes a
 * tween routine onto mStateMachine, which Update advances every frame along with the avatar.
 * Picking an unlocked nameplate sends a request to the world server, and HandleNameplateUpdate
 * redraws the rows and avatar icon from the local player's info.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;

namespace CS
{
	/// <summary>
	/// The nameplate members and NameplateItem come first; the shared window members, enums and
	/// stats-panel code follow.
	/// </summary>
	public class GUIEntityPlayerStats : GUIEntity, GUIEntity.IModal, GUIEntity.IPopup
	{
		protected RectTransform mPanelNameplate;
		protected RectTransform mNameplateGroupLeft;
		protected RectTransform mNameplateGroupRight;
		protected Image mNameplateBackground;
		protected Scrollbar mNameplateItemScrollbar;
		protected RectTransform mNameplateItemGroup;
		protected Text mNameplateDetailName;
		protected Text mNameplateDetailDesc;
		protected Text mNameplateDetailState;
		protected Image mNameplateDetailIcon;
		protected Image mNameplateDetailHealthBar;
		/// <summary>
		/// The nameplate shown in the detail pane. It can differ from the applied one in the player
		/// info, for example when a locked nameplate is being previewed.
		/// </summary>
		protected Nameplate mNameplateSelected;
		/// <summary>
		/// Holds one row per Nameplate value in enum order. It is emptied and refilled each time
		/// the nameplate panel eases in.
		/// </summary>
		protected List<NameplateItem> mNameplateItems = new List<NameplateItem>();

		/// <summary>
		/// Looks up the nameplate panel's children by hierarchy path. It needs mWindow to exist
		/// already, so Initialise calls it after the prefab is instantiated, and each path must
		/// match the prefab.
		/// </summary>
		protected void InitialiseNameplate()
		{
			mPanelNameplate = mWindow.transform.Find("Panel/PanelNameplate") as RectTransform;
			mNameplateGroupLeft = mPanelNameplate.Find("PanelLeft") as RectTransform;
			mNameplateGroupRight = mPanelNameplate.Find("PanelRight") as RectTransform;
			mNameplateBackground = mPanelNameplate.Find("Background").GetComponent<Image>();
			mNameplateItemScrollbar = mNameplateGroupLeft.Find("Scroll View/Scrollbar Vertical").GetComponent<Scrollbar>();
			mNameplateItemGroup = mNameplateGroupLeft.Find("Scroll View/Viewport/Content") as RectTransform;
			mNameplateDetailName = mNameplateGroupRight.Find("PlateName").GetComponent<Text>();
			mNameplateDetailDesc = mNameplateGroupRight.Find("PlateDesc").GetComponent<Text>();
			mNameplateDetailState = mNameplateGroupRight.Find("PlateState").GetComponent<Text>();
			mNameplateDetailIcon = mNameplateGroupRight.Find("Icon").GetComponent<Image>();
			mNameplateDetailIcon.transform.Find("Text").GetComponent<Text>().text = TextDataManager.Instance.GetData(15051);
			mNameplateDetailHealthBar = mNameplateGroupRight.Find("HealthBar").GetComponent<Image>();
			mNameplateDetailHealthBar.transform.Find("Text").GetComponent<Text>().text = TextDataManager.Instance.GetData(15052);
		}

		/// <summary>
		/// A state routine for the nameplate panel. Easing in moves it from value 0 to 1 and easing
		/// out from 1 to 0, over 0.30 s with EaseOutCirc. At value 0 the left group sits at x -328,
		/// the right group at 328 and the background is transparent. At value 1 they rest at 69 and
		/// -69 and the background is opaque. At 0.5 the left x is -328 + 0.5 × 397 = -129.5, the
		/// right x is 129.5 and alpha is 0.5.
		/// </summary>
		protected IEnumerable NameplateStateTween(bool easeIn)
		{
			if(easeIn)
			{
				// The panel starts transparent and off to the sides before it is shown, so it
				// doesn't flash at its rest position for one frame.
				mNameplateBackground.color = new Color32(255, 255, 255, 0);
				mPanelNameplate.gameObject.SetActive(true);
				mNameplateGroupLeft.anchoredPosition = new Vector2(-328, mNameplateGroupLeft.anchoredPosition.y);
				mNameplateGroupRight.anchoredPosition = new Vector2(328, mNameplateGroupRight.anchoredPosition.y);
				// The rows are rebuilt before the slide starts so they move in with the group.
				// This also reselects the applied nameplate.
				RebuildNameplateList();
			}
			else
			{
				// Easing out starts from the rest positions, in case the panel was moved while it
				// was open.
				mNameplateGroupLeft.anchoredPosition = new Vector2(69, mNameplateGroupLeft.anchoredPosition.y);
				mNameplateGroupRight.anchoredPosition = new Vector2(-69, mNameplateGroupRight.anchoredPosition.y);
			}

			var tweenRunner = new TweenRunner<EaseTween>();
			tweenRunner.Init(mPanel);

			var tween = new EaseTween
			{
				duration = 0.30f,
				startValue = (easeIn == false) ? 1.0f : 0.0f,
				targetValue = (easeIn == false) ? 0.0f : 1.0f,
				ease = Ease.EaseOutCirc
			};

			tween.AddOnChangedCallback((value) =>
			{
				mNameplateGroupLeft.anchoredPosition = Vector2.Lerp(new Vector2(-328, mNameplateGroupLeft.anchoredPosition.y), new Vector2(69, mNameplateGroupLeft.anchoredPosition.y), value);
				mNameplateGroupRight.anchoredPosition = Vector2.Lerp(new Vector2(328, mNameplateGroupRight.anchoredPosition.y), new Vector2(-69, mNameplateGroupRight.anchoredPosition.y), value);
				mNameplateBackground.color = new Color(1f, 1f, 1f, value);
			});

			tweenRunner.StartTween(tween);

			// The wait matches the tween's 0.30 s duration, so the panel is hidden only after it
			// has slid out. Changing one value without the other would cut the slide short or
			// leave a gap.
			yield return UtilityStates.Delay(0.30f);

			if(easeIn == false)
			{
				mPanelNameplate.gameObject.SetActive(false);
				// This restores the button that HandleButtonNameplateClicked hid when the panel
				// opened.
				mButtonNameplate.gameObject.SetActive(true);
			}


			yield return StateMachine.InnerState.OnExit;
		}

		/// <summary>
		/// Drops every row and creates one per Nameplate value below NP_COUNT, including NP_NONE at
		/// index 0.
		/// </summary>
		protected void RebuildNameplateList()
		{
			// The old row objects are destroyed before the list is cleared, so opening the panel
			// again doesn't stack duplicate rows under the content group.
			foreach(var iter in mNameplateItems)
			{
				iter.Destroy();
			}
			mNameplateItems.Clear();
			for(var i = 0; i < (int)Nameplate.NP_COUNT; ++i)
			{
				var item = new NameplateItem();
				// Each row sits 107 units below the one before it. Row 0 is at y 0 and row 3 at y
				// -321.
				item.Setup((Nameplate)i, mNameplateItemGroup, new Vector2(0, -i * 107));
				mNameplateItems.Add(item);
			}
			// This selects the nameplate the player has applied. Because it equals the applied
			// value, SelectNameplate sends no request here.
			SelectNameplate((Nameplate)LocalPlayer.Instance.GetPlayerInfo().mNameplate);
		}

		/// <summary>
		/// Highlights only the row whose nameplate matches and redraws the detail pane. It asks the
		/// server to apply the nameplate only when it differs from the applied one and LocalPlayer
		/// says it is valid. Locked nameplates can therefore be previewed without being applied.
		/// </summary>
		protected void SelectNameplate(Nameplate nameplate)
		{
			mNameplateSelected = nameplate;
			foreach(var iter in mNameplateItems)
			{
				iter.SetSelected(iter.GetNameplate() == mNameplateSelected);
			}
			RefreshDetail();

			// Without the first check, reselecting the current nameplate would resend a request
			// for no change. Without the second, a request would go out for a nameplate the player
			// doesn't have.
			if (LocalPlayer.Instance.GetPlayerInfo().mNameplate != (int)mNameplateSelected &&
				LocalPlayer.Instance.IsNameplateValid(mNameplateSelected))
			{
				RequestNameplateUpdate((ushort)mNameplateSelected);
			}
		}

		/// <summary>
		/// Fills the detail pane for mNameplateSelected. The state text and colour depend on
		/// whether LocalPlayer reports the nameplate as valid: orange for valid, grey otherwise.
		/// </summary>
		protected void RefreshDetail()
		{
			mNameplateDetailName.text = TextDataManager.Instance.GetData(Utility.GetNameplateName(mNameplateSelected));
			mNameplateDetailDesc.text = TextDataManager.Instance.GetData(Utility.GetNameplateDesc(mNameplateSelected));
			if (LocalPlayer.Instance.IsNameplateValid(mNameplateSelected))
			{
				mNameplateDetailState.text = TextDataManager.Instance.GetData(15053);
				mNameplateDetailState.color = new Color32(250, 140, 0, 255);
			}
			else
			{
				mNameplateDetailState.text = TextDataManager.Instance.GetData(15054);
				mNameplateDetailState.color = new Color32(166, 166, 166, 255);
			}

			// NP_NONE has no icon or health bar sprite, so both previews are hidden.
			if(mNameplateSelected == Nameplate.NP_NONE)
			{
				mNameplateDetailIcon.gameObject.SetActive(false);
				mNameplateDetailHealthBar.gameObject.SetActive(false);
			}
			else
			{
				mNameplateDetailIcon.gameObject.SetActive(true);
				mNameplateDetailHealthBar.gameObject.SetActive(true);

				// Sprite names are built from the enum's integer value, so value 3 loads
				// "CS_UI_Nameplate_3" and "CS_UI_Health_Bar_3". The GUI bundle needs a sprite for
				// every value except NP_NONE.
				mNameplateDetailIcon.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>("CS_UI_Nameplate_" + (int)mNameplateSelected);
				mNameplateDetailHealthBar.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>("CS_UI_Health_Bar_" + (int)mNameplateSelected);
			}
		}

		/// <summary>
		/// Sends the message id and then the nameplate id, both as ushort. UpdateHeader is called
		/// only after the payload is complete. No local state changes here; the rows and icon
		/// change in HandleNameplateUpdate. It is static, so it can be called without an open
		/// window.
		/// </summary>
		public static void RequestNameplateUpdate(ushort nameplate)
		{
			var packet = new NetPacket();
			packet.Push((ushort)NetMessage.MSG_NAMEPLATE_UPDATE);
			packet.Push((ushort)nameplate);
			packet.UpdateHeader();
			ServerProxyManager.Instance.GetWorldServerProxy().Send(packet.Base);
		}

		/// <summary>
		/// Redraws each row's applying and lock marks and the avatar's nameplate icon from the
		/// local player's info. An applied value of 0 hides the icon; any other value loads the
		/// matching "CS_UI_Nameplate_" sprite.
		/// </summary>
		public void HandleNameplateUpdate()
		{
			foreach(var iter in mNameplateItems)
			{
				iter.Refresh();
			}

			if(LocalPlayer.Instance.GetPlayerInfo().mNameplate == 0)
			{
				mNameplateIcon.gameObject.SetActive(false);
			}
			else
			{
				mNameplateIcon.gameObject.SetActive(true);
				mNameplateIcon.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>("CS_UI_Nameplate_" + LocalPlayer.Instance.GetPlayerInfo().mNameplate);
			}
		}

		/// <summary>
		/// One row in the nameplate list. It owns the GameObject instantiated from the
		/// "NameplateItem" prefab, and Destroy releases it.
		/// </summary>
		public class NameplateItem
		{
			protected GameObject mGroup;
			protected Button mButton;
			protected Image mIcon;
			protected Text mName;
			protected GameObject mHighlight;
			protected GameObject mApplying;
			protected GameObject mLock;

			protected Nameplate mNameplate;

			public NameplateItem() 
			{ 
			}

			/// <summary>
			/// This must be called once before any other method, because every view field is null
			/// until it runs. The pointer handlers read mName and mHighlight only when an event
			/// fires, so it is enough that both are assigned further down before any pointer event
			/// can occur.
			/// </summary>
			public void Setup(Nameplate nameplate, Transform parent, Vector2 location)
			{
				mNameplate = nameplate;
				mGroup = Object.Instantiate<GameObject>(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("NameplateItem"));
				mGroup.transform.SetParent(parent, false);
				(mGroup.transform as RectTransform).anchoredPosition = location;

				mButton = mGroup.transform.Find("Button").GetComponent<Button>();
				mButton.gameObject.AddComponent<ButtonSoundHandler>();
				mButton.onClick.AddListener(HandleClicked);
				var pointerEnterHandler = mButton.gameObject.AddComponent<PointerEnterHandler>();
				pointerEnterHandler.handler.AddListener(delegate(PointerEventData data)
				{
					mName.color = Color.white;
				});
				var pointerExitHandler = mButton.gameObject.AddComponent<PointerExitHandler>();
				// On pointer exit the grey colour returns only when the row isn't highlighted, so
				// the selected row keeps the white set by SetSelected.
				pointerExitHandler.handler.AddListener(delegate(PointerEventData data)
				{
					if(mHighlight.activeSelf == false)
					{
						mName.color = new Color32(220, 220, 220, 220);
					}
				});

				mIcon = mGroup.transform.Find("Icon").GetComponent<Image>();
				mName = mGroup.transform.Find("PlateName").GetComponent<Text>();
				mHighlight = mGroup.transform.Find("Highlight").gameObject;
				mApplying = mGroup.transform.Find("Applying").gameObject;
				mLock = mGroup.transform.Find("Lock").gameObject;

				// Refresh runs last because it needs every child reference found above.
				Refresh();
			}

			/// <summary>
			/// Redraws the row from the local player's info. NP_NONE has no icon. A locked
			/// nameplate gets the grayscale material and the lock mark. The applying mark shows on
			/// the row whose value equals the applied nameplate.
			/// </summary>
			public void Refresh()
			{
				if(mNameplate == Nameplate.NP_NONE)
				{
					mIcon.gameObject.SetActive(false);
				}
				else
				{
					mIcon.gameObject.SetActive(true);
					mIcon.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>("CS_UI_Nameplate_Item_" + (int)mNameplate);
				}
				mName.text = TextDataManager.Instance.GetData(Utility.GetNameplateName(mNameplate));

				var locked = !LocalPlayer.Instance.IsNameplateValid(mNameplate);
				if(locked == false)
				{
					mIcon.material = null;
				}
				else
				{
					mIcon.material = Resources.Load<Material>("GUI/Material/Grayscale/UIGrayscale");
				}
				// The applying mark follows the applied nameplate in the player info, not the
				// selected row. It only moves after the server reply has updated that info and
				// Refresh runs again.
				mApplying.SetActive(LocalPlayer.Instance.GetPlayerInfo().mNameplate == (int)mNameplate);
				mLock.SetActive(locked);
			}

			public void Destroy()
			{
				Object.Destroy(mGroup);
			}

			public Nameplate GetNameplate()
			{
				return mNameplate;
			}

			/// <summary>
			/// These colours match the ones the pointer handlers use, so hovering and selecting
			/// stay visually consistent.
			/// </summary>
			public void SetSelected(bool selected)
			{
				if(selected)
				{
					mHighlight.SetActive(true);
					mName.color = Color.white;
				}
				else
				{
					mHighlight.SetActive(false);
					mName.color = new Color32(220, 220, 220, 220);
				}
			}

			/// <summary>
			/// The window is looked up through GUISystem instead of kept as a reference. If the
			/// window has been removed, the click does nothing.
			/// </summary>
			protected void HandleClicked()
			{
				var entity = GUISystem.Instance.GetEntity<GUIEntityPlayerStats>();
				if(entity != null)
				{
					entity.SelectNameplate(mNameplate);
				}
			}
		}

		/// <summary>
		/// Invalid is the default value 0, so mTab starts as Invalid. SetTab relies on this to tell
		/// the first call apart from later ones.
		/// </summary>
		public enum Tab : int
		{
			Invalid,
			PlayerStats,
			Nameplate
		}

		protected Tab mTab;

		protected GameObject mWindow;
		protected Image mPanel;

		protected RectTransform mAvatarTrans;
		protected RawImage mAvatar;
		protected Image mNameplateIcon;
		protected Text mNameplateText;
		protected Button mButtonAddFriend;
		protected Button mButtonNameplate;

		protected RectTransform mPanelStats;
		protected Image mPortrait;
		protected PlayerName mName;
		protected Text mWealth;
		protected TooltipTrigger mWealthTooltip;
		protected Text mWealthRank;

		/// <summary>
		/// The arrays are sized by each enum's Count member. Count also serves as the starting
		/// "nothing selected" value, so the first SetStatsTab or SetBattleStatsTab call always
		/// counts as a change.
		/// </summary>
		protected Button[] mTabs = new Button[(int)StatsTab.Count];
		protected Text[] mTabTitles = new Text[(int)StatsTab.Count];
		protected StatsTab mStatsTab = StatsTab.Count; // invalid at first.

		protected Button[] mBattleStatsTabs = new Button[(int)TabBattleStats.Count];
		protected Text[] mBattleStatsTabTitles = new Text[(int)TabBattleStats.Count];
		protected TabBattleStats mTabBattleStats = TabBattleStats.Count;

		protected Text mBattles;
		protected Text mWins;
		protected Text mKills;
		protected Text mWinsDailyTopRank;
		protected Text mWinsMonthlyTopRank;
		protected Text mMostKillsDailyTopRank;
		protected Text mMostKillsMonthlyTopRank;

		public enum StatsTab : int
		{
			BattleStats,
			WeaponStats,
			Achievement,
			Count
		}

		public enum TabBattleStats : int
		{
			Solo,
			Duo,
			Squad,
			Count
		}

		/// <summary>
		/// Runs the tab transition routines pushed by SetTab. It advances only when Update is
		/// called.
		/// </summary>
		protected StateMachine mStateMachine = new StateMachine();

		protected UnitBox mUnitBox;

		/// <summary>
		/// Compared with the local player's sub id in RefreshPlayerInfo to decide whether this is
		/// the player's own profile.
		/// </summary>
		protected uint mGUID;
		protected PlayerStats mStats; // other guy's stat
		/// <summary>
		/// The skin kinds owned by the viewed player. They are passed to
		/// Utility.GetSkinKindApplying when dressing the avatar.
		/// </summary>
		protected List<uint> mSkins;

		/// <summary>
		/// The steps run in a fixed order. The window comes first, because InitialiseStats and
		/// InitialiseNameplate search under it. The UnitBox is sized from the avatar's rect. SetTab
		/// runs last because it toggles mPanelStats and mPanelNameplate, which the two initialisers
		/// assign.
		/// </summary>
		public override void Initialise()
		{
			mWindow = Object.Instantiate<GameObject>(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("PlayerStats"));
			mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);
			mPanel = mWindow.transform.Find("Panel").GetComponent<Image>();

			var buttonClose = mWindow.transform.Find("Panel/ButtonClose/Button").GetComponent<Button>();
			buttonClose.gameObject.AddComponent<ButtonSoundHandler>();
			buttonClose.onClick.AddListener(HandleButtonCloseClicked);

			// Avatar
			mAvatarTrans = mWindow.transform.Find("Panel/AvatarGroup") as RectTransform;
			mAvatarTrans.gameObject.SetActive(true);
			mAvatar = mAvatarTrans.Find("Avatar").GetComponent<RawImage>();
			mNameplateIcon = mAvatarTrans.Find("Nameplate").GetComponent<Image>();
			mNameplateText = mAvatarTrans.Find("Nameplate/Name").GetComponent<Text>();
			mButtonAddFriend = mAvatarTrans.Find("ButtonAddFriend").GetComponent<Button>();
			Utility.AssembleStandardButton(mButtonAddFriend, TextDataManager.Instance.GetData(10199));
			mButtonAddFriend.onClick.AddListener(HandleButtonAddFriendClicked);

			mButtonNameplate = mWindow.transform.transform.Find("Panel/PanelStats/ButtonNameplate").GetComponent<Button>();
			Utility.AssembleStandardButton(mButtonNameplate, TextDataManager.Instance.GetData(15055));
			mButtonNameplate.onClick.AddListener(HandleButtonNameplateClicked);

			InitialiseStats();
			InitialiseNameplate();

			mUnitBox = new UnitBox(); 
			mUnitBox.Setup((int) mAvatar.rectTransform.sizeDelta.x, // UnitBox wants ints here
						   (int) mAvatar.rectTransform.sizeDelta.y,
						   2.0f);

			mAvatar.texture = mUnitBox.GetTexture();

			SetTab(Tab.PlayerStats);
		}

		/// <summary>
		/// The first call, while mTab is Invalid, just shows the chosen panel and hides the other,
		/// with no animation. Later calls with a different tab push an animated transition, and
		/// calls with the current tab do nothing. mTab changes before the animation plays, so
		/// clicks during the transition already see the new tab.
		/// </summary>
		protected void SetTab(Tab tab)
		{
			if(mTab == Tab.Invalid)
			{
				mTab = tab;

				mPanelStats.gameObject.SetActive(mTab == Tab.PlayerStats);
				mPanelNameplate.gameObject.SetActive(mTab == Tab.Nameplate);
			}
			else if(mTab != tab)
			{
				var prevTab = mTab;
				mTab = tab;
				mStateMachine.PushState(StateChangePanel(prevTab, tab));
			}
		}

		/// <summary>
		/// Fully slides out the previous panel and then slides in the new one, about 0.6 s in
		/// total. A previous tab of Invalid skips the slide-out.
		/// </summary>
		protected IEnumerable StateChangePanel(Tab prevTab, Tab tab)
		{
			if(prevTab == Tab.PlayerStats)
			{
				yield return PlayerStateStateTween(false);
			}
			else if(prevTab == Tab.Nameplate)
			{
				yield return NameplateStateTween(false);
			}

			if(tab == Tab.PlayerStats)
			{
				yield return PlayerStateStateTween(true);
			}
			else if(tab == Tab.Nameplate)
			{
				yield return NameplateStateTween(true);
			}

			yield return StateMachine.InnerState.OnExit;
		}

		/// <summary>
		/// The same tween scheme as NameplateStateTween. Value 0 puts the stats panel at x 1000 and
		/// the avatar at 0; value 1 puts them at -45 and -515. At 0.5 the stats panel is at 477.5
		/// and the avatar at -257.5. Easing out hides the stats panel, but the avatar stays visible
		/// at x 0.
		/// </summary>
		protected IEnumerable PlayerStateStateTween(bool easeIn)
		{
			if(easeIn)
			{
				mPanelStats.gameObject.SetActive(true);
				mPanelStats.anchoredPosition = new Vector2(1000.0f, mPanelStats.anchoredPosition.y);
				mAvatarTrans.anchoredPosition = new Vector2(0f, mAvatarTrans.anchoredPosition.y);
			}
			else
			{
				mPanelStats.anchoredPosition = new Vector2(-45.0f, mPanelStats.anchoredPosition.y);
				mAvatarTrans.anchoredPosition = new Vector2(-515f, mAvatarTrans.anchoredPosition.y);
			}

			var tweenRunner = new TweenRunner<EaseTween>();
			tweenRunner.Init(mPanel);

			var tween = new EaseTween
			{
				duration = 0.30f,
				startValue = (easeIn == false) ? 1.0f : 0.0f,
				targetValue = (easeIn == false) ? 0.0f : 1.0f,
				ease = Ease.EaseOutCirc
			};

			tween.AddOnChangedCallback((value) => 
			{ 
				mPanelStats.anchoredPosition = Vector2.Lerp(new Vector2(1000.0f, mPanelStats.anchoredPosition.y), new Vector2(-45.0f, mPanelStats.anchoredPosition.y), value);
				mAvatarTrans.anchoredPosition = Vector2.Lerp(new Vector2(0f, mAvatarTrans.anchoredPosition.y), new Vector2(-515f, mAvatarTrans.anchoredPosition.y), value);
			});

			tweenRunner.StartTween(tween);

			yield return UtilityStates.Delay(0.30f);

			if(easeIn == false)
			{
				mPanelStats.gameObject.SetActive(false);
			}

			yield return StateMachine.InnerState.OnExit;
		}

		/// <summary>
		/// Fills the stats panel's fixed titles from the text table. Items 2, 3 and 5 get the
		/// TEXT_NAN text as their value. Only wealth, wealth rank and the battle fields keep Text
		/// references for later use.
		/// </summary>
		protected void InitialiseStats()
		{
			mPanelStats = mWindow.transform.Find("Panel/PanelStats") as RectTransform;
			mPortrait = mPanelStats.transform.Find("Panel_1/Portrait").GetComponent<Image>();
			mName = new PlayerName();
			mName.Setup(mPanelStats.transform.Find("Panel_1/Item_1/Name/Text").GetComponent<Text>());
			var item = mPanelStats.transform.Find("Panel_1/Item_2");
			item.transform.Find("Title").GetComponent<Text>().text = TextDataManager.Instance.GetData(10246);
			item.transform.Find("Stat").GetComponent<Text>().text = TextDataManager.Instance.GetData(TextDefines.TEXT_NAN);
			item = mPanelStats.transform.Find("Panel_1/Item_3");
			item.transform.Find("Title").GetComponent<Text>().text = TextDataManager.Instance.GetData(10247);
			item.transform.Find("Stat").GetComponent<Text>().text = TextDataManager.Instance.GetData(TextDefines.TEXT_NAN);
			item = mPanelStats.transform.Find("Panel_1/Item_4");
			item.transform.Find("Title").GetComponent<Text>().text = TextDataManager.Instance.GetData(10248);
			mWealth = item.transform.Find("Stat").GetComponent<Text>();
			mWealthTooltip = item.transform.Find("ButtonInfo").gameObject.AddComponent<TooltipTrigger>(); 
			mWealthTooltip.tooltipName = TextTooltip.Name;
			mWealthTooltip.userData[TextTooltip.DataText] = TextDataManager.Instance.GetData(10281);
			item = mPanelStats.transform.Find("Panel_1/Item_5");
			item.transform.Find("Title").GetComponent<Text>().text = TextDataManager.Instance.GetData(10249);
			item.transform.Find("Stat").GetComponent<Text>().text = TextDataManager.Instance.GetData(TextDefines.TEXT_NAN);
			item = mPanelStats.transform.Find("Panel_1/Item_6");
			item.transform.Find("Title").GetComponent<Text>().text = TextDataManager.Instance.GetData(10250);
			mWealthRank = item.transform.Find("Stat").GetComponent<Text>(); 

			// Titles are indexed in StatsTab order. The array needs at least StatsTab.Count
			// entries, or the loop goes out of range.
			var tabTitleIndices = new uint[] { 10258, 10259, 10260 };
			for(var i = 0; i < (int)StatsTab.Count; ++i)
			{
				var tab = (StatsTab)i;
				mTabs[i] = mPanelStats.transform.Find("Panel_2/Tab_" + i).GetComponent<Button>();
				mTabs[i].gameObject.AddComponent<ButtonSoundHandler>();
				// The handler captures the per-iteration local tab rather than i, so each button
				// keeps its own value. Only BattleStats switches tabs; the others pop the
				// TEXT_DEVELOPING system message.
				mTabs[i].onClick.AddListener(delegate()
				{
					if(tab != StatsTab.BattleStats)
					{
						var systemMessageEntity = GUISystem.Instance.GetEntity<GUIEntitySystemMessage>();
						if(systemMessageEntity != null)
						{
							systemMessageEntity.Pop(TextDataManager.Instance.GetData(TextDefines.TEXT_DEVELOPING), Defines.SystemMessageNormal, true); 
						}
					}
					else
					{
						SetStatsTab(tab);
					}
				});
				mTabTitles[i] = mTabs[i].transform.Find("Text").GetComponent<Text>();
				mTabTitles[i].text = TextDataManager.Instance.GetData(tabTitleIndices[i]);
			}

			var battleStatsGroup = mPanelStats.transform.Find("Panel_2/Group_0");
			// The battle tab titles come from the Solo, Duo and Squad battle mode names, in
			// TabBattleStats order.
			var battleStatsTabTitleIndices = new uint[] { Utility.GetBattleModeName(BattleMode.BM_SURVIVAL_SOLO), Utility.GetBattleModeName(BattleMode.BM_SURVIVAL_DUO), Utility.GetBattleModeName(BattleMode.BM_SURVIVAL_SQUAD) };
			for(var i = 0; i < (int)TabBattleStats.Count; ++i)
			{
				var tab = (TabBattleStats)i;
				mBattleStatsTabs[i] = battleStatsGroup.Find("Tab_0_" + i).GetComponent<Button>();
				mBattleStatsTabs[i].gameObject.AddComponent<ButtonSoundHandler>();
				mBattleStatsTabs[i].onClick.AddListener(delegate()
				{
					SetBattleStatsTab(tab);
				});
				mBattleStatsTabTitles[i] = mBattleStatsTabs[i].transform.Find("Text").GetComponent<Text>();
				mBattleStatsTabTitles[i].text = TextDataManager.Instance.GetData(battleStatsTabTitleIndices[i]);
			}

			item = battleStatsGroup.Find("Group/Item_1");
			item.transform.Find("Title").GetComponent<Text>().text = TextDataManager.Instance.GetData(10251);
			mBattles = item.transform.Find("Stat").GetComponent<Text>();

			item = battleStatsGroup.Find("Group/Item_2");
			item.transform.Find("Title").GetComponent<Text>().text = TextDataManager.Instance.GetData(10252);
			mWins = item.transform.Find("Stat").GetComponent<Text>();

			item = battleStatsGroup.Find("Group/Item_3");
			item.transform.Find("Title").GetComponent<Text>().text = TextDataManager.Instance.GetData(10253);
			mKills = item.transform.Find("Stat").GetComponent<Text>();

			item = battleStatsGroup.Find("Group/Item_4");
			item.transform.Find("Title").GetComponent<Text>().text = TextDataManager.Instance.GetData(10254);
			mWinsDailyTopRank = item.transform.Find("Stat").GetComponent<Text>();

			item = battleStatsGroup.Find("Group/Item_5");
			item.transform.Find("Title").GetComponent<Text>().text = TextDataManager.Instance.GetData(10255);
			mMostKillsDailyTopRank = item.transform.Find("Stat").GetComponent<Text>();

			item = battleStatsGroup.Find("Group/Item_6");
			item.transform.Find("Title").GetComponent<Text>().text = TextDataManager.Instance.GetData(10256);
			mWinsMonthlyTopRank = item.transform.Find("Stat").GetComponent<Text>();

			item = battleStatsGroup.Find("Group/Item_7");
			item.transform.Find("Title").GetComponent<Text>().text = TextDataManager.Instance.GetData(10257);
			mMostKillsMonthlyTopRank = item.transform.Find("Stat").GetComponent<Text>();
		}

		/// <summary>
		/// The window is destroyed unconditionally. The UnitBox is destroyed only if Initialise
		/// created it.
		/// </summary>
		public override void Destroy()
		{
			Object.Destroy(mWindow);

			if(mUnitBox != null)
			{
				mUnitBox.Destroy();
			}
		}

		/// <summary>
		/// mUnitBox is used with no null check, so Update may only run after Initialise.
		/// </summary>
		public override void Update(float deltaTime)
		{
			mUnitBox.Update(deltaTime);
			mStateMachine.Update();
		}
		
		// stats of player opened
		public void SetStats(uint id, PlayerStats stats, List<uint> skins)
		{
			mGUID = id;
			mStats = stats;
			mSkins = skins;

			RefreshPlayerInfo();
			SetStatsTab(StatsTab.BattleStats);
		}

		public void SetLocalStats()
		{
		}

		/// <summary>
		/// Every tab gets its active or inactive sprite and colour on each call. The state change
		/// and the reset to Solo happen only when the tab actually changes.
		/// </summary>
		protected void SetStatsTab(StatsTab tab)
		{
			for(var i = 0; i < (int)StatsTab.Count; ++i)
			{
				if(i == (int)tab)
				{
					mTabs[i].image.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>("CS_UI_Common_Panel_7");
					mTabTitles[i].color = new Color32(255, 255, 255, 255);
				}
				else
				{
					mTabs[i].image.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>("CS_UI_Common_Panel_6");
					mTabTitles[i].color = new Color32(175, 180, 184, 255);
				}
			}

			if(mStatsTab != tab)
			{
				mStatsTab = tab;
				if(mStatsTab == StatsTab.BattleStats)
				{
					SetBattleStatsTab(TabBattleStats.Solo);
				}
			}
		}

		/// <summary>
		/// Works like SetStatsTab for the battle mode tabs, but inactive titles are black at
		/// 204/255 alpha. RefreshBattleStats runs only when the tab changes.
		/// </summary>
		protected void SetBattleStatsTab(TabBattleStats tab)
		{
			for(var i = 0; i < (int)TabBattleStats.Count; ++i)
			{
				if(i == (int) tab)
				{
					mBattleStatsTabs[i].image.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>("CS_UI_Common_Panel_7");
					mBattleStatsTabTitles[i].color = new Color32(255, 255, 255, 255);
				}
				else
				{
					mBattleStatsTabs[i].image.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>("CS_UI_Common_Panel_6");
					mBattleStatsTabTitles[i].color = new Color32(0, 0, 0, 204);
				}
			}

			if(mTabBattleStats != tab)
			{
				mTabBattleStats = tab;
				RefreshBattleStats();
			}
		}

		protected void RefreshPlayerInfo()
		{
			// The avatar starts as the character's unit in its default skin. That skin's body type
			// is then used to resolve equipment skins.
			UnitData unitData = UnitDataManager.Instance.GetData(mStats.mCharacter);
			CharacterSkinData characterSkinData = CharacterSkinDataManager.Instance.GetData(unitData.mDefaultSkin);
			mUnitBox.GetDressingRoom().SetUnit(unitData.mKind, characterSkinData.mKind);

			// Walks every slot from ES_APPEARANCE to ES_CHESTPIECE inclusive, so it relies on
			// those enum values being contiguous. Slots with no equipment data, or no applicable
			// skin, stay undressed.
			for(EquipmentSlot slot = EquipmentSlot.ES_APPEARANCE ; slot <= EquipmentSlot.ES_CHESTPIECE ; ++slot)
			{
				EquipmentData data = EquipmentDataManager.Instance.GetDataByEquipmentSlot(slot);
				if(data != null)
				{
					uint skinKind = Utility.GetSkinKindApplying(SkinApplicableType.SAT_EQUIPMENT, data.mKind, (BodyType)characterSkinData.mBodyType, mSkins);
					if(skinKind != Defines.INVALID_KIND)
					{
						mUnitBox.GetDressingRoom().Equip(skinKind);
					}
				}
			}

			// Both buttons use the same comparison with opposite results, so exactly one of them
			// is visible: add-friend for other players and the nameplate button for your own
			// profile.
			mButtonAddFriend.gameObject.SetActive(mGUID != LocalPlayer.Instance.GetDUID().GetSub());
			mButtonNameplate.gameObject.SetActive(mGUID == LocalPlayer.Instance.GetDUID().GetSub());

			mName.SetData(mStats.mSocialStats);
			mNameplateText.text = mStats.mSocialStats.mName;
			// A nameplate of 0 means none, so the icon is hidden. This uses the viewed player's
			// stats, while HandleNameplateUpdate uses the local player's info.
			if(mStats.mNameplate == 0)
			{
				mNameplateIcon.gameObject.SetActive(false);
			}
			else
			{
				mNameplateIcon.gameObject.SetActive(true);
				mNameplateIcon.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>("CS_UI_Nameplate_" + (int)mStats.mNameplate);
			}
		}

		protected void RefreshBattleStats()
		{
		}

		/// <summary>
		/// From the nameplate panel, close first slides back to the stats panel; a second click
		/// removes the window.
		/// </summary>
		protected void HandleButtonCloseClicked()
		{
			if(mTab != Tab.PlayerStats)
			{
				SetTab(Tab.PlayerStats);
			}
			else
			{
				GUISystem.Instance.RemoveEntity<GUIEntityPlayerStats>();
			}
		}

		protected void HandleButtonAddFriendClicked()
		{
			GUIEntitySocial.AddFriend(mStats.mSocialStats.mName);
		}

		/// <summary>
		/// The button is hidden right away and shown again when the nameplate panel finishes
		/// sliding out.
		/// </summary>
		protected void HandleButtonNameplateClicked()
		{
			mButtonNameplate.gameObject.SetActive(false);
			SetTab(Tab.Nameplate);
		}
	}
}
