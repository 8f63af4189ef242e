using mireza.Common;
using MelveVia.Grpc.Common.Models.Enums;
using PoweredBy.DataAccess;
using PoweredBy.Web.Models.DomainStatistics;
using PoweredBy.Web.Models.Archive;
using mireza.Migration.Core.MigrationStats;
using MelveVia.Grpc.Common.Models;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.PostgreRepositories;
using PoweredBy.DataAccess.PostgreRepositories.DomainStatistics;
using PoweredBy.Domain.Interfaces;
using PoweredBy.Web.Controllers;
using PoweredBy.Web.Models.Common;
using Tests.Data;

namespace Tests.Web
{
    /// <summary>
    /// X9 statistics: the project's users page (DomainStatisticsController.GetUsersDomainStatistics)
    /// lists each user of the project's domain with the items and bytes the statistics processor
    /// aggregated for it (its merge into the domain's statistics database) and its migration time;
    /// the page's CSV report (DownloadDomainStatisticsReport) holds the same totals.
    /// </summary>
    public class ReportsTests
    {
        /// <summary>A project of a new domain (its statistics database made) on a new platform database, of a new customer.</summary>
        private static (PostgreConnectionFactory, string, RetryExecuterBase, UserContext, ProjectRepositoryPostgre, Guid) NewProject()
        {
            var database = StatsProcessorTests.NewMainDatabase();
            var domain = StatsProcessorTests.NewDomain(database);
            var context = new UserContext { CustomerId = Guid.NewGuid(), UserId = Guid.NewGuid() };
            var projects = new ProjectRepositoryPostgre(database, Portal.Retry());
            var projectId = Guid.NewGuid();
            projects.Insert(new ProjectEntry { Id = projectId, CustomerId = context.CustomerId, CreatedOn = DateTime.UtcNow, CreatedBy = context.UserId, Domain = domain });
            return (database, domain, Portal.Retry(), context, projects, projectId);
        }

        [Fact]
        public void Users_page_lists_each_users_aggregated_items_of_the_projects_domain()
        {
            var (database, domain, retry, context, projects, projectId) = NewProject();

            // What the statistics processor merges for two batches of migrated items (one entry an item):
            // three mails and four contacts of ann, one mail of bob.
            var aggregator = new StatisticsAggregatorRepositoryPostgre(database, retry);
            var at = new DateTime(2026, 3, 1, 10, 5, 0);
            AggregateStatistics Item(string user, int type, long size) => new AggregateStatistics
                { UserId = user, ItemType = type, Size = size, Year = at.Year, Month = at.Month, Day = at.Day, Hour = at.Hour, Minute = at.Minute };
            aggregator.Merge(domain, new List<AggregateStatistics> { Item("ann@x9.test", 0, 100), Item("ann@x9.test", 0, 50), Item("bob@x9.test", 0, 10) });
            aggregator.Merge(domain, new List<AggregateStatistics> { Item("ann@x9.test", 0, 50) }.Concat(Enumerable.Repeat(0, 4).Select(_ => Item("ann@x9.test", 2, 10))).ToList());
            new UserMigrationTimeRepositoryPostgre(database, retry).Insert(domain, "ann@x9.test", 90000);

            var web = WebFakes.Web(database, context, new Dictionary<string, object>());
            var data = Fake<IDataAccessDependencies>.Create(new Dictionary<string, object>
            {
                ["ProjectRepository"] = projects,
                ["DomainStatisticsRepository"] = new DomainStatisticsRepositoryPostgre(database, retry),
            });
            var controller = WebFakes.Controller<DomainStatisticsController>(web, data, new ProjectConnectionRepositoryPostgre(database, retry));

            var page = controller.GetUsersDomainStatistics(new UsersDomainStatisticsTableParameters
                { ProjectId = projectId, DisplayStart = 0, DisplayLength = 25, SortingColumn = "Count", SortingDirection = "desc" });
            Assert.True(page.Status.Success);
            Assert.Equal(2, page.Value.TotalRecords);
            Assert.Equal(new[] { ("ann@x9.test", 7L, 240L, 90000L), ("bob@x9.test", 1L, 10L, 0L) },
                page.Value.Items.Select(u => (u.UserId, u.Count, u.Size, u.Duration)).ToArray());

            // The second page of one user a page holds the other user.
            var second = controller.GetUsersDomainStatistics(new UsersDomainStatisticsTableParameters
                { ProjectId = projectId, DisplayStart = 1, DisplayLength = 1, SortingColumn = "Count", SortingDirection = "desc" });
            Assert.Equal("bob@x9.test", Assert.Single(second.Value.Items).UserId);

            // The page's report download: a CSV row per user with its totals, then its counts and sizes per item type.
            var csv = controller.DownloadDomainStatisticsReport(projectId);
            Assert.Equal(System.Net.HttpStatusCode.OK, csv.StatusCode);
            var lines = csv.Content.ReadAsStringAsync().Result.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            Assert.StartsWith("User ID,Total Migrated Size (bytes),Total Migration Time (ms),Total Migrated Items,", lines[0]);
            Assert.Equal(new[] { "ann@x9.test,240,90000,7,", "bob@x9.test,10,0,1," }, lines.Skip(1).Select(l => string.Join(",", l.Split(',').Take(4)) + ",").ToArray());
        }
            /// <summary>
        /// A finished run as the platform database keeps it ("Archive" and "UserStatisticsArchive"; no code of this
        /// repository writes them, so the test does): the run of the configuration with its users' counts.
        /// </summary>
        internal static int StoreRun(PostgreConnectionFactory database, Guid configurationId, DateTime start, params (string User, int Imported)[] users)
        {
            using (var connection = database.CreateConnection())
            {
                var id = Dapper.SqlMapper.ExecuteScalar<int>(connection, "INSERT INTO \"Archive\" (\"ConfigurationId\", \"StartDate\", \"CompletedDate\", \"SourcePlatform\", \"DestinationPlatform\", \"EditableLabel\") " +
                    "VALUES (@configurationId, @start, @end, 'Imap', 'AmazonStorage', 'first') RETURNING \"Id\"", new { configurationId, start, end = start.AddHours(1) });
                foreach (var user in users)
                {
                    Dapper.SqlMapper.Execute(connection, "INSERT INTO \"UserStatisticsArchive\" (\"ArchiveId\", \"UserId\", \"State\", \"Status\", \"EmailImportSuccess\", \"TotalImportSuccess\", \"SizeImported\") " +
                        "VALUES (@id, @User, 'Success', 'Done', @Imported, @Imported, 1000)", new { id, user.User, user.Imported });
                }
                return id;
            }
        }

