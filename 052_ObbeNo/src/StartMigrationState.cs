/*
 * Migration state info that also carries the data for starting a migration.
 */
using MelveVia.Grpc.Common.Models;
using PoweredBy.Common.Models;

internal sealed class StartMigrationState : MigrationStateInfo
{
    public StartMigrationData StartMigrationData { get; set; }
}
