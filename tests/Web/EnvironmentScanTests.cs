using System.Diagnostics;
using System.Net;
using Autofac;
using MelveVia.Grpc.Clients;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.EnvironmentScan.Imap;
using mireza.Migration.Core.EnvironmentScan.MailScan.Email;
using mireza.Migration.Core.LicenseV2;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using PoweredBy.Common.User;
using MelveVia.Grpc.Common.Models;
using PoweredBy.DataAccess;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.PostgreRepositories;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.ConfigurationManagment;
using PoweredBy.Domain.License;
using PoweredBy.Domain.UsersExport;
using PoweredBy.Web.Controllers;
using PoweredBy.Web.Models.EnvironmentScan;
using PoweredBy.Web.Utils;
using Tests.Connectors;
using Tests.Data;
using Tests.Programs;
using Tests.Service;

namespace Tests.Web
{
    /// <summary>
    /// X10 environment scan page of an IMAP configuration (EnvironmentScanController): the page
    /// shows the scan the service stored in the platform database (PostgreSQL: its state, the mail
    /// totals, the configuration's items); a project without a licence cannot start a scan, so
    /// nothing is sent to the service.
    /// </summary>
    public class EnvironmentScanTests
    {
        /// <summary>The page (EnvironmentScanController) of the stored configuration, its customer
        /// admin signed in, on the platform database; the given objects where they fit.</summary>
        private static EnvironmentScanController Page(PostgreConnectionFactory database, BaseToolsRequest stored, params object[] given)
        {
            var retry = new RetryExecuterBase(new RetryExecuterManualConfiguration(0, 100, 1000));
            var context = new UserContext { CustomerId = stored.CustomerId, UserId = stored.UserId };
            var projects = new ProjectRepositoryPostgre(database, retry);
            var configurations = new ConfigurationRepositoryPostgre(database, retry);
            var items = new MigrationItemRepositoryPostgre(database, retry);
            var users = Fake<IUserInfoProvider>.Create(new Dictionary<string, object> { ["CurrentUser"] = new UserInfo { Login = "owner", Role = UserRole.CustomerAdmin, UserContext = context } });
            var provider = new SqlConfigurationProvider(configurations, projects, users, Fake<IConfigurationFileRepository>.Create());
            var web = WebFakes.Web(database, context, new Dictionary<string, object>
            {
                ["ConfigurationProvider"] = provider,
                ["UserInfoProvider"] = users,
                ["LicenseManager"] = new LicenseManager(Fake<IServerLicenseVerifier>.Create(), projects),
            });
            return WebFakes.Controller<EnvironmentScanController>(given.Concat(new object[] { web, configurations, new EnvironmentScanRepositoryPostgre(database, retry), items,
                new UserManager(items, users, provider, Fake<mireza.Common.Mappers.IMappingService>.Create()) }).ToArray());
        }

        [Fact]
        public void Page_shows_the_stored_scan_and_a_project_without_licence_cannot_start_one()
        {
            var database = StatsProcessorTests.NewMainDatabase();
            var retry = new RetryExecuterBase(new RetryExecuterManualConfiguration(0, 100, 1000));
            var configuration = new Configuration { MigrationPlatform = MigrationPlatformExport.Imap, ImapServerAddress = "127.0.0.1" };
            var stored = ToolsServiceTests.StoreConfiguration(database, configuration);
            var items = new MigrationItemRepositoryPostgre(database, retry);
            items.Insert(new MigrationItem { ConfigurationId = stored.ConfigurationId, ExportName = "ann", Password = "", ImportName = "ann@target.test", Mail = true, Migrate = true }, stored.UserId);
            items.Insert(new MigrationItem { ConfigurationId = stored.ConfigurationId, ExportName = "bob", Password = "", ImportName = "bob@target.test", Mail = true, Migrate = false }, stored.UserId);

            // The scan as the service's EnvironmentScanService and runner store it: the options at
            // the start, then the completed state with the mail report (camel-case JSON).
            var scans = new EnvironmentScanRepositoryPostgre(database, retry);
            var camelCase = new JsonSerializerSettings { ContractResolver = new CamelCasePropertyNamesContractResolver() };
            var options = new ImapScanEnvironmentOptions { ScanSourceOption = ScanSourceOption.Email, MaxThreads = 2 };
            scans.StartScan(stored.ConfigurationId, options.ReportType, JsonConvert.SerializeObject(options, camelCase), null);
            scans.UpdateScanReport(stored.ConfigurationId, options.ReportType, EnvironmentScannerStatus.Completed, string.Empty,
                JsonConvert.SerializeObject(new EmailStats { TotalEmails = 3, TotalFolders = 1, TotalSizeBytes = 1200 }, camelCase), "1 of 1 items processed.");

            var commands = 0;
            var service = Fake<IServiceCaller>.Create(new Dictionary<string, object> { ["SendCommand"] = (Func<object[], object>)(_ => { commands++; return null; }) });
            var controller = Page(database, stored, service);

            var page = controller.GetData(stored.ConfigurationId);
            Assert.True(page.Status.Success, page.Status.Message);
            Assert.Equal((EnvironmentScanReportType.Imap, EnvironmentScannerStatus.Completed, "1 of 1 items processed."), (page.Value.ReportType, page.Value.State, page.Value.ProgressState));
            Assert.Equal(3L, Assert.IsType<EmailStats>(page.Value.MailReport).TotalEmails);
            Assert.Equal(2, JsonConvert.DeserializeObject<ImapScanEnvironmentOptions>(JsonConvert.SerializeObject(page.Value.Options)).MaxThreads);
            Assert.False(page.Value.HasLicense);

            var start = controller.StartScan(new StartEnvironmentScanParameters { ConfigurationId = stored.ConfigurationId, ScanSourceOption = ScanSourceOption.Email, MaxThreads = 1 });
            Assert.False(start.Status.Success);
            Assert.Equal(0, commands);
        }

