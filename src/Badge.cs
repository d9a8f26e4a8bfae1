/*
 * Wraps a BadgeInstance reference; GetInstance returns that same object, and SetInstance swaps in
 * another one.
 */
namespace CS
{
    public class Badge
    {
        protected BadgeInstance mInstance;

        public Badge(BadgeInstance instance)
        {
            mInstance = instance;
        }
        public BadgeInstance GetInstance()
        {
            return mInstance;
        }
        public void SetInstance(BadgeInstance instance)
        {
            mInstance = instance;
        }
    }
}
