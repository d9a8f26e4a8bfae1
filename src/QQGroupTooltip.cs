/*
 * Shows a tooltip holding a caller-supplied string above a fixed image. OnShow creates the window
 * from a GUI asset on first use, sets the text and then sizes the window height from the text's
 * preferred height plus the image's size and offsets.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CS
{
    public class QQGroupTooltip : Tooltip
    {
        public static string Name = "QQGroupTooltip";
        /// <summary>
        /// Key in TooltipTrigger.userData for the string; a missing, non-string, null or empty
        /// value makes OnShow return false.
        /// </summary>
        public static string DataText = "Text";

        protected GameObject mWindow;

        protected Text mText;
        protected Image mImage;

        public override string GetName()
        {
            return Name;
        }

        public override GameObject GetTooltip()
        {
            return mWindow;
        }

        public override bool OnShow(TooltipTrigger trigger)
        {
            if (!trigger.userData.ContainsKey(DataText))
                return false;

            var displayText = trigger.userData[DataText] as string;
            if (string.IsNullOrEmpty(displayText))
                return false;

            EnsureWindowCreated();

            // Set text.
            mText.text = displayText;

            // Height sums the text's top offset, its rendered height, a 12-unit gap, the image
            // height and the image offset: offsets -10 and -8 with a 40-high text and a 100-high
            // image give 170.
            float height = 0f;
            height += Mathf.Abs(mText.rectTransform.anchoredPosition.y);
            height += mText.preferredHeight;
            height += 12f;
            height += mImage.rectTransform.sizeDelta.y;
            height += Mathf.Abs(mImage.rectTransform.anchoredPosition.y);
            {
                var rectTransform = mWindow.transform as RectTransform;
                rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, height);

                return base.OnShow(trigger);
            }
        }

        public override bool OnHide(TooltipTrigger trigger)
        {
            return base.OnHide(trigger);
        }

        protected void EnsureWindowCreated()
        {
            // Created once; the Text and Image children are looked up by name right after the
            // prefab is parented under the GUI root.
            if (mWindow == null)
            {
                mWindow = GameObject.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("QQGroupTooltip"));
                mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);

                // Retrieve text.
                mText = mWindow.transform.Find("Text").GetComponent<Text>();

                // Retrieve image.
                mImage = mWindow.transform.Find("Image").GetComponent<Image>();
            }
        }
    }
}
