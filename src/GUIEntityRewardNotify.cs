/*
 * A reward popup. Initialise builds the window and starts a 16-frame effect. HandleReward keeps
 * the entries that are not RT_NONE, adds one reward item per entry in a horizontal row and sizes
 * the group to fit. If no entry remains, the popup removes itself.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace CS
{
  public class GUIEntityRewardNotify : GUIEntity
  {
    protected GameObject    mWindow;
    protected RectTransform  mGroup;

    protected FrameAnimator  mEffect;

    public override void Initialise()
    {
      mWindow = (GameObject)GameObject.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("RewardNotify"));
      mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);

      Text title = mWindow.transform.Find("Panel/Title").GetComponent<Text>();
      title.text = TextDataManager.Instance.GetData(15042u);

      Button buttonOk = mWindow.transform.Find("Panel/ButtonOK").GetComponent<Button>();
      Utility.AssembleStandardButton(buttonOk, TextDataManager.Instance.GetData(TextDefines.TEXT_OK));
      buttonOk.onClick.AddListener(HandleButtonCloseClicked);

      mGroup = mWindow.transform.Find("Panel/Group") as RectTransform;

      Sprite[] sprites = new Sprite[16];
      for(int i=0; i<sprites.Length; ++i)
      {
        sprites[i] = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>("CS_UI_RewardNotify_Effect_" + i);
      }
      mEffect = mWindow.AddComponent<FrameAnimator>();
      // 16 frames at 0.0625 seconds each.
      mEffect.Setup(sprites, 0.0625f, false);

      // The effect image is resized to 1000 by 480.
      mEffect.GetAnimator().rectTransform.sizeDelta = new Vector2(1000, 480);
      mEffect.SetPlaying(true);
    }

    public override void Destroy()
    {
      GameObject.Destroy(mWindow);
    }

    protected void HandleButtonCloseClicked()
    {
      GUISystem.Instance.RemoveEntity<GUIEntityRewardNotify>();
    }

    /// <summary>
    /// Entries of type RT_NONE are dropped; if nothing is left the popup closes at once.
    /// </summary>
    public void HandleReward(params Reward[] rewards)
    {
      List<Reward> rewards_ = new List<Reward>();
      foreach(Reward reward in rewards)
      {
        if(reward.mType != (byte)RewardType.RT_NONE)
        {
          rewards_.Add(reward);
        }
      }

      if(rewards_.Count > 0)
      {
        for(int i=0; i<rewards_.Count; ++i)
        {
          RewardItem rewardItem = new RewardItem();
          // Items are placed 203 units apart along x.
          rewardItem.Setup(mGroup, new Vector2(i * 203, 0), "RewardItem2");
          rewardItem.SetReward(((RewardType)rewards_[i].mType), rewards_[i].mData);
        }

        // Width is 158 per item plus 45 between items. Example: 3 items give 474 + 90 = 564, and
        // 158 + 45 = 203 matches the item spacing.
        float width = 158 * rewards_.Count + (rewards_.Count <= 0 ? 0 : (rewards_.Count - 1) * 45);
        mGroup.sizeDelta = new Vector2(width, mGroup.sizeDelta.y);
        // Resets the group's x position to 0 after resizing.
        mGroup.anchoredPosition = new Vector2(0, mGroup.anchoredPosition.y);
      }
      else
      {
        GUISystem.Instance.RemoveEntity<GUIEntityRewardNotify>();
      }
    }
  }
}
