using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace CS
{
	/// <summary>
	/// The battle result entity.
	/// 
	/// Shown when a battle ends.
	/// </summary>
    public class GUIEntityBattleResult : GUIEntity
    {

		/// <summary>
		/// The window.
		/// </summary>
        protected GameObject mWindow;

		/// <summary>
		/// The group.
		/// </summary>
		protected CanvasGroup mGroup;

		/// <summary>
		/// The score.
		/// </summary>
		protected Text mScore;

		/// <summary>
		/// The name.
		/// </summary>
		protected Text mName;

		/// <summary>
		/// The description.
		/// </summary>
		protected Text mDescription;

		/// <summary>
		/// The rank group.
		/// </summary>
		protected RectTransform mRankGroup;

		/// <summary>
		/// The rank.
		/// </summary>
		protected Text mRank;

		/// <summary>
		/// The kill group.
		/// </summary>
		protected RectTransform mKillGroup;

		/// <summary>
		/// The kill.
		/// </summary>
		protected Text mKill;

		/// <summary>
		/// The reward group.
		/// </summary>
		protected RectTransform mRewardGroup;

		/// <summary>
		/// The reward title.
		/// </summary>
		protected Text mRewardTitle;

		/// <summary>
		/// The reward icon.
		/// </summary>
		protected Image mRewardIcon;

		/// <summary>
		/// The reward money.
		/// </summary>
		protected Text mRewardMoney;

		/// <summary>
		/// The reward score title.
		/// </summary>
		protected Text[] mRewardScoreTitle = new Text[2];

		/// <summary>
		/// The reward score point.
		/// </summary>
		protected Text[] mRewardScorePoint = new Text[2];

		/// <summary>
		/// The report.
		/// </summary>
		protected BattleReport mReport;

		/// <summary>
		/// The killer box.
		/// </summary>
		protected GUIEntityPostmortem.KillerBox mKillerBox;

		/// <summary>
		/// Initialise this instance.
		/// </summary>
        public override void Initialise()
        {
            // get the prefabs for this window
			GameObject goWindow = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("BattleResult");
			// The prefab asset is cloned so the shared bundle asset is never modified.
			mWindow = GameObject.Instantiate (goWindow);
			
			// locate our parent gameobject then attach the window to it
			mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().gameObject.transform,false);
			// Last sibling draws on top of every window already under the GUI root.
			mWindow.transform.SetAsLastSibling ();

			// find user interface elements
			mGroup = mWindow.GetComponent<CanvasGroup>();
			// Find returns null when a child name is missing from the prefab, so a renamed child
			// throws here.
			mScore = mWindow.transform.Find ("Score").GetComponent<Text>();
			mName = mWindow.transform.Find ("Name").GetComponent<Text>();
			mDescription = mWindow.transform.Find ("Description").GetComponent<Text>();
			mRankGroup = mWindow.transform.Find ("StatsRank") as RectTransform;
			mRank = mRankGroup.Find("Rank").GetComponent<Text>();
			mKillGroup = mWindow.transform.Find ("StatsKill")as RectTransform;
			mKill = mKillGroup.Find ("Kill").GetComponent<Text>();
			mRewardGroup = mWindow.transform.Find ("Reward")as RectTransform;
			mRewardTitle = mRewardGroup.Find ("Title").GetComponent<Text>();
			mRewardIcon = mRewardGroup.Find ("MoneyIcon").GetComponent<Image>();
			mRewardMoney = mRewardGroup.Find ("Money").GetComponent<Text>();

			// find more user interface elements
			for (int i = 0; i < mRewardScoreTitle.Length; ++i)
				mRewardScoreTitle[i] = mRewardGroup.Find ("Score_" + i + "/Title").GetComponent<Text>();
			// Both arrays hold two entries, matching children Score_0 and Score_1; growing an
			// array needs a matching prefab child.
			for (int i = 0; i < mRewardScorePoint.Length; ++i)
				mRewardScorePoint[i] = mRewardGroup.Find ("Score_" + i + "/Point").GetComponent<Text>();
			
			Button button = mWindow.transform.Find("ButtonExit").GetComponent<Button>();
			button.transform.Find ("Text").GetComponent<Text>().text = TextDataManager.Instance.GetData(10026,true);
			button.gameObject.AddComponent<ButtonSoundHandler> ();
			button.onClick.AddListener(HandleButtonExitClicked);
        }

		/// <summary>
		/// Destroy this instance.
		/// </summary>
		public override void Destroy()
		{
			// The killer box exists only after TransmitKiller succeeded, so it may still be null
			// here.
			if (mKillerBox != null)
				mKillerBox.Destroy();
            GameObject.Destroy(mWindow);
        }

		/// <summary>
		/// Update this instance.
		/// </summary>
		/// <param name="deltaTime">Delta time.</param>
		public override void Update(float deltaTime)
		{
			// The transferred killer box keeps animating through this window once ownership has
			// moved here.
			if (mKillerBox != null)
				mKillerBox.Update(deltaTime);
		}

		/// <summary>
		/// Sets the report.
		/// </summary>
		/// <param name="report">Report.</param>
		public void SetReport(BattleReport report)
		{
			mReport = report;

			// set the description of the score
			string score = string.Empty;
			// Mode 5 reports the rank against mData instead of against the number of teams.
			if (mReport.GetResult().mMode == 5)
				score = string.Format(TextDataManager.Instance.GetData(10302,true),mReport.GetResult().mBattleScore.mRank,mReport.GetResult().mData);
			else
				score = string.Format(TextDataManager.Instance.GetData(10023,true),mReport.GetResult().mBattleScore.mRank,mReport.GetResult().mNumTeams);
			mScore.text = score;

			// check if the player won
			string description = string.Empty;
			if (mReport.GetResult().mMode == 5) {

				// check if the player won
				if(mReport.GetResult().mBattleScore.mRank >= mReport.GetResult().mData)
					description = TextDataManager.Instance.GetData(10029,true);
				else if(mReport.GetResult().mBattleScore.mRank >= mReport.GetResult().mData-2)
					description = TextDataManager.Instance.GetData(10307,true);
				else
					description = string.Format(TextDataManager.Instance.GetData(10301,true),mReport.GetResult().mData);

			} else if (mReport.GetResult().mMode == 4) {
				// check if the player won
				if(mReport.GetResult().mBattleScore.mRank <= 1)
					description = TextDataManager.Instance.GetData(15189,true);
				else
					description = TextDataManager.Instance.GetData(15190,true);
			
			} else {
			
				// check if the player won
				if(mReport.GetResult().mBattleScore.mRank <= 1)
					description = TextDataManager.Instance.GetData(10029,true);
				else if(mReport.GetResult().mBattleScore.mRank <= 3)
					description = string.Format(TextDataManager.Instance.GetData(10028,true),3);
				else
					description = TextDataManager.Instance.GetData(10027,true);
			
			}
			// In mode 5 a higher rank is better: reaching mData wins, and being within two of it
			// gets a separate text. Other modes treat rank 1 as the win.
			mDescription.text = description;
			mName.text = LocalPlayer.Instance.GetPlayerInfo().mName;

			string rankText = string.Empty;
			if(mReport.GetResult().mMode == 2 || mReport.GetResult().mMode == 6 || mReport.GetResult().mMode == 4)
				rankText = TextDataManager.Instance.GetData(10194,true);
			else if(mReport.GetResult().mMode == 5)
				rankText = TextDataManager.Instance.GetData(10311,true);
			else
				rankText = TextDataManager.Instance.GetData(10024,true);
			// Each rank format string must take the rank as its first argument.
			mRank.text = string.Format(rankText,mReport.GetResult().mBattleScore.mRank);
			// The group is sized to the text's preferred width so the kill group can be placed
			// right after it.
			mRankGroup.sizeDelta = new Vector2(mRank.preferredWidth,mRankGroup.sizeDelta.y);

			// set the kill count
			string killText = string.Empty;
			if(mReport.GetResult().mMode == 5)
				killText = TextDataManager.Instance.GetData(10312,true);
			else
				killText = TextDataManager.Instance.GetData(10025,true);
			// In mode 4 kills of allies are subtracted, so the shown count can drop below the raw
			// kill count.
			short kills = (short)mReport.GetResult().mBattleScore.mKills;
			if (mReport.GetResult().mMode == 4)
				kills -= (short)mReport.GetResult().mBattleScore.mAlliesKills;
			mKill.text = string.Format(killText,kills);
			// Kill group starts 65 units after the rank group's right edge; e.g. rank at x=0 with
			// width 120 puts kills at x=185.
			mKillGroup.anchoredPosition = new Vector2(mRankGroup.anchoredPosition.x + mRankGroup.sizeDelta.x + 65.0f,mKillGroup.anchoredPosition.y);
			mKillGroup.sizeDelta = new Vector2(mKill.preferredWidth,mKillGroup.sizeDelta.y);

			// set the money reward
			mRewardTitle.text = TextDataManager.Instance.GetData(10074,true);
			// Icon sits 10 units after the title text and money 5 units after the icon, so these
			// three lines must run in this order.
			mRewardIcon.rectTransform.anchoredPosition = new Vector2(mRewardTitle.preferredWidth + 10,mRewardIcon.rectTransform.anchoredPosition.y);
			mRewardMoney.rectTransform.anchoredPosition = new Vector2(mRewardIcon.rectTransform.anchoredPosition.x + mRewardIcon.rectTransform.sizeDelta.x + 5.0f,mRewardMoney.rectTransform.anchoredPosition.y);
			mRewardMoney.text = mReport.GetMoney().ToString("N0");

			// set the experience
			mRewardScoreTitle[0].text = TextDataManager.Instance.GetData(15288,true);
			
			// check if reached the receive limit
			long dailyExp = LocalPlayer.Instance.GetPlayerInfo().mExperienceReceiveDaily;
			// With no world server proxy the stored daily total is kept as is, even if it is from
			// an earlier day.
			WorldServerProxy worldServerProxy = ServerProxyManager.Instance.GetWorldServerProxy();
			if (worldServerProxy != null
				&& !Utility.IsSameDay(LocalPlayer.Instance.GetPlayerInfo().mExperienceReceiveTime,worldServerProxy.GetRealTime(),worldServerProxy.GetTimeZone()))
				dailyExp = 0;
			// Once the daily limit is reached a text replaces the experience number.
			if (dailyExp < Defines.EXPERIENCE_RECEIVE_LIMIT_DAILY)
				mRewardScorePoint[0].text = mReport.GetExperience().ToString("N0");
			else
				mRewardScorePoint[0].text = TextDataManager.Instance.GetData(15295,true);
			
			// set the ladder score
			mRewardScoreTitle[1].text = TextDataManager.Instance.GetData(15289,true);
			long ladderPoint = mReport.GetLadderPoint();
			// Only positive ladder points get a "+"; zero and negative values print as formatted.
			if (ladderPoint > 0)
				mRewardScorePoint[1].text = "+" + ladderPoint.ToString("N0");
			else
				mRewardScorePoint[1].text = ladderPoint.ToString("N0");
			
			// recalculate the widths
			mRewardGroup.anchoredPosition = new Vector2(mKillGroup.anchoredPosition.x + mKillGroup.sizeDelta.x + 65.0f,mRewardGroup.anchoredPosition.y);
			// Group width ends at the money text's right edge, so it must be set after the money
			// text and its position.
			mRewardGroup.sizeDelta = new Vector2(mRewardMoney.rectTransform.anchoredPosition.x + mRewardMoney.preferredWidth,mRewardGroup.sizeDelta.y);
            
            // start the fade in tween
			mGroup.alpha = 0.0f;
			// The runner is local; the closures below keep it alive for the second tween.
			TweenRunner<EaseTween> runner = new TweenRunner<EaseTween>();			
			runner.Init(mScore);
			
			// This first tween only waits: the window stays transparent for the delay, then fades
			// in over 1.5 seconds. Mode 4 and a mode 5 rank at or above mData get no delay.
			float duration = 0.0f;
			if (mReport.GetResult().mMode != 4)
			{
				if(mReport.GetResult().mMode == 5)
				{
					if(mReport.GetResult().mBattleScore.mRank < mReport.GetResult().mData)
						duration = 3.0f;
				}
				else if(mReport.GetResult().mBattleScore.mRank <= 1)
					duration = 1.2f;
				else
					duration = 3.0f;
			}
			EaseTween tween = new EaseTween {duration = duration, ease = Ease.Linear};
			tween.AddOnCompleteCallback(() => {
				EaseTween t = new EaseTween {duration = 1.5f, startValue = 0.0f, targetValue = 1.0f, ease = Ease.Linear};
				t.AddOnChangedCallback((float a)=>{ mGroup.alpha = a; });
				runner.StartTween(t);
			});
			runner.StartTween(tween);
		}

		/// <summary>
		/// Transmits the killer.
		/// </summary>
		/// <param name="postmortemGUI">Postmortem GUI.</param>
		public void TransmitKiller(GUIEntityPostmortem postmortemGUI)
		{
			// Without a postmortem screen, or when it has no killer box to give, this window
			// simply shows no killer box.
			if (postmortemGUI == null)
				return;
			
			GUIEntityPostmortem.KillerBox killerBox = postmortemGUI.TransmitKiller();
			if (killerBox == null)
				return;

			RectTransform group = killerBox.GetGroup();
			// Passing false keeps the group's local layout rather than its world position.
			group.SetParent(mWindow.transform, false);
			// Placed 65 units after the reward group, so this must run after SetReport has sized
			// that group.
			group.anchoredPosition = new Vector2(mRewardGroup.anchoredPosition.x + mRewardGroup.sizeDelta.x + 65.0f,group.anchoredPosition.y);

			mKillerBox = killerBox;
		}

		/// <summary>
		/// Handles the button exit clicked.
		/// </summary>
		protected void HandleButtonExitClicked()
		{
			// leave battle
			StageBattle stage = StageManager.Instance.GetCurrentStage() as StageBattle;
			// Leaving is only possible from a battle stage; elsewhere the click does nothing.
			if(stage != null)
            {
                LocalController lc = stage.GetLocalController();
                if (lc != null)
                    lc.LeaveBattle();
            }
		}
    }
}
