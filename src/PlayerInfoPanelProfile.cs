/*
 * Builds and fills a player profile panel made of Unity UI widgets. Setup must run first: it finds
 * child objects by path under the given transform, writes the fixed labels from the text table,
 * keeps references to the widgets that change, and wires the ladder info button. SetStats then
 * stores a PlayerStats and calls Refresh. Refresh turns the stored values into text, an experience
 * bar width and sprites taken from the GUI asset bundle. Show only switches the whole panel on or
 * off.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CS
{
	public class PlayerInfoPanelProfile
	{
		protected GameObject mPanel;
		protected PlayerName mName;
		protected Text mTitle;
		protected Text mPartyName;

		protected Text mLevel;
		protected Image mExperienceBar;
		/// <summary>
		/// Full width of the bar as laid out in the scene. Refresh always scales this stored width,
		/// never the current one, so repeated refreshes do not shrink the bar step by step.
		/// </summary>
		protected float mExperienceBarWidth;
		protected Text mExperience;

		protected Image mLadderRankCurrent;
		protected Image mLadderRankTop;

		protected Text mCharacterName;
		protected Image mCharacterClass;
		protected Image mCharacterIcon;
		protected Text mCharacterBattles;
		protected Text mCharacterWins;

		protected Text mLadderTitleSolo;
		protected Image mLadderIconSolo;
		protected Text mLadderNameSolo;
		
		protected Text mLadderTitleSquad;
		protected Image mLadderIconSquad;
		protected Text mLadderNameSquad;

		/// <summary>
		/// Refresh reads every value from this field, so SetStats has to supply it before any
		/// refresh happens.
		/// </summary>
		protected PlayerStats mPlayerStats;
		protected Image mCharacterPortrait;

		public PlayerInfoPanelProfile()
		{
		}

		/// <summary>
		/// Every path is relative to parent. Transform.Find returns null for a missing child, so
		/// the next GetComponent call throws, which means the prefab hierarchy must match these
		/// names exactly.
		/// </summary>
		public void Setup(Transform parent)
		{
			mPanel = parent.gameObject;

			mName = new PlayerName();
			mName.Setup(mPanel.transform.Find("CharacterPortrait/Name").GetComponent<Text>());

			var titleGroup = mPanel.transform.Find("TitleGroup");
			titleGroup.Find("StatGroup/Stat").GetComponent<Text>().text = TextDataManager.Instance.GetData(15256u);

			var partyGroup = mPanel.transform.Find("PartyGroup");
			partyGroup.Find("Title").GetComponent<Text>().text = TextDataManager.Instance.GetData(15255u);
			partyGroup.Find("StatGroup/Stat").GetComponent<Text>().text = TextDataManager.Instance.GetData(15251u);

			var levelGroup = mPanel.transform.Find("LevelGroup");
			mLevel = levelGroup.Find("StatGroup/Stat").GetComponent<Text>();
			mLevel.text = TextDataManager.Instance.GetData(15256u);

			mExperienceBar = mPanel.transform.Find("ExperienceBar/Bar").GetComponent<Image>();
			// The width is read here, before any Refresh has resized the bar, so it keeps the
			// full-bar size.
			mExperienceBarWidth = mExperienceBar.rectTransform.sizeDelta.x;
			mExperience = mPanel.transform.Find("ExperienceBar/Text").GetComponent<Text>();

			var ladderRankCurrent = mPanel.transform.Find("LadderRankCurrentGroup");
			ladderRankCurrent.Find("Title").GetComponent<Text>().text = TextDataManager.Instance.GetData(15261u);
			mLadderRankCurrent = ladderRankCurrent.Find("Icon").GetComponent<Image>();

			var ladderRankTop = mPanel.transform.Find("LadderRankTopGroup");
			ladderRankTop.Find("Title").GetComponent<Text>().text = TextDataManager.Instance.GetData(15262u);
			mLadderRankTop = ladderRankTop.Find("Icon").GetComponent<Image>();

			var characterGroup = mPanel.transform.Find("CharacterGroup");
			characterGroup.Find("Title").GetComponent<Text>().text = TextDataManager.Instance.GetData(15258u);
			mCharacterName = characterGroup.Find("Name").GetComponent<Text>();
			mCharacterClass = characterGroup.Find("Class").GetComponent<Image>();
			mCharacterIcon = characterGroup.Find("Icon").GetComponent<Image>();
			

			// The battle and win rows sit under the character icon's transform, not directly under
			// CharacterGroup.
			var characterStat0 = mCharacterIcon.transform.Find("StatGroup/Stat_0");
			characterStat0.Find("Title").GetComponent<Text>().text = TextDataManager.Instance.GetData(15259u);
			mCharacterBattles = characterStat0.Find("Stat").GetComponent<Text>();

			var mCharacterStat1 = mCharacterIcon.transform.Find("StatGroup/Stat_1");
			mCharacterStat1.Find("Title").GetComponent<Text>().text = TextDataManager.Instance.GetData(15260u);
			mCharacterWins = mCharacterStat1.Find("Stat").GetComponent<Text>();

			var ladder = mPanel.transform.Find("LadderGroup");
			ladder.Find("Title").GetComponent<Text>().text = TextDataManager.Instance.GetData(15263u);
			Button buttonLadderInfo = ladder.Find("ButtonInfo").GetComponent<Button>();
			// Each call to Setup adds another sound component and another click listener, so Setup
			// runs once per panel.
			buttonLadderInfo.gameObject.AddComponent<ButtonSoundHandler>();
			buttonLadderInfo.onClick.AddListener(HandleButtonLadderInfoClicked);

			var rankSolo = ladder.Find("RankSoloGroup");
			mLadderTitleSolo = rankSolo.Find("Title").GetComponent<Text>();
			mLadderIconSolo = rankSolo.Find("Rank/Icon").GetComponent<Image>();
			mLadderNameSolo = rankSolo.Find("Rank/Name").GetComponent<Text>();

			var rankSquad = ladder.Find("RankSquadGroup");
			mLadderTitleSquad = rankSquad.Find("Title").GetComponent<Text>();
			mLadderIconSquad = rankSquad.Find("Rank/Icon").GetComponent<Image>();
			mLadderNameSquad = rankSquad.Find("Rank/Name").GetComponent<Text>();


			mCharacterPortrait = mPanel.transform.Find("CharacterPortrait/Image").GetComponent<Image>();
		}

		public void Show(bool show)
		{
			mPanel.SetActive(show);
		}

		/// <summary>
		/// There is no comparison with the previous stats: every call redraws all fields at once.
		/// </summary>
		public void SetStats(PlayerStats stats)
		{
			mPlayerStats = stats;

			Refresh();
		}

		protected void Refresh()
		{
			var socialStats = mPlayerStats.mSocialStats;
			mName.SetData(socialStats);

			mLevel.text = string.Format(TextDataManager.Instance.GetData(TextDefines.TEXT_LEVEL), mPlayerStats.mLevel);
			// experience1 is the progress within the current level and experience2 is the amount
			// that level needs. The clamp keeps the text and the ratio at or below full. For
			// example, with 250 of 1000 the ratio is 0.25, so a 200-wide bar becomes 50 wide and
			// the text reads "250/1,000". With 1200 of 1000, progress is clamped to 1000 and the
			// bar is full. The exact digit grouping from N0 depends on culture.
			long experience1 = LevelDataManager.Instance.GetLevelExperience(mPlayerStats.mLevel, mPlayerStats.mExperience);
			long experience2 = LevelDataManager.Instance.GetLevelUpgradeExperience(mPlayerStats.mLevel);
			experience1 = System.Math.Min(experience1, experience2);
			float xRatio = Utility.SafeDivide(experience1, experience2);
			mExperience.text = experience1.ToString("N0") + "/" + experience2.ToString("N0");
			mExperienceBar.rectTransform.sizeDelta = new Vector2(mExperienceBarWidth * xRatio, mExperienceBar.rectTransform.sizeDelta.y);


			// The current rank icon uses the larger of the solo and squad ranks. For example, solo
			// 3 and squad 7 give rank 7. The lookup goes from rank to LadderData, then to its rank
			// group, then to that group's icon name.
			ushort ladderRank = System.Math.Max(mPlayerStats.mLadderRankSolo, mPlayerStats.mLadderRankSquad);
			LadderData ladderData = LadderDataManager.Instance.GetData(ladderRank);
			LadderGroupData ladderGroupData = LadderGroupDataManager.Instance.GetData(ladderData.mRankGroup);
			mLadderRankCurrent.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>(ladderGroupData.mIcon);

			// The top-rank icon follows the same max-then-lookup chain, but with the top values
			// for solo and squad.
			ushort ladderRankTop = System.Math.Max(mPlayerStats.mLadderRankTopSolo, mPlayerStats.mLadderRankTopSquad);
			LadderData ladderDataTop = LadderDataManager.Instance.GetData(ladderRankTop);
			LadderGroupData ladderGroupDataTop = LadderGroupDataManager.Instance.GetData(ladderDataTop.mRankGroup);
			mLadderRankTop.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>(ladderGroupDataTop.mIcon);

			// The icon comes from the character's default skin, not from any other skin, because
			// only the unit's mDefaultSkin is looked up.
			UnitData unitData = UnitDataManager.Instance.GetData(mPlayerStats.mCharacter);
			CharacterSkinData characterSkinData = CharacterSkinDataManager.Instance.GetData(unitData.mDefaultSkin);
			
			mCharacterName.text = unitData.mName;
			mCharacterClass.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>(Utility.GetCharacterClassIcon((CharacterClass)unitData.mClass));
			mCharacterIcon.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>(characterSkinData.mIcon);
			// Battles and wins are the per-character counts from the stats, shown as plain
			// integers.
			mCharacterBattles.text = mPlayerStats.mCharacterBattles.ToString();
			mCharacterWins.text = mPlayerStats.mCharacterWins.ToString();

			// Solo and squad are each shown separately from here on: the title shows that mode's
			// points, and the icon and name come from that mode's own rank.
			LadderData ladderSoloData = LadderDataManager.Instance.GetData(mPlayerStats.mLadderRankSolo);
			LadderGroupData ladderGroupSoloData = LadderGroupDataManager.Instance.GetData(ladderSoloData.mRankGroup);
			mLadderTitleSolo.text = string.Format(TextDataManager.Instance.GetData(15264u), mPlayerStats.mLadderPointSolo);
			mLadderIconSolo.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>(ladderGroupSoloData.mIcon);
			mLadderNameSolo.text = ladderSoloData.mName;
			

			LadderData ladderSquadData = LadderDataManager.Instance.GetData(mPlayerStats.mLadderRankSquad);
			LadderGroupData ladderGroupSquadData = LadderGroupDataManager.Instance.GetData(ladderSquadData.mRankGroup);
			mLadderTitleSquad.text = string.Format(TextDataManager.Instance.GetData(15265u), mPlayerStats.mLadderPointSquad);
			mLadderIconSquad.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>(ladderGroupSquadData.mIcon);
			mLadderNameSquad.text = ladderSquadData.mName;

			// The same unit and default-skin lookup is repeated here, but this time the skin's
			// mPortrait sprite is taken instead of mIcon.
			UnitData character = UnitDataManager.Instance.GetData(mPlayerStats.mCharacter);
			CharacterSkinData characterSkin = CharacterSkinDataManager.Instance.GetData(character.mDefaultSkin);
			mCharacterPortrait.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>(characterSkin.mPortrait);
		}

		protected void HandleButtonLadderInfoClicked()
		{
			// Opening the ladder screen is handed off to GUISystem; this panel keeps no state
			// about it.
			GUISystem.Instance.OpenEntity<GUIEntityLadder>();
		}
	}
}
