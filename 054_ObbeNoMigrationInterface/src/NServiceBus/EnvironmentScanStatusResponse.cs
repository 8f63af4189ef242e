using ObbeNo.Common.Models;
using NServiceBus;

namespace ObbeNo.MigrationInterface.NServiceBus
{
    /// <summary>
    /// Reply carrying the environment scan status.
    /// </summary>
    public class EnvironmentScanStatusResponse : ResponseContainer<EnvironmentMigrationScanStatusModel>, IMessage
    {
    }
}
