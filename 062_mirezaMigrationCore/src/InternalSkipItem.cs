/*
 * Stored value keyed by a caller-supplied id; Load reads it back by passing that Id to the base
 * Load and returns the result.
 */
using mireza.Common;

namespace mireza.Migration.Core
{
    public class InternalSkipItem : InternalValueBase
    {
        public InternalSkipItem(Configuration configuration, string userId, string id) : base(configuration, userId)
        {
            this.Id = id;
        }

        public bool Load()
        {
            return base.Load(Id);
        }
    }
}
