/*
 * Shows a modal popup that lists the local player's badges for one slot of the current character,
 * shows details of the selected badge and offers actions on it. Initialise builds the window,
 * caches its widgets and reads the current character, and SetSlot must run next to fill the grid
 * and pick a default selection. Each grid tile is an Item that sends its clicks back through
 * GUISystem's lookup of this window to HandleItemClicked. Action buttons open other windows or
 * send server requests, and the public HandleBadge* methods redraw whichever parts a given kind of
 * badge change affects. mCharacter, mSlot and mBadge are state shared by every refresh and
 * handler.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

using System.Collections.Generic;

namespace CS
{
	/// <summary>
	/// The window's lifecycle is Initialise, then SetSlot, then any number of refreshes, with
	/// Destroy removing the whole instantiated hierarchy.
	/// </summary>
	public class GUIEntityBadgeSelect : GUIEntity, GUIEntity.IModal, GUIEntity.IPopup
	{
		// admin
		protected GameObject mWindow;

		// badge group
		protected GameObject mBadgeGroup;
		protected Text mName;
		protected RectTransform mRankGroup;
		protected Image[] mRankBG;
		protected Image[] mRank;
		protected Text mLevel;
		protected Image mBorder;
		protected Image mIcon;
		/// <summary>
		/// Sized once to Defines.BADGE_MAX_STATS, and RefreshSelected indexes the badge's stat
		/// array with this same bound, so that array must hold at least this many entries.
		/// </summary>
		protected Text[] mStat = new Text[Defines.BADGE_MAX_STATS];
		protected Text mAbilityTitle;
		protected Text mAbilityDescription;
		protected Text mSetTitle;
		protected Text mSetDescription;

		// buttons group
		protected GameObject mButtonsGroup;
		protected Button mButtonLevelUpgrade;
		protected Button mButtonRankUpgrade;
		protected Button mButtonReforge;
		protected Button mButtonSalvage;
		protected Button mButtonEquip;
		protected Button mButtonUnEquip;

		// items group
		protected GameObject mBadgesGroup;
		protected ScrollRect mItemFrame;
		protected RectTransform mItemGroup;
		/// <summary>
		/// Holds one tile per badge in the current slot, in sorted display order, and is emptied
		/// and refilled only by RebuildItems.
		/// </summary>
		protected List<Item> mItems = new List<Item>();

		// selection
		protected CharacterInstance mCharacter;
		/// <summary>
		/// Selects both which depot badges are listed and which character slot equip and unequip
		/// requests target.
		/// </summary>
		protected ushort mSlot;
		/// <summary>
		/// A null value means nothing is selected, and RefreshSelected then hides the detail panel.
		/// </summary>
		protected Badge mBadge;

		// item class
		public class Item
		{
			protected GameObject mGroup;
			protected Button mButton;
			protected Image mBackground;
			protected Image mBorder;
			protected Image mIcon;
			protected Text mLevel;
			protected Image[] mRankBG;
			protected Image[] mRank;
			protected GameObject mEquipped;
			protected GameObject mEquippedOther;
			protected Image mHighlighting;

			protected CharacterInstance mCharacter;
			protected Badge mBadge;
			protected bool mSelected;

			public Item()
			{
			}

			public void Setup (Transform parent, Vector2 location)
			{
				mGroup = GameObject.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("BadgeItem"));
				// Passing false keeps the prefab's local layout, so the anchoredPosition set next
				// is relative to the scroll content.
				mGroup.transform.SetParent(parent, false);
				(mGroup.transform as RectTransform).anchoredPosition = location;

				mButton = mGroup.transform.Find("Frame").GetComponent<Button>();
				mButton.gameObject.AddComponent<ButtonSoundHandler>();
				// Clicks are routed through the GUISystem lookup rather than a stored window
				// reference, so a tile does nothing when no badge select window is registered.
				mButton.onClick.AddListener(() => {
					HandleClicked();
				});
				// Hovering always shows the highlight, but pointer exit only hides it when the
				// tile is not selected, so the selection highlight survives a hover.
				mButton.gameObject.AddComponent<PointerEnterHandler>().handler.AddListener((PointerEventData eventData) => {
					HandlePointerEnter(eventData);
				});
				mButton.gameObject.AddComponent<PointerExitHandler>().handler.AddListener((PointerEventData eventData) => {
					HandlePointerExit(eventData);
				});

				Transform clipper = mGroup.transform.Find("Frame/Clipper");
				mBackground = clipper.Find("Background").GetComponent<Image>();
				mBorder = clipper.Find("Border").GetComponent<Image>();
				mIcon = clipper.Find("Icon").GetComponent<Image>();
				mLevel = clipper.Find("StatGroup/Level").GetComponent<Text>();
				// The prefab must contain children StarBG_0 up to BADGE_MAX_RANKS-1, each with a
				// Star child, or Find returns null and the GetComponent call throws.
				mRankBG = new Image[Defines.BADGE_MAX_RANKS];
				mRank = new Image[mRankBG.Length];
				for (ushort i = 0; i < mRankBG.Length; i ++){
					mRankBG[i] = clipper.Find("StatGroup/StarBG_" + i).GetComponent<Image>();
					mRank[i] = mRankBG[i].transform.Find("Star").GetComponent<Image>();
				}
				mEquipped = clipper.Find("Equipped").gameObject;
				mEquipped.transform.Find("Text").GetComponent<Text>().text = TextDataManager.Instance.GetData(15220u, true);
				mEquippedOther = clipper.Find("EquippedOther").gameObject;
				mEquippedOther.transform.Find("Text").GetComponent<Text>().text = TextDataManager.Instance.GetData(15221u, true);
				mHighlighting = mGroup.transform.Find("Highlighting").GetComponent<Image>();
			}

			public void Destroy ()
			{
				GameObject.Destroy(mGroup);
			}

			public Badge GetBadge ()
			{
				return mBadge;
			}

			public Vector2 GetLocation ()
			{
				return (mGroup.transform as RectTransform).anchoredPosition;
			}

			public void SetData (CharacterInstance character, Badge badge)
			{
				mCharacter = character;
				mBadge = badge;

				// Art and equip markers are refreshed separately so that an ownership change can
				// update only the markers through RefreshEquipped.
				Refresh();
				RefreshEquipped();
			}

			public void Refresh ()
			{
				// If the badge kind has no BadgeData, the tile keeps whatever it showed before.
				BadgeData badge = BadgeDataManager.Instance.GetData(mBadge.GetInstance().mStats.mKind);
				if (badge != null){
					mBackground.color = Utility.GetBadgeBackgroundColor((BadgeQuality)badge.mQuality);
					mBorder.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>(Utility.GetBadgeBorder(badge, mBadge.GetInstance().mStats.mRank));
					mIcon.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>(badge.mIcon);
					mLevel.text = string.Format(TextDataManager.Instance.GetData(TextDefines.TEXT_BADGE_LEVEL, true), mBadge.GetInstance().mStats.mLevel);
					// Star slots past the kind's max rank are hidden entirely. For example, with
					// max rank 3 and rank 1, slots 0 to 2 show a background and only slot 0 shows
					// a filled star.
					for (ushort i = 0; i < mRankBG.Length; i ++){
						mRankBG[i].enabled = i < badge.mMaxRank;
						mRank[i].enabled = i < mBadge.GetInstance().mStats.mRank;
					}
				}
			}

			public void RefreshEquipped ()
			{
				// IsBadgeEquipped returns the wearer as Key, or null when nobody wears the badge.
				// The three outcomes are worn by this window's character, worn by another
				// character, or free, and at most one marker is ever shown.
				KeyValuePair<CharacterInstance, ushort> equipped = LocalPlayer.Instance.GetCharacterManager().IsBadgeEquipped(mBadge.GetInstance().mID);
				if (equipped.Key != null){
					if (equipped.Key == mCharacter){
						mEquipped.SetActive(true);
						mEquippedOther.SetActive(false);
					}
					else {
						mEquipped.SetActive(false);
						mEquippedOther.SetActive(true);
					}
				}
				else {
					mEquipped.SetActive(false);
					mEquippedOther.SetActive(false);
				}
			}

			public void SetSelected (bool selected)
			{
				// The flag is remembered so that HandlePointerExit knows not to clear a selected
				// tile's highlight.
				mSelected = selected;
				SetHighlighting(mSelected);
			}

			protected void SetHighlighting (bool highlighting)
			{
				mHighlighting.enabled = highlighting;
			}

			protected void HandleClicked ()
			{
				GUIEntityBadgeSelect inst = GUISystem.Instance.GetEntity<GUIEntityBadgeSelect>();
				if (inst != null){
					inst.HandleItemClicked(mBadge);
				}
			}

			protected void HandlePointerEnter (PointerEventData eventData)
			{
				SetHighlighting(true);
			}

			protected void HandlePointerExit (PointerEventData eventData)
			{
				if (!mSelected){
					SetHighlighting(false);
				}
			}
		}

		public GUIEntityBadgeSelect()
		{
		}

		// initialise
		public override void Initialise ()
		{
			// admin
			mWindow = GameObject.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("BadgeSelect"));
			// Passing false keeps the window prefab's own layout under the GUI root.
			mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().gameObject.transform, false);
			mWindow.transform.Find("Panel/Background/Title").GetComponent<Text>().text = TextDataManager.Instance.GetData(15219u, true);

			Button buttonClose = mWindow.transform.Find("Panel/Background/ButtonClose").GetComponent<Button>();
			buttonClose.gameObject.AddComponent<ButtonSoundHandler>();
			buttonClose.onClick.AddListener(() => { HandleButtonCloseClicked(); });

			// badge group
			mBadgeGroup = mWindow.transform.Find("Panel/BadgeGroup").gameObject;
			mName = mBadgeGroup.transform.Find("Name").GetComponent<Text>();
			mRankGroup = mBadgeGroup.transform.Find("RankGroup") as RectTransform;
			// The detail panel uses the same star layout as the tiles: StarBG_i children, each
			// holding a Star image.
			mRankBG = new Image[Defines.BADGE_MAX_RANKS];
			mRank = new Image[mRankBG.Length];
			for (ushort i = 0; i < mRankBG.Length; i ++){
				mRankBG[i] = mRankGroup.Find("StarBG_" + i).GetComponent<Image>();
				mRank[i] = mRankBG[i].transform.Find("Star").GetComponent<Image>();
			}
			mLevel = mBadgeGroup.transform.Find("Level").GetComponent<Text>();
			// mBorder is the IconGroup image whose sprite shows the rank-dependent border, and the
			// badge icon is its child.
			mBorder = mBadgeGroup.transform.Find("IconGroup").GetComponent<Image>();
			mIcon = mBorder.transform.Find("Icon").GetComponent<Image>();
			for (ushort i = 0; i < mStat.Length; i ++){
				mStat[i] = mBadgeGroup.transform.Find("StatGroup/Stat_" + i).GetComponent<Text>();
			}
			mAbilityTitle = mBadgeGroup.transform.Find("StatGroup/Ability/Title").GetComponent<Text>();
			mAbilityDescription = mBadgeGroup.transform.Find("StatGroup/Ability/Ability").GetComponent<Text>();
			mSetTitle = mBadgeGroup.transform.Find("StatGroup/Set/Title").GetComponent<Text>();
			mSetDescription = mBadgeGroup.transform.Find("StatGroup/Set/Description").GetComponent<Text>();

			// buttons group
			mButtonsGroup = mWindow.transform.Find("Panel/ButtonsGroup").gameObject;
			mButtonLevelUpgrade = mButtonsGroup.transform.Find("ButtonLevelUpgrade").GetComponent<Button>();
			// AssembleStandardButton sets up each action button with its label, and each button
			// then gets its own click handler.
			Utility.AssembleStandardButton(mButtonLevelUpgrade, TextDataManager.Instance.GetData(15222u, true));
			mButtonLevelUpgrade.onClick.AddListener(() => { HandleButtonLevelUpgradeClicked(); });
			mButtonRankUpgrade = mButtonsGroup.transform.Find("ButtonRankUpgrade").GetComponent<Button>();
			Utility.AssembleStandardButton(mButtonRankUpgrade, TextDataManager.Instance.GetData(15223u, true));
			mButtonRankUpgrade.onClick.AddListener(() => {	HandleButtonRankUpgradeClicked(); });
			mButtonReforge = mButtonsGroup.transform.Find("ButtonReforge").GetComponent<Button>();
			Utility.AssembleStandardButton(mButtonReforge, TextDataManager.Instance.GetData(15224u, true));
			mButtonReforge.onClick.AddListener(() => {	HandleButtonReforgeClicked(); });
			mButtonSalvage = mButtonsGroup.transform.Find("ButtonSalvage").GetComponent<Button>();
			Utility.AssembleStandardButton(mButtonSalvage, TextDataManager.Instance.GetData(15225u, true));
			mButtonSalvage.onClick.AddListener(() => {	HandleButtonSalvageClicked(); });
			mButtonEquip = mButtonsGroup.transform.Find("ButtonEquip").GetComponent<Button>();
			Utility.AssembleStandardButton(mButtonEquip, TextDataManager.Instance.GetData(15226u, true));
			mButtonEquip.onClick.AddListener(() => {	HandleButtonEquipClicked(); });
			mButtonUnEquip = mButtonsGroup.transform.Find("ButtonUnEquip").GetComponent<Button>();
			Utility.AssembleStandardButton(mButtonUnEquip, TextDataManager.Instance.GetData(15227u, true));
			mButtonUnEquip.onClick.AddListener(() => {	HandleButtonUnEquipClicked(); });

			// item group
			mBadgesGroup = mWindow.transform.Find("Panel/BadgesGroup").gameObject;
			mItemFrame = mBadgesGroup.transform.Find("Scroll View").GetComponent<ScrollRect>();
			// This content RectTransform is the parent of every tile, and RebuildItems sets its
			// height to fit the rows.
			mItemGroup = mItemFrame.transform.Find("Viewport/Content") as RectTransform;

			// selection
			mCharacter = LocalPlayer.Instance.GetCharacterManager().GetCharacter(LocalPlayer.Instance.GetPlayerInfo().mCharacter);
		}

		// destroy
		public override void Destroy ()
		{
			// Tiles are children of the window, so destroying the window removes them as well.
			GameObject.Destroy(mWindow);
		}

		// update
		public override void Update (float deltaTime)
		{
		}

		/// <summary>
		/// Call this after Initialise. RebuildItems must come before PickBadge, because PickBadge
		/// falls back to the tiles in mItems, and passing true scrolls the grid to the picked
		/// badge.
		/// </summary>
		public void SetSlot (ushort slot)
		{
			mSlot = slot;
			RebuildItems();

			mBadge = PickBadge();
			RefreshSelected();
			RefreshItemsSelected(true);
		}

		/// <summary>
		/// Passing false keeps the scroll position where the user left it.
		/// </summary>
		public void HandleItemClicked (Badge badge)
		{
			mBadge = badge;
			RefreshSelected();
			RefreshItemsSelected(false);
		}

		public void HandleBadgeLevelUpgrade ()
		{
			// Sorting uses only quality and kind, so a level change cannot reorder the grid, and
			// refreshing the existing tiles is enough.
			RefreshSelected();
			RefreshItems();
		}

		public void HandleBadgeRankUpgrade ()
		{
			// Rank changes the stars and border but not the sort keys, so the tiles are refreshed
			// in place.
			RefreshSelected();
			RefreshItems();
		}

		public void HandleBadgeReforge ()
		{
			// Only the detail panel is redrawn here, and the tiles keep their current art.
			RefreshSelected();
		}

		public void HandleBadgeSalvage ()
		{
			// A salvaged badge leaves the depot list, so the grid is rebuilt and the selection is
			// picked again, the same way SetSlot does it.
			RebuildItems();
			mBadge = PickBadge();
			RefreshSelected();
			RefreshItemsSelected(true);
		}

		public void HandleBadgeSelect ()
		{
			// After an equip change, the Equip and UnEquip buttons and every tile's equipped
			// marker are updated.
			RefreshSelected();
			RefreshItemsEquipped();
		}

		protected void RefreshSelected ()
		{
			if (mBadge != null){
				BadgeData badge = BadgeDataManager.Instance.GetData(mBadge.GetInstance().mStats.mKind);
				BadgeAbilityData ability = BadgeAbilityDataManager.Instance.GetData(mBadge.GetInstance().mStats.mAbility);
				BadgeSetData set = BadgeSetDataManager.Instance.GetData(badge.mSet);

				mBadgeGroup.SetActive(true);
				mName.text = badge.mName;
				mLevel.text = string.Format(TextDataManager.Instance.GetData(TextDefines.TEXT_BADGE_LEVEL, true), mBadge.GetInstance().mStats.mLevel);

				// The stars sit 5 units to the right of the name's preferred width, which depends
				// on the text set just above. For example, a name at x 10 with width 120 places
				// the stars at x 135.
				mRankGroup.anchoredPosition = new Vector2(mName.rectTransform.anchoredPosition.x + mName.preferredWidth + 5.0f, mRankGroup.anchoredPosition.y);
				for (ushort i = 0; i < mRankBG.Length; i ++){
					mRankBG[i].enabled = i < badge.mMaxRank;
					mRank[i].enabled = i < mBadge.GetInstance().mStats.mRank;
				}

				mBorder.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>(Utility.GetBadgeBorder(badge, mBadge.GetInstance().mStats.mRank));
				mIcon.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>(badge.mIcon);

				for (ushort i = 0; i < mStat.Length; i ++){
					// A stat type of 0 marks an empty stat slot, which is blanked. Other stats are
					// formatted from the stat type and the badge level rather than from a stored
					// value.
					if (mBadge.GetInstance().mStats.mStat[i].mType != 0){
						string name = Utility.GetBadgeStatName((BadgeStat)mBadge.GetInstance().mStats.mStat[i].mType);
						string stat = BadgeStatDataManager.Instance.FormatStat((BadgeStat)mBadge.GetInstance().mStats.mStat[i].mType, mBadge.GetInstance().mStats.mLevel);
						mStat[i].text = string.Format(TextDataManager.Instance.GetData(TextDefines.TEXT_BADGE_STAT, true), name, stat);
					}
					else {
						mStat[i].text = string.Empty;
					}
				}
				mAbilityTitle.text = string.Format(TextDataManager.Instance.GetData(TextDefines.TEXT_BADGE_ABILITY, true), string.Empty);
				mAbilityDescription.text = Utility.GetBadgeAbilityDescription(ability, mBadge.GetInstance().mStats.mRank);

				mSetTitle.text = TextDataManager.Instance.GetData(TextDefines.TEXT_BADGE_SET, true);
				mSetDescription.text = set.mDescription;

				// UnEquip shows only when this character wears the badge, and Equip is derived
				// from UnEquip's activeSelf, so UnEquip must be set first. A badge worn by another
				// character still shows Equip, whose handler then rejects it.
				KeyValuePair<CharacterInstance, ushort> equipped = LocalPlayer.Instance.GetCharacterManager().IsBadgeEquipped(mBadge.GetInstance().mID);
				mButtonUnEquip.gameObject.SetActive(equipped.Key == mCharacter);
				mButtonEquip.gameObject.SetActive(!mButtonUnEquip.gameObject.activeSelf);
			}
			else {
				// With no selection, Equip stays visible, but its handler does nothing while
				// mBadge is null.
				mBadgeGroup.SetActive(false);
				mButtonUnEquip.gameObject.SetActive(false);
				mButtonEquip.gameObject.SetActive(!mButtonUnEquip.gameObject.activeSelf);
			}
		}

		/// <summary>
		/// Old tiles are destroyed before new ones are created, so there are never duplicate tiles
		/// for a badge.
		/// </summary>
		protected void RebuildItems ()
		{
			// clear
			foreach (var item in mItems){
				item.Destroy();
			}
			mItems.Clear();

			// grab badges
			List<Badge> badges = LocalPlayer.Instance.GetDepot().GetBadgesBySlot(mSlot);
			badges.Sort(delegate(Badge a, Badge b) {
				BadgeData aData = BadgeDataManager.Instance.GetData(a.GetInstance().mStats.mKind);
				BadgeData bData = BadgeDataManager.Instance.GetData(b.GetInstance().mStats.mKind);

				// first sort by quality
				if (aData.mQuality != bData.mQuality){
					// Badges with higher quality come first. For example, with a at quality 3 and
					// b at quality 1, the result is 1-3=-2, so a sorts before b. Ties then put the
					// higher kind first.
					return (int)bData.mQuality - (int)aData.mQuality;
				}

				// secondly sort by kind
				return (int)bData.mKind - (int)aData.mKind;
			});

			// assemble items
			float i = 0.0f, j = 0.0f;
			foreach (var badge in badges){
				var item = new Item();
				item.Setup(mItemGroup, new Vector2(i, j));
				item.SetData(mCharacter, badge);
				mItems.Add(item);

				// Tiles are 142 units apart, and a row wraps once x reaches 710, giving five per
				// row at x 0, 142, 284, 426 and 568.
				i += 142.0f;
				if (i >= 710.0f){
					i = 0.0f; j -= 142.0f;
				}
			}
			// The height is the number of full rows times 142, plus one row if the last row is
			// partial. For example, 7 badges end at j -142 and i 284, giving 284. No badges give
			// 0.
			mItemGroup.sizeDelta = new Vector2(mItemGroup.sizeDelta.x, Mathf.Abs(j) + ((i > 0.0f) ? 142.0f : 0.0f));
			// Setting 1 scrolls the rebuilt list to the top.
			mItemFrame.verticalNormalizedPosition = 1.0f;
		}

		protected void RefreshItems ()
		{
			foreach (var item in mItems)
			{
				item.Refresh();
			}
		}

		protected void RefreshItemsSelected (bool adjustViewPoint)
		{
			float viewLocationY = 0.0f;
			foreach (var item in mItems)
			{
				// Matching uses reference equality on Badge objects, and the position of the
				// matching tile is kept for scrolling.
				bool selected = item.GetBadge() == mBadge;
				item.SetSelected(selected);

				if (selected){
					Vector2 location = item.GetLocation();
					viewLocationY = location.y;
				}
			}

			// move scroll view
			if (adjustViewPoint){
				float viewPoint = 0.0f;
				// A normalized position of 1 is the top of the list. For example, with content
				// 568, viewport 300 and a tile at y -142, the value is 1-142/268, about 0.47. With
				// no match, y stays 0 and the view goes to the top. If the content fits inside the
				// viewport, 0 is used.
				float maxHeight = mItemGroup.sizeDelta.y - mItemFrame.viewport.rect.height;
				if (maxHeight > 0.0f){
					viewPoint = 1.0f - Mathf.Clamp01(Mathf.Abs(viewLocationY) / maxHeight);
				}
				mItemFrame.verticalNormalizedPosition = viewPoint;
			}
		}

		protected void RefreshItemsEquipped ()
		{
			foreach (var item in mItems)
			{
				item.RefreshEquipped();
			}
		}

		#region - event handler -

		protected void HandleButtonCloseClicked ()
		{
			// Closing removes this entity through GUISystem, which handles its teardown.
			GUISystem.Instance.RemoveEntity<GUIEntityBadgeSelect>();
		}

		protected void HandleButtonLevelUpgradeClicked ()
		{
			if (mBadge != null){
				// Opens the level upgrade window for the selected badge, and skips the SetBadge
				// call if AddEntity returns null.
				var inst = GUISystem.Instance.AddEntity<GUIEntityBadgeLevelUpgrade>();
				if (inst != null){
					inst.SetBadge(mBadge);
				}
			}
		}

		protected void HandleButtonRankUpgradeClicked ()
		{
			if (mBadge != null){
				// The checks run in order: badge data exists, the badge is below max rank, its
				// level has reached the cap for its current rank, and an upgrade entry exists for
				// its quality, slot and next rank. The first and last failures return silently,
				// while the other two pop a system message.
				BadgeData badge = BadgeDataManager.Instance.GetData(mBadge.GetInstance().mStats.mKind);
				if (badge == null){
					return;
				}

				// max rank
				if (mBadge.GetInstance().mStats.mRank >= badge.mMaxRank){
					var system = GUISystem.Instance.GetEntity<GUIEntitySystemMessage>();
					if (system != null){
						system.Pop(TextDataManager.Instance.GetData(15228u, true), Defines.SystemMessageNormal, true);
					}
					return;
				}

				// level too low
				if (mBadge.GetInstance().mStats.mLevel < Utility.GetBadgeMaxLevel(mBadge.GetInstance().mStats.mRank)){
					var system = GUISystem.Instance.GetEntity<GUIEntitySystemMessage>();
					if (system != null){
						system.Pop(TextDataManager.Instance.GetData(15229u, true), Defines.SystemMessageNormal, true);
					}
					return;
				}

				ushort targetRank = (ushort)(mBadge.GetInstance().mStats.mRank + 1);
				BadgeRankUpgradeData rankUpgrade = BadgeRankUpgradeDataManager.Instance.GetData(badge.mQuality, badge.mSlot, targetRank);
				if (rankUpgrade == null){
					return;
				}

				var inst = GUISystem.Instance.AddEntity<GUIEntityBadgeRankUpgrade>();
				if (inst != null){
					inst.SetBadge(mBadge);
				}
			}
		}

		protected void HandleButtonReforgeClicked ()
		{
			if (mBadge != null){
				// The cost is formatted with the N0 format, which adds thousands separators, and
				// the player's answer arrives in HandleReforgeConfirm.
				string message = string.Format(TextDataManager.Instance.GetData(15230u, true), string.Format(TextDataManager.Instance.GetData(TextDefines.TEXT_NAME_X_COUNT, true), TextDataManager.Instance.GetData(Utility.GetCurrencyName(CurrencyType.CRT_GOLD), true), Defines.BADGE_REFORGE_COST.ToString("N0")));
				Messagebox msg = MessageboxManager.Instance.Show(message, Messagebox.Buttons.None);
				msg.HandleResult += HandleReforgeConfirm;
			}
		}

		protected void HandleReforgeConfirm (Messagebox.Result res, object data)
		{
			if (res == Messagebox.Result.OK){
				// Gold is checked on the client before sending. The request uses mBadge as it is
				// when the player answers, not as it was when the prompt opened.
				if (LocalPlayer.Instance.GetMoney(CurrencyType.CRT_GOLD) < Defines.BADGE_REFORGE_COST){
					MessageboxManager.Instance.Show(string.Format(TextDataManager.Instance.GetData(TextDefines.TEXT_NOT_ENOUGH_MONEY, true), TextDataManager.Instance.GetData(Utility.GetCurrencyName(CurrencyType.CRT_GOLD), true)), Messagebox.Buttons.OK);
					return;
				}

				GUIEntityBadgeReforge.RequestBadgeReforge(mBadge.GetInstance().mID);
			}
		}

		protected void HandleButtonSalvageClicked ()
		{
			if (mBadge != null){
				// check equipment
				var character = LocalPlayer.Instance.GetCharacterManager().IsBadgeEquipped(mBadge.GetInstance().mID);
				// A badge worn by any character cannot be salvaged, and a system message is shown
				// instead.
				if (character.Key != null){
					var system = GUISystem.Instance.GetEntity<GUIEntitySystemMessage>();
					if (system != null){
						system.Pop(TextDataManager.Instance.GetData(15232u, true), Defines.SystemMessageNormal, true);
					}
					return;
				}

				var inst = GUISystem.Instance.OpenEntity<GUIEntityBadgeSalvage>();
				if (inst != null){
					inst.SetBadge(mBadge);
				}
			}
		}

		protected void HandleButtonEquipClicked ()
		{
			if (mBadge != null){
				KeyValuePair<CharacterInstance, ushort> character = LocalPlayer.Instance.GetCharacterManager().IsBadgeEquipped(mBadge.GetInstance().mID);
				// A badge already worn by anyone, including this character, is refused. Otherwise
				// the request is sent, and the view only changes when HandleBadgeSelect runs.
				if (character.Key != null){
					var system = GUISystem.Instance.GetEntity<GUIEntitySystemMessage>();
					if (system != null){
						system.Pop(TextDataManager.Instance.GetData(15233u, true), Defines.SystemMessageNormal, true);
					}
					return;
				}

				RequestSelectBadge(mCharacter.mKind, mSlot, mBadge.GetInstance().mID);
			}
		}

		protected void HandleButtonUnEquipClicked ()
		{
			if (mBadge != null){
				KeyValuePair<CharacterInstance, ushort> character = LocalPlayer.Instance.GetCharacterManager().IsBadgeEquipped(mBadge.GetInstance().mID);
				if (character.Key == mCharacter){
					// Sending Defines.INVALID_ID as the badge clears the slot, and this only
					// happens when this character is the wearer.
					RequestSelectBadge(mCharacter.mKind, mSlot, Defines.INVALID_ID);
				}
			}
		}

		#endregion

		#region - helper -

		protected Badge PickBadge ()
		{
			// The badge currently equipped in this character's slot comes first, so mSlot must be
			// a valid index into mBadges.
			Badge badge = LocalPlayer.Instance.GetDepot().GetBadge(mCharacter.mBadges[mSlot]);
			if (badge == null){
				// Next is the first tile, in sorted order, whose badge nobody wears.
				foreach (var item in mItems)
				{
					if (LocalPlayer.Instance.GetCharacterManager().IsBadgeEquipped(item.GetBadge().GetInstance().mID).Key == null){
						badge = item.GetBadge();
						break;
					}
				}
			}
			
			// couldnt find in depot
			if (badge == null){
				// Last comes the first tile even if it is worn, and the result is null only when
				// the slot has no badges.
				foreach (var item in mItems){
					badge = item.GetBadge();
					break;
				}
			}

			return badge;
		}

		#endregion

		public static void RequestSelectBadge (uint character, ushort slot, uint badge)
		{
			// The fields are pushed in a fixed order: a ushort command value, the character kind,
			// a fixed ushort value, the slot, and the badge id. UpdateHeader is called after all
			// the pushes.
			NetPacket req = new NetPacket();
			req.Push((ushort)194);
			req.Push(character);
			req.Push((ushort)1);
			req.Push(slot);
			req.Push(badge);
			req.UpdateHeader();
			// The request is sent and nothing here waits for a reply.
			ServerProxyManager.Instance.GetWorldServerProxy().Send(req.Base);
		}
	}
}
