/*
 * Bundles two shared services, a storage location manager and a connection factory, behind one
 * interface that other dependency sets extend.
 */
using MelveVia.Grpc.Common.Interfaces;
using PoweredBy.DataAccess;

namespace PoweredBy.MigrationService.Common.Dependencies;

public interface ICommonDependencies
{
    IStorageLocationManager StorageLocationManager { get; }
    IConnectionFactory ConnectionFactory { get; }

}
