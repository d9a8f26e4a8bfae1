/*
 * Holds a ChestInstance reference that is set once at construction and has no setter.
 */
namespace CS
{
    public class Chest
    {
        protected ChestInstance mInstance;

        public Chest(ChestInstance instance)
        {
            mInstance = instance;
        }
        public ChestInstance GetInstance()
        {
            return mInstance;
        }
    }
}
