/*
 * Shows a spectating banner naming the unit a player is watching, in that unit's faction colour,
 * above a fixed description line. The window starts fully transparent. If no battle result entity
 * exists, it fades in over half a second; otherwise it stays at alpha 0. SetPlayer stores the
 * player and fills the title, and Refresh can be called again when the watched unit changes.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace CS {
    public class GUIEntitySpectate : GUIEntity {
        protected GameObject mWindow;
        protected CanvasGroup mCanvasGroup;
        protected Text mTitle;
        protected Player mPlayer;

        public GUIEntitySpectate() {
        }

        public override void Initialise() {
            mWindow = Object.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("Spectate"));
            mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);
            mCanvasGroup = mWindow.GetComponent<CanvasGroup>();
            mTitle = mWindow.transform.Find("Title").GetComponent<Text>();
            // title is not ready yet, wait for it
            mWindow.transform.Find("Description").GetComponent<Text>().text = TextDataManager.Instance.GetData(10187);
            mCanvasGroup.alpha = 0f;

            // skip animation if there's battle result screen
            if (GUISystem.Instance.GetEntity<GUIEntityBattleResult>() == null) {
                // The title component is passed to the runner as its host. A zero-length tween
                // runs first, and its completion callback starts the real fade.
                TweenRunner<EaseTween> tweenRunner = new TweenRunner<EaseTween>();
                tweenRunner.Init(mTitle);

                // use dummy tween to listen for completion
                EaseTween dummy = new EaseTween() {
                    duration = 0f,
                    ease = Ease.Linear
                };
                // The fade is created and started only from inside the zero-length tween's
                // completion callback, so it begins once the runner reports that tween complete
                // rather than directly in Initialise.
                dummy.AddOnCompleteCallback(delegate () {
                    EaseTween fadeIn = new EaseTween() {
                        duration = 0.5f,
                        startValue = 0f,
                        targetValue = 1f,
                        ease = Ease.Linear
                    };
                    // Each step of the fade writes its 0..1 value straight into the canvas group
                    // alpha, which covers the whole window.
                    fadeIn.AddOnChangedCallback(delegate (float value) {
                        mCanvasGroup.alpha = value;
                    });

                    tweenRunner.StartTween(fadeIn);
                });

                tweenRunner.StartTween(dummy);
            }
        }

        public override void Destroy() {
            Object.Destroy(mWindow);
        }

        public override void Update(float deltaTime) {

        }

        public void SetPlayer(Player player) {
            mPlayer = player;

            Refresh();
        }

        public void Refresh() {
            // If the player is not spectating any unit, the title keeps its previous text.
            // Otherwise the localized template is filled with the faction colour as hex and the
            // combatant's name.
            Unit unit = mPlayer.GetSpectate();
            if (unit != null) {
                mTitle.text = string.Format(TextDataManager.Instance.GetData(10186),
                    Utility.GetHexColor(Utility.GetFactionColor(unit)),
                    unit.GetCombatant().GetName()
                );
            }
        }
    }
}
