/*
 * Bus reply carrying the environment migration scan status model inside a ResponseContainer.
 */
using MelveVia.Grpc.Common.Models;
using PoweredBy.Common.Models;
using NServiceBus;

namespace PoweredBy.MigrationInterface.NServiceBus
{
    public class EnvironmentScanStatusResponse : ResponseContainer<EnvironmentMigrationScanStatusModel>, IMessage
    {
    }
}
