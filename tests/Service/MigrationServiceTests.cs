using System.Diagnostics;
using System.Text;
using MelveVia.Grpc.Clients;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Common;
using Newtonsoft.Json.Linq;
using PoweredBy.DataAccess;
using PoweredBy.DataAccess.PostgreRepositories;
using Tests.Data;
using Tests.Programs;

namespace Tests.Service
{
    public class MigrationServiceTests
    {
        /// <summary>What the console mode prints once OnStart has brought the services up.</summary>
        private const string UpLine = "Press Enter to stop the services";

        /// <summary>
        /// M1: the service program (MelveVia.MigrationService.exe --console) builds its container
        /// from autofac.json, takes the primary role through PrimaryServiceGuard (the registry row
        /// in the platform database names this machine), starts its roles and their gRPC services
        /// (App.config: both roles, ports 5001-5003) and answers a log download on the results and
        /// logs service. The program reads its database from connection.postgres.json beside it: the
        /// run folder is the built program linked file by file, with that file pointing at a fresh
        /// platform database on the CI server (DATA_PG_CONNECTION).
        /// </summary>
        [Fact]
        public async Task ServiceStartsBothRolesAndAnswersOverGrpc()
        {
            var database = StatsProcessorTests.NewMainDatabase();
            using (var service = await RunningService.Start(database))
            {
                var registry = new MasterRegistryRepositoryPostgre(database, new RetryExecuterBase(new RetryExecuterManualConfiguration(0, 100, 1000))).Get();
                Assert.Equal(Environment.MachineName, registry?.MasterEndpoint);

                var parameters = new GetLogsParameters { LogType = LogType.Service, ApplicationName = "MigrationService", Stream = new MemoryStream() };
                await new GrpcClientsFactory().BuildResultsLogsServiceClient("127.0.0.1").DownloadAsync(parameters);
                // A zip of the service's log files, or nothing when it has written none yet.
                var bytes = ((MemoryStream)parameters.Stream).ToArray();
                Assert.True(bytes.Length == 0 || (bytes[0] == (byte)'P' && bytes[1] == (byte)'K'), service.Log());
            }
        }

        /// <summary>
        /// The service program run from a folder of its own: the built program linked file by
        /// file, connection.postgres.json pointing at the given database. Disposing it sends
        /// Enter, which stops the services the way the console mode does; a service that does not
        /// end then is killed.
        /// </summary>
        internal sealed class RunningService : IDisposable
        {
            private readonly Process _process;
            private readonly StringBuilder _output = new StringBuilder();

            private RunningService(Process process, string folder)
            {
                _process = process;
                Folder = folder;
            }

            public string Folder { get; }

            public string Log()
            {
                lock (_output) return _output.ToString();
            }

            public static async Task<RunningService> Start(PostgreConnectionFactory database, IDictionary<string, string> environment = null)
            {
                var exe = ProgramProcess.Find("MigrationService", "MelveVia.MigrationService.exe");
                var run = Path.Combine(Path.GetTempPath(), "svc-" + Guid.NewGuid().ToString("N").Substring(0, 12));
                Directory.CreateDirectory(run);
                using (var link = Process.Start(new ProcessStartInfo("cp", $"-rs \"{Path.GetDirectoryName(exe)}/.\" \"{run}\"") { UseShellExecute = false }))
                {
                    link.WaitForExit();
                    Assert.Equal(0, link.ExitCode);
                }

                var settingsPath = Path.Combine(run, "connection.postgres.json");
                var settings = JObject.Parse(File.ReadAllText(settingsPath));
                settings["components"][0]["parameters"]["connectionString"] = database.ConnectionString;
                File.Delete(settingsPath);
                File.WriteAllText(settingsPath, settings.ToString());

                var start = new ProcessStartInfo("mono", $"\"{Path.Combine(run, Path.GetFileName(exe))}\" --console")
                {
                    UseShellExecute = false,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    WorkingDirectory = run
                };
                foreach (var pair in environment ?? new Dictionary<string, string>())
                {
                    start.EnvironmentVariables[pair.Key] = pair.Value;
                }
                var service = new RunningService(new Process { StartInfo = start, EnableRaisingEvents = true }, run);
                var up = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                DataReceivedEventHandler collect = (s, e) =>
                {
                    if (e.Data == null) return;
                    lock (service._output) service._output.AppendLine(e.Data);
                    if (e.Data.Contains(UpLine)) up.TrySetResult(true);
                };
                service._process.OutputDataReceived += collect;
                service._process.ErrorDataReceived += collect;
                service._process.Exited += (s, e) => up.TrySetResult(false);
                service._process.Start();
                service._process.BeginOutputReadLine();
                service._process.BeginErrorReadLine();

                // OnStart gives up after MaxStartAttempts (3, 2 s apart); a start that neither comes
                // up nor ends in this time fails the test instead of holding the run.
                var finished = await Task.WhenAny(up.Task, Task.Delay(TimeSpan.FromSeconds(150)));
                if (finished != up.Task || !up.Task.Result)
                {
                    var log = service.Log();
                    service.Dispose();
                    Assert.True(false, "the service did not come up:\n" + log);
                }
                return service;
            }

            public void Dispose()
            {
                try
                {
                    if (!_process.HasExited)
                    {
                        _process.StandardInput.WriteLine();
                        _process.StandardInput.Close();
                    }
                    if (!_process.WaitForExit(30000)) _process.Kill();
                }
                catch (InvalidOperationException)
                {
                }
                _process.Dispose();
                try { Directory.Delete(Folder, true); } catch (IOException) { }
            }
        }
    }
}
