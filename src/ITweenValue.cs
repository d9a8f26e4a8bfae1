namespace CS
{
    /// <summary>
    /// A value TweenRunner drives: TweenValue gets the elapsed fraction of duration, 0 to 1.
    /// </summary>
    public interface ITweenValue
    {
        void TweenValue(float floatPercentage);
        bool ignoreTimeScale { get; }
        float duration { get; }
        bool ValidTarget();
    }
}
