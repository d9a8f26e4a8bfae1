/*
 * Lays out a player name label with up to two badge images created as its children. Setup must run
 * first: it creates the blue and yellow VIP images and records the label's starting anchored
 * position, which every SetData call uses as its base. SetData sizes the label to its text and
 * shows a badge only when an icon exists and the publisher and channel checks pass. Shown badges
 * go to the left of the text, 5 units apart, and the label is shifted right so text and badges
 * stay centred on the original spot.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CS
{

	public class PlayerName
	{
		protected Text mName;
		protected Image mBlueVip;
		protected Image mYellowVip;
		/// <summary>
		/// Base position; SetData always offsets from this, so repeated calls do not drift.
		/// </summary>
		protected Vector2 mAnchoredPosition;

		public PlayerName()
		{
		}

		public void Setup(Text name)
		{
			mName = name;

			mBlueVip = Utility.CreateUIObject("BlueVip", mName.gameObject).AddComponent<Image>();
			mBlueVip.raycastTarget = false;

			mYellowVip = Utility.CreateUIObject("YellowVip", mName.gameObject).AddComponent<Image>();
			mYellowVip.raycastTarget = false;

			mAnchoredPosition = mName.rectTransform.anchoredPosition;
		}

		public void SetData(SocialStats stats)
		{
			SetData(stats.mName, stats.mQQBlueVipInfo, stats.mQQYellowVipInfo);
		}

		public void SetData(string name, QQBlueVipInfo blueVip, QQYellowVipInfo yellowVip)
		{
			mName.text = name;
			mName.rectTransform.sizeDelta = new Vector2(mName.preferredWidth, mName.rectTransform.sizeDelta.y);

			string blueVipIcon = Utility.GetQQBlueVipIcon(blueVip);
			// The channel flag must be false here and true for the yellow badge, so at most one
			// badge is shown at a time.
			if (string.IsNullOrEmpty(blueVipIcon) == false && Utility.IsQQGamePublisher(Defines.PUBLISHER) && Defines.CHANNEL_QQ_QZONE == false)
			{
				mBlueVip.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>(blueVipIcon);
				// The blue icon is drawn at half its sprite size; the yellow one uses full size.
				mBlueVip.rectTransform.sizeDelta = mBlueVip.sprite.rect.size * 0.5f;
			}
			else
			{
				mBlueVip.sprite = null;
				// A hidden badge gets no sprite and zero size, and the layout below skips it by
				// testing sprite for null.
				mBlueVip.rectTransform.sizeDelta = Vector2.zero;
			}

			string yellowVipIcon = Utility.GetQQYellowVipIcon(yellowVip);
			if (string.IsNullOrEmpty(yellowVipIcon) == false && Utility.IsQQGamePublisher(Defines.PUBLISHER) && Defines.CHANNEL_QQ_QZONE == true)
			{
				mYellowVip.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>(yellowVipIcon);
				mYellowVip.rectTransform.sizeDelta = mYellowVip.sprite.rect.size;
			}
			else
			{
				mYellowVip.sprite = null;
				mYellowVip.rectTransform.sizeDelta = Vector2.zero;
			}

			float offsetY = 0.0f;
			// Lines badges up with text pinned to the top or bottom; e.g. height 40 and preferred
			// height 20 give an offsetY of 10 for upper alignment and -10 for lower. Middle
			// alignments keep 0.
			if (mName.alignment == TextAnchor.UpperCenter || mName.alignment == TextAnchor.UpperLeft || mName.alignment == TextAnchor.UpperRight)
			{
				offsetY = (mName.rectTransform.sizeDelta.y - mName.preferredHeight) * 0.5f;
			}
			else if (mName.alignment == TextAnchor.LowerCenter || mName.alignment == TextAnchor.LowerLeft || mName.alignment == TextAnchor.LowerRight)
			{
				offsetY = - (mName.rectTransform.sizeDelta.y - mName.preferredHeight) * 0.5f;
			}

			float totalWidth;

			// Starts at the label's left edge in its own local space, assuming a centred pivot,
			// and walks left past each badge.
			totalWidth = -mName.rectTransform.sizeDelta.x * 0.5f;

			if (mBlueVip.sprite != null)
			{
				totalWidth -= 5.0f;
				mBlueVip.rectTransform.anchoredPosition = new Vector2(totalWidth - mBlueVip.rectTransform.sizeDelta.x * 0.5f, offsetY);
				totalWidth -= mBlueVip.rectTransform.sizeDelta.x;
			}

			if (mYellowVip.sprite != null)
			{
				totalWidth -= 5.0f;
				mYellowVip.rectTransform.anchoredPosition = new Vector2(totalWidth - mYellowVip.rectTransform.sizeDelta.x * 0.5f, offsetY);
				totalWidth -= mYellowVip.rectTransform.sizeDelta.x;
			}

			// Worked case: width 100 with a 20-wide badge gives totalWidth -50, -55, then -75, so
			// offsetX is 25. With pivot x 0.5 the label moves right by 12.5; with pivot x 1 it
			// does not move.
			float offsetX = Mathf.Abs(totalWidth) - mName.rectTransform.sizeDelta.x * 0.5f;
			mName.rectTransform.anchoredPosition = new Vector2(mAnchoredPosition.x + offsetX * Mathf.Clamp01(1.0f - mName.rectTransform.pivot.x), mAnchoredPosition.y);
		}

		public void SetNameColor(Color color)
		{
			mName.color = color;
		}

		public void SetIconColor(Color color)
		{
			mBlueVip.color = color;
			// Both images are tinted, including a hidden one.
			mYellowVip.color = color;
		}

		public void SetActive(bool active)
		{
			// The badges are children of the label, so they are hidden with it.
			mName.gameObject.SetActive(active);
		}
	}

}
