/*
 * Tints the Graphic on the same GameObject to a highlight colour and back to the colour it had at
 * Awake, either at once or through a 0.1 s colour tween that ignores time scale; disabling the
 * component snaps it straight back to the cached colour.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CS {
    [DisallowMultipleComponent]
    public class HighlightingWidget : MonoBehaviour {
        protected Graphic mGraphic;
        protected Color mCachedColor;

        public HighlightingWidget() { }
        
        private void Awake() {
            mGraphic = base.GetComponent<Graphic>();
            if(mGraphic != null) {
                mCachedColor = mGraphic.color;
            }
        }

        private void OnDisable() {
            SetHighlighting(false, true);
        }

        public void SetHighlighting(bool enabled, bool immediately = false) {
            if(mGraphic != null) {
                var targetColor = mCachedColor;
                if(enabled) {
                    // Only Image and Text get a highlight colour; any other Graphic keeps its
                    // cached colour when enabled.
                    if(mGraphic is Image) {
                        targetColor = new Color32(251, 183, 36, 255);
                    }
                    else if(mGraphic is Text) {
                        targetColor = Color.white;
                    }
                }

                if(!immediately) {
                    TweenRunner<ColorTween> runner = new TweenRunner<ColorTween>();
                    runner.Init(mGraphic);

                    // Starts from the current colour, so a new tween continues from wherever an
                    // earlier one left the graphic.
                    var colorTween = new ColorTween() {
                        duration = 0.1f, startColor = mGraphic.color, targetColor = targetColor,
                        ignoreTimeScale = true, tweenMode = ColorTween.ColorTweenMode.All
                    };
                    colorTween.AddOnChangedCallback((Color c) => {
                        mGraphic.color = c;
                    });
                    runner.StartTween(colorTween);
                }
                else {
                    mGraphic.color = targetColor;
                }
            }
        }
    }
}
