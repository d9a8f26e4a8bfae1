/*
 * Sends listeners a colour interpolated between two ends. A runner passes TweenValue the elapsed
 * fraction, and the colour goes to an event that AddOnChangedCallback creates on first use. A copy
 * of the struct made before that first callback keeps a null event and stays silent.
 */
using UnityEngine;
using UnityEngine.Events;

namespace CS
{
    /// <summary>
    /// Tweens a colour from startColor to targetColor; tweenMode picks the channels that change,
    /// the others keep startColor's.
    /// </summary>
    public struct ColorTween : ITweenValue
    {
        public enum ColorTweenMode
        {
            All,
            RGB,
            Alpha
        }

        public class ColorTweenCallback : UnityEvent<Color> { }

        ColorTweenCallback m_Target;

        public Color startColor { get; set; }
        public Color targetColor { get; set; }
        public ColorTweenMode tweenMode { get; set; }
        public float duration { get; set; }
        public bool ignoreTimeScale { get; set; }

        public void TweenValue(float floatPercentage)
        {
            // Nothing is listening yet, so the step is skipped.
            if (!ValidTarget())
            {
                return;
            }

            // Color.Lerp clamps the fraction to 0..1. For example, start (1,0,0,1) and target
            // (0,0,1,0) at 0.5 give (0.5,0,0.5,0.5), and Alpha mode then restores (1,0,0), so only
            // alpha reaches 0.5.
            Color newColor = Color.Lerp(startColor, targetColor, floatPercentage);
            if (tweenMode == ColorTweenMode.Alpha)
            {
                newColor.r = startColor.r;
                newColor.g = startColor.g;
                newColor.b = startColor.b;
            }
            else if (tweenMode == ColorTweenMode.RGB)
            {
                newColor.a = startColor.a;
            }
            m_Target.Invoke(newColor);
        }

        public void AddOnChangedCallback(UnityAction<Color> callback)
        {
            if (m_Target == null)
            {
                m_Target = new ColorTweenCallback();
            }
            m_Target.AddListener(callback);
        }

        public bool ValidTarget()
        {
            return m_Target != null;
        }
    }
}
