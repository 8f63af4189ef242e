/*
 * Bus message with no fields; its type alone asks for the connected servers.
 */
using NServiceBus;

namespace PoweredBy.MigrationInterface.NServiceBus
{
    public class ConnectedServersRequest : IMessage
    {
    }
}