        /// <summary>
        /// X9 statistics page: the estimate (DomainStatisticsController.CalculateEstimate) takes the domain's migrated bytes
        /// and its rate over the configured interval from the domain's statistics database, keeps the size asked for with
        /// the project, and the project level report (DownloadProjectLevelReport) lists each user of each finished run.
        /// </summary>
        [Fact]
        public void Statistics_page_estimates_from_the_domains_rate_and_reports_each_user_of_the_finished_runs()
        {
            var (database, domain, retry, context, projects, projectId) = NewProject();
            var configurations = new ConfigurationRepositoryPostgre(database, retry);
            var batch = new ConfigurationEntry { Id = Guid.NewGuid(), ProjectId = projectId, Name = "Batch x9", Configuration = "{}" };
            configurations.Insert(batch, context.UserId);

            // Three mails of 100 bytes in one minute and one of 100 bytes in the next: 400 bytes in two minutes.
            AggregateStatistics Item(int minute) => new AggregateStatistics { UserId = "ann@x9.test", ItemType = 0, Size = 100, Year = 2026, Month = 3, Day = 1, Hour = 10, Minute = minute };
            new StatisticsAggregatorRepositoryPostgre(database, retry).Merge(domain, new List<AggregateStatistics> { Item(5), Item(5), Item(5), Item(6) });
            var first = StoreRun(database, batch.Id, new DateTime(2026, 3, 1, 9, 0, 0, DateTimeKind.Utc), ("ann@x9.test", 3), ("bob@x9.test", 1));
            var second = StoreRun(database, batch.Id, new DateTime(2026, 3, 2, 9, 0, 0, DateTimeKind.Utc), ("ann@x9.test", 1));

            var web = WebFakes.Web(database, context, new Dictionary<string, object>
            {
                ["ConfigurationProvider"] = Fake<IConfigurationProvider>.Create(new Dictionary<string, object> { ["Configuration"] = new mireza.Migration.Core.Configuration { MigrationPerformanceStatsInterval = 120 } })
            });
            var data = Fake<IDataAccessDependencies>.Create(new Dictionary<string, object>
            {
                ["ProjectRepository"] = projects, ["ConfigurationRepository"] = configurations,
                ["DomainStatisticsRepository"] = new DomainStatisticsRepositoryPostgre(database, retry),
            });
            var noneRunning = Fake<PoweredBy.Web.Utils.IServiceCaller>.Create(new Dictionary<string, object> { ["SendMessage"] = (Func<object[], object>)(_ => new Dictionary<string, MigrationProcessState>()) });
            var controller = WebFakes.Controller<DomainStatisticsController>(web, data, noneRunning, new ProjectConnectionRepositoryPostgre(database, retry));

            var estimate = controller.CalculateEstimate(new CalculateEstimateParameters { ProjectId = projectId, GigoBytes = 1 });

            Assert.True(estimate.Status.Success, estimate.Status.Message);
            Assert.Equal((1073741824L, 1073741824L - 400), (estimate.Value.EstimatedSize, estimate.Value.CalculatedSize));
            Assert.Equal((long)((1073741824L - 400) / (400 / 120.0)), estimate.Value.TotalSeconds);
            Assert.Equal(1, projects.GetById(projectId).SizeToEstimate);

            var report = controller.DownloadProjectLevelReport(projectId).Result;
            Assert.Equal(System.Net.HttpStatusCode.OK, report.StatusCode);
            var lines = report.Content.ReadAsStringAsync().Result.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            Assert.StartsWith("Batch,Project,ConfigurationName,MigrationStartDate,MigrationEndDate,SourcePlatform,DestinationPlatform,UserId,", lines[0]);
            Assert.Equal(new[] { (first, "ann@x9.test"), (first, "bob@x9.test"), (second, "ann@x9.test") },
                lines.Skip(1).Select(l => l.Split(',')).Select(c => (int.Parse(c[0].Trim('"')), c[7].Trim('"'))).ToArray());
            Assert.All(lines.Skip(1), l => Assert.Contains("\"Batch x9\"", l));
        }

