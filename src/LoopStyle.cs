namespace CS
{
    /// <summary>
    /// How EaseTween.loopStyle asks a tween to repeat; Once is the default of a new tween.
    /// </summary>
    public enum LoopStyle
    {
        Once,
        Pingpong
    }
}
