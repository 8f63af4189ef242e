/*
 * Reports to dependency injection that MaasMigration is always false.
 */
using mireza.Common.DI.MaaS;

namespace mireza.Migration.Core.MaaS.Events
{
    public class MigrationMode : IMigrationMode
    {
        public bool MaasMigration => false;
    }
}
