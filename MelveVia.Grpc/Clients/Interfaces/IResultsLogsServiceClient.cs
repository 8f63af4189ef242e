using System.Threading.Tasks;
using MelveVia.Grpc.Common.Models;

namespace MelveVia.Grpc.Clients.Interfaces
{
    /// <summary>
    /// Downloads the logs of one migration service into parameters.Stream.
    /// </summary>
    public interface IResultsLogsServiceClient
    {
        Task DownloadAsync(GetLogsParameters parameters);
    }
}
