using MelveVia.Grpc.Clients;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;

namespace Tests.Service
{
    public class MigrationServiceTests
    {
        /// <summary>The service program's own class, started the way its console mode does.</summary>
        private sealed class ConsoleModeService : MigrationService
        {
            public void Begin() => OnStart(new string[0]);
            public void End() => OnStop();
        }

        /// <summary>
        /// M1: OnStart builds the container from autofac.json, finds neither role configured (the
        /// defaults of ServiceConfig) and brings up the results-and-logs gRPC service on 127.0.0.1,
        /// which answers a log download.
        /// </summary>
        [Fact]
        public async Task ServiceStartsAndAnswersOverGrpc()
        {
            var service = new ConsoleModeService();
            // OnStart retries a failed start many times; a start that does not come up soon fails
            // the test instead of holding the run.
            var started = Task.Run(service.Begin);
            Assert.Same(started, await Task.WhenAny(started, Task.Delay(TimeSpan.FromSeconds(90))));
            await started;
            try
            {
                var parameters = new GetLogsParameters { LogType = LogType.Service, ApplicationName = "MigrationService", Stream = new MemoryStream() };
                await new GrpcClientsFactory().BuildResultsLogsServiceClient("127.0.0.1").DownloadAsync(parameters);

                // A zip of the service's log files, or nothing when it has written none yet.
                var bytes = ((MemoryStream)parameters.Stream).ToArray();
                Assert.True(bytes.Length == 0 || (bytes[0] == (byte)'P' && bytes[1] == (byte)'K'));
            }
            finally
            {
                service.End();
            }
        }
    }
}
