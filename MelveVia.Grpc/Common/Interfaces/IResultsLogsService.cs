using MelveVia.Grpc.Common.Models;

namespace MelveVia.Grpc.Common.Interfaces
{
    /// <summary>
    /// The operation the results-and-logs gRPC service offers: the bytes of the requested logs.
    /// </summary>
    public interface IResultsLogsService
    {
        byte[] Download(GetLogsParameters parameters);
    }
}
