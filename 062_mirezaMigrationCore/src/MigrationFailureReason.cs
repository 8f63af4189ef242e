/*
 * Lists failure reasons, with None first as the default 0.
 */
namespace mireza.Migration.Core
{
    public enum MigrationFailureReason
    {
        None,
        Unknown,
        Unlicensed,
        VaultNotInstalled
    }
}
