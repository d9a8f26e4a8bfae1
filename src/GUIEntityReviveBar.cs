/*
 * Shows the progress of a revive from either side: the unit doing the reviving, or the unit being
 * revived. Start picks the label from which side this unit is on and draws once. Update then
 * redraws every frame. Start must come first, because RefreshProgress reads mUnit without a null
 * check.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CS {
    public class GUIEntityReviveBar : GUIEntity {
        protected GameObject mWindow;
        protected Image mBar;
        protected Text mCountdown;
        protected Text mName;
        protected Unit mUnit;

        public GUIEntityReviveBar() {
        }

        public override void Initialise() {
            mWindow = Object.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("ReviveBar"));
            mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);
            mBar = mWindow.transform.Find("BarBG/Bar").GetComponent<Image>();
            mCountdown = mWindow.transform.Find("Countdown").GetComponent<Text>();
            mName = mWindow.transform.Find("Name").GetComponent<Text>();
        }

        public override void Destroy() {
            Object.Destroy(mWindow);
        }

        public override void Update(float deltaTime) {
            RefreshProgress();
        }

        public void Start(Unit unit) {
            mUnit = unit;

            if (mUnit.IsReviving()) {
                mName.text = TextDataManager.Instance.GetData(10184);
            }
            else {
                mName.text = TextDataManager.Instance.GetData(10185);
            }

            RefreshProgress();
        }

        public void Stop() {
            GUISystem.Instance.RemoveEntity<GUIEntityReviveBar>();
        }

        protected void RefreshProgress() {
            // Elapsed time comes from the reviving counter when this unit is reviving another, and
            // from the being-revived counter otherwise.
            float delta = 0f;
            if (mUnit.IsReviving()) {
                delta = mUnit.GetRevivingDelta();
            }
            else {
                delta = mUnit.GetBeingRevivedDelta();
            }
            // In both branches the base revive time is shortened by the larger of the reviver's
            // mRevive stat and the revived unit's mRevived stat. GetReviving and GetRevive supply
            // the other unit. A value of 0.25 cuts the time by a quarter.
            float time = Defines.REVIVE_TIME;
            if (mUnit.IsReviving()) {
                time *= 1f - Mathf.Max(mUnit.GetStats().mRevive, mUnit.GetReviving().GetStats().mRevived);
            }
            else {
                time *= 1f - Mathf.Max(mUnit.GetRevive().GetStats().mRevive, mUnit.GetStats().mRevived);
            }
            // Progress is clamped to 0..1 and the countdown floors at 0. For a time of 3 and an
            // elapsed 1.2, the bar is 0.4 full and the countdown shows 1.8.
            float progress = Mathf.Clamp01(delta / time);
            mBar.fillAmount = progress;
            float countdown = Mathf.Max(0f, time - delta);
            mCountdown.text = countdown.ToString("N1");
        }
    }
}
