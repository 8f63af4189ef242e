using System.Web.Http.Results;
using MelveVia.Grpc.Clients.Interfaces;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.PowerShell;
using PoweredBy.Common.Models.CoExistence;
using PoweredBy.Common.User;
using PoweredBy.DataAccess;
using PoweredBy.DataAccess.Models.OfficeCoExistence;
using PoweredBy.DataAccess.PostgreRepositories;
using PoweredBy.Domain.CoExistence;
using PoweredBy.Domain.Interfaces;
using PoweredBy.Web.Controllers;
using PoweredBy.Web.Helpers;
using PoweredBy.Web.Models.OfficeCoExistence;
using PoweredBy.Web.Utils;
using Tests.Data;

namespace Tests.Web
{
    /// <summary>
    /// X11 readiness and co-existence pages, on the platform database (PostgreSQL): what the page
    /// stores and sends to the primary, and what it reads back of the run the primary writes.
    /// </summary>
    public class ReadinessTests
    {
        private static readonly RetryExecuterBase Retry = new RetryExecuterBase(new RetryExecuterManualConfiguration(0, 100, 1000));

        private static ICommonWebDependencies Web(PostgreConnectionFactory database, Configuration configuration, Guid configurationId)
        {
            var web = WebFakes.Web(database, new UserContext { CustomerId = Guid.NewGuid(), UserId = Guid.NewGuid() }, new Dictionary<string, object>
            {
                ["ConfigurationProvider"] = Fake<IConfigurationProvider>.Create(new Dictionary<string, object>
                {
                    ["Configuration"] = configuration, ["CurrentConfigurationId"] = configurationId,
                    ["GetConfiguration"] = (Func<object[], object>)(_ => configuration)
                })
            });
            web.UserInfoProvider.CurrentUser.ConfigurationInfo.ConfigurationId = configurationId;
            return web;
        }

        /// <summary>
        /// The readiness page's start (MigrationReadinessController.Start, MigrationReadinessHelper)
        /// stores the running scan of the user's configuration with its target domain and sends the
        /// start to the primary; the page's state reads it back, and a second start is refused
        /// while the scan runs.
        /// </summary>
        [Fact]
        public void Readiness_page_stores_the_running_scan_and_sends_its_start_once()
        {
            var database = StatsProcessorTests.NewMainDatabase();
            var configuration = new Configuration
            {
                MigrationPlatform = MigrationPlatformExport.Imap, MigrationPlatformImport = MigrationPlatformImport.AmazonStorage,
                AmazonStorageDomainNameImport = "fabrikam-x11.test"
            };
            var configurationId = Tests.Service.ToolsServiceTests.StoreConfiguration(database, configuration).ConfigurationId;
            var web = Web(database, configuration, configurationId);
            var sent = new List<Action>();
            var caller = Fake<IServiceCaller>.Create(new Dictionary<string, object> { ["SendCommand"] = (Func<object[], object>)(args => { sent.Add((Action)args[0]); return null; }) });
            var readiness = new MigrationReadinessRepositoryPostgre(database, Retry);
            var configurations = new ConfigurationRepositoryPostgre(database, Retry);
            var helper = new MigrationReadinessHelper(web, readiness, caller, Fake<IGrpcClientsFactory>.Create(), configurations);
            var controller = WebFakes.Controller<MigrationReadinessController>(web, helper, configurations);

            Assert.True(controller.Start().Status.Success);

            var stored = readiness.Get(configurationId);
            Assert.Equal((MigrationReadinessStatus.Running, "fabrikam-x11.test"), (stored.Status, stored.ImportDomain));
            Assert.Single(sent);
            var state = controller.State(true);
            Assert.True(state.Status.Success);
            Assert.Equal((MigrationReadinessStatus.Running, configurationId), (state.Value.Status, state.Value.ConfigurationId));
            Assert.False(controller.Start().Status.Success);
            Assert.Single(sent);
        }

