using MelveVia.Grpc.Common.Interfaces;

namespace MelveVia.Grpc.Clients.Interfaces
{
    /// <summary>
    /// The channel from the primary to one secondary migration service: the secondary's operations.
    /// </summary>
    public interface ISecondaryMigrationServiceClient : ISecondaryMigrationService
    {
        IGrpcServiceExecuter GrpcServiceExecuter { get; }
    }
}
