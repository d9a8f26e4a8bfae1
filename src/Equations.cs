using System;

namespace CS
{
    /// <summary>
    /// Easing equations: t is the time, b the start value, c the change and d the duration.
    /// </summary>
    public static class Equations
    {
        public static float ChangeFloat(float t, float b, float c, float d, Ease ease)
        {
            switch (ease)
            {
                case Ease.EaseOutCirc:
                    return EaseOutCirc(t, b, c, d);
                case Ease.EaseOutElastic:
                    return EaseOutElastic(t, b, c, d);
                default:
                    return Linear(t, b, c, d);
            }
        }

        public static float Linear(float t, float b, float c, float d)
        {
            return c * t / d + b;
        }

        public static float EaseOutCirc(float t, float b, float c, float d)
        {
            t = t / d - 1.0f;
            return c * (float)Math.Sqrt(1.0f - t * t) + b;
        }

        /// <summary>
        /// Overshoots and settles with period 0.3 d and amplitude c.
        /// </summary>
        public static float EaseOutElastic(float t, float b, float c, float d)
        {
            if (t == 0.0f)
            {
                return b;
            }
            t /= d;
            if (t == 1.0f)
            {
                return b + c;
            }
            float p = d * 0.3f;
            float s = p / 4.0f;
            return c * (float)(Math.Pow(2.0, -10.0 * t) * Math.Sin((t * d - s) * (2.0 * Math.PI) / p)) + c + b;
        }
    }
}
