using System;
using System.IO;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models;
using PoweredBy.MigrationInterface;

namespace MelveVia.Grpc.Common.Server
{
    /// <summary>
    /// Serves the logs of this migration service over gRPC by handing the request to the service's
    /// own logs service.
    /// </summary>
    public class ResultsLogsService : IResultsLogsService
    {
        private readonly ILogsService _logsService;

        public ResultsLogsService(ILogsService logsService)
        {
            _logsService = logsService ?? throw new ArgumentNullException(nameof(logsService));
        }

        public byte[] Download(GetLogsParameters parameters)
        {
            if (parameters == null) throw new ArgumentNullException(nameof(parameters));
            using (var stream = _logsService.Download(parameters.LogType, parameters.ApplicationName, parameters.ConfigurationId,
                       parameters.ConfigurationName, parameters.CustomerId, parameters.ExportUserName))
            {
                if (stream == null) return new byte[0];
                using (var buffer = new MemoryStream())
                {
                    stream.CopyTo(buffer);
                    return buffer.ToArray();
                }
            }
        }
    }
}
