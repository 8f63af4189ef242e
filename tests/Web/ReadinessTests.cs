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
using PoweredBy.MigrationInterface.NServiceBus.DriveReadiness;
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
    [Collection("Google stand-in")]  // the Drive readiness page's scan reads the Google stand-in folder (LocalStandInSettings.Root)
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
        /// X11 Drive readiness page (DriveReadinessController over the portal's client of the primary,
        /// IGrpcClientsFactory.BuildMigrationServiceClient, to the running service as the portal reaches it): Status
        /// answers the user's Google to Google documents configuration (M7's, on the Google stand-in) from the primary's
        /// Drive readiness service (its target domain, the scan required) and Results, with no results file, answers 404;
        /// Start asks that status, then starts the primary's Drive readiness scan of the configuration, which the
        /// page's Status shows running or finished with results, until the scan's run is stored for the target domain;
        /// Results then downloads the scan's result files as one zip. Stop is taken too. A configuration that needs no Drive scan is refused its Start.
        /// </summary>
        [Fact]
        public async Task Drive_readiness_page_status_and_start_reach_the_running_service()
        {
            var folder = Path.Combine(Path.GetTempPath(), "drive-x11-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                var database = StatsProcessorTests.NewMainDatabase();
                var drive = Tests.Service.ToolsServiceTests.StoreConfiguration(database, Tests.Service.DriveReadinessTests.GoogleDocumentsMigration(folder));
                var mail = Tests.Service.ToolsServiceTests.StoreConfiguration(database, new Configuration
                {
                    MigrationPlatform = MigrationPlatformExport.Imap, MigrationPlatformImport = MigrationPlatformImport.AmazonStorage, AmazonStorageDomainNameImport = "fabrikam-x11.test"
                });
                using (var service = await Tests.Service.MigrationServiceTests.RunningService.Start(database, new Dictionary<string, string> { ["GOOGLE_STANDIN_ROOT"] = global::Google.Apis.LocalStandIn.LocalStandInSettings.Root }))
                {
                    var clients = new MelveVia.Grpc.Clients.GrpcClientsFactory(new MasterRegistryRepositoryPostgre(database, Retry));
                    Func<MelveVia.Grpc.Common.Models.BaseToolsRequest, DriveReadinessController> page = stored =>
                    {
                        var user = new UserContext { CustomerId = stored.CustomerId, UserId = stored.UserId };
                        var web = WebFakes.Web(database, user, new Dictionary<string, object> { ["UserInfoProvider"] = WebFakes.User(user, stored.ConfigurationId) });
                        return new DriveReadinessController(web, new ServiceCaller(new MemoryCacheProvider()), clients.BuildMigrationServiceClient());
                    };
                    Func<Task<DriveReadinessScanStatus>> status = async () => Assert.IsType<OkNegotiatedContentResult<DriveReadinessScanStatus>>(await page(drive).Status(true)).Content;

                    var before = await status();
                    Assert.Equal((drive.ConfigurationId, "target.test", true), (before.ConfigurationId, before.Domain, before.RequiredForConfig));
                    // No results file of the domain (the mail configuration's is never scanned): the download answers 404, not a failed open.
                    Assert.Equal(System.Net.HttpStatusCode.NotFound, (await Assert.ThrowsAsync<System.Web.Http.HttpResponseException>(() => page(mail).Results())).Response.StatusCode);
                    var started = DateTime.UtcNow.AddSeconds(-1);
                    Assert.IsType<OkResult>(await page(drive).Start());

                    // The service drops a finished scan within 5 s (Status Pending again); its run stays stored for the target domain.
                    Func<DriveReadinessScanStatus, bool> ended = s => s.HasResults || s.Status == DriveReadinessScanExecutionStatus.Failed || (s.Status == DriveReadinessScanExecutionStatus.Pending && s.LastRunDate >= started);
                    var seen = new List<DriveReadinessScanStatus> { await status() };
                    for (var i = 0; i < 600 && !ended(seen.Last()); i++)
                    {
                        await Task.Delay(100);
                        seen.Add(await status());
                    }
                    var log = string.Join("\n", seen.Select(s => $"{s.Status} {s.HasResults} {s.LastRunDate}: " + string.Join("; ", s.Tests.Select(t => $"{t.TestKey} {t.Status} {t.Message}")))) + "\n" + service.Log();
                    Assert.True(seen.Any(s => s.Status == DriveReadinessScanExecutionStatus.InProgress || s.HasResults), log);
                    Assert.True(seen.Last().HasPreviouslyRun && seen.Last().LastRunDate >= started, log);
                    // Results downloads the scan's result files (SaveItems' lists of the warnings, in the scan's folder) as one zip; the page's own JSON keeps the server path out.
                    var download = await page(drive).Results();
                    using (var zip = new ICSharpCode.SharpZipLib.Zip.ZipFile(new MemoryStream(await download.Content.ReadAsByteArrayAsync())))
                    {
                        var names = zip.Cast<ICSharpCode.SharpZipLib.Zip.ZipEntry>().Select(e => e.Name).OrderBy(n => n).ToList();
                        Assert.NotEmpty(names);
                        Assert.Equal(Directory.GetFiles(Path.GetDirectoryName(seen.Last().ResultsPath), "*.txt").Select(Path.GetFileName).OrderBy(n => n), names);
                    }
                    Assert.DoesNotContain(seen.Last().ResultsPath, Newtonsoft.Json.JsonConvert.SerializeObject(seen.Last()));
                    Assert.IsType<OkResult>(page(drive).Stop());
                    Assert.IsType<BadRequestErrorMessageResult>(await page(mail).Start());
                }
            }
            finally
            {
                try { Directory.Delete(folder, true); } catch (IOException) { }
            }
        }
    }
}
