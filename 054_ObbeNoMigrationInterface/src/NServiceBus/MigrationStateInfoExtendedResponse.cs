/*
 * Reply container whose Data is a MigrationStateInfoExtended and whose Exception carries any
 * failure.
 */
using MelveVia.Grpc.Common.Models;
namespace PoweredBy.MigrationInterface.NServiceBus
{
    using Common.Models;
    using global::NServiceBus;

    public class MigrationStateInfoExtendedResponse:ResponseContainer<MigrationStateInfoExtended>, IMessage
    {
    }
}
