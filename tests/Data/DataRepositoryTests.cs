using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.MigrationStats;
using PoweredBy.DataAccess;
using PoweredBy.DataAccess.DbManager.Postgre;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.PostgreRepositories;
using PoweredBy.DataAccess.PostgreRepositories.DomainStatistics;

namespace Tests.Data
{
    /// <summary>
    /// The platform database (051): the schema created by the code's own DbManager path on the local
    /// PostgreSQL, and the rules the statistics rest on.
    /// </summary>
    public class DataRepositoryTests
    {
        private static IRetryExecuter Retry() => new RetryExecuterBase(new RetryExecuterManualConfiguration(0, 100, 1000));

        [Fact]
        public void ProjectConfigurationAndMigrationItem_RoundTripThroughTheMainDatabase()
        {
            var factory = StatsProcessorTests.NewMainDatabase();
            var customer = Guid.NewGuid();
            var user = Guid.NewGuid();

            var projects = new ProjectRepositoryPostgre(factory, Retry());
            var project = new ProjectEntry { Id = Guid.NewGuid(), CustomerId = customer, Domain = "contoso.test", CreatedBy = user, CreatedOn = DateTime.UtcNow, Data = "{}" };
            projects.Insert(project);

            var configurations = new ConfigurationRepositoryPostgre(factory, Retry());
            var configuration = new ConfigurationEntry { Id = Guid.NewGuid(), ProjectId = project.Id, Name = "Batch 1", Configuration = "{\"ApplicationName\":\"b1\"}", Status = "New" };
            configurations.Insert(configuration, user);

            var items = new MigrationItemRepositoryPostgre(factory, Retry());
            items.Insert(new MigrationItem { ConfigurationId = configuration.Id, ExportName = "ann@source.test", ImportName = "ann@contoso.test",
                Migrate = true, Mail = true, ExportType = UserType.User, ImportType = UserType.User, Password = "" }, user);

            Assert.Equal("contoso.test", Assert.Single(projects.GetProjectsByCustomerId(customer)).Domain);
            var stored = configurations.GetById(configuration.Id);
            Assert.Equal("Batch 1", stored.Name);
            Assert.Equal(project.Id, stored.ProjectId);
            var item = Assert.Single(items.GetByConfigurationId(configuration.Id));
            Assert.Equal("ann@contoso.test", item.ImportName);
            Assert.True(item.Mail && item.Migrate && !item.Contacts);
            Assert.Equal("ann@source.test", items.GetById(item.Id).ExportName);
        }

        private static AggregateStatistics At(DateTime time, long size) => new AggregateStatistics
        {
            UserId = "ann@rules.test", ItemType = 0, Count = 1, Size = size,
            Year = time.Year, Month = time.Month, Day = time.Day, Hour = time.Hour, Minute = time.Minute
        };

        [Fact]
        public void TimeStatistics_AreKeptPerHourOnceTheDataSpansMoreThanADay_AndTheLastHourStaysDynamic()
        {
            var factory = StatsProcessorTests.NewMainDatabase();
            var domain = StatsProcessorTests.NewDomain(factory);
            var aggregator = new StatisticsAggregatorRepositoryPostgre(factory, Retry());

            aggregator.Merge(domain, new List<AggregateStatistics> { At(new DateTime(2026, 3, 1, 10, 5, 0), 10) });
            aggregator.Merge(domain, new List<AggregateStatistics> { At(new DateTime(2026, 3, 3, 10, 0, 0), 20) });
            // The stored span is now two days: items of one hour are merged into one hourly row.
            aggregator.Merge(domain, new List<AggregateStatistics> { At(new DateTime(2026, 3, 3, 11, 5, 0), 5), At(new DateTime(2026, 3, 3, 11, 40, 0), 7) });

            var portal = aggregator.GetTimeAggregateStatisticsForPortal(domain);

            Assert.Equal(new[] { new DateTime(2026, 3, 1, 10, 5, 0), new DateTime(2026, 3, 3, 10, 0, 0) }, portal.StaticItems.Select(x => x.DateTime).ToArray());
            var lastHour = Assert.Single(portal.DynamicItems);
            Assert.Equal(new DateTime(2026, 3, 3, 11, 0, 0), lastHour.DateTime);
            Assert.Equal(2, lastHour.Count);
            Assert.Equal(12, lastHour.Size);
        }

        /// <summary>The dispatcher records the time it took before sending the users, so a user changed during the send is sent again.</summary>
        [Fact]
        public void UserLastSendDate_IsTheCallersDate_SoAChangeDuringTheSendIsSentAgain()
        {
            var factory = StatsProcessorTests.NewMainDatabase();
            var domain = StatsProcessorTests.NewDomain(factory);
            var aggregator = new StatisticsAggregatorRepositoryPostgre(factory, Retry());
            aggregator.Merge(domain, new List<AggregateStatistics> { At(new DateTime(2026, 3, 1, 10, 5, 0), 10) });

            var dispatchDate = DateTime.Now;
            aggregator.Merge(domain, new List<AggregateStatistics> { At(new DateTime(2026, 3, 1, 10, 6, 0), 20) });
            aggregator.UpdateUserAggregateStatisticsLastSendDate(domain, new List<string> { "ann@rules.test" }, dispatchDate);

            Assert.Equal(30, Assert.Single(aggregator.GetUserAggregateStatisticsForPortal(domain).Items).Size);
        }

        /// <summary>The DbManagers split each script with this and run the parts in order: commands between two DO blocks run between them.</summary>
        [Fact]
        public void ScriptParser_KeepsTheCommandsBetweenTwoDoBlocks()
        {
            const string first = "DO $$\nBEGIN\n    PERFORM 1;\nEND $$;";
            const string second = "DO $$\nBEGIN\n    PERFORM 2;\nEND $$;";
            const string between = "CREATE TABLE IF NOT EXISTS \"T\" (\"Id\" int);";

            Assert.Equal(new[] { first, between, second }, PostgreScriptParser.ParseTotalScript(first + "\n\n" + between + "\n\n" + second));
        }

        /// <summary>The repositories ask this before using a named (domain) database and skip a missing one.</summary>
        [Fact]
        public void IsDatabaseExists_AnswersFalseForAMissingDatabase()
        {
            var factory = StatsProcessorTests.NewMainDatabase();
            Assert.True(factory.IsDatabaseExists(new Npgsql.NpgsqlConnectionStringBuilder(factory.ConnectionString).Database));
            Assert.False(factory.IsDatabaseExists("missing_" + Guid.NewGuid().ToString("N")));
        }
    }
}
