/*
 * Shows a horizontal row of quest cards, one per entry in QuestDataManager, each with its reward,
 * name, progress bar and a state label. Initialise builds the cards and starts a 0.4 second linear
 * entrance tween whose value is fed to every card's EnterancePecent, growing the bars from empty
 * and then switching each card to its final state. A card whose quest is ready shows a pulsing
 * label; clicking it sends a quest-complete request with the quest kind to the world server.
 * Refresh stops the entrance and snaps every card to the current quest state.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace CS
{
	public class GUIEntityQuest : GUIEntity, GUIEntity.IModal, GUIEntity.IPopup
	{
		/// <summary>
		/// One card per quest: SetData binds it to a QuestData, RefreshStatus derives mRewardStatus
		/// and mProgressPecent from the player's Quest, and EnterancePecent turns those two values
		/// into what is shown.
		/// </summary>
		public class QuestItem
		{
			protected GameObject mGroup = null;

			protected Image mNameBackground = null;
			protected RectTransform mRewardIcon = null;
			protected Text mRewardName = null;
			protected Text mName = null;
			protected GameObject mWeekly = null;
			protected RectTransform mProgressImage = null;
			protected Text mProgressText = null;
			protected GameObject mInProgressGroup = null;
			protected GameObject mToCompleteGroup = null;
			protected GameObject mCompletedGroup = null;

			protected QuestData mData = null;
			protected RewardStatus mRewardStatus = RewardStatus.RTS_UNRECEIVABLE;
			protected float mProgressPecent = 0.0f;

			public QuestItem() : base()
			{
			}

			public void Setup(Transform parent, Vector2 location)
			{
				mGroup = GameObject.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("QuestItem"));
				mGroup.transform.SetParent(parent, false);
				(mGroup.transform as RectTransform).anchoredPosition = location;
				mGroup.transform.GetComponent<Button>().onClick.AddListener(HandleClicked);
				mNameBackground = mGroup.transform.Find("NameBackground").GetComponent<Image>();
				mRewardIcon = mGroup.transform.Find("RewardIcon") as RectTransform;
				mRewardName = mGroup.transform.Find("RewardName").GetComponent<Text>();
				mName = mGroup.transform.Find("Name").GetComponent<Text>();
				mWeekly = mGroup.transform.Find("Weekly").gameObject;
				mWeekly.GetComponent<Text>().text = TextDataManager.Instance.GetData(15066u, true);
				mProgressImage = mGroup.transform.Find("ProgressBG/Progress") as RectTransform;
				mProgressText = mGroup.transform.Find("ProgressBG/Text").GetComponent<Text>();
				mInProgressGroup = mGroup.transform.Find("ProgressBG").gameObject;
				mToCompleteGroup = mGroup.transform.Find("ToComplete").gameObject;
				mCompletedGroup = mGroup.transform.Find("Completed").gameObject;
				mToCompleteGroup.GetComponent<Text>().text = TextDataManager.Instance.GetData(15067u, true);
				mCompletedGroup.GetComponent<Text>().text = TextDataManager.Instance.GetData(15068u, true);
			}

			public void SetData(QuestData data)
			{
				mData = data;
				// Only daily and weekly types are handled; any other type keeps the prefab's
				// background colour and Weekly label state.
				if(data.mType == (ushort)QuestType.QUT_DAILY)
				{
					mNameBackground.color = new Color32(108, 125, 133, 255);
					mWeekly.SetActive(false);
				}
				else if(data.mType == (ushort)QuestType.QUT_WEEKLY)
				{
					mNameBackground.color = new Color32(204, 122, 80, 255);
					mWeekly.SetActive(true);
				}

				mRewardName.text = Utility.GetRewardCountedName(data.mReward);
				mName.text = data.mName;
				// Status is computed here without animating; the groups are then hidden so the
				// entrance tween starts every card from a blank state.
				RefreshStatus(false);
				Utility.ApplyRewardIcon(mRewardIcon, data.mReward, true);

				mInProgressGroup.SetActive(false);
				mToCompleteGroup.SetActive(false);
				mCompletedGroup.SetActive(false);
			}

			public void RefreshStatus(bool immediately)
			{
				// No Quest for this kind means no progress: the card shows 0/goal and is
				// unreceivable.
				Quest quest = LocalPlayer.Instance.GetQuestManager().GetQuest(mData.mKind);
				uint progression = 0;
				if(quest != null)
				{
					quest.CheckResetTime();
					progression = quest.GetInstance().mProgression;
					if(quest.GetInstance().mCompleted)
					{
						mRewardStatus = RewardStatus.RTS_RECEIVED;
					}
					else if(progression == (uint)mData.mObjective.mGoal)
					{
						mRewardStatus = RewardStatus.RTS_RECEIVABLE;
					}
					else
					{
						mRewardStatus = RewardStatus.RTS_UNRECEIVABLE;
					}
				}
				else
				{
					mRewardStatus = RewardStatus.RTS_UNRECEIVABLE;
				}
				mProgressText.text = string.Format("{0}/{1}", progression, mData.mObjective.mGoal);
				// For example, progression 3 with goal 5 gives 0.6, drawn as a bar 0.6 × 230 = 138
				// wide once the percent reaches 1.
				mProgressPecent = (float)progression / (float)mData.mObjective.mGoal;
				// The bar is reset to zero width; without immediately it stays empty until
				// EnterancePecent is called, with immediately it jumps straight to the final
				// state.
				mProgressImage.sizeDelta = new Vector2(0.0f, mProgressImage.sizeDelta.y);
				if(immediately)
				{
					EnterancePecent(1.0f);
				}
			}
			
			protected void HandleClicked()
			{
				// The ToComplete label is active only after EnterancePecent reached 1 with a
				// receivable reward, so clicks on in-progress or completed cards do nothing.
				if(!mToCompleteGroup.activeSelf)
				{
					return;
				}
				// The request goes through the open GUIEntityQuest; if none is found the click is
				// dropped.
				GUIEntityQuest entity = GUISystem.Instance.GetEntity<GUIEntityQuest>();
				if(entity != null)
				{
					entity.ToComplete(mData.mKind);
				}
			}
			
			public void EnterancePecent(float pecent)
			{
				// Received cards show the Completed label at any percent and skip the bar
				// animation.
				if(mRewardStatus == RewardStatus.RTS_RECEIVED)
				{
					mInProgressGroup.SetActive(false);
					mToCompleteGroup.SetActive(false);
					mCompletedGroup.SetActive(true);
				}
				else if(pecent < 1.0f)
				{
					// During the entrance the bar is the final fraction times the tween value:
					// halfway through, 0.6 × 0.5 × 230 = 69 wide.
					float currentPecent = mProgressPecent * pecent;
					mProgressImage.sizeDelta = new Vector2(currentPecent * 230.0f, mProgressImage.sizeDelta.y);
					mInProgressGroup.SetActive(true);
					mToCompleteGroup.SetActive(false);
					mCompletedGroup.SetActive(false);
				}
				else if(mRewardStatus == RewardStatus.RTS_RECEIVABLE)
				{
					mInProgressGroup.SetActive(false);
					mToCompleteGroup.SetActive(true);
					mCompletedGroup.SetActive(false);
					
					// Two tweens start on the label: alpha ping-pongs between 0 and 1 over 0.8
					// seconds, while scale settles once from 1.5 to 1 over 0.3 seconds with an
					// elastic ease.
					TweenRunner<EaseTween> transparent = new TweenRunner<EaseTween>();
					transparent.Init(mToCompleteGroup.GetComponent<Text>());
					EaseTween transparentTween = new EaseTween();
					transparentTween.duration = 0.8f;
					transparentTween.startValue = 0.0f;
					transparentTween.targetValue = 1.0f;
					transparentTween.ease = Ease.EaseOutCirc;
					transparentTween.loopStyle = LoopStyle.Pingpong;
					transparentTween.AddOnChangedCallback((float value)=>
						{
							Color color = mToCompleteGroup.GetComponent<Text>().color;
							mToCompleteGroup.GetComponent<Text>().color = new Color(color.r, color.g, color.b, value);
						});
					transparent.StartTween(transparentTween);
					
					TweenRunner<EaseTween> scale = new TweenRunner<EaseTween>();
					scale.Init(mToCompleteGroup.GetComponent<Text>());
					EaseTween scaleTween = new EaseTween();
					scaleTween.duration = 0.3f;
					scaleTween.startValue = 1.5f;
					scaleTween.targetValue = 1.0f;
					scaleTween.ease = Ease.EaseOutElastic;
					scaleTween.AddOnChangedCallback((float value)=>
						{
							mToCompleteGroup.transform.localScale = new Vector3(value, value, value);
						});
					scale.StartTween(scaleTween);
				}
				else
				{
					// An unreceivable card at full percent only gets its final bar width; group
					// visibility stays as the previous call left it, which during the entrance is
					// the in-progress bar.
					mProgressImage.sizeDelta = new Vector2(mProgressPecent * 230.0f, mProgressImage.sizeDelta.y);
				}
			}
		}

		protected GameObject mWindow = null;

		protected RectTransform mGroup = null;
		/// <summary>
		/// Cards in creation order; the card at index i sits at x = 310 × i inside mGroup.
		/// </summary>
		protected List<QuestItem> mQuestItems = new List<QuestItem>();

		/// <summary>
		/// Drives the entrance animation; its callback updates every card on each change, so it has
		/// to be stopped before cards are snapped to a final state.
		/// </summary>
		private TweenRunner<EaseTween> mEnteranceTweenRunner = new TweenRunner<EaseTween>();

		public GUIEntityQuest() : base()
		{
		}

		public override void Initialise()
		{
			mWindow = GameObject.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("Quest"));
			mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);

			Text title = mWindow.transform.Find("Panel/Title").GetComponent<Text>();
			title.text = TextDataManager.Instance.GetData(15059u, true);
			Text desc = mWindow.transform.Find("Panel/Desc").GetComponent<Text>();
			desc.text = TextDataManager.Instance.GetData(15060u, true);
			Button buttonClose = mWindow.transform.Find("Panel/ButtonClose/Button").GetComponent<Button>();
			buttonClose.onClick.AddListener(HandleButtonCloseClicked);

			mGroup = mWindow.transform.Find("Panel/Group") as RectTransform;

			RebuildList();
			mEnteranceTweenRunner.Init(mWindow.GetComponent<Image>());
			EaseTween tween = new EaseTween();
			tween.duration = 0.4f;
			tween.startValue = 0.0f;
			tween.targetValue = 1.0f;
			tween.ease = Ease.Linear;
			tween.AddOnChangedCallback((float pecent)=>
			                           {
				foreach(QuestItem item in mQuestItems)
				{
					item.EnterancePecent(pecent);
				}
			});
			mEnteranceTweenRunner.StartTween(tween);
		}
		protected void RebuildList()
		{
			Dictionary<uint, QuestData> questDatas = QuestDataManager.Instance.GetDataList();
			foreach(QuestData data in questDatas.Values)
			{
				QuestItem item = new QuestItem();
				item.Setup(mGroup, new Vector2((float)(mQuestItems.Count * 310), 0.0f));
				item.SetData(data);
				mQuestItems.Add(item);
			}
			// Fix group's width
			float width = 264 * mQuestItems.Count + 
						 (mQuestItems.Count <= 0 ? 0 : (mQuestItems.Count - 1) * 46);
			// Each card is 264 wide with 46 between cards, matching the 310 step: three cards give
			// 264 × 3 + 46 × 2 = 884, and zero cards give 0.
			mGroup.sizeDelta = new Vector2(width, mGroup.sizeDelta.y);
			mGroup.anchoredPosition = new Vector2(0.0f, mGroup.anchoredPosition.y);
		}

		protected void HandleButtonCloseClicked()
		{
			GUISystem.Instance.RemoveEntity<GUIEntityQuest>();
		}

		public override void Destroy()
		{
			GameObject.Destroy(mWindow);
		}

		protected void ToComplete(uint kind)
		{
			RequestQuestComplete(kind);
		}
		
		/// <summary>
		/// The packet carries the message ID followed by the quest kind; UpdateHeader follows the
		/// last Push.
		/// </summary>
		public static void RequestQuestComplete(uint kind)
		{
			NetPacket packet = new NetPacket();
			packet.Push((ushort)NetMessage.MSG_QUEST_COMPLETE);
			packet.Push(kind);
			packet.UpdateHeader();
			ServerProxyManager.Instance.GetWorldServerProxy().Send(packet.Base);
		}
		
		/// <summary>
		/// Stopping the entrance first keeps its callback from overwriting the snapped cards; each
		/// card then recomputes its status and jumps to percent 1.
		/// </summary>
		public void Refresh()
		{
			mEnteranceTweenRunner.StopTween();
			foreach(QuestItem item in mQuestItems)
			{
				item.RefreshStatus(true);
			}
		}
	}
}
