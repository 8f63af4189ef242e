/*
 * A persisted migration history entry for one user, identified by Id and carrying a Hash, stored
 * through InternalBase.
 */
using mireza.Common;

namespace mireza.Migration.Core
{
    public class MigrationHistory : InternalBase, IMigrationHistory
    {
        public MigrationHistory()
        {
        }

        public MigrationHistory(Configuration configuration, string userId, string id) : base(configuration, userId, null)
        {
            this.Id = id;
        }

        public string Hash { get; set; }
    }
}
