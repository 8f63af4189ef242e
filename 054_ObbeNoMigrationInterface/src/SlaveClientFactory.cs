/*
 * Builds a new NServiceBus.SlaveClient for the given bus and address on every call; nothing is
 * cached or shared.
 */
using NServiceBus;

namespace PoweredBy.MigrationInterface
{
    public class SlaveClientFactory : ISlaveClientFactory
    {
        public SlaveClientFactory() { }

        public IMigrationServiceNode CreateClient(IBus bus, string address)
        {
            return new NServiceBus.SlaveClient(bus, address);
        }
    }
}
