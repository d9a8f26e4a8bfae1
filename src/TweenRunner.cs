using System.Collections;
using UnityEngine;

namespace CS
{
    /// <summary>
    /// Runs one tween at a time as a coroutine of the host given to Init; starting a tween stops
    /// the one running. The tween gets the elapsed fraction each frame and ends with exactly 1.
    /// </summary>
    public class TweenRunner<T> where T : struct, ITweenValue
    {
        protected MonoBehaviour mCoroutineContainer;
        protected IEnumerator mTween;

        private static IEnumerator Start(T tweenInfo)
        {
            float elapsedTime = 0.0f;
            while (elapsedTime < tweenInfo.duration)
            {
                tweenInfo.TweenValue(elapsedTime / tweenInfo.duration);
                yield return null;
                elapsedTime += tweenInfo.ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
            }
            tweenInfo.TweenValue(1.0f);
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
