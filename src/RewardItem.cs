/*
 * Creates a reward prefab under a parent at a given position and fills any of its optional Icon,
 * Quality, Count and Name children from a Reward. Setup must come before SetReward. Children
 * missing from the prefab stay null and are skipped. A tooltip trigger is always added and gets
 * the reward's counted name as its text.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CS
{

	public class RewardItem
	{
		protected GameObject mGroup = null;

		protected RectTransform mIcon = null;
		protected Image mQuality = null;
		protected Text mCount = null;
		protected Text mName = null;

		protected TooltipTrigger mTooltip = null;

		public RewardItem()
		{
		}

		public void Setup(Transform parent, Vector2 location, string perfabName)
		{
			// perfabName is a GUI asset-bundle prefab. SetParent with false keeps the prefab's
			// local layout rather than its world position.
			mGroup = GameObject.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>(perfabName));
			mGroup.transform.SetParent(parent, false);
			(mGroup.transform as RectTransform).anchoredPosition = location;

			Transform icon = mGroup.transform.Find("Icon");
			if (icon != null)
			{
				mIcon = icon as RectTransform;
			}

			Transform quality = mGroup.transform.Find("Quality");
			if (quality != null)
			{
				mQuality = quality.GetComponent<Image>();
			}

			Transform count = mGroup.transform.Find("Count");
			if (count != null)
			{
				mCount = count.GetComponent<Text>();
			}

			Transform nameObject = mGroup.transform.Find("Name");
			if (nameObject != null)
			{
				mName = nameObject.GetComponent<Text>();
			}

			mTooltip = mGroup.AddComponent<TooltipTrigger>();
			mTooltip.tooltipName = TextTooltip.Name;
		}

		public void Destroy()
		{
			// Unity removes the object at the end of the frame; the fields keep their references.
			GameObject.Destroy(mGroup);
		}

		public void SetReward(RewardType type, params uint[] dataList)
		{
			SetReward(new Reward(type, dataList));
		}

		public void SetReward(Reward reward)
		{
			if (mIcon != null)
			{
				Utility.ApplyRewardIcon(mIcon, reward, true);
			}

			if (mQuality != null)
			{
				// Key decides whether the quality frame is shown, and Value picks its colour.
				var qualityInfo = Utility.GetRewardQuality(reward);
				mQuality.enabled = qualityInfo.Key;
				mQuality.color = Utility.GetQualityColor(qualityInfo.Value);
			}

			if (mCount != null)
			{
				mCount.text = Utility.GetRewardCount(reward);
			}

			if (mName != null)
			{
				mName.text = Utility.GetRewardName(reward);
			}

			if (mTooltip != null)
			{
				// Set through userData under the key the text tooltip reads, so each new reward
				// replaces the previous text.
				mTooltip.userData[TextTooltip.DataText] = Utility.GetRewardCountedName(reward);
			}
		}

		public void SetNameVisible(bool visible)
		{
			if (mName != null)
			{
				mName.enabled = visible;
			}
		}

	}

}
