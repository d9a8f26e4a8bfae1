namespace CS
{
    /// <summary>
    /// Easing curves of Equations.ChangeFloat.
    /// </summary>
    public enum Ease
    {
        Linear,
        EaseOutCirc,
        EaseOutElastic
    }
}
