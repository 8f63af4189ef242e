using System;
using MelveVia.Grpc.Common.Server;
using MelveVia.Grpc.Services.Interfaces;

namespace MelveVia.Grpc.Services
{
    /// <summary>
    /// One gRPC server of the process, built by the services factories.
    /// </summary>
    public class GrpcHostedService : IGrpcPrimaryMigrationService, IGrpcSecondaryMigrationService, IGrpcResultsLogsService, IGrpcWebService
    {
        public GrpcHostedService(GrpcServiceHost host)
        {
            Host = host ?? throw new ArgumentNullException(nameof(host));
        }

        public GrpcServiceHost Host { get; }

        public void Start() => Host.Start();

        public void Stop() => Host.Stop();
    }
}
