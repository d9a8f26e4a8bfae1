namespace CS
{
    /// <summary>
    /// Base of the game's entities; DressingRoom only declares a field of this type.
    /// </summary>
    public class Entity
    {
    }
}
