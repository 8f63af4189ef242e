using MelveVia.Grpc.Clients;
using MelveVia.Grpc.Common.Configs;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Grpc.Services;
using mireza.Migration.Core;
using PoweredBy.Localization;
using PoweredBy.Web.Controllers;
using PoweredBy.Web.Enums;
using PoweredBy.Web.Models.Progress;
using PoweredBy.Web.Utils;
using static Tests.Connectors.ImapConnectorTests;

namespace Tests.Web
{
    /// <summary>
    /// X6 test connection and X7 start/stop of a migration: the portal's controllers call the
    /// started migration service over gRPC (the clients factory reads the primary from the master
    /// registry), on the configuration stored in the platform database.
    /// </summary>
    [Collection("Portal and service")]
    public class MigrationControlTests
    {
        private readonly PortalService _service;

        public MigrationControlTests(PortalService service) { _service = service; }

        /// <summary>An IMAP source (the Dovecot of CI) into Amazon S3, as the portal stores it.</summary>
        internal static Configuration ImapToS3()
        {
            var configuration = ImapConfiguration(Password);
            configuration.MigrationPlatform = MigrationPlatformExport.Imap;
            configuration.MigrationPlatformImport = MigrationPlatformImport.AmazonStorage;
            configuration.AmazonStorageDomainNameImport = "x7-" + Guid.NewGuid().ToString("N").Substring(0, 8) + ".test";
            return configuration;
        }

        /// <summary>
        /// X6: the source test the page starts is run by the service's test connection service,
        /// whose answer for the task the page then reads; a task the service does not know is
        /// answered as not found. (The steps of the IMAP test name their texts by hidden strings,
        /// so on the service they end with the localizer's error, not with a step result.)
        /// </summary>
        [Fact]
        public async Task Connection_test_started_by_the_page_is_run_and_answered_by_the_service()
        {
            var portal = Portal.Of(_service.Database, ImapToS3());
            var page = WebFakes.Controller<TestConnectionController>(portal.Web, portal.Items, _service.Clients(), new ServiceCaller(portal.Cache));

            var started = page.StartTestSourcePlatform(default);
            Assert.True(started.Status.Success && !string.IsNullOrEmpty(started.Value?.TaskId), started.Status.Message + "\n" + _service.Service.Log());
            var progress = page.GetProgress(started.Value.TaskId);
            for (var i = 0; i < 60 && progress.Status.Success && progress.Value.Completed != true && progress.Value.Status?.Success != false; i++)
            {
                await Task.Delay(500);
                progress = page.GetProgress(started.Value.TaskId);
            }

            Assert.True(progress.Status.Success, progress.Status.Message);
            Assert.False(progress.Value.TestNotFound, _service.Service.Log());
            Assert.True(progress.Value.Completed || progress.Value.Status?.Success == false, _service.Service.Log());
            Assert.True(page.GetProgress(Guid.NewGuid().ToString()).Value.TestNotFound);
        }

