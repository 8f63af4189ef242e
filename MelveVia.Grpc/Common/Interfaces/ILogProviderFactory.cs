using System;
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Grpc.Common.Interfaces
{
    /// <summary>
    /// Builds the log provider for one kind of logs.
    /// </summary>
    public interface ILogProviderFactory
    {
        ILogProvider CreateLogProvider(IStorageLocationManager locationManager,
            LogType type, string applicationName, Guid customerId = default,
            string configurationId = null, string configurationName = null, string exportUserName = null,
            bool parallelMigrationMode = false, ParallelMigrationType parallelMigrationType = default);
    }
}
