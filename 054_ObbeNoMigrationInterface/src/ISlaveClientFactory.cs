/*
 * Creates an IMigrationServiceNode that reaches a given address through an NServiceBus bus.
 */
using NServiceBus;

namespace PoweredBy.MigrationInterface
{
    public interface ISlaveClientFactory
    {
        IMigrationServiceNode CreateClient(IBus bus, string address);
    }
}