        /// <summary>
        /// The co-existence page (OfficeCoExistenceController.GetState) reads the run of the
        /// configuration's domains as the primary wrote it: steps the primary finished show as done,
        /// and a run whose contacts were imported offers their clean-up.
        /// </summary>
        [Fact]
        public void Coexistence_page_shows_finished_steps_done_and_offers_the_contacts_cleanup()
        {
            var database = StatsProcessorTests.NewMainDatabase();
            var configuration = new Configuration
            {
                MigrationPlatform = MigrationPlatformExport.Exchange, MigrationPlatformImport = MigrationPlatformImport.Office365,
                ExchangeWsDomainNameExport = "contoso-x11.test", ExchangeWsDomainName = "fabrikam-x11.test"
            };
            var web = Web(database, configuration, Guid.NewGuid());
            var runs = new OfficeCoExistenceRepositoryPostgre(database, Retry);
            var utils = new OfficeCoExistenceUtils(Fake<IPowerShellFunctionExecutor>.Create(), runs);
            var id = utils.BuildCoExistenceId(configuration.ExportDomain, configuration.ImportDomain);
            runs.Create(id, "contoso-x11.test", "fabrikam-x11.test");
            foreach (var step in new[] { OfficeCoExistenceProgressStep.Prepare, OfficeCoExistenceProgressStep.ImportMailContacts })
            {
                var stepId = runs.AddProgressStep(new OfficeCoExistenceProgressEntry { OfficeCoExistenceId = id, Step = step, Status = OfficeCoExistenceProgressStepStatus.Running, Message = "running" });
                runs.UpdateProgressStep(stepId, OfficeCoExistenceProgressStepStatus.Finished, "done");
            }
            runs.SetStatus(id, OfficeCoExistenceStatus.Completed, DateTime.UtcNow);
            var controller = WebFakes.Controller<OfficeCoExistenceController>(web, utils, runs);

            var page = Assert.IsType<OkNegotiatedContentResult<OfficeCoExistenceStatusModel>>(controller.GetState()).Content;

            Assert.Equal(("Completed", "contoso-x11.test", "fabrikam-x11.test"), (page.Status, page.SourceDomain, page.DestinationDomain));
            Assert.NotNull(page.CompletedOn);
            Assert.Equal(new[] { ("text-success", "done"), ("text-success", "done") }, page.ProgressSteps.Select(s => (s.CellClass, s.Message)));
            Assert.True(page.CleanupContactsAvailable);
        }
            /// <summary>
        /// X11 Drive readiness: the page's stop (DriveReadinessController.Stop, through the portal's client of the primary,
        /// IGrpcClientsFactory.BuildMigrationServiceClient) reaches the primary's readiness scan stop over gRPC with the user's
        /// configuration and customer (the primary here a recorder hosted on its own port).
        /// </summary>
        [Fact]
        public void Drive_readiness_stop_reaches_the_primarys_readiness_scan_stop()
        {
            var stops = new List<MigrationReadinessScanRequest>();
            var ports = new MelveVia.Grpc.Common.Configs.GrpcServicePortsConfig { PrimaryServicePort = Tests.Grpc.GrpcChannelTests.FreePort() };
            var primary = new MelveVia.Grpc.Services.GrpcServicesFactory(new Lazy<IPrimaryMigrationService>(() => Fake<IPrimaryMigrationService>.Create(new Dictionary<string, object>
            {
                ["StopMigrationReadinessScan"] = (Func<object[], object>)(args => { lock (stops) stops.Add((MigrationReadinessScanRequest)args[0]); return null; }),
            })), new Lazy<IEventsSubscriber>(() => Fake<IEventsSubscriber>.Create()), ports: ports).BuildGrpcPrimaryMigrationService();
            primary.Start();
            try
            {
                var configurationId = Guid.NewGuid();
                var web = Web(null, new Configuration(), configurationId);
                var clients = new MelveVia.Grpc.Clients.GrpcClientsFactory(ports: ports);
                var page = new DriveReadinessController(web, new ServiceCaller(new MemoryCacheProvider()), clients.BuildMigrationServiceClient());

                Assert.IsType<OkResult>(page.Stop());

                var stop = Assert.Single(stops);
                Assert.Equal((configurationId, web.UserInfoProvider.CurrentUser.CustomerId), (stop.ConfigurationId, stop.CustomerId));
            }
            finally
            {
                primary.Stop();
            }
        }
    }
}