        /// <summary>
        /// X7: the start of a project with no licence key is refused by the licence check before
        /// anything reaches the service, which then holds no migration of it; a stop of the idle
        /// migration asks the service for its state and is answered with the "trying to stop"
        /// notice. The progress page (GetTotalMigrationDataModel, with the portal's mapper and
        /// statistics reader) then shows the migration's performance history (a row of
        /// "MigrationProcessHistory", which the test writes: no code of this repository does) as
        /// the last item of its chart, and its latest entry's rates in the summary.
        /// </summary>
        [Fact]
        public async Task Start_without_licence_is_refused_stop_is_noticed_and_the_progress_page_shows_its_history()
        {
            Localizer.Init(new AdminUsersTests.Texts());
            var container = WebFakes.Container(_service.Database);
            var portal = Portal.Of(_service.Database, ImapToS3(), new Dictionary<string, object>
            {
                ["Mapper"] = Autofac.ResolutionExtensions.Resolve<AutoMapper.IMapper>(container),
                ["TotalStatisticsFactory"] = Autofac.ResolutionExtensions.Resolve<mireza.Migration.Core.TotalStats.ITotalStatisticsFactory>(container),
            });
            var clients = _service.Clients();
            var page = WebFakes.Controller<ProgressController>(portal.Users, portal.Config(clients), portal.Data(), portal.Cache, clients);

            var start = page.StartMigration(new StartMigrationParameters { ConfigurationId = portal.ConfigurationId, Mode = StartMode.StartMigration });

            Assert.False(start.Status.Success);
            Assert.Equal("Validation.NoLicence", start.Status.Message);
            var state = await clients.BuildPrimaryMigrationServiceClient().GetMigrationProcessState(portal.ConfigurationId.ToString());
            Assert.DoesNotContain(state, new[] { MigrationProcessState.InProgress, MigrationProcessState.PreparingMigration });

            var stop = page.StopMigration(portal.ConfigurationId);
            Assert.True(stop.Status.Success, stop.Status.Message + "\n" + _service.Service.Log());

            // The migration's databases as the primary creates them for a saved configuration.
            var id = portal.ConfigurationId.ToString();
            Tests.Service.MigrationFlowTests.CreateMigrationDatabases(_service.Database,
                new PoweredBy.Common.Models.StartMigrationData { CustomerId = portal.Context.CustomerId, SerializedConfigurationData = portal.Configurations.GetById(portal.ConfigurationId).Configuration }, portal.ConfigurationId);
            using (var connection = _service.Database.CreateConnection())
            {
                Dapper.SqlMapper.Execute(connection, "INSERT INTO \"MigrationProcessHistory\" (\"MigrationProcessId\", \"Date\", \"CurrentUsers\", \"CurrentExport\", \"AverageExport\") VALUES (@id, @date, 2, 4.2, 1.5)",
                    new { id, date = new DateTime(2026, 3, 1, 10, 0, 0, DateTimeKind.Utc) });
            }
            var data = Fake<PoweredBy.Domain.Interfaces.IDataAccessDependencies>.Create(new Dictionary<string, object>
                { ["MigrationProcessRepository"] = new PoweredBy.DataAccess.PostgreRepositories.MigrationProcessRepositoryPostgre(_service.Database, Portal.Retry()) });
            var progress = WebFakes.Controller<ProgressController>(portal.Users, portal.Config(clients), data, portal.Cache, clients);

            var total = progress.GetTotalMigrationDataModel(portal.ConfigurationId, await clients.BuildPrimaryMigrationServiceClient().GetMigrationProcessStateInfo(id));

            var history = total.ProcessHistory.Items;
            Assert.Equal(21, history.Count);
            Assert.Equal((2L, 4.2, 1.5), (history.Last().CurrentUsers, history.Last().CurrentExport, history.Last().AverageExport));
            Assert.Contains("2026", history.Last().DateTime);
            Assert.Equal(Math.Round(4.2 * 1.3, 2), total.ProcessHistory.AverageExportMax);
            Assert.Equal("01.50 GB/hr", total.TotalStatistics.Summary.AverageExport);
        }
    
        /// <summary>
        /// X7 stop and restart while the primary runs the migration (its state Running): the page
        /// sends the stop of the migration and the restart of one user to the primary, which the
        /// gRPC channel carries to the primary's service (here a recorder hosted on its own port).
        /// </summary>
        [Fact]
        public void Stop_and_user_restart_of_a_running_migration_reach_the_primary()
        {
            var calls = new List<string>();
            Func<object[], object> record = args => { lock (calls) calls.Add(args[0] is ItemToMigrate item ? item.MigrationProcessId + " " + item.Id : args[0].ToString()); return null; };
            var ports = new GrpcServicePortsConfig { PrimaryServicePort = Tests.Grpc.GrpcChannelTests.FreePort() };
            var primary = new GrpcServicesFactory(new Lazy<IPrimaryMigrationService>(() => Fake<IPrimaryMigrationService>.Create(new Dictionary<string, object>
            {
                ["GetMigrationProcessState"] = (Func<object[], object>)(_ => MigrationProcessState.Running), ["Stop"] = record, ["RestartMigrateItem"] = record,
            })), new Lazy<IEventsSubscriber>(() => Fake<IEventsSubscriber>.Create()), ports: ports).BuildGrpcPrimaryMigrationService();
            primary.Start();
            try
            {
                Localizer.Init(new AdminUsersTests.Texts());
                var portal = Portal.Of(_service.Database, ImapToS3());
                var clients = new GrpcClientsFactory(ports: ports);
                var page = WebFakes.Controller<ProgressController>(portal.Users, portal.Config(clients), portal.Data(), portal.Cache, clients);
                var id = portal.ConfigurationId.ToString();

                Assert.True(page.StopMigration(portal.ConfigurationId).Status.Success);
                Assert.True(page.RestartMigrateItem(new RestartMigrationItemParameters { ConfigurationId = portal.ConfigurationId, Id = "ann@target.test" }).Status.Success);

                for (var i = 0; i < 50 && calls.Count < 2; i++) System.Threading.Thread.Sleep(100);
                lock (calls) Assert.Equal(new[] { id, id + " ann@target.test" }, calls.OrderBy(c => c.Length));
            }
            finally
            {
                primary.Stop();
            }
        }
    }
}
