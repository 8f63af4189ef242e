using mireza.Common;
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
        [Fact]
        public void Users_page_lists_each_users_aggregated_items_of_the_projects_domain()
        {
            var database = StatsProcessorTests.NewMainDatabase();
            var domain = StatsProcessorTests.NewDomain(database);
            var retry = new RetryExecuterBase(new RetryExecuterManualConfiguration(0, 100, 1000));
            var context = new UserContext { CustomerId = Guid.NewGuid(), UserId = Guid.NewGuid() };
            var projects = new ProjectRepositoryPostgre(database, retry);
            var projectId = Guid.NewGuid();
            projects.Insert(new ProjectEntry { Id = projectId, CustomerId = context.CustomerId, CreatedOn = DateTime.UtcNow, CreatedBy = context.UserId, Domain = domain });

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
    }
}
