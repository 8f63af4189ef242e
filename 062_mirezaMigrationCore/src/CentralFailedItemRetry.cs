/*
 * FailedItemRetry subclass adding no members; both constructors forward to the base.
 */
namespace mireza.Migration.Core
{
    public class CentralFailedItemRetry : FailedItemRetry
    {
        public CentralFailedItemRetry(Configuration configuration, string userId) : base(configuration, userId)
        {

        }

        public CentralFailedItemRetry()
        {

        }

    }
}
