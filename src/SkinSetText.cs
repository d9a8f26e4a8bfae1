/*
 * A text box built from the SkinSetText prefab whose background grows in height to fit its text.
 * Setup finds the background on the root and the text in the Text child. SetActive switches
 * between a shown background with white text and a hidden background with grey text.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CS
{

	public class SkinSetText
	{
		protected GameObject mGroup;

		protected Image mBackground;
		protected Text mText;

		public SkinSetText()
		{
		}

		public void Setup(RectTransform parent, Vector2 location)
		{
			mGroup = GameObject.Instantiate<GameObject>(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("SkinSetText"));
			mGroup.transform.SetParent(parent, false);
			(mGroup.transform as RectTransform).anchoredPosition = location;

			mBackground = mGroup.GetComponent<Image>();
			mText = mGroup.transform.Find("Text").GetComponent<Text>();
		}

		public void Destroy()
		{
			// Removes the object at once, not at the end of the frame as Destroy does.
			GameObject.DestroyImmediate(mGroup);
		}

		public float GetHeight()
		{
			return mBackground.rectTransform.sizeDelta.y;
		}

		public void SetText(string text)
		{
			mText.text = text;

			float y = Mathf.Abs(mText.rectTransform.anchoredPosition.y);
			// Pads the text by its vertical offset on both sides: an offset of -8 and a preferred
			// height of 30 give 46.
			mBackground.rectTransform.sizeDelta = new Vector2(mBackground.rectTransform.sizeDelta.x, mText.preferredHeight + y * 2.0f);
		}

		public void SetActive(bool active)
		{
			if (active == true)
			{
				mBackground.enabled = true;
				mText.color = Color.white;
			}
			else
			{
				mBackground.enabled = false;
				mText.color = new Color32(106, 106, 106, 255);
			}
		}
	}

}
