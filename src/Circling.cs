/*
 * Loops a radial fill on the Image of the same GameObject: Awake sets a clockwise 360-degree fill
 * from the top, and Run tweens the fill amount over one period, then flips the direction and calls
 * itself again, so the ring alternately grows clockwise and empties counter-clockwise.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CS {
    [DisallowMultipleComponent]
    public class Circling : MonoBehaviour {
        protected Image mImage;

        public float period = 1.0f;

        public Circling() { }

        private void Awake() {
            mImage = base.gameObject.GetComponent<Image>();
            mImage.type = Image.Type.Filled;
            mImage.fillMethod = Image.FillMethod.Radial360;
            mImage.fillOrigin = (int) Image.Origin360.Top;
            mImage.fillClockwise = true;
        }

        private void Start() {
            Run();
        }

        protected void Run() {
            var runner = new TweenRunner<EaseTween>();
            runner.Init(mImage);

            // A clockwise pass runs 0 to 1 and a counter-clockwise pass runs 1 to 0, each taking
            // period seconds.
            var tween = new EaseTween() {
                duration = period,
                startValue = !mImage.fillClockwise ? 1.0f : 0.0f,
                targetValue = !mImage.fillClockwise ? 0.0f : 1.0f,
                ease = Ease.Linear
            };
            tween.AddOnChangedCallback((float value) => {
                mImage.fillAmount = value;
            });
            tween.AddOnCompleteCallback(() => {
                mImage.fillClockwise = !mImage.fillClockwise;
                Run();
            });
            runner.StartTween(tween);
        }

    }
}