        /// <summary>The project level report keeps a configuration name that holds double quotes in one CSV field, its quotes doubled.</summary>
        [Fact]
        public void Project_level_report_doubles_the_quotes_of_a_configuration_name()
        {
            var (database, _, retry, context, projects, projectId) = NewProject();
            var configurations = new ConfigurationRepositoryPostgre(database, retry);
            var batch = new ConfigurationEntry { Id = Guid.NewGuid(), ProjectId = projectId, Name = "Batch \"pilot\"", Configuration = "{}" };
            configurations.Insert(batch, context.UserId);
            StoreRun(database, batch.Id, new DateTime(2026, 3, 1, 9, 0, 0, DateTimeKind.Utc), ("ann@x9.test", 3));
            var data = Fake<IDataAccessDependencies>.Create(new Dictionary<string, object>
            {
                ["ProjectRepository"] = projects, ["ConfigurationRepository"] = configurations,
                ["DomainStatisticsRepository"] = new DomainStatisticsRepositoryPostgre(database, retry),
            });
            var controller = WebFakes.Controller<DomainStatisticsController>(WebFakes.Web(database, context, new Dictionary<string, object>()), data);

            var report = controller.DownloadProjectLevelReport(projectId).Result.Content.ReadAsStringAsync().Result;
            Assert.Contains(",\"Batch \"\"pilot\"\"\",", report);
        }
    }

    /// <summary>The portal's report pages whose work the started migration service does (over gRPC).</summary>
    [Collection("Portal and service")]
    public class ServiceReportsTests
    {
        private readonly PortalService _service;

        public ServiceReportsTests(PortalService service) { _service = service; }

        /// <summary>The action as Web API describes it to the filter (its reflected descriptor reads every attribute of the action,
        /// and the page's AuthorizeActionAttribute names its logger by a hidden string, AuthorizeActionAttribute.cs:17).</summary>
        private sealed class EditLabelAction : System.Web.Http.Controllers.HttpActionDescriptor
        {
            public override string ActionName => nameof(ArchiveController.EditLabel);
            public override Type ReturnType => typeof(object);
            public override System.Collections.ObjectModel.Collection<System.Web.Http.Controllers.HttpParameterDescriptor> GetParameters() => new System.Collections.ObjectModel.Collection<System.Web.Http.Controllers.HttpParameterDescriptor>();
            public override Task<object> ExecuteAsync(System.Web.Http.Controllers.HttpControllerContext context, IDictionary<string, object> arguments, System.Threading.CancellationToken token) => throw new NotSupportedException();
        }

