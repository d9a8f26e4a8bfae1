using System.Collections;
using UnityEngine;

namespace CS
{
    /// <summary>
    /// Runs one tween at a time as a coroutine of the host given to Init; starting a tween stops
    /// the one running. The tween gets the elapsed fraction each frame and ends with exactly 1; a
    /// Pingpong EaseTween then runs back to 0 and on, until stopped.
    /// </summary>
    public class TweenRunner<T> where T : struct, ITweenValue
    {
        protected MonoBehaviour mCoroutineContainer;
        protected IEnumerator mTween;

        private static IEnumerator Start(T tweenInfo)
        {
            // An EaseTween with LoopStyle.Pingpong runs back and forth until it is stopped.
            bool pingpong = tweenInfo is EaseTween && ((EaseTween)(object)tweenInfo).loopStyle == LoopStyle.Pingpong;
            bool forward = true;
            do
            {
                float elapsedTime = 0.0f;
                while (elapsedTime < tweenInfo.duration)
                {
                    float percentage = elapsedTime / tweenInfo.duration;
                    tweenInfo.TweenValue(forward ? percentage : 1.0f - percentage);
                    yield return null;
                    elapsedTime += tweenInfo.ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
                }
                tweenInfo.TweenValue(forward ? 1.0f : 0.0f);
                forward = !forward;
            } while (pingpong && tweenInfo.duration > 0.0f);
        }

        public void Init(MonoBehaviour coroutineContainer)
        {
            mCoroutineContainer = coroutineContainer;
        }

        /// <summary>
        /// An inactive host runs no coroutine, so the tween jumps to its end value.
        /// </summary>
        public void StartTween(T info)
        {
            StopTween();
            if (!mCoroutineContainer.gameObject.activeInHierarchy)
            {
                info.TweenValue(1.0f);
                return;
            }
            mTween = Start(info);
            mCoroutineContainer.StartCoroutine(mTween);
        }

        public void StopTween()
        {
            if (mTween != null)
            {
                mCoroutineContainer.StopCoroutine(mTween);
                mTween = null;
            }
        }
    }
}
