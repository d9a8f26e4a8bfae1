/*
 * Shows a gun's reload as a filling bar, a seconds-remaining countdown and a fixed label, all
 * built from a GUI prefab placed under the GUI root. Start binds the operator and draws once, and
 * Update redraws every frame after that. Start must be called before the first Update, because
 * RefreshProgress reads the operator without a null check.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CS {
    public class GUIEntityReloadingBar : GUIEntity {
        protected GameObject mWindow;
        protected Image mBar;
        protected Text mCountdown;
        protected Text mName;
        protected OperatorGun mOperator;

        public GUIEntityReloadingBar() {
        }

        public override void Initialise() {
            mWindow = Object.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("ReloadingBar"));
            mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);
            mBar = mWindow.transform.Find("BarBG/Bar").GetComponent<Image>();
            mCountdown = mWindow.transform.Find("Countdown").GetComponent<Text>();
            mName = mWindow.transform.Find("Name").GetComponent<Text>();

            mName.text = TextDataManager.Instance.GetData(10010);
        }

        public override void Destroy() {
            Object.Destroy(mWindow);
        }

        public override void Update(float deltaTime) {
            RefreshProgress();
        }

        public void Start(OperatorGun op) {
            mOperator = op;

            RefreshProgress();
        }

        public void Stop() {
            GUISystem.Instance.RemoveEntity<GUIEntityReloadingBar>();
        }

        /// <summary>
        /// Progress is elapsed reload time over total reload time, clamped to 0..1. For delta 1.5
        /// and time 2, the bar is 0.75 full and the countdown shows 0.5. Once the reload runs past
        /// its end, the countdown stays at 0.
        /// </summary>
        protected void RefreshProgress() {
            float delta = mOperator.GetReloadDelta();
            float time = mOperator.GetReloadTime();
            float progress = Mathf.Clamp01(delta / time);
            mBar.fillAmount = progress;
            float countdown = Mathf.Max(0f, time - delta);
            mCountdown.text = countdown.ToString("N1");
        }
    }
}
