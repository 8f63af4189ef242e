/*
 * Declares a callback that receives a MigrationPlatformImport value and returns nothing.
 */
namespace mireza.Migration.Core
{
    public delegate void MethodInvokerMigrationPlatformImport(MigrationPlatformImport importPlatform);
}