        /// <summary>
        /// Before a scan of the selected users the page asks whether any user of the configuration
        /// is chosen for migration: not while none is, yes once one is.
        /// </summary>
        [Fact]
        public void Page_sees_whether_users_are_chosen_for_a_scan_of_the_selected_users()
        {
            var database = StatsProcessorTests.NewMainDatabase();
            var stored = ToolsServiceTests.StoreConfiguration(database, new Configuration { MigrationPlatform = MigrationPlatformExport.Imap, ImapServerAddress = "127.0.0.1" });
            var items = new MigrationItemRepositoryPostgre(database, new RetryExecuterBase(new RetryExecuterManualConfiguration(0, 100, 1000)));
            items.Insert(new MigrationItem { ConfigurationId = stored.ConfigurationId, ExportName = "ann", Password = "", ImportName = "ann@target.test", Mail = true, Migrate = false }, stored.UserId);
            var controller = Page(database, stored);

            Assert.False(controller.AreUsersSelected(stored.ConfigurationId, EnvironmentScanType.SelectedToMigrateItems).Value);
            items.Insert(new MigrationItem { ConfigurationId = stored.ConfigurationId, ExportName = "bob", Password = "", ImportName = "bob@target.test", Mail = true, Migrate = true }, stored.UserId);
            Assert.True(controller.AreUsersSelected(stored.ConfigurationId, EnvironmentScanType.SelectedToMigrateItems).Value);
        }

