/*
 * Supplies one read-only integer Timeout setting; no unit is stated.
 */
namespace PoweredBy.MigrationInterface
{
    public interface IToolsServiceConfig
    {
        int Timeout { get; }
    }
}
