/*
 * Reply container carrying a MigrationProcessState value as Data, or a transferred exception on
 * failure.
 */
using MelveVia.Grpc.Common.Models.Enums;
namespace PoweredBy.MigrationInterface.NServiceBus
{
    using Common.Models;
    using global::NServiceBus;

    public class MigrationStateResponse : ResponseContainer<MigrationProcessState>, IMessage
    {
    }
}
