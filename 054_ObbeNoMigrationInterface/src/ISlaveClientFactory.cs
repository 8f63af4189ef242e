using NServiceBus;

namespace ObbeNo.MigrationInterface
{
    public interface ISlaveClientFactory
    {
        IMigrationServiceNode CreateClient(IBus bus, string address);
    }
}