        /// <summary>
        /// X9 archive page (ArchiveController, an audited page): its actions' audit rows are written (the [AuditAction] filter as
        /// Web API runs it before the action, through AuditManager to the platform database); a finished run is relabelled, then
        /// deleted with its statistics, and the deletion of its results is sent to the started service's tools service.
        /// </summary>
        [Fact]
        public void Archive_page_audits_its_actions_relabels_and_deletes_a_finished_run_with_its_results()
        {
            var database = _service.Database;
            var retry = Portal.Retry();
            var portal = Portal.Of(database, MigrationControlTests.ImapToS3());
            var run = ReportsTests.StoreRun(database, portal.ConfigurationId, new DateTime(2026, 3, 1, 9, 0, 0, DateTimeKind.Utc), ("ann@x9.test", 2));
            using (var connection = database.CreateConnection())
            {
                Dapper.SqlMapper.Execute(connection, "INSERT INTO \"MigrationResults\" (\"ArchiveId\", \"Date\", \"Results\") VALUES (@run, now(), @zip)", new { run, zip = new byte[] { 1 } });
            }
            var archives = new ArchiveStatisticMigrationRepositoryPostgre(database, retry);
            var data = Fake<IDataAccessDependencies>.Create(new Dictionary<string, object> { ["ArchiveStatisticMigrationRepository"] = archives, ["ConfigurationRepository"] = portal.Configurations });
            var page = WebFakes.Controller<ArchiveController>(portal.Web, data, _service.Clients(), new PoweredBy.Web.Utils.ServiceCaller(portal.Cache));

            var relabel = new EditArchiveLabelParameters { ConfigurationId = portal.ConfigurationId, ArchiveId = run, LabelValue = "before cut-over" };
            var audit = (System.Web.Http.Filters.ActionFilterAttribute)typeof(ArchiveController).GetMethod(nameof(ArchiveController.EditLabel))
                .GetCustomAttributes(typeof(ArchiveController).Assembly.GetType("AuditActionAttribute"), true).Single();
            audit.GetType().GetProperty("AuditManager").SetValue(audit, new PoweredBy.Domain.Audit.AuditManager(portal.User, new AuditRepositoryPostgre(database, retry)));
            var controller = new System.Web.Http.Controllers.HttpControllerDescriptor { ControllerName = "Archive", ControllerType = typeof(ArchiveController) };
            var action = new System.Web.Http.Controllers.HttpActionContext(new System.Web.Http.Controllers.HttpControllerContext { ControllerDescriptor = controller }, new EditLabelAction());
            action.ActionArguments["parameters"] = relabel;
            audit.OnActionExecuting(action);
            using (var connection = database.CreateConnection())
            {
                var row = Dapper.SqlMapper.QuerySingle(connection, "SELECT \"UserId\", \"Controller\", \"Action\", \"ActionParameters\" FROM \"Audit\" WHERE \"UserId\" = @UserId", new { portal.Context.UserId });
                Assert.Equal((portal.Context.UserId, "Archive", "EditLabel"), ((Guid)row.UserId, (string)row.Controller, (string)row.Action));
                Assert.Contains("before cut-over", (string)row.ActionParameters);
            }

            Assert.True(page.EditLabel(relabel).Status.Success);
            Assert.Equal("before cut-over", archives.GetArchiveById(run).EditableLabel);

            var deleted = page.DeleteArchive(new DeleteArchiveParameters { ConfigurationId = portal.ConfigurationId, ArchiveId = run });
            Assert.True(deleted.Status.Success, deleted.Status.Message + "\n" + _service.Service.Log());
            Assert.Null(archives.GetArchiveById(run));
            Assert.Empty(archives.GetUserStatistics(portal.ConfigurationId, run));
            using (var connection = database.CreateConnection())
            {
                Assert.Equal(0L, Dapper.SqlMapper.ExecuteScalar<long>(connection, "SELECT COUNT(*) FROM \"MigrationResults\" WHERE \"ArchiveId\" = @run", new { run }));
            }
        }
    }
}
