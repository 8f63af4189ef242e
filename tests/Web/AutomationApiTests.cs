using System.Net;
using System.Web.Http.Controllers;
using mireza.Common;
using mireza.Migration.Core;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.PostgreRepositories;
using PoweredBy.Domain.License;
using PoweredBy.Web.Controllers.ZenroVoApi;
using PoweredBy.Web.Models.ZenroVoApi.Projects;
using PoweredBy.Web.RFC7807;
using PoweredBy.Web.ZenroVoApi;
using Tests.Data;

namespace Tests.Web
{
    /// <summary>
    /// X15 automation API (api/v1/automation/projects, ProjectApiController): a script signed in
    /// as a customer lists the projects of the platform database (PostgreSQL) page by page and
    /// reads one. Creating a project needs a licence key that the licence server confirms: with a
    /// key it does not confirm (the server cannot be reached from here) the request fails with 400
    /// and the project written in the same transaction is not kept; a domain that has a project
    /// already gives 409, an unknown project 404.
    /// </summary>
    public class AutomationApiTests
    {
        [Fact]
        public void Script_lists_and_reads_projects_and_cannot_create_one_without_a_confirmed_licence()
        {
            var database = StatsProcessorTests.NewMainDatabase();
            var retry = new RetryExecuterBase(new RetryExecuterManualConfiguration(0, 100, 1000));
            var projects = new ProjectRepositoryPostgre(database, retry);
            var customer = Guid.NewGuid();
            var existing = new ProjectEntry { Id = Guid.NewGuid(), CustomerId = customer, Domain = "contoso-x15.test", CreatedBy = Guid.NewGuid(), CreatedOn = DateTime.UtcNow };
            projects.Insert(existing);
            var api = Fake<IApiDependencies>.Create(new Dictionary<string, object>
            {
                ["ProjectRepository"] = projects,
                ["ConfigurationRepository"] = new ConfigurationRepositoryPostgre(database, retry),
                ["ConnectionFactory"] = database,
                ["LicenseManager"] = new LicenseManager(new ServerLicenseVerifier(new MemoryCacheProvider()), projects),
            });
            var controller = new ProjectApiController(api);
            controller.ControllerContext = new HttpControllerContext
            {
                RequestContext = new HttpRequestContext { Principal = new PrincipalData(new UserIdentity(customer, Guid.NewGuid(), "automation")) }
            };

            var list = controller.ListProjects(pageNumber: 0, pageSize: 20);
            var listed = Assert.Single(list.Items);
            Assert.Equal((existing.Id, "contoso-x15.test", 1, 1, 1), (listed.Id, listed.Domain, list.TotalResults, list.TotalPages, list.PageNumber));
            var details = controller.ProjectDetails(existing.Id);
            Assert.Equal(("contoso-x15.test", false), (details.Domain, details.IsArchived));
            Assert.Empty(details.Migrations);

            var refused = Assert.Throws<RFC7807Exception>(() => controller.CreateProject(new CreateProjectModel { Domain = " Fabrikam-X15.test ", LicenseKey = "X15-" + Guid.NewGuid().ToString("N") }));
            Assert.Equal((int)HttpStatusCode.BadRequest, refused.ProblemDetails.Status);
            Assert.Null(projects.GetByDomain("fabrikam-x15.test"));
            Assert.Equal(1, controller.ListProjects(1, 20).TotalResults);

            Assert.Equal((int)HttpStatusCode.Conflict, Assert.Throws<RFC7807Exception>(() => controller.CreateProject(new CreateProjectModel { Domain = "CONTOSO-x15.test", LicenseKey = "any" })).ProblemDetails.Status);
            Assert.Equal((int)HttpStatusCode.NotFound, Assert.Throws<RFC7807Exception>(() => controller.ProjectDetails(Guid.NewGuid())).ProblemDetails.Status);
        }
            /// <summary>
        /// X15 migration histories (api/v1/automation/migration/{id}/histories, MigrationApiController): the finished runs of
        /// a migration page by page, newest first, and the zipped results of one run; and one item
        /// of the migration (items/{itemId}, through the portal's mapper).
        /// </summary>
        [Fact]
        public void Script_lists_the_finished_runs_of_a_migration_and_downloads_the_results_of_one()
        {
            var database = StatsProcessorTests.NewMainDatabase();
            var retry = new RetryExecuterBase(new RetryExecuterManualConfiguration(0, 100, 1000));
            var stored = Tests.Service.ToolsServiceTests.StoreConfiguration(database, new Configuration());
            var runs = Enumerable.Range(1, 3).Select(day => ReportsTests.StoreRun(database, stored.ConfigurationId, new DateTime(2026, 3, day, 9, 0, 0, DateTimeKind.Utc))).ToArray();
            using (var connection = database.CreateConnection())
            {
                Dapper.SqlMapper.Execute(connection, "INSERT INTO \"MigrationResults\" (\"ArchiveId\", \"Date\", \"Results\") VALUES (@run, now(), @zip)", new { run = runs[1], zip = new byte[] { 80, 75, 5, 6 } });
            }
            var items = new MigrationItemRepositoryPostgre(database, retry);
            items.Insert(new MigrationItem { ConfigurationId = stored.ConfigurationId, ExportName = "ann", ImportName = "ann@target.test", Password = "", Mail = true, Migrate = true }, stored.UserId);
            var controller = new MigrationApiController(Fake<IApiDependencies>.Create(new Dictionary<string, object>
            {
                ["ConfigurationRepository"] = new ConfigurationRepositoryPostgre(database, retry),
                ["ArchiveMigrationRepository"] = new ArchiveStatisticMigrationRepositoryPostgre(database, retry),
                ["MigrationResultRepository"] = new MigrationResultRepositoryPostgre(database, retry),
                ["MigrationItemRepository"] = items,
                ["Mapper"] = Autofac.ResolutionExtensions.Resolve<AutoMapper.IMapper>(WebFakes.Container(database)),
            }));

            var page = controller.ListMigrationHistory(stored.ConfigurationId, pageNumber: 1, pageSize: 2);
            Assert.Equal((3, 2), (page.TotalResults, page.TotalPages));
            Assert.Equal(new[] { runs[2], runs[1] }, page.Items.Select(h => h.ArchiveId).ToArray());
            Assert.Equal(runs[0], Assert.Single(controller.ListMigrationHistory(stored.ConfigurationId, 2, 2).Items).ArchiveId);

            var download = controller.DownloadHistoryResult(runs[1]).Result;
            Assert.Equal(HttpStatusCode.OK, download.StatusCode);
            Assert.Equal(new byte[] { 80, 75, 5, 6 }, download.Content.ReadAsByteArrayAsync().Result);

            var item = controller.MigrationItemDetails(stored.ConfigurationId, items.GetByConfigurationId(stored.ConfigurationId).Single().Id);
            Assert.Equal((stored.ConfigurationId, "ann", "ann@target.test", true, true), (item.ConfigurationId, item.ExportName, item.ImportName, item.Mail, item.Migrate));
        }
    }
}
