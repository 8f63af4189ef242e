/*
 * Reply wrapping a MigrationStateInfo in ResponseContainer, so the Send extensions return Data or
 * rethrow Exception.
 */
using MelveVia.Grpc.Common.Models;
namespace PoweredBy.MigrationInterface.NServiceBus
{
    using Common.Models;
    using global::NServiceBus;

    public class MigrationProcessStateInfoResponse:ResponseContainer<MigrationStateInfo>, IMessage
    {
    }
}
