/*
 * Places an aiming reticle on screen and moves four drift marks outward as drift grows. Initialise
 * builds the prefab, hides the debug text and hides the whole reticle. Callers then show it with
 * SetVisible and move it with SetPosition and SetDrift.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CS {
    public class GUIEntityReticle : GUIEntity {
        protected GameObject mWindow;
        protected Text mDebug;
        protected Image[] mDrift = new Image[4];

        public GUIEntityReticle() {
        }

        public override void Initialise() {
            mWindow = Object.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("Reticle"));
            mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);
            for (int i = 0; i < mDrift.Length; i++) {
                mDrift[i] = mWindow.transform.Find("Drift_" + i).GetComponent<Image>();
            }
            mDebug = mWindow.transform.Find("Debug").GetComponent<Text>();
            mDebug.enabled = false;

            SetVisible(false);
        }

        public override void Destroy() {
            Object.Destroy(mWindow);
        }

        public override void Update(float deltaTime) {

        }

        public void SetVisible(bool visible) {
            // SetActive is only called when the state differs, so repeated calls with the same
            // value do nothing.
            if (mWindow.activeSelf != visible) {
                mWindow.SetActive(visible);
            }
        }

        public void SetPosition(Vector2 position) {
            // position is in targeting system's space, we need to get its position in the GUI system's space
            Vector2 relative;
            // The point is converted through the GUI root canvas camera into the parent
            // rectangle's local space. If the conversion fails, the reticle keeps its last
            // position.
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(mWindow.transform.parent as RectTransform, position, GUISystem.Instance.GetGUIRoot().worldCamera, out relative)) {
                (mWindow.transform as RectTransform).localPosition = relative;
            }
        }

        public void SetDrift(float drift) {
            // Drift from 0 to 30 maps linearly to a gap of 4 to 50 units, and any larger drift
            // stays at 50; drift 15 gives 27. Marks 0 and 2 move left and right on x, and marks 1
            // and 3 move up and down on y. Each mark keeps its other coordinate.
            float distance = Mathf.Lerp(4f, 50f, Mathf.Clamp01(drift / 30f));
            mDrift[0].rectTransform.anchoredPosition = new Vector2(-distance, mDrift[0].rectTransform.anchoredPosition.y);
            mDrift[1].rectTransform.anchoredPosition = new Vector2(mDrift[1].rectTransform.anchoredPosition.x, distance);
            mDrift[2].rectTransform.anchoredPosition = new Vector2(distance, mDrift[2].rectTransform.anchoredPosition.y);
            mDrift[3].rectTransform.anchoredPosition = new Vector2(mDrift[3].rectTransform.anchoredPosition.x, -distance);

            mDebug.text = drift.ToString("0.#");
        }
    }
}
