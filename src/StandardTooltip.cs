/*
 * Builds a titled tooltip window on first use and fits it to its text on every show. OnShow reads
 * the title, description and optional maximum width from the trigger's userData and refuses to
 * show without non-empty strings. It then sets the texts and derives the description, window and
 * separator sizes from preferred text sizes and the prefab's child offsets before deferring to the
 * base class.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CS {
    public class StandardTooltip : Tooltip {
        public static string Name = "StandardTooltip";

        /// <summary>
        /// These are the userData keys a trigger fills; the MaxWidth entry must hold a boxed float,
        /// since the unboxing cast throws for any other type.
        /// </summary>
        public static string DataTitle = "Title";
        public static string DataDescription = "Description";
        public static string DataMaxWidth = "MaxWidth";

        public static float DefaultMaxWidth = 275.0f;

        protected GameObject mWindow;

        protected Text mTitle;
        protected Text mDescription;
        protected Image mLine;

        public StandardTooltip() { }

        public override string GetName() {
            return Name;
        }

        public override GameObject GetTooltip() {
            return mWindow;
        }

        public override bool OnShow(TooltipTrigger trigger) {
            if(!trigger.userData.ContainsKey(DataTitle)) {
                return false;
            }
            var title = trigger.userData[DataTitle] as string;
            if(string.IsNullOrEmpty(title)) {
                return false;
            }
            if(!trigger.userData.ContainsKey(DataDescription)) {
                return false;
            }
            var description = trigger.userData[DataDescription] as string;
            if(string.IsNullOrEmpty(description)) {
                return false;
            }

            float maxWidth = DefaultMaxWidth;
            if(trigger.userData.ContainsKey(DataMaxWidth)) {
                maxWidth = (float) trigger.userData[DataMaxWidth];
            }

            EnsureWindowCreated();

            mTitle.text = title;
            mDescription.text = description;

            float titleWidth = mTitle.preferredWidth;
            float descrWidth = mDescription.preferredWidth;
            // The description is as wide as it wants up to maxWidth but never narrower than the
            // title; widths 400 and 120 with max 275 give 275, while a 300-wide title gives 300.
            float width = Mathf.Max(Mathf.Min(descrWidth, maxWidth), titleWidth);
            mDescription.rectTransform.sizeDelta = new Vector2(width, mDescription.rectTransform.sizeDelta.y);
            // Height is read only after the width is set, because the preferred height depends on
            // the wrap width.
            mDescription.rectTransform.sizeDelta = new Vector2(mDescription.rectTransform.sizeDelta.x, mDescription.preferredHeight);

            // The description's x offset is mirrored as a right margin; the height sums the
            // description offset, its height and the title offset.
            float w = mDescription.rectTransform.sizeDelta.x + Mathf.Abs(mDescription.rectTransform.localPosition.x) * 2.0f;
            float h = Mathf.Abs(mDescription.rectTransform.localPosition.y) +
                mDescription.rectTransform.sizeDelta.y + Mathf.Abs(mTitle.rectTransform.localPosition.y);
            (mWindow.transform as RectTransform).sizeDelta = new Vector2(w, h);

            float lineWidth = (mWindow.transform as RectTransform).sizeDelta.x - Mathf.Abs(mLine.rectTransform.localPosition.x) * 2.0f;
            mLine.rectTransform.sizeDelta = new Vector2(lineWidth, mLine.rectTransform.sizeDelta.y);

            return base.OnShow(trigger);
        }

        public override bool OnHide(TooltipTrigger trigger) {
            return base.OnHide(trigger);
        }

        protected void EnsureWindowCreated() {
            if(mWindow == null) {
                var asset = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("StandardTooltip");
                mWindow = Object.Instantiate<GameObject>(asset);
                mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);

                mTitle = mWindow.transform.Find("Title").GetComponent<Text>();
                mDescription = mWindow.transform.Find("Description").GetComponent<Text>();
                mLine = mWindow.transform.Find("Line").GetComponent<Image>();
            }
        }
    }
}
