/*
 * Builds a loading screen from a prefab placed under the GUI root and caches its child widgets by
 * name. Callers then adjust it through the setters: background, logo, spinner color, text,
 * publisher, notice, tooltip and a top-wealth nameplate. Initialise must run first, because every
 * widget field stays null until then. Update drives a countdown that only ShowCountdown starts.
 * The tooltip shows a random tip, drawn again each time it is shown or its roll button is clicked,
 * and Destroy removes the whole window.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace CS
{
    public class GUIEntityLoading : GUIEntity
    {
        protected GameObject mWindow = null;

        protected Image mBackground = null;
        protected Image mLogo = null;
        protected Image mCricling = null;

        protected Text mText = null;
        protected Text mTime = null;

        protected Text mPublisher = null;
        protected Text mNotice = null;

        protected GameObject mTooltip = null;
        protected Text mTooltipText = null;

        protected GameObject mTopWealthGroup = null;
        protected Text mTopWealthTitle = null;
        protected Image mTopWealthNameplate = null;
        protected Text mTopWealthName = null;

        protected bool mCountdown = false;
        protected float mCountdownTime = 0f;

        public GUIEntityLoading() : base() { }

        public override void Initialise()
        {
            mWindow = UnityEngine.Object.Instantiate(Resources.Load("GUI/Prefab/Common/Loading")) as GameObject;
            // Passing false for worldPositionStays keeps the prefab's own local layout relative to
            // the GUI root instead of preserving its world position.
            mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);

            mBackground = mWindow.GetComponent<Image>();
            mLogo = mWindow.transform.Find("Logo").GetComponent<Image>();
            mCricling = mWindow.transform.Find("Circling").GetComponent<Image>();
            mCricling.gameObject.AddComponent<Circling>();

            mText = mWindow.transform.Find("Text").GetComponent<Text>();
            mText.text = TextDataManager.Instance.GetData(10084u, false);
            mTime = mWindow.transform.Find("Time").GetComponent<Text>();
            // The time label stays hidden until ShowCountdown enables it.
            mTime.enabled = false;

            mPublisher = mWindow.transform.Find("Publisher").GetComponent<Text>();
            mNotice = mWindow.transform.Find("Notice").GetComponent<Text>();

            mTooltip = mWindow.transform.Find("Tooltip").gameObject;
            mTooltipText = mTooltip.transform.Find("Text").GetComponent<Text>();

            Button rollBtn = mTooltip.transform.Find("ButtonRoll").GetComponent<Button>();
            rollBtn.gameObject.AddComponent<ButtonSoundHandler>();
            rollBtn.onClick.AddListener(HandleButtonRollClicked);

            mTopWealthGroup = mWindow.transform.Find("TopWealth").gameObject;
            // The group stays hidden until ShowTopWealth turns it on.
            mTopWealthGroup.SetActive(false);

            mTopWealthTitle = mTopWealthGroup.transform.Find("Title").GetComponent<Text>();
            mTopWealthTitle.text = TextDataManager.Instance.GetData(10277u, true);

            mTopWealthNameplate = mTopWealthGroup.transform.Find("Nameplate").GetComponent<Image>();
            mTopWealthName = mTopWealthNameplate.transform.Find("Name").GetComponent<Text>();

            // Optional parts start hidden; ShowTooltip(false) only deactivates the tooltip and
            // does not pick a tip.
            ShowPublisher(false);
            ShowNotice(false);
            ShowTooltip(false);
        }

        public override void Destroy()
        {
            UnityEngine.Object.Destroy(mWindow);
        }

        public override void Update(float deltaTime)
        {
            UpdateCountdown(deltaTime);
        }

        public void SetBackground(Sprite background)
        {
            mBackground.sprite = background;
        }

        public void ShowLogo(bool show)
        {
            mLogo.enabled = show;
        }

        public void SetCirclingColor(Color color)
        {
            mCricling.color = color;
        }

        public void SetText(string text)
        {
            mText.text = text;
        }

        /// <summary>
        /// Calling again restarts from the new time. Nothing here sets mCountdown back to false,
        /// and the label text is first written on the next Update.
        /// </summary>
        public void ShowCountdown(float time)
        {
            mCountdown = true;
            mCountdownTime = time;
            mTime.enabled = true;
        }

        public void ShowPublisher(bool show)
        {
            mPublisher.enabled = show;
        }

        public void ShowNotice(bool show)
        {
            mNotice.enabled = show;
        }

        public void ShowTooltip(bool show)
        {
            mTooltip.SetActive(show);
            // A tip is only fetched when the tooltip becomes visible.
            if (show == true) { RerollTooltip(); }
        }

        public void ShowTopWealth(Nameplate plate, string name)
        {
            mTopWealthGroup.SetActive(true);

            // The enum's default value is treated as having no plate: the title is moved down 15
            // units and the plate image is hidden.
            if (plate == default(Nameplate))
            {
                mTopWealthTitle.rectTransform.anchoredPosition += new Vector2(0f, -15f);
                mTopWealthNameplate.enabled = false;
            }
            else
            {
                mTopWealthNameplate.enabled = true;
                // The sprite name comes from the plate's integer value; for example, a value of 3
                // looks up "CS_UI_Nameplate_3" in the GUI bundle.
                mTopWealthNameplate.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>("CS_UI_Nameplate_" + (int)plate);
            }

            mTopWealthName.text = name;
        }

        protected void UpdateCountdown(float deltaTime)
        {
            if (mCountdown == true)
            {
                mCountdownTime -= deltaTime;
                // Shows whole seconds rounded up and clamped at zero. For example, 2.3 remaining
                // shows "3", and once the time drops below zero it shows "0".
                mTime.text = Mathf.CeilToInt(Mathf.Max(mCountdownTime, 0f)).ToString();
            }
        }

        protected void HandleButtonRollClicked()
        {
            RerollTooltip();
        }

        protected void RerollTooltip()
        {
            // UnityEngine.Random.Range with int arguments excludes the maximum, so the +1 makes
            // TEXT_TIP_END itself selectable along with every id from TEXT_TIP_BEGIN.
            mTooltipText.text = TextDataManager.Instance.GetData((uint)UnityEngine.Random.Range((int)TextDefines.TEXT_TIP_BEGIN, (int)TextDefines.TEXT_TIP_END + 1), true);
        }
    }
}
