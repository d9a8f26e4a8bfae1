/*
 * Builds a single-text tooltip window on first use and, on each show, fits it to the non-empty
 * string stored under the Text key of the trigger's userData, refusing to show otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CS {
    public class TextTooltip : Tooltip {
        public static string Name = "TextTooltip";

        public static string DataText = "Text";

        public static float MaxWidth = 240.0f;

        protected GameObject mWindow;

        protected Text mText;

        public TextTooltip() { }

        public override string GetName() {
            return Name;
        }

        public override GameObject GetTooltip() {
            return mWindow;
        }

        public override bool OnShow(TooltipTrigger trigger) {
            if(!trigger.userData.ContainsKey(DataText)) {
                return false;
            }
            var text = trigger.userData[DataText] as string;
            if(string.IsNullOrEmpty(text)) {
                return false;
            }

            EnsureWindowCreated();

            mText.text = text;
            float width = mText.preferredWidth;
            // Caps the width, so a 300-wide string wraps at 240 and the height below is read for
            // that wrap width.
            width = Mathf.Min(width, MaxWidth);
            mText.rectTransform.sizeDelta = new Vector2(width, mText.rectTransform.sizeDelta.y);
            float height = mText.preferredHeight;
            // The window is then sized to the text plus twice its absolute local offset on each
            // axis, treating the offset as an equal margin on all sides.
            mText.rectTransform.sizeDelta = new Vector2(mText.rectTransform.sizeDelta.x, height);

            (mWindow.transform as RectTransform).sizeDelta = mText.rectTransform.sizeDelta + new Vector2(Mathf.Abs(mText.rectTransform.localPosition.x) * 2, Mathf.Abs(mText.rectTransform.localPosition.y) * 2);

            return base.OnShow(trigger);
        }

        public override bool OnHide(TooltipTrigger trigger) {
            return base.OnHide(trigger);
        }

        protected void EnsureWindowCreated() {
            if(mWindow == null) {
                var asset = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("TextTooltip");
                mWindow = Object.Instantiate<GameObject>(asset);
                mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);

                // The prefab needs a child named Text that carries a Text component.
                mText = mWindow.transform.Find("Text").GetComponent<Text>();
            }
        }
    }
}
