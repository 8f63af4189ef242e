using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using MelveVia.Grpc.Clients;
using MelveVia.Grpc.Common.Configs;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Grpc.Services;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.ConfigurationManagment;
using PoweredBy.Domain.Interfaces;
using PoweredBy.Domain.Models.Scheduling;
using PoweredBy.MasterService.Events;
using PoweredBy.MasterService.ScheduleMigration;

namespace Tests.Grpc
{
    /// <summary>
    /// X8/M10: the portal's schedule commands (ProjectsController ScheduleMigration and
    /// CancelScheduleMigration) and its migration history export reach the primary service over
    /// the channel with their ids.
    /// </summary>
    public class LoadBalancerChannelTests
    {
        /// <summary>
        /// The other side of a call: records each call with its arguments and answers with what
        /// the given function returns for it (null by default).
        /// </summary>
        private sealed class Recorder<T> : RealProxy where T : class
        {
            private readonly List<string> _calls;
            private readonly Func<string, object[], object> _answer;

            private Recorder(List<string> calls, Func<string, object[], object> answer) : base(typeof(T)) { _calls = calls; _answer = answer; }

            public static T Create(List<string> calls, Func<string, object[], object> answer = null) => (T)new Recorder<T>(calls, answer).GetTransparentProxy();

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                lock (_calls) _calls.Add(string.Join(" ", new[] { call.MethodName }.Concat(call.Args.Select(a => a is string || a is ValueType ? a.ToString() : Newtonsoft.Json.JsonConvert.SerializeObject(a)))));
                return new ReturnMessage(_answer?.Invoke(call.MethodName, call.Args), null, 0, call.LogicalCallContext, call);
            }
        }

        [Fact]
        public async Task ScheduleCommandsReachTheHostedPrimary()
        {
            var ports = new GrpcServicePortsConfig { PrimaryServicePort = GrpcChannelTests.FreePort() };
            var calls = new List<string>();
            var server = new GrpcServicesFactory(
                    new Lazy<IPrimaryMigrationService>(() => Recorder<IPrimaryMigrationService>.Create(calls)),
                    new Lazy<IEventsSubscriber>(() => Recorder<IEventsSubscriber>.Create(calls)),
                    tools: new Lazy<IToolsService>(() => Recorder<IToolsService>.Create(calls)),
                    ports: ports)
                .BuildGrpcPrimaryMigrationService();
            server.Start();
            try
            {
                Guid customer = Guid.NewGuid(), project = Guid.NewGuid(), configuration = Guid.NewGuid();
                var client = new GrpcClientsFactory(ports: ports).BuildPrimaryMigrationServiceClient();

                await client.StopLoadBalancer(customer, project, configuration);
                await client.StartLoadBalancer(customer, project);
                new GrpcClientsFactory(ports: ports).BuildToolsClientService()
                    .ExportMigrationHistory(new ExportMigrationHistoryRequest { CustomerId = customer, ProjectId = project });

                Assert.Equal(3, calls.Count);
                Assert.Equal($"StopLoadBalancer {customer} {project} {configuration}", calls[0]);
                Assert.Equal($"StartLoadBalancer {customer} {project}", calls[1]);
                Assert.StartsWith("ExportMigrationHistory ", calls[2]);
                Assert.Contains(project.ToString(), calls[2]);
            }
            finally
            {
                server.Stop();
            }
        }

        /// <summary>
        /// StopLoadBalancer hands the schedule the portal just stored (under the portal's name
        /// ByDateTime) to the primary's scheduler, which must take it up, not drop it as an
        /// unknown schedule type.
        /// </summary>
        [Fact]
        public void PrimaryTakesUpThePortalsStoredSchedule()
        {
            var configurationId = Guid.NewGuid();
            var entry = new MigrationSchedulingEntry
            {
                ConfigurationId = configurationId,
                ScheduleType = ScheduleType.ByDateTime,
                Data = new ScheduleByDateTimeModel { ConfigurationId = configurationId, ScheduleOn = DateTime.UtcNow.AddDays(1), RepeatType = ScheduleRepeatType.None }.ToString(),
            };
            var calls = new List<string>();
            var schedules = Recorder<IMigrationSchedulingRepository>.Create(calls, (name, args) => name == "Get" && args.Length == 1 ? entry : null);
            var dataAccess = Recorder<IDataAccessDependencies>.Create(calls, (name, args) => name == "get_MigrationSchedulingRepository" ? schedules : null);
            var manager = new ScheduleMigrationManager(Recorder<IConfigurationPreprocessor>.Create(calls), dataAccess, Recorder<IMasterEventsManager>.Create(calls));

            manager.Reload(configurationId);

            Assert.Contains("Get " + configurationId, calls);
            Assert.DoesNotContain(calls, c => c.StartsWith("Delete", StringComparison.Ordinal));
        }
    }
}
