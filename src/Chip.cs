/*
 * Wraps a ChipInstance reference that GetInstance returns as the same object and SetInstance
 * replaces.
 */
namespace CS
{
    public class Chip
    {
        protected ChipInstance mInstance;

        public Chip(ChipInstance instance)
        {
            mInstance = instance;
        }
        public ChipInstance GetInstance()
        {
            return mInstance;
        }
        public void SetInstance(ChipInstance instance)
        {
            mInstance = instance;
        }
    }
}
