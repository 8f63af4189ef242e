using MelveVia.Grpc.Common.Interfaces;
using PoweredBy.DataAccess;

namespace PoweredBy.MigrationService.Common.Dependencies;

/// <summary>
/// The storage locations and the database connection that every part of the migration service
/// takes; the secondary service and the migration nodes are given this pair alone.
/// </summary>
public class CommonDependencies : ICommonDependencies
{
    public CommonDependencies(IStorageLocationManager storageLocationManager, IConnectionFactory connectionFactory)
    {
        StorageLocationManager = storageLocationManager ?? throw new ArgumentNullException(nameof(storageLocationManager));
        ConnectionFactory = connectionFactory ?? throw new ArgumentNullException(nameof(connectionFactory));
    }

    public IStorageLocationManager StorageLocationManager { get; }

    public IConnectionFactory ConnectionFactory { get; }
}
