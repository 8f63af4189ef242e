/*
 * MigrationHistory subclass adding no members; both constructors forward to the base.
 */
namespace mireza.Migration.Core
{
    public class CentralMigrationHistory : MigrationHistory
    {
        public CentralMigrationHistory(Configuration configuration, string userId, string id) : base(configuration, userId, id)
        {

        }

        public CentralMigrationHistory()
        {

        }
    }
}
