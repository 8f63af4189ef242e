/*
 * Bus reply message whose ResponseContainer payload is a bool.
 */
using NServiceBus;

namespace PoweredBy.MigrationInterface.NServiceBus
{
    public class StartMigrationResponse : ResponseContainer<bool>, IMessage
    {
    }
}
