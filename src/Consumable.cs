namespace CS
{
    /// <summary>
    /// Holds the consumable subtype, as in ConsumableData; ConsumableSubType numbers the others.
    /// </summary>
    public class Consumable
    {
        public enum SubType
        {
            Bandage = 0
        }
    }
}
