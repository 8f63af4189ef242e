/*
 * Subclass of MigrationHistory that adds no members of its own.
 */
using mireza.Migration.Core;

namespace mireza.Migration.Core
{
    public class CentralMigrationHistory : MigrationHistory
    {
    }
}
