/*
 * Declares a callback that receives a MigrationPlatformExport value and returns nothing.
 */
namespace mireza.Migration.Core
{
    public delegate void MethodInvokerMigrationPlatformExport(MigrationPlatformExport exportPlatform);
}