        /// <summary>
        /// X10 report download: a scan that the service ran (the request that StartScan sends, over
        /// the gRPC client) is found by the page's GetReportInfo and downloaded by DownloadReport:
        /// the EnvironmentReportScan.zip the service left in the report folder of the storage
        /// location manager that the portal's container registers, holding the user's mail report.
        /// A second scan keeps the first one's zip in the history that GetDataHistory lists.
        /// </summary>
        [Fact]
        public async Task Scan_run_by_the_service_is_found_and_downloaded_by_the_page()
        {
            var database = StatsProcessorTests.NewMainDatabase();
            var retry = new RetryExecuterBase(new RetryExecuterManualConfiguration(0, 100, 1000));
            var configuration = ImapConnectorTests.ImapConfiguration(ImapConnectorTests.Password);
            configuration.MigrationPlatform = MigrationPlatformExport.Imap;
            configuration.MigrationFolders = MigrationFolders.SpecifiedOnly;
            configuration.IncludedFolders = new List<string> { Service.EnvironmentScanTests.NewImapFolder(1) };
            configuration.MigrationPlatformImport = MigrationPlatformImport.AmazonStorage;
            configuration.AmazonStorageDomainNameImport = "x10-" + Guid.NewGuid().ToString("N").Substring(0, 8) + ".test";
            var stored = ToolsServiceTests.StoreConfiguration(database, configuration);
            var items = new MigrationItemRepositoryPostgre(database, retry);
            items.Insert(new MigrationItem { ConfigurationId = stored.ConfigurationId, ExportName = ImapConnectorTests.User, Password = ImapConnectorTests.Password, ImportName = "x10@target.test", Mail = true, Migrate = true }, stored.UserId);
            // The scanner program beside the service, as installed (existing files stay).
            var serviceFolder = Path.GetDirectoryName(ProgramProcess.Find("MigrationService", "MelveVia.MigrationService.exe"));
            using (var link = Process.Start(new ProcessStartInfo("cp", $"-rsn \"{Path.GetDirectoryName(ProgramProcess.Find("Scanner", "EnvironmentScanProcess.exe"))}/.\" \"{serviceFolder}\"") { UseShellExecute = false }))
            {
                link.WaitForExit();
            }

            var scans = new EnvironmentScanRepositoryPostgre(database, retry);
            using (var service = await MigrationServiceTests.RunningService.Start(database))
            {
                var primary = new GrpcClientsFactory(new MasterRegistryRepositoryPostgre(database, retry)).BuildPrimaryMigrationServiceClient();
                // Two scans, each waited for until its own start is stored as completed.
                DateTime? previousStart = null;
                for (var scan = 0; scan < 2; scan++)
                {
                    await primary.StartEnvironmentScan(new EnvironmentScanRequest
                    {
                        ConfigurationId = stored.ConfigurationId, CustomerId = stored.CustomerId, UserId = stored.UserId, ExportDomainName = "source.test",
                        Options = new ImapScanEnvironmentOptions { ScanSourceOption = ScanSourceOption.Email, MaxThreads = 1 }
                    });
                    // Done once the service has let go of the scan too: until then it refuses the next one.
                    Func<Task<bool>> completed = async () => scans.GetScanReport(stored.ConfigurationId, EnvironmentScanReportType.Imap) is { Status: EnvironmentScannerStatus.Completed } entry && entry.Start != previousStart
                        && (await primary.GetEnvironmentScanState()).ConfigurationId != stored.ConfigurationId;
                    for (var i = 0; i < 90 && !await completed(); i++)
                    {
                        await Task.Delay(2000);
                    }
                    Assert.True(await completed(), service.Log());
                    previousStart = scans.GetScanReport(stored.ConfigurationId, EnvironmentScanReportType.Imap).Start;
                }

                // UploadReport hands the service the report that the page found, and no file outside the report folders.
                var uploader = Page(database, stored, WebFakes.Container(database).Resolve<IStorageLocationManager>(), new GrpcClientsFactory(new MasterRegistryRepositoryPostgre(database, retry)));
                var report = Newtonsoft.Json.Linq.JObject.FromObject(uploader.GetReportInfo(stored.ConfigurationId).Value)["Path"].ToString();
                var uploaded = await uploader.UploadReport(new UploadEnvironmentScanReportRequest { FilePath = report, ConfigurationId = stored.ConfigurationId, ReportName = "EnvironmentReportScan.zip" });
                Assert.True(uploaded.Status.Success, uploaded.Status.Message);
                var notes = Path.GetTempFileName();
                Assert.False((await uploader.UploadReport(new UploadEnvironmentScanReportRequest { FilePath = notes, ConfigurationId = stored.ConfigurationId, ReportName = "notes.txt" })).Status.Success);
                File.Delete(notes);
            }

            var controller = Page(database, stored, WebFakes.Container(database).Resolve<IStorageLocationManager>());
            Func<Stream, string> mailReport = stream =>
            {
                using (var zip = new ICSharpCode.SharpZipLib.Zip.ZipFile(stream))
                using (var reader = new StreamReader(zip.GetInputStream(zip.GetEntry("EnvironmentScan_MailReport.csv"))))
                {
                    return reader.ReadToEnd();
                }
            };
            // The second scan moved the first one's zip to the history that the page lists.
            var history = controller.GetDataHistory(stored.ConfigurationId);
            Assert.True(history.Status.Success, history.Status.Message);
            Assert.StartsWith("environmentScan.report_", Assert.Single(history.Value.PreviousItems).Name);
            Assert.Contains(ImapConnectorTests.User + ",1,", mailReport(File.OpenRead(history.Value.PreviousItems[0].Location)));
            var info = controller.GetReportInfo(stored.ConfigurationId);
            Assert.True(info.Status.Success, info.Status.Message);
            Assert.Equal("EnvironmentReportScan.zip", Newtonsoft.Json.Linq.JObject.FromObject(info.Value)["Name"].ToString());
            var download = await controller.DownloadReport(stored.ConfigurationId);
            Assert.Equal(HttpStatusCode.OK, download.StatusCode);
            Assert.Contains(ImapConnectorTests.User + ",1,", mailReport(await download.Content.ReadAsStreamAsync()));
        }
    }
}
