/*
 * Exposes a single read-only boolean flag named MaasMigration.
 */
namespace mireza.Common.DI.MaaS
{
    public interface IMigrationMode
    {
        bool MaasMigration { get; }
    }
}
