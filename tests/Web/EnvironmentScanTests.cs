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
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.PostgreRepositories;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.ConfigurationManagment;
using PoweredBy.Domain.License;
using PoweredBy.Domain.UsersExport;
using PoweredBy.Web.Controllers;
using PoweredBy.Web.Models.EnvironmentScan;
using PoweredBy.Web.Utils;
using Tests.Data;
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

            var context = new UserContext { CustomerId = stored.CustomerId, UserId = stored.UserId };
            var projects = new ProjectRepositoryPostgre(database, retry);
            var configurations = new ConfigurationRepositoryPostgre(database, retry);
            var users = Fake<IUserInfoProvider>.Create(new Dictionary<string, object> { ["CurrentUser"] = new UserInfo { Login = "owner", Role = UserRole.CustomerAdmin, UserContext = context } });
            var provider = new SqlConfigurationProvider(configurations, projects, users, Fake<IConfigurationFileRepository>.Create());
            var web = WebFakes.Web(database, context, new Dictionary<string, object>
            {
                ["ConfigurationProvider"] = provider,
                ["UserInfoProvider"] = users,
                ["LicenseManager"] = new LicenseManager(Fake<IServerLicenseVerifier>.Create(), projects),
            });
            var commands = 0;
            var service = Fake<IServiceCaller>.Create(new Dictionary<string, object> { ["SendCommand"] = (Func<object[], object>)(_ => { commands++; return null; }) });
            var controller = WebFakes.Controller<EnvironmentScanController>(web, service, configurations, scans, items,
                new UserManager(items, users, provider, Fake<mireza.Common.Mappers.IMappingService>.Create()));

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
    }
}
