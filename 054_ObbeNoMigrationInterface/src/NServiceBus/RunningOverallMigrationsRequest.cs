/*
 * Empty IMessage; the message type alone is the whole content of the request.
 */
namespace PoweredBy.MigrationInterface.NServiceBus
{
    using global::NServiceBus;

    public class RunningOverallMigrationsRequest : IMessage
    {
    }
}
