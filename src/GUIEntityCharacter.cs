/*
 * Runs a character window with a vertical list of all characters, a horizontal strip of the skins
 * that belong to the chosen character, a stat panel, a skin-stat panel and an unlock panel. The
 * two nested row classes build prefab rows under the scroll contents. Their clicks go back to the
 * window through GUISystem. mCharacter and mSkin hold the pair on display. Clicks and unlock
 * notifications change that pair, then refresh the text and bars, rebuild or reselect rows, and
 * update the hall's dressing room. Purchases go through a confirmation box and a local balance
 * check before a static helper sends a packet to the world server.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace CS {
	public class GUIEntityCharacter : GUIEntity {
		/// <summary>
		/// One row in the character list. It shows a portrait, a class icon and a selection
		/// highlight, and reports clicks to the window.
		/// </summary>
		public class Item {
			protected GameObject mGroup = null;
			protected UnityEngine.UI.Button mButton = null;
			protected Image mIcon = null;
			protected Image mClass = null;
			protected Image mSelected = null;
			protected UnitData mData = null;

			public Item() {}

			/// <summary>
			/// Must run before any other member, because it assigns every child reference. Each
			/// child path must exist in the prefab, or GetComponent is called on a null Transform.
			/// </summary>
			public void Setup(Transform parent, Vector2 location, UnitData data) {
				mData = data;
				// The portrait comes from the character's default skin, not the skin the player
				// has applied, so a row never changes with what the character is wearing.
				CharacterSkinData skinData = CharacterSkinDataManager.Instance.GetData(mData.mDefaultSkin);

				mGroup = GameObject.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("CharacterItem"));
				// Passing false keeps the prefab's local layout, so anchoredPosition below is
				// relative to the scroll content.
				mGroup.transform.SetParent(parent, false);
				(mGroup.transform as RectTransform).anchoredPosition = location;
			
				mButton = mGroup.transform.Find("Button").GetComponent<UnityEngine.UI.Button>();
				mButton.onClick.AddListener(HandleClicked);

				mIcon = mGroup.transform.Find("Icon").GetComponent<Image>();
				mIcon.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>(skinData.mPortrait);

				mClass = mGroup.transform.Find("Class").GetComponent<Image>();
				mClass.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>(Utility.GetCharacterClassIcon((CharacterClass)data.mClass));

				mSelected = mGroup.transform.Find("Selected").GetComponent<Image>();
			}

			public void Destroy() {
				// Removes the whole row, and its button listener goes with it. The caller still
				// has to drop this Item from its list.
				GameObject.Destroy(mGroup);
			}

			public UnitData GetData() {
				return mData;
			}

			public void SetSelected(bool selected) {
				// Toggles only the Image component. The row's GameObject stays active.
				mSelected.enabled = selected;
			}

			protected void HandleClicked() {
				// The window is looked up through GUISystem instead of being stored, so a click
				// with no registered character window is ignored.
				GUIEntityCharacter entity = GUISystem.Instance.GetEntity<GUIEntityCharacter>();
				if(entity != null) {
					entity.HandleItemClicked(mData);
				}
			}
		};

		/// <summary>
		/// One entry in the skin strip. It shows the skin icon, an ownership status line set by
		/// Refresh, and a selection highlight.
		/// </summary>
		public class ItemSkin {
			protected GameObject mGroup = null;
			protected UnityEngine.UI.Button mButton = null;
			protected Image mIcon = null;
			protected Text mStatus = null;
			protected Image mSelected = null;
			protected CharacterSkinData mData = null;

			public ItemSkin() {}

			/// <summary>
			/// Must run before Refresh or SetSelected, because mStatus and mSelected are null until
			/// then.
			/// </summary>
			public void Setup(Transform parent, Vector2 location, CharacterSkinData data) {
				mData = data;

				mGroup = GameObject.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("CharacterSkinItem"));
				mGroup.transform.SetParent(parent, false);
				(mGroup.transform as RectTransform).anchoredPosition = location;
			
				mButton = mGroup.transform.Find("IconGroup/Button").GetComponent<UnityEngine.UI.Button>();
				mButton.onClick.AddListener(HandleClicked);

				mIcon = mGroup.transform.Find("IconGroup/Icon").GetComponent<Image>();
				mIcon.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>(mData.mIcon);

				mStatus = mGroup.transform.Find("StatusGroup/Status").GetComponent<Text>();

				mSelected = mGroup.transform.Find("Selected").GetComponent<Image>();
			}

			public void Destroy() {
				GameObject.Destroy(mGroup);
			}

			public CharacterSkinData GetData() {
				return mData;
			}

			/// <summary>
			/// Checks run in this order: owner character not held gives grey text; skin is the
			/// owner's default gives white; player's skin manager has the skin gives white;
			/// anything else gives grey. Because the default-skin test comes first, a default skin
			/// counts as owned without being in the skin manager.
			/// </summary>
			public void Refresh() {
				if(!LocalPlayer.Instance.HasCharacter(mData.mApplicable)) {
					mStatus.text = TextDataManager.Instance.GetData(15337, true);
					mStatus.color = new Color32(182, 182, 182, 255);
				}
				else {
					// mApplicable is the character this skin belongs to. Its data is needed to
					// compare against that character's default skin.
					UnitData ownerData = UnitDataManager.Instance.GetData(mData.mApplicable);
					if(mData.mKind == ownerData.mDefaultSkin) {
						mStatus.text = TextDataManager.Instance.GetData(15341, true);
						mStatus.color = new Color32(255, 255, 255, 255);
					}
					else if(LocalPlayer.Instance.GetCharacterSkinManager().GetSkin(mData.mKind) != null) {
						mStatus.text = TextDataManager.Instance.GetData(15338, true);
						mStatus.color = new Color32(255, 255, 255, 255);
					}
					else {
						mStatus.text = TextDataManager.Instance.GetData(15340, true);
						mStatus.color = new Color32(182, 182, 182, 255);
					}
				}
			}

			public void SetSelected(bool selected) {
				mSelected.enabled = selected;
			}

			protected void HandleClicked() {
				GUIEntityCharacter entity = GUISystem.Instance.GetEntity<GUIEntityCharacter>();
				if(entity != null) {
					entity.HandleItemSkinClicked(mData);
				}
			}
		};

		protected GameObject							mWindow				= null;

		protected Text									mName				= null;
		/// <summary>
		/// mStatTitle, mStatBar and mStatBarWidth are parallel arrays of length
		/// CHARACTER_RATING_NUM, indexed by rating slot.
		/// </summary>
		protected Text[]								mStatTitle			= null;
		protected Image[]								mStatBar			= null;
		/// <summary>
		/// Each bar's prefab width, captured once and used as its full-scale width. Scaling always
		/// starts from this value, not from the bar's current width, so repeated refreshes don't
		/// shrink the bars further.
		/// </summary>
		protected float[]								mStatBarWidth		= null;
		protected TooltipTrigger						mTooltip			= null;

		protected GameObject							mSkinStatGroup		= null;
		protected Text									mSkinStat			= null;

		protected GameObject							mUnlockGroup		= null;
		protected UnityEngine.UI.Button					mButtonUnlock		= null;
		protected Image									mUnlockCurrency		= null;
		protected Text									mUnlockCost			= null;
		protected Text									mUnlockDescription	= null;

		protected ScrollRect							mItemFrame			= null;
		protected RectTransform							mItemGroup			= null;

		protected ScrollRect							mSkinItemFrame		= null;
		protected RectTransform							mSkinItemGroup		= null;

		/// <summary>
		/// The character and skin on display. RefreshInfo, row selection and the unlock button all
		/// read them, and they must be non-null after Initialise.
		/// </summary>
		protected UnitData								mCharacter			= null;
		protected CharacterSkinData						mSkin				= null;

		/// <summary>
		/// The window owns these rows. The rebuild methods destroy each row's GameObject before
		/// clearing the list.
		/// </summary>
		protected List<Item>							mItems				= new List<Item>();
		protected List<ItemSkin>						mSkinItems			= new List<ItemSkin>();


        #region Public functions

        public GUIEntityCharacter() {}

		/// <summary>
		/// Order matters here. Every panel reference is resolved before RefreshInfo and the
		/// rebuilds use them, and mCharacter and mSkin are seeded from the player's cached
		/// character and applied skin first.
		/// </summary>
		public override void Initialise() {
			mWindow = GameObject.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("Character"));
			mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);

			// stat panel
			{
				Transform panelStat = mWindow.transform.Find("Panel_Character_Stat");

				mName = panelStat.Find("Name").GetComponent<Text>();

				Transform statGroup = panelStat.Find("StatGroup");
				// Slots 0 to 2 get titles written directly below, so a CHARACTER_RATING_NUM under
				// 3 would throw IndexOutOfRangeException.
				mStatTitle = new Text[Defines.CHARACTER_RATING_NUM];
				mStatBar = new Image[mStatTitle.Length];
				mStatBarWidth = new float[mStatBar.Length];
				for(ushort i = 0; i < mStatBar.Length; ++i) {
					Transform stat = statGroup.Find("Stat_" + i);
					mStatTitle[i] = stat.Find("Title").GetComponent<Text>();
					mStatBar[i] = stat.Find("StatBar/Bar").GetComponent<Image>();
					// Captured here, before RefreshInfo has resized any bar.
					mStatBarWidth[i] = mStatBar[i].rectTransform.sizeDelta.x;
				}
				mStatTitle[0].text = TextDataManager.Instance.GetData(15210);
				mStatTitle[1].text = TextDataManager.Instance.GetData(15211);
				mStatTitle[2].text = TextDataManager.Instance.GetData(15212);

				// The tooltip component is added at runtime. RefreshInfo fills its title and
				// description for each character.
				mTooltip = panelStat.Find("Description").gameObject.AddComponent<TooltipTrigger>();
				mTooltip.tooltipName = StandardTooltip.Name;
			}

			// SkinStat panel
			{
				mSkinStatGroup = mWindow.transform.Find("Panel_Skin_Stat").gameObject;

				mSkinStatGroup.transform.Find("Title").GetComponent<Text>().text = TextDataManager.Instance.GetData(15336);

				mSkinStat = mSkinStatGroup.transform.Find("StatGroup/Stat").GetComponent<Text>();
			}

			// unlock panel
			{
				mUnlockGroup = mWindow.transform.Find("Panel_Unlock").gameObject;

				mButtonUnlock = mUnlockGroup.transform.Find("ButtonPurchase").GetComponent<UnityEngine.UI.Button>();
				Utility.AssembleStandardButton(mButtonUnlock, TextDataManager.Instance.GetData(15301));
				// One button serves both character and skin purchases. HandleButtonUnlockClicked
				// picks between them from ownership at click time.
				mButtonUnlock.onClick.AddListener(HandleButtonUnlockClicked);
				mUnlockCurrency = mButtonUnlock.transform.Find("CostCurrency").GetComponent<Image>();
				mUnlockCost = mButtonUnlock.transform.Find("Cost").GetComponent<Text>();

				mUnlockDescription = mUnlockGroup.transform.Find("Description").GetComponent<Text>();
			}


			// character panel
			{
				Transform panelCharacter = mWindow.transform.Find("Panel_Character");

				// title
				panelCharacter.Find("Title").GetComponent<Text>().text = TextDataManager.Instance.GetData(15207);

				// items
				mItemFrame = panelCharacter.Find("Scroll View").GetComponent<ScrollRect>();
				mItemGroup = mItemFrame.transform.Find("Viewport/Content") as RectTransform;
			}

			// skin panel
			{
				Transform panelSkin = mWindow.transform.Find("Panel_Skin");

				// title
				panelSkin.Find("Title").GetComponent<Text>().text = TextDataManager.Instance.GetData(15208);

				// items
				mSkinItemFrame = panelSkin.Find("Scroll View Horizontal").GetComponent<ScrollRect>();
				mSkinItemGroup= mSkinItemFrame.transform.Find("Viewport/Content") as RectTransform;
			}

			// update from cache info
			{
				mCharacter = UnitDataManager.Instance.GetData(LocalPlayer.Instance.GetPlayerInfo().mCharacter);
				// Turns the skin kind applied to this character into skin data. RefreshInfo
				// dereferences mSkin, so this lookup has to return data.
				mSkin = CharacterSkinDataManager.Instance.GetData(LocalPlayer.Instance.GetCharacterManager().GetCharacterSkin(mCharacter.mKind));

				RefreshInfo();
			}

			// build item
			RebuildItems();
			RefreshItems();
			RebuildSkinItems();
			RefreshSkinItems();
		}			
		
		public override void Destroy() {
			GameObject.Destroy(mWindow);
		}

		public override void Update(float deltaTime) {
		}


		/// <summary>
		/// Unlike HandleItemClicked, this also rebuilds the character list and runs even when data
		/// is already the displayed character.
		/// </summary>
		public void SetCharacter(UnitData data) {
			mCharacter = data;
			mSkin = CharacterSkinDataManager.Instance.GetData(LocalPlayer.Instance.GetCharacterManager().GetCharacterSkin(mCharacter.mKind));

			RefreshInfo();
			RebuildItems();
			RefreshItems();
			RebuildSkinItems();
			RefreshSkinItems();

			StageHall camp = StageManager.Instance.GetCurrentStage() as StageHall;
			// Only in the hall stage: the dressing room is reset to the character's stored look
			// and shown. Other stages skip the preview.
			if(camp != null) {
				camp.GetCamp().RestoreLocalDressingRoom(mCharacter.mKind);
				camp.GetCamp().GetLocalDressingRoom().Show();
			}


			// A selection request is sent only for an owned character that differs from the
			// player's current one. Unowned characters are only previewed.
			if(LocalPlayer.Instance.HasCharacter(mCharacter.mKind) && LocalPlayer.Instance.GetPlayerInfo().mCharacter != mCharacter.mKind) {
				RequestSelectCharacter(mCharacter.mKind);
			}
		}

		/// <summary>
		/// Unlocking a character changes the unlock panel and the skin status lines but not which
		/// skins exist, so skin rows are refreshed, not rebuilt.
		/// </summary>
		public void HandleCharacterUnlock() {
			RefreshInfo();
			RefreshSkinItems();
		}

		/// <summary>
		/// Rebuilding the skin rows also re-scrolls the strip to the selected skin.
		/// </summary>
		public void HandleSkinUnlock() {
			RefreshInfo();
			RebuildSkinItems();
			RefreshSkinItems();
		}

		public void HandleSkinApply() {
			RefreshSkinItems();
		}

		public void HandleItemClicked(UnitData data) {
			// Compares by reference, so clicking the already selected row does nothing.
			if(mCharacter != data) {
				mCharacter = data;
				mSkin = CharacterSkinDataManager.Instance.GetData(LocalPlayer.Instance.GetCharacterManager().GetCharacterSkin(mCharacter.mKind));

				RefreshInfo();
				RefreshItems();
				// The character list is only reselected. The skin strip is rebuilt because the
				// skins it lists depend on the character.
				RebuildSkinItems();
				RefreshSkinItems();

				StageHall camp = StageManager.Instance.GetCurrentStage() as StageHall;
				if(camp != null) {
					camp.GetCamp().RestoreLocalDressingRoom(mCharacter.mKind);
					camp.GetCamp().GetLocalDressingRoom().Show();
				}

				if(LocalPlayer.Instance.HasCharacter(mCharacter.mKind) && LocalPlayer.Instance.GetPlayerInfo().mCharacter != mCharacter.mKind) {
					RequestSelectCharacter(mCharacter.mKind);
				}
			}
		}

		/// <summary>
		/// Any skin can be previewed. An apply request goes out only when the character is owned,
		/// the skin is owned (default or in the skin manager), and the skin differs from the one
		/// already applied.
		/// </summary>
		public void HandleItemSkinClicked(CharacterSkinData data) {
			if(mSkin != data) {
				mSkin = data;
				RefreshInfo();
				RefreshSkinItems();

				StageHall camp = StageManager.Instance.GetCurrentStage() as StageHall;
				if(camp != null) {
					camp.GetCamp().GetLocalDressingRoom().SetUnit(mCharacter.mKind, mSkin.mKind);
					camp.GetCamp().GetLocalDressingRoom().Show();
				}

				if(LocalPlayer.Instance.HasCharacter(mCharacter.mKind)) {
					if(mSkin.mKind == mCharacter.mDefaultSkin || LocalPlayer.Instance.GetCharacterSkinManager().GetSkin(mSkin.mKind) != null) {
						if(LocalPlayer.Instance.GetCharacterManager().GetCharacterSkin(mCharacter.mKind) != mSkin.mKind) {
							// The default skin is sent as INVALID_KIND. For example, choosing the
							// default while another skin is applied sends (character kind,
							// INVALID_KIND).
							RequestApplySkin(mCharacter.mKind, mSkin.mKind != mCharacter.mDefaultSkin ? mSkin.mKind : Defines.INVALID_KIND);
						}
					}
				}
			}
		}

        #endregion


        #region Private functions

        /// <summary>
        /// Rebuilds the name, stat bars, tooltip, skin-stat panel and unlock panel from mCharacter
        /// and mSkin. Both must be set, and Initialise must already have found every panel.
        /// </summary>
        protected void RefreshInfo() {
			AbilityData abilityData = AbilityDataManager.Instance.GetData(mCharacter.mAbility);

			// stat
			{
				string name = mCharacter.mName;
				// For a non-default skin, a space and the skin name (run through the skin-name
				// template) are appended to the character name.
				if(mSkin.mKind != mCharacter.mDefaultSkin) {
					name += TextDataManager.Instance.GetData(TextDefines.TEXT_SPACE);
					name += string.Format(TextDataManager.Instance.GetData(TextDefines.TEXT_CHARACTER_SKIN_NAME), mSkin.mName);
				}
				mName.text = name;

				for(ushort i = 0; i < mStatBar.Length; ++i) {
					// Bar width is full width times rating, and height is kept. For example, a
					// full width of 200 and a rating of 0.5 give 100. mStatRating needs at least
					// mStatBar.Length entries.
					mStatBar[i].rectTransform.sizeDelta = new Vector2(mStatBarWidth[i] * mCharacter.mStatRating[i], mStatBar[i].rectTransform.sizeDelta.y);
				}

				mTooltip.userData[StandardTooltip.DataTitle] = TextDataManager.Instance.GetData(Utility.GetCharacterClassName((CharacterClass)mCharacter.mClass), true);
				mTooltip.userData[StandardTooltip.DataDescription] = abilityData.mDescription;
			}

			// skin stat
			{
				if(mSkin.mKind != mCharacter.mDefaultSkin) {
					mSkinStatGroup.SetActive(true);

					string stat = string.Empty;
					for(ushort i = 0; i < mSkin.mStats.Length; ++i) {
						// Entries of type 0 are skipped. Every other entry becomes one "stat name
						// + value" line, and Trim then drops the final newline.
						if(mSkin.mStats[i].mType != 0) {
							stat += TextDataManager.Instance.GetData(Utility.GetStatName((ItemStat)mSkin.mStats[i].mType));
							stat += TextDataManager.Instance.GetData(TextDefines.TEXT_SPACE);
							stat += TextDataManager.Instance.GetData(TextDefines.TEXT_PLUS);
							stat += mSkin.mStats[i].mValue;
							stat += "\n";
						}
					}
					stat = stat.Trim();
					mSkinStat.text = stat;
				}
				else {
					mSkinStatGroup.SetActive(false);
				}
			}

			// unlock
			{
				bool ownedCharacter = LocalPlayer.Instance.HasCharacter(mCharacter.mKind);
				bool ownedSkin = mSkin.mKind == mCharacter.mDefaultSkin || LocalPlayer.Instance.GetCharacterSkinManager().GetSkin(mSkin.mKind) != null;

				// The panel shows while either the character or the skin is unowned. An unowned
				// character takes priority, so a skin cost is never shown for a character not yet
				// held.
				mUnlockGroup.SetActive(!ownedCharacter || !ownedSkin);

				if(!ownedCharacter) {
					// Both controls are hidden first so that only the branch for the unlock type
					// turns one back on. Types 1 and 2 differ only in the silver or gold icon and
					// show the button. Type 3 shows the description text instead.
					mButtonUnlock.gameObject.SetActive(false);
					mUnlockDescription.gameObject.SetActive(false);

					if(mCharacter.mUnlockType == 1) {
						mUnlockCurrency.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>(Utility.GetCurrencyIcon(CurrencyType.CRT_SILVER));
						// N0 adds digit grouping and drops decimals in the current culture, e.g.
						// 12500 becomes "12,500" in English cultures.
						mUnlockCost.text = mCharacter.mUnlockData.ToString("N0");
						List<Graphic> graphics = new List<Graphic>();
						graphics.Add(mUnlockCurrency);
						graphics.Add(mUnlockCost);
						// The icon and cost are re-centred after the cost text has changed width.
						Utility.CenterAlignGraphics(graphics, 3);
						
						mButtonUnlock.gameObject.SetActive(true);
					}
					else if(mCharacter.mUnlockType == 2) {
						mUnlockCurrency.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>(Utility.GetCurrencyIcon(CurrencyType.CRT_GOLD));
						mUnlockCost.text = mCharacter.mUnlockData.ToString("N0");
						List<Graphic> graphics = new List<Graphic>();
						graphics.Add(mUnlockCurrency);
						graphics.Add(mUnlockCost);
						Utility.CenterAlignGraphics(graphics, 3);

						mButtonUnlock.gameObject.SetActive(true);
					}
					else if(mCharacter.mUnlockType == 3) {
						mUnlockDescription.text = TextDataManager.Instance.GetData(15316);
						mUnlockDescription.gameObject.SetActive(true);
					}
				}
				else if(!ownedSkin) {
					mButtonUnlock.gameObject.SetActive(false);
					mUnlockDescription.gameObject.SetActive(false);

					if(mSkin.mUnlockType == 1) {
						mUnlockCurrency.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>(Utility.GetCurrencyIcon(CurrencyType.CRT_SILVER));
						mUnlockCost.text = mSkin.mUnlockData.ToString("N0");
						List<Graphic> graphics = new List<Graphic>();
						graphics.Add(mUnlockCurrency);
						graphics.Add(mUnlockCost);
						Utility.CenterAlignGraphics(graphics, 3);
						
						mButtonUnlock.gameObject.SetActive(true);
					}
					else if(mSkin.mUnlockType == 2) {
						mUnlockCurrency.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>(Utility.GetCurrencyIcon(CurrencyType.CRT_GOLD));
						mUnlockCost.text = mSkin.mUnlockData.ToString("N0");
						List<Graphic> graphics = new List<Graphic>();
						graphics.Add(mUnlockCurrency);
						graphics.Add(mUnlockCost);
						Utility.CenterAlignGraphics(graphics, 3);

						mButtonUnlock.gameObject.SetActive(true);
					}
				}
			}
		}

		/// <summary>
		/// Destroys the old rows, then creates one row per character in UnitDataManager's
		/// enumeration order. Rows stack downward 212 units apart: the first at y 0, the second at
		/// -212, the third at -424. The content size is not changed here.
		/// </summary>
		protected void RebuildItems() {
			foreach(Item i in mItems) {
				i.Destroy();
			}
			mItems.Clear();

			// items
			{
				float height = 0;
				float heightOffset = 0;

				foreach(var pair in UnitDataManager.Instance.GetDataList()) {
					if(mItems.Count > 0) {
						height -= 0;
					}

					Item item = new Item();
					item.Setup(mItemGroup, new Vector2(0, height), pair.Value);
					mItems.Add(item);
					if(pair.Value == mCharacter) {
						heightOffset = height;
					}

					height -= 212;
				}
			}
		}

		/// <summary>
		/// Highlights only the row whose data is the same reference as mCharacter.
		/// </summary>
		protected void RefreshItems() {
			foreach(Item item in mItems) {
				item.SetSelected(item.GetData() == mCharacter);
			}
		}

		/// <summary>
		/// Keeps only the skins whose mApplicable matches the current character and lays them out
		/// left to right 166 units apart. It then sizes the content to fit and scrolls so the
		/// selected skin is in view.
		/// </summary>
		protected void RebuildSkinItems() {
			foreach(ItemSkin i in mSkinItems) {
				i.Destroy();
			}
			mSkinItems.Clear();

			// items
			{
				List<CharacterSkinData> datas = new List<CharacterSkinData>();
				foreach(var pair in CharacterSkinDataManager.Instance.GetDataList()) {
					if(pair.Value.mApplicable == mCharacter.mKind) {
						datas.Add(pair.Value);
					}
				}

				float width = 0;
				float widthOffset = 0;

				foreach(var data in datas) {
					if(mSkinItems.Count > 0) {
						width += 0;
					}

					ItemSkin item = new ItemSkin();
					item.Setup(mSkinItemGroup, new Vector2(width, 0), data);
					mSkinItems.Add(item);
					if(data == mSkin) {
						widthOffset = width;
					}

					width += 166;
				}

				// Content width is the row count times 166. For example, 4 skins give 664.
				mSkinItemGroup.sizeDelta = new Vector2(Mathf.Abs(width), mSkinItemGroup.sizeDelta.y);
				mSkinItemFrame.horizontalNormalizedPosition = 0;
				// difference is how far the strip can scroll. For example, with content 664 and
				// viewport 400 it is 264. A selected skin at offset 166 gives a position of about
				// 0.63, and one at 332 is clamped to 1. When everything fits (difference of 0 or
				// less), the position stays 0.
				float difference = mSkinItemGroup.sizeDelta.x - mSkinItemFrame.viewport.rect.width;
				if(difference > 0.0f) {
					mSkinItemFrame.horizontalNormalizedPosition = Mathf.Clamp01(widthOffset / difference);
				}
			}
		}

		/// <summary>
		/// Refreshes each status line, then highlights the row whose data is the same reference as
		/// mSkin.
		/// </summary>
		protected void RefreshSkinItems() {
			foreach(ItemSkin item in mSkinItems) {
				item.Refresh();
				item.SetSelected(item.GetData() == mSkin);
			}
		}

		/// <summary>
		/// An unowned character means a character purchase; otherwise it is a skin purchase. The
		/// cost text joins a currency name and the N0 amount for unlock types 1 and 2, and the
		/// box's result is wired to the matching confirm handler.
		/// </summary>
		protected void HandleButtonUnlockClicked() {
			bool ownedCharacter = LocalPlayer.Instance.HasCharacter(mCharacter.mKind);
			if(!ownedCharacter) {
				string unlockCost = string.Empty;
				if(mCharacter.mUnlockType == 1) {
					unlockCost = string.Format(TextDataManager.Instance.GetData(TextDefines.TEXT_NAME_X_COUNT), TextDataManager.Instance.GetData(Utility.GetCurrencyName(CurrencyType.CRT_SILVER), true), mCharacter.mUnlockData.ToString("N0"));
				}
				else if(mCharacter.mUnlockType == 2) {
					unlockCost = string.Format(TextDataManager.Instance.GetData(TextDefines.TEXT_NAME_X_COUNT), TextDataManager.Instance.GetData(Utility.GetCurrencyName(CurrencyType.CRT_GOLD), true), mCharacter.mUnlockData.ToString("N0"));
				}

				string message = string.Format(TextDataManager.Instance.GetData(15302), unlockCost);
				Messagebox mb = MessageboxManager.Instance.Show(message, Messagebox.Buttons.None);
				mb.HandleResult += HandleCharacterPurchaseConfirm;
			}
			else {
				string unlockCost = string.Empty;
				if(mSkin.mUnlockType == 1) {
					unlockCost = string.Format(TextDataManager.Instance.GetData(TextDefines.TEXT_NAME_X_COUNT), TextDataManager.Instance.GetData(Utility.GetCurrencyName(CurrencyType.CRT_SILVER), true), mSkin.mUnlockData.ToString("N0"));
				}
				else if(mSkin.mUnlockType == 2) {
					unlockCost = string.Format(TextDataManager.Instance.GetData(TextDefines.TEXT_NAME_X_COUNT), TextDataManager.Instance.GetData(Utility.GetCurrencyName(CurrencyType.CRT_GOLD), true), mSkin.mUnlockData.ToString("N0"));
				}

				string message = string.Format(TextDataManager.Instance.GetData(15342), unlockCost);
				Messagebox mb = MessageboxManager.Instance.Show(message, Messagebox.Buttons.None);
				mb.HandleResult += HandleSkinPurchaseConfirm;
			}
		}

		/// <summary>
		/// Only OK goes ahead. For types 1 and 2, a short silver or gold balance shows a
		/// not-enough-money box and stops. Other types send the request without a balance check.
		/// mCharacter is read when the result arrives, not when the box was opened.
		/// </summary>
		protected void HandleCharacterPurchaseConfirm(Messagebox.Result res, object data) {
			if(res == Messagebox.Result.OK) {
				if(mCharacter.mUnlockType == 1) {
					if(LocalPlayer.Instance.GetMoney(CurrencyType.CRT_SILVER) < mCharacter.mUnlockData) {
						MessageboxManager.Instance.Show(string.Format(TextDataManager.Instance.GetData(TextDefines.TEXT_NOT_ENOUGH_MONEY), TextDataManager.Instance.GetData(Utility.GetCurrencyName(CurrencyType.CRT_SILVER), true)), Messagebox.Buttons.OK);
						return;
					}
				}
				else if(mCharacter.mUnlockType == 2) {
					if(LocalPlayer.Instance.GetMoney(CurrencyType.CRT_GOLD) < mCharacter.mUnlockData) {
						MessageboxManager.Instance.Show(string.Format(TextDataManager.Instance.GetData(TextDefines.TEXT_NOT_ENOUGH_MONEY), TextDataManager.Instance.GetData(Utility.GetCurrencyName(CurrencyType.CRT_GOLD), true)), Messagebox.Buttons.OK);
						return;
					}
				}

				RequestUnlockCharacter(mCharacter.mKind);
			}
		}

		/// <summary>
		/// Same flow as the character confirm, but it checks and unlocks mSkin as it is when the
		/// result arrives.
		/// </summary>
		protected void HandleSkinPurchaseConfirm(Messagebox.Result res, object data) {
			if(res == Messagebox.Result.OK) {
				if(mSkin.mUnlockType == 1) {
					if(LocalPlayer.Instance.GetMoney(CurrencyType.CRT_SILVER) < mSkin.mUnlockData) {
						MessageboxManager.Instance.Show(string.Format(TextDataManager.Instance.GetData(TextDefines.TEXT_NOT_ENOUGH_MONEY), TextDataManager.Instance.GetData(Utility.GetCurrencyName(CurrencyType.CRT_SILVER), true)), Messagebox.Buttons.OK);
						return;
					}
				}
				else if(mSkin.mUnlockType == 2) {
					if(LocalPlayer.Instance.GetMoney(CurrencyType.CRT_GOLD) < mSkin.mUnlockData) {
						MessageboxManager.Instance.Show(string.Format(TextDataManager.Instance.GetData(TextDefines.TEXT_NOT_ENOUGH_MONEY), TextDataManager.Instance.GetData(Utility.GetCurrencyName(CurrencyType.CRT_GOLD), true)), Messagebox.Buttons.OK);
						return;
					}
				}

				RequestUnlockSkin(mSkin.mKind);
			}
		}


        /// <summary>
        /// Every request helper follows the same order: push the ushort message id, push the
        /// fields, call UpdateHeader once all fields are in, then send Base through the world
        /// server proxy.
        /// </summary>
        public static void RequestSelectCharacter(uint character) {
            NetPacket packet = new NetPacket();

            packet.Push((ushort)NetMessage.MSG_CHARACTER_SELECT);
            {
                packet.Push(character);
            }
            packet.UpdateHeader();

            ServerProxyManager.Instance.GetWorldServerProxy().Send(packet.Base);
        }

        public static void RequestUnlockCharacter(uint character) {
            NetPacket packet = new NetPacket();

            packet.Push((ushort)NetMessage.MSG_CHARACTER_UNLOCK);
            {
                packet.Push(character);
            }
            packet.UpdateHeader();

            ServerProxyManager.Instance.GetWorldServerProxy().Send(packet.Base);
        }

		/// <summary>
		/// Pushes the character kind, then the skin kind. The skin is INVALID_KIND when the
		/// character's default skin is being applied.
		/// </summary>
		public static void RequestApplySkin(uint character, uint skin) {
			NetPacket packet = new NetPacket();

			packet.Push((ushort)NetMessage.MSG_CHARACTER_SKIN_APPLY);
			{
				packet.Push(character);
				packet.Push(skin);
			}
			packet.UpdateHeader();

			ServerProxyManager.Instance.GetWorldServerProxy().Send(packet.Base);
		}

		public static void RequestUnlockSkin(uint skin) {
			NetPacket packet = new NetPacket();

			packet.Push((ushort)NetMessage.MSG_CHARACTER_SKIN_UNLOCK);
			{
				packet.Push(skin);
			}
			packet.UpdateHeader();

			ServerProxyManager.Instance.GetWorldServerProxy().Send(packet.Base);
		}

        #endregion
    }
}
