/*
 * A Unity window where the player picks amounts of three material currencies and sends a request
 * to raise a badge's level. Initialise builds the widgets from a prefab. SetBadge stores the
 * badge, picks materials automatically, works out the level the badge would reach and redraws.
 * Each material row's plus and minus buttons find the open window through GUISystem and call
 * HandleMaterialAdd or HandleMaterialMinus, which change mUpgradeMaterials and repeat that
 * calculation. The upgrade button checks the player's state, then sends the badge ID and every
 * non-zero material count to the world server. Initialise must run before SetBadge, and SetBadge
 * before any handler, since they all read the widgets and mBadge.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System;
using System.Collections.Generic;

namespace CS
{
	public class GUIEntityBadgeLevelUpgrade : GUIEntity
	{
		/// <summary>
		/// One material row of the window, tied to a slot of Materials by its index; it keeps no
		/// reference to the window and looks it up on each click.
		/// </summary>
		public class ItemMaterial
		{
			protected RectTransform	mGroup;
			
			protected TooltipTrigger mTooltip;
			
			protected Image		mIcon;
			protected Text		mCount;
			
			/// <summary>
			/// Index into both Materials and the window's mUpgradeMaterials; set only by Setup.
			/// </summary>
			protected ushort	mIdx;

			public ItemMaterial() {}

			/// <summary>
			/// Expects the children Icon, Icon/Frame/Background/Icon, CountGroup/Count,
			/// CountGroup/ButtonMinus and CountGroup/ButtonAdd under group; a missing one makes
			/// Find return null and the next member access throws. Each call adds another
			/// TooltipTrigger and another pair of click listeners, so it is meant to run once per
			/// row.
			/// </summary>
			public void Setup(RectTransform group, ushort idx)
			{
				mIdx = idx;

				mGroup = group;

				mTooltip	= mGroup.Find("Icon").gameObject.AddComponent<TooltipTrigger>();
				mTooltip.tooltipName	= StandardTooltip.Name;

				mIcon		= mGroup.Find("Icon/Frame/Background/Icon").GetComponent<Image>();
				mCount		= mGroup.Find("CountGroup/Count").GetComponent<Text>();

				Button buttonMinus = mGroup.Find("CountGroup/ButtonMinus").GetComponent<Button>();
				buttonMinus.gameObject.AddComponent<ButtonSoundHandler>();
				buttonMinus.onClick.AddListener(HandleButtonMinusClicked);

				Button buttonAdd = mGroup.Find("CountGroup/ButtonAdd").GetComponent<Button>();
				buttonAdd.gameObject.AddComponent<ButtonSoundHandler>();
				buttonAdd.onClick.AddListener(HandleButtonAddClicked);

				mTooltip.userData[StandardTooltip.DataTitle]		= TextDataManager.Instance.GetData(Utility.GetCurrencyName(Materials[mIdx]), true);
				mTooltip.userData[StandardTooltip.DataDescription]	= TextDataManager.Instance.GetData(Utility.GetCurrencyDescription(Materials[mIdx]), true);

				mIcon.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>(Utility.GetCurrencyIcon(Materials[mIdx]));
			}

			/// <summary>
			/// Shows the selected amount over the amount owned, which is read fresh on each call;
			/// for example, 3 selected with 1200 owned shows "3/1,200", with the group separator
			/// taken from the current culture by the N0 format.
			/// </summary>
			public void SetAmount(long amount)
			{
				long money = LocalPlayer.Instance.GetMoney(Materials[mIdx]);
				mCount.text = string.Format("{0}/{1}", amount.ToString("N0"), money.ToString("N0"));
			}


			/// <summary>
			/// If the window is no longer registered, the click does nothing.
			/// </summary>
			protected void HandleButtonMinusClicked()
			{
				GUIEntityBadgeLevelUpgrade guiEntity = GUISystem.Instance.GetEntity<GUIEntityBadgeLevelUpgrade>();
				if (guiEntity == null) return;
				guiEntity.HandleMaterialMinus(mIdx);
			}

			protected void HandleButtonAddClicked()
			{
				GUIEntityBadgeLevelUpgrade guiEntity = GUISystem.Instance.GetEntity<GUIEntityBadgeLevelUpgrade>();
				if (guiEntity == null) return;
				guiEntity.HandleMaterialAdd(mIdx);
			}
		}

		/// <summary>
		/// This order sets the slot index used by mMaterials, mUpgradeMaterials and the prefab
		/// children Material_0 to Material_2, and it is the order in which AutoPickMaterials spends
		/// materials.
		/// </summary>
		public static CurrencyType[] Materials = new CurrencyType[] 
		{
			CurrencyType.CRT_BADGE_LEVEL_UPGRADE_MATERIAL_0,
			CurrencyType.CRT_BADGE_LEVEL_UPGRADE_MATERIAL_1,
			CurrencyType.CRT_BADGE_LEVEL_UPGRADE_MATERIAL_2
		};

		protected GameObject	mWindow;
		
		protected Text			mName;

		protected RectTransform	mRankGroup;
		protected Image[]		mRankBG;
		protected Image[]		mRank;

		protected Text			mLevel;

		protected Image			mBorder;
		protected Image			mIcon;
		
		protected Text			mCurrenctLevel;
		protected Text			mDestLevel;
		protected Text			mExperience;
		protected Text			mExperienceOverflow;
		
		protected Image			mExperienceBar;
		protected Image			mDestExperienceBar;
		/// <summary>
		/// Full bar width read from the prefab in Initialise; both bars are later sized as a
		/// fraction of it.
		/// </summary>
		protected float			mExperienceBarWidth;

		protected Text[]		mStat = new Text[Defines.BADGE_MAX_STATS];

		protected Text				mCostTitle;
		protected Image				mCostCurrency;
		protected Text				mCost;

		protected ItemMaterial[]	mMaterials = new ItemMaterial[Materials.Length];

		protected Badge				mBadge;

		/// <summary>
		/// Level and leftover experience the badge would have if the selected materials were used;
		/// written by CalcDestExperience and read by RefreshInfo.
		/// </summary>
		protected ushort			mBadgeDestLevel;
		protected long				mBadgeDestExperience;

		/// <summary>
		/// Selected count per material slot; mUpgradeMoney is the silver cost of that selection,
		/// also set by CalcDestExperience.
		/// </summary>
		protected long[]			mUpgradeMaterials = new long[Materials.Length];
		protected long				mUpgradeMoney;

		public GUIEntityBadgeLevelUpgrade() {}

		/// <summary>
		/// Creates the window under the GUI root and resolves its child widgets by path; labels
		/// come from numeric text IDs.
		/// </summary>
		public override void Initialise()
		{
			mWindow = GameObject.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("BadgeLevelUpgrade"));
			mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);

			Transform title = mWindow.transform.Find("Panel/Background/Title");
			Text tName = title.GetComponent<Text>();
			tName.text = TextDataManager.Instance.GetData(15238, true);

			Button buttonClose = mWindow.transform.Find("Panel/Background/ButtonClose").GetComponent<Button>();
			buttonClose.gameObject.AddComponent<ButtonSoundHandler>();
			buttonClose.onClick.AddListener(HandleButtonCloseClicked);

			Button buttonLevelUpgrade = mWindow.transform.Find("Panel/ButtonLevelUpgrade").GetComponent<Button>();
			Utility.AssembleStandardButton(buttonLevelUpgrade, TextDataManager.Instance.GetData(15242, true));
			buttonLevelUpgrade.onClick.AddListener(HandleButtonLevelUpgradeClicked);

			Button buttonCancel = mWindow.transform.Find("Panel/ButtonCancel").GetComponent<Button>();
			Utility.AssembleStandardButton(buttonCancel, TextDataManager.Instance.GetData(TextDefines.TEXT_CANCEL, true));
			buttonCancel.onClick.AddListener(HandleButtonCancelClicked);

			Transform badge = mWindow.transform.Find("Panel/BadgeGroup");
			mName = badge.transform.Find("Name").GetComponent<Text>();

			mRankGroup = badge.transform.Find("RankGroup") as RectTransform;
			mRankBG = new Image[Defines.BADGE_MAX_RANKS];
			mRank = new Image[mRankBG.Length];

			for (ushort i = 0; i < mRankBG.Length; ++i)
			{
				mRankBG[i] = mRankGroup.Find(string.Format("StarBG_{0}", i)).GetComponent<Image>();
				mRank[i] = mRankBG[i].transform.Find("Star").GetComponent<Image>();
			}

			mLevel = badge.transform.Find("Level").GetComponent<Text>();

			mBorder	= badge.transform.Find("IconGroup").GetComponent<Image>();
			mIcon		= mBorder.transform.Find("Icon").GetComponent<Image>();
			
			Transform e = badge.Find("ExperienceGroup");
			mCurrenctLevel					= e.Find("Level").GetComponent<Text>();
			mDestLevel						= e.Find("NextLevel").GetComponent<Text>();
			mExperience					= e.Find("Experience").GetComponent<Text>();

			mExperienceOverflow					= e.Find("Overflow").GetComponent<Text>();
			mExperienceOverflow.text			= TextDataManager.Instance.GetData(15239, true);

			Transform g = e.Find("ExperienceBarGroup");
			mExperienceBar = g.Find("Bar").GetComponent<Image>();
			mDestExperienceBar = g.Find("NextBar").GetComponent<Image>();
			mExperienceBarWidth		= mExperienceBar.rectTransform.sizeDelta.x;

			for (ushort i = 0; i < mStat.Length; ++i)
			{
				mStat[i] = badge.transform.Find("StatGroup/Stat_" + i).GetComponent<Text>();
			}

			Transform materialGroup = mWindow.transform.Find("Panel/MaterialGroup");
			
			mCostTitle = materialGroup.transform.Find("Title").GetComponent<Text>();
			mCostTitle.text			= TextDataManager.Instance.GetData(15240, true);
			
			// Row i is bound to the child Material_i and to Materials[i].
			for (ushort i = 0; i < mMaterials.Length; ++i)
			{
				mMaterials[i] = new ItemMaterial();
				mMaterials[i].Setup(materialGroup.Find("Material_" + i) as RectTransform, i);
			}

			Transform costGroup = materialGroup.Find("CostGroup");
			
			mCostTitle = costGroup.transform.Find("CostTitle").GetComponent<Text>();
			mCostTitle.text			= TextDataManager.Instance.GetData(15241, true);

			mCostCurrency = costGroup.transform.Find("CostCurrency").GetComponent<Image>();
			mCostCurrency.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>(Utility.GetCurrencyIcon(CurrencyType.CRT_SILVER));
			
			mCost		= costGroup.Find("Cost").GetComponent<Text>();
		}

		public override void Destroy()
		{
			GameObject.Destroy(mWindow);
		}

		public override void Update (float deltaTime)
		{

		}

		/// <summary>
		/// Replaces any manual selection with an automatic one. The order matters:
		/// AutoPickMaterials sets the counts, CalcDestExperience derives cost and destination level
		/// from them, and the two refreshes display those results.
		/// </summary>
		public void SetBadge(Badge badge)
		{
			mBadge = badge;

			AutoPickMaterials();
			CalcDestExperience();
			RefreshInfo();
			RefreshMaterial();
		}

		/// <summary>
		/// Counts never go below zero.
		/// </summary>
		public void HandleMaterialMinus(ushort idx)
		{
			if (mUpgradeMaterials[idx] <= 0)
				return;
			
			mUpgradeMaterials[idx] -= 1;
			
			CalcDestExperience();
			RefreshInfo();
			RefreshMaterial();
		}
		
		/// <summary>
		/// Refused when the selection already equals what the player owns, or when the selected
		/// experience already meets the remaining capacity. The check comes before the increment,
		/// so the selection can pass the capacity by up to one material's worth: with capacity 250
		/// and 100 per material, adds at 0, 100 and 200 are accepted, reaching 300, and the next is
		/// refused with a message.
		/// </summary>
		public void HandleMaterialAdd(ushort idx)
		{
			if (mUpgradeMaterials[idx] >= LocalPlayer.Instance.GetMoney(Materials[idx]))
				return;

			long capacity = GetExperienceCapacity();
			long experiences = GetMaterialExperiences(mUpgradeMaterials);
			if (experiences >= capacity)
			{
				GUIEntitySystemMessage sentity = GUISystem.Instance.GetEntity<GUIEntitySystemMessage>();
				if (sentity != null)
				{
					sentity.Pop(TextDataManager.Instance.GetData(15231, true), Defines.SystemMessageNormal, true);
				}
				return;
			}

			mUpgradeMaterials[idx] += 1;

			CalcDestExperience();
			RefreshInfo();
			RefreshMaterial();
		}

		/// <summary>
		/// Redoes the automatic pick from the badge's current stats, in the same order as SetBadge
		/// but keeping the same badge.
		/// </summary>
		public void HandleBadgeLevelUpgrade()
		{
			AutoPickMaterials();
			CalcDestExperience();
			RefreshInfo();
			RefreshMaterial();
		}

		protected void RefreshInfo()
		{
			BadgeData data = BadgeDataManager.Instance.GetData(mBadge.GetInstance().mStats.mKind);
			mName.text			= data.mName;

			mLevel.text		= string.Format(TextDataManager.Instance.GetData(TextDefines.TEXT_BADGE_LEVEL, true),
				mBadge.GetInstance().mStats.mLevel.ToString() + "/" + Utility.GetBadgeMaxLevel(mBadge.GetInstance().mStats.mRank).ToString());

			// Places the rank stars 5 units to the right of the name's rendered width.
			mRankGroup.anchoredPosition	= new Vector2(mName.rectTransform.anchoredPosition.x + mName.preferredWidth + 5, mRankGroup.anchoredPosition.y);
			
			for (ushort i = 0; i < mRankBG.Length; ++i)
			{
				// Background stars show the kind's highest rank and filled stars the badge's
				// current rank.
				mRankBG[i].enabled = i < data.mMaxRank;
				mRank[i].enabled = i < mBadge.GetInstance().mStats.mRank;
			}

			mBorder.sprite	= AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>(Utility.GetBadgeBorder(data, mBadge.GetInstance().mStats.mRank));
			mIcon.sprite	= AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>(data.mIcon);

			// Keyed by the current level; its mExperience is the experience that level needs, and
			// both bars are measured against it.
			BadgeLevelUpgradeData upgradeData = BadgeLevelUpgradeDataManager.Instance.GetData(mBadge.GetInstance().mStats.mLevel);

			long currentExperience = mBadge.GetInstance().mStats.mExperience;
			long destExperience = mBadgeDestExperience;
			// When the selection reaches a higher level, the destination bar is drawn full: for
			// example, if level 3 needs 500, destExperience becomes 500 and the ratio is 1.
			if (mBadge.GetInstance().mStats.mLevel != mBadgeDestLevel)
			{
				destExperience = upgradeData.mExperience;
			}

			ushort maxLevel = Utility.GetBadgeMaxLevel(mBadge.GetInstance().mStats.mRank);
			
			mCurrenctLevel.text			= string.Format(TextDataManager.Instance.GetData(TextDefines.TEXT_BADGE_LEVEL, true), mBadge.GetInstance().mStats.mLevel.ToString());
			mDestLevel.text				= string.Format(TextDataManager.Instance.GetData(TextDefines.TEXT_BADGE_LEVEL, true), 
																														string.Format(TextDataManager.Instance.GetData(TextDefines.TEXT_COLORED_TEXT, true),
																														Utility.GetHexColor(Defines.ColorBadgeStatHighlighting),
																														mBadgeDestLevel.ToString()));

			// The overflow label shows only when the destination is the maximum level, and the
			// experience text then moves left by the label's width plus 10.
			mExperienceOverflow.enabled		= mBadgeDestLevel == maxLevel;
			mExperience.text			= currentExperience.ToString("N0") + "/" + upgradeData.mExperience.ToString("N0");

			float posX = mExperienceOverflow.rectTransform.anchoredPosition.x;
			if (mExperienceOverflow.enabled)
			{
				posX -= (mExperienceOverflow.preferredWidth + 10f);
			}
			
			mExperience.rectTransform.anchoredPosition	= new Vector2(posX, mExperience.rectTransform.anchoredPosition.y);

			float lteq = Mathf.Clamp01((float)currentExperience/(float)upgradeData.mExperience);
			mExperienceBar.rectTransform.sizeDelta = new Vector2(mExperienceBarWidth * lteq, mExperienceBar.rectTransform.sizeDelta.y);

			float destLTEQ = Mathf.Clamp01((float)destExperience/(float)upgradeData.mExperience);
			mDestExperienceBar.rectTransform.sizeDelta = new Vector2(mExperienceBarWidth * destLTEQ, mDestExperienceBar.rectTransform.sizeDelta.y);

			// Each stat line shows the value at the current level (value_dest) plus the
			// highlighted gain up to the destination level (value_src minus value_dest); slots of
			// type None are blanked.
			for (ushort i = 0; i < mStat.Length; ++i)
			{
				if (mBadge.GetInstance().mStats.mStat[i].mType != (ushort)BadgeStat.None)
				{
					string name = Utility.GetBadgeStatName((BadgeStat)mBadge.GetInstance().mStats.mStat[i].mType);

					float value_dest = BadgeStatDataManager.Instance.CalcStat((BadgeStat)mBadge.GetInstance().mStats.mStat[i].mType, mBadge.GetInstance().mStats.mLevel);
					float value_src	 = BadgeStatDataManager.Instance.CalcStat((BadgeStat)mBadge.GetInstance().mStats.mStat[i].mType, mBadgeDestLevel);
					float value_diff = value_src - value_dest;
					
					string stat		= BadgeStatDataManager.Instance.FormatStat((BadgeStat)mBadge.GetInstance().mStats.mStat[i].mType, value_dest) + " + " + 
						string.Format(TextDataManager.Instance.GetData(TextDefines.TEXT_COLORED_TEXT, true),
														Utility.GetHexColor(Defines.ColorBadgeStatHighlighting),
														BadgeStatDataManager.Instance.FormatStat((BadgeStat)mBadge.GetInstance().mStats.mStat[i].mType, value_diff));
					
					mStat[i].text = string.Format(TextDataManager.Instance.GetData(TextDefines.TEXT_BADGE_STAT, true), name, stat);
				}
				else
				{
					mStat[i].text = string.Empty;
				}
			}
		}

		/// <summary>
		/// The silver cost turns red when it is more than the silver the player holds.
		/// </summary>
		protected void RefreshMaterial()
		{
			for (ushort i = 0; i < mMaterials.Length; ++i)
			{
				mMaterials[i].SetAmount(mUpgradeMaterials[i]);
			}

			mCost.text = mUpgradeMoney.ToString("N0");
			if (mUpgradeMoney > LocalPlayer.Instance.GetMoney(CurrencyType.CRT_SILVER))
			{
				mCost.color = Color.red;
			}
			else
			{
				mCost.color = Color.white;
			}
		}

		/// <summary>
		/// Sums the experience each level needs from the current level up to the maximum, minus
		/// experience already held, not going below zero. For example, at level 8 of 10 with 400
		/// needed at 8 and 600 at 9, the sum is 1000; holding 150 leaves 850. Levels with no data
		/// add nothing, and at the maximum level the result is 0.
		/// </summary>
		protected long GetExperienceCapacity()
		{
			long ret = 0;
			ushort maxLevel = Utility.GetBadgeMaxLevel(mBadge.GetInstance().mStats.mRank);
			for (ushort i = mBadge.GetInstance().mStats.mLevel; i < maxLevel; ++i)
			{
				BadgeLevelUpgradeData data = BadgeLevelUpgradeDataManager.Instance.GetData((ushort)i);
				if (data == null) continue;

				ret += data.mExperience;
			}

			ret = Math.Max(0, ret - mBadge.GetInstance().mStats.mExperience);

			return ret;
		}

		/// <summary>
		/// Total experience of a selection, where materials is indexed the same way as Materials.
		/// </summary>
		protected long GetMaterialExperiences(long[] materials)
		{
			long ret = 0;
			for (ushort i = 0; i < Materials.Length; ++i)
			{
				ret += (Utility.GetBadgeMaterialExperience(Materials[i]) * materials[i]);
			}
			return ret;
		}

		/// <summary>
		/// Total silver cost of a selection, indexed the same way as Materials.
		/// </summary>
		protected long GetMaterialCosts(long[] materials)
		{
			long ret = 0;
			for (ushort i = 0; i < Materials.Length; ++i)
			{
				ret += (Utility.GetBadgeMaterialCost(Materials[i]) * materials[i]);
			}
			return ret;
		}

		/// <summary>
		/// Greedy pick in Materials order: each slot takes the ceiling of remaining capacity over
		/// its experience, capped at what the player owns, and reduces the capacity. With capacity
		/// 850: slot 0 worth 100 with 5 owned wants 9 and takes 5, leaving 350; slot 1 worth 300
		/// wants 2, leaving 0; slot 2 takes 0. Rounding up means the pick can pass the capacity.
		/// </summary>
		protected void AutoPickMaterials()
		{
			long capacity = GetExperienceCapacity();

			for (ushort i = 0; i < Materials.Length; ++i)
			{
				long experience = Utility.GetBadgeMaterialExperience(Materials[i]);

				long picks = Mathf.CeilToInt((float)capacity/(float)experience);
				mUpgradeMaterials[i] = Math.Min(picks, LocalPlayer.Instance.GetMoney(Materials[i]));

				long used = mUpgradeMaterials[i] * experience;
				capacity = Math.Max(0, capacity - used);
			}
		}

		/// <summary>
		/// Sets the cost first, then walks the levels from the current one, where held experience
		/// plus material experience pays each level's requirement. With 150 held, 1100 from
		/// materials, and 400 and 600 needed at levels 8 and 9: 1250 covers 400, giving level 9
		/// with 850 left and held experience reset to 0; then 850 covers 600, giving level 10 with
		/// 250 left.
		/// </summary>
		protected void CalcDestExperience()
		{
			mUpgradeMoney				= GetMaterialCosts(mUpgradeMaterials);

			mBadgeDestLevel = mBadge.GetInstance().mStats.mLevel;
			mBadgeDestExperience = mBadge.GetInstance().mStats.mExperience;
			long tmp_experiences = GetMaterialExperiences(mUpgradeMaterials);
			ushort maxLevel = Utility.GetBadgeMaxLevel(mBadge.GetInstance().mStats.mRank);
			
			for (ushort i = mBadge.GetInstance().mStats.mLevel; i < maxLevel; ++i)
			{
				BadgeLevelUpgradeData data = BadgeLevelUpgradeDataManager.Instance.GetData((ushort)i);
				
				if (mBadgeDestExperience+tmp_experiences >= data.mExperience)
				{
					mBadgeDestLevel = (ushort)(i + 1);
					tmp_experiences -= (data.mExperience - mBadgeDestExperience);
					mBadgeDestExperience = 0;
				}
				else
				{
					mBadgeDestExperience += tmp_experiences;
					tmp_experiences = 0;
				}
			}

			// At the maximum level the leftover, such as the 250 above, is shown as zero.
			if (mBadgeDestLevel == maxLevel)
			{
				mBadgeDestExperience = 0;
			}
		}

		/// <summary>
		/// Closing and cancelling both remove the window entity.
		/// </summary>
		protected void HandleButtonCloseClicked()
		{
			GUISystem.Instance.RemoveEntity<GUIEntityBadgeLevelUpgrade>();
		}

		/// <summary>
		/// Checks in order: already at maximum level (the message depends on whether the kind can
		/// still rank up), then too little silver, then an empty selection, and only then sends the
		/// request. Nothing here changes the selection or the badge after sending.
		/// </summary>
		protected void HandleButtonLevelUpgradeClicked()
		{
			ushort maxLevel = Utility.GetBadgeMaxLevel(mBadge.GetInstance().mStats.mRank);
			if (mBadge.GetInstance().mStats.mLevel >= maxLevel)
			{
				BadgeData data = BadgeDataManager.Instance.GetData(mBadge.GetInstance().mStats.mKind);
				if (mBadge.GetInstance().mStats.mRank < data.mMaxRank)
				{
					GUIEntitySystemMessage sentity = GUISystem.Instance.GetEntity<GUIEntitySystemMessage>();
					if (sentity != null)
					{
						sentity.Pop(TextDataManager.Instance.GetData(15321, true), Defines.SystemMessageNormal, true);
					}
				}
				else
				{
					GUIEntitySystemMessage sentity = GUISystem.Instance.GetEntity<GUIEntitySystemMessage>();
					if (sentity != null)
					{
						sentity.Pop(TextDataManager.Instance.GetData(15322, true), Defines.SystemMessageNormal, true);
					}
				}
				return;
			}
			if (mUpgradeMoney > LocalPlayer.Instance.GetMoney(CurrencyType.CRT_SILVER))
			{
				MessageboxManager.Instance.Show(string.Format(TextDataManager.Instance.GetData(TextDefines.TEXT_NOT_ENOUGH_MONEY, true),
					TextDataManager.Instance.GetData(Utility.GetCurrencyName(CurrencyType.CRT_SILVER), true)), Messagebox.Buttons.OK);
				return;
			}
			
			List<KeyValuePair<ushort, long>> materials = new List<KeyValuePair<ushort, long>>();

			for (ushort i = 0; i < mUpgradeMaterials.Length; ++i)
			{
				if (mUpgradeMaterials[i] > 0)
				{
					// The key is the currency type cast to ushort, not the slot index.
					materials.Add(new KeyValuePair<ushort, long>((ushort)Materials[i], mUpgradeMaterials[i]));
				}
			}
			
			if (materials.Count <= 0)
			{
				GUIEntitySystemMessage sentity = GUISystem.Instance.GetEntity<GUIEntitySystemMessage>();
				if (sentity != null)
				{
					sentity.Pop(TextDataManager.Instance.GetData(15320, true), Defines.SystemMessageNormal, true);
				}
				return;
			}
			
			GUIEntityBadgeLevelUpgrade.RequestBadgeRankUpgrade(mBadge.GetInstance().mID, materials);
		}

		protected void HandleButtonCancelClicked()
		{
			GUISystem.Instance.RemoveEntity<GUIEntityBadgeLevelUpgrade>();
		}

		/// <summary>
		/// Packet layout: message ID as ushort, badge ID as uint, entry count as ushort, then a
		/// ushort currency type and a long amount for each entry. UpdateHeader runs after all
		/// pushes, before the packet is sent to the world server.
		/// </summary>
		public static void RequestBadgeRankUpgrade(uint badge, List<KeyValuePair<ushort, long>> materials)
		{
			NetPacket packet = new NetPacket();
			packet.Push((ushort)NetMessage.MSG_BADGE_LEVEL_UPGRADE);
			packet.Push(badge);
			packet.Push((ushort)materials.Count);
			
			foreach (KeyValuePair<ushort, long> p in materials)
			{
				packet.Push(p.Key);
				packet.Push(p.Value);
			}
			
			packet.UpdateHeader();
			
			ServerProxyManager.Instance.GetWorldServerProxy().Send(packet.Base);
		}
	}
}
