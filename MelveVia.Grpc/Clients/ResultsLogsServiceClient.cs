using System;
using System.Threading.Tasks;
using MelveVia.Grpc.Clients.Interfaces;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models;

namespace MelveVia.Grpc.Clients
{
    /// <summary>
    /// Client of a migration service's results-and-logs gRPC service.
    /// </summary>
    public class ResultsLogsServiceClient : IResultsLogsServiceClient
    {
        private readonly GrpcServiceExecuter _executer;

        public ResultsLogsServiceClient(GrpcServiceExecuter executer)
        {
            _executer = executer ?? throw new ArgumentNullException(nameof(executer));
        }

        public async Task DownloadAsync(GetLogsParameters parameters)
        {
            if (parameters == null) throw new ArgumentNullException(nameof(parameters));
            var bytes = (byte[])await _executer.CallAsync(typeof(IResultsLogsService).FullName, nameof(IResultsLogsService.Download),
                new object[] { parameters }, typeof(byte[])).ConfigureAwait(false);
            if (bytes != null && parameters.Stream != null)
            {
                await parameters.Stream.WriteAsync(bytes, 0, bytes.Length).ConfigureAwait(false);
            }
        }
    }
}
