using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.MigrationStats;
using PoweredBy.Common.Models;
using PoweredBy.DataAccess;
using PoweredBy.DataAccess.DbManager.Postgre;
using PoweredBy.DataAccess.PostgreRepositories;
using PoweredBy.DataAccess.PostgreRepositories.DomainStatistics;
using PoweredBy.MigrationStats;
using PoweredBy.MigrationStats.Interfaces;
using StackExchange.Redis;

namespace Tests.Data
{
    /// <summary>
    /// Job P1, the statistics processor (030 StatsProcessor as ProcessorBootstrap wires it) against the
    /// PostgreSQL and Redis that .ci/run starts on 127.0.0.1 (DATA_PG_CONNECTION, DATA_REDIS).
    /// The domain statistics database is created by the code's own DbManager path.
    /// </summary>
    public class StatsProcessorTests
    {
        internal static readonly string Pg = Environment.GetEnvironmentVariable("DATA_PG_CONNECTION")
            ?? "Host=127.0.0.1;Port=5432;Username=postgres;Password=postgres;Database=postgres";
        private static readonly string Redis = Environment.GetEnvironmentVariable("DATA_REDIS") ?? "127.0.0.1:6379";
        private static readonly Guid ConfigurationId = Guid.NewGuid();

        /// <summary>
        /// The portal stand-in: the processor posts to PortalTrackerBaseUrl (set by .ci/run to this
        /// machine); every request is answered 200 and kept.
        /// </summary>
        private sealed class Portal : IDisposable
        {
            private readonly System.Net.HttpListener _listener = new System.Net.HttpListener();
            public readonly System.Collections.Concurrent.ConcurrentQueue<(string Path, string Body)> Requests = new System.Collections.Concurrent.ConcurrentQueue<(string, string)>();

            public Portal(string baseUrl)
            {
                _listener.Prefixes.Add(baseUrl.TrimEnd('/') + "/");
                _listener.Start();
                Task.Run(() =>
                {
                    while (_listener.IsListening)
                    {
                        System.Net.HttpListenerContext context;
                        try { context = _listener.GetContext(); } catch { return; }
                        using (var reader = new StreamReader(context.Request.InputStream))
                        {
                            Requests.Enqueue((context.Request.Url.AbsolutePath, reader.ReadToEnd()));
                        }
                        context.Response.StatusCode = 200;
                        context.Response.Close();
                    }
                });
            }

            public void Dispose() => _listener.Close();
        }

        private static IRetryExecuter Retry() => new RetryExecuterBase(new RetryExecuterManualConfiguration(0, 100, 1000));

        private static StatsProcessor Processor(PostgreConnectionFactory factory, string folder, out StatisticsAggregatorRepositoryPostgre aggregator, out SqliteBackedMasterDictionaryManager dictionary, IPersistentHistoryItemReader reader = null)
        {
            dictionary = new SqliteBackedMasterDictionaryManager(folder);
            aggregator = new StatisticsAggregatorRepositoryPostgre(factory, Retry());
            var dispatcher = new PortalStatisticsDispatcher(aggregator, new DomainStatisticsRepositoryPostgre(factory, Retry()),
                new ProjectRepositoryPostgre(factory, Retry()), new DataDispatcher(),
                new ProjectConnectionRepositoryPostgre(factory, Retry()), new PlatformConnectionRepositoryPostgre(factory, Retry()));
            return new StatsProcessor(new SqliteMasterDictionaryReader(dictionary), new SqliteMasterDictionaryWriter(dictionary),
                reader ?? new PersistentHistoryItemReader(), aggregator, dictionary, dispatcher, factory);
        }

        /// <summary>
        /// A fresh platform database made by the code's own path (MainSqlDbManagerPostgre: baseline, then the functions).
        /// </summary>
        internal static PostgreConnectionFactory NewMainDatabase()
        {
            var connection = new Npgsql.NpgsqlConnectionStringBuilder(Pg) { Database = "data_" + Guid.NewGuid().ToString("N").Substring(0, 12) }.ConnectionString;
            new MainSqlDbManagerPostgre(connection).EnsureDbUpToDate(skipBackup: true);
            return new PostgreConnectionFactory(connection);
        }

        internal static string NewDomain(PostgreConnectionFactory factory)
        {
            var domain = "p1-" + Guid.NewGuid().ToString("N").Substring(0, 10) + ".test";
            new DomainStatisticsSqlDbManagerPostgre(factory).EnsureDbUpToDate(domain, createIfNotExists: true);
            return domain;
        }

        private static PersistentHistoryItem Item(long id, string user, int itemType, long size) => new PersistentHistoryItem { Id = id.ToString(),
            UserId = user, ItemType = itemType, Size = size, ConfigurationId = ConfigurationId.ToString(), Time = new DateTime(2026, 3, 1, 10, 5, 0) };

        private static void Push(IDatabase redis, string domain, long id, string user, int itemType, long size)
        {
            redis.ListRightPush(System.Text.Encoding.ASCII.GetBytes(domain), Item(id, user, itemType, size).GetBytes());
        }

        /// <summary>The queue of one domain as batches handed out in turn (a pass removes the batch it read), each item
        /// read back from its bytes as the Redis reader does (which sets its Key).</summary>
        private sealed class Batches : IPersistentHistoryItemReader
        {
            private readonly Queue<List<PersistentHistoryItem>> _batches;
            public Batches(params List<PersistentHistoryItem>[] batches) => _batches = new Queue<List<PersistentHistoryItem>>(batches.Select(batch =>
                batch.Select(item => { var read = new PersistentHistoryItem(); read.FromBytes(item.GetBytes()); return read; }).ToList()));
            public void Initialise(string sqlConnectionString, DatabaseProvider databaseProvider) { }
            public List<PersistentHistoryItem> GetItems(string migrationId) => _batches.Count > 0 ? _batches.Peek() : new List<PersistentHistoryItem>();
            public void RemoveItems(string migrationId, int count) => _batches.Dequeue();
        }

        private static StatsProcessorParameters Parameters(string domain) => new StatsProcessorParameters
        {
            CustomerId = Guid.NewGuid(), ApplicationName = ConfigurationId.ToString(), ImportDomainName = domain, LicenseKey = "test-licence"
        };

        [Fact]
        public void HistoryItemsInRedis_AreAggregatedPerUserAndItemType_AndRemovedFromTheQueue()
        {
            var factory = NewMainDatabase();
            var domain = NewDomain(factory);
            var folder = Path.Combine(Path.GetTempPath(), "p1-" + Guid.NewGuid().ToString("N"));
            using (var redis = ConnectionMultiplexer.Connect(Redis))
            {
                var db = redis.GetDatabase((int)RedisDatabase.TempDataStatistics);
                Push(db, domain, 101, "ann@p1.test", 0, 100);
                Push(db, domain, 102, "ann@p1.test", 0, 50);
                Push(db, domain, 101, "ann@p1.test", 0, 120);   // the same item again in the batch: counted once, last size
                Push(db, domain, 201, "bob@p1.test", 2, 10);
                Push(db, domain, long.Parse(PoweredBy.MigrationStats.Constants.POISON_PILL_ID_VALUE), "ann@p1.test", 0, 0);

                using (var portal = new Portal(PortalUrls.TRACKER_BASE_URL))
                using (var processor = Processor(factory, folder, out var aggregator, out var dictionary))
                {
                    processor.Initialise(Parameters(domain));
                    processor.ProcessPeristentHistoryItems();

                    Assert.True(processor.EndAggregation);
                    Assert.Equal(0, db.ListLength(System.Text.Encoding.ASCII.GetBytes(domain)));
                    Assert.Equal(3, dictionary.Count());
                    Assert.Equal(120, dictionary.Get(101).Size);

                    var stats = aggregator.GetUserDataForDomainStatisticsPortal(domain, new DateTime(2000, 1, 1));
                    var ann = Assert.Single(stats, s => s.UserId == "ann@p1.test");
                    Assert.Equal(2, ann.Count);
                    Assert.Equal(170, ann.Size);
                    var bob = Assert.Single(stats, s => s.UserId == "bob@p1.test");
                    Assert.Equal(2, bob.ItemType);
                    Assert.Equal(1, bob.Count);

                    // The end of the aggregation (the poison pill) sends the user and domain figures to the portal.
                    var users = Assert.Single(portal.Requests, r => r.Path.EndsWith("/v2/domainstats/user"));
                    Assert.Contains("\"domainName\":\"" + domain + "\"", users.Body);
                    Assert.DoesNotContain("ann@p1.test", users.Body);
                    var totals = Assert.Single(portal.Requests, r => r.Path.EndsWith("/v2/domainstats/domain"));
                    Assert.Contains("\"totalCount\":3", totals.Body);
                    Assert.Contains("\"totalSize\":180", totals.Body);
                }
            }
            Assert.True(File.Exists(Path.Combine(folder, PoweredBy.MigrationStats.Constants.MIGRATED_ITEM_HISTORY_FILE_NAME)));
        }

        [Fact]
        public void KnownItemChangingSizeTwiceInOneBatch_AddsTheDeltaFromItsLastSize()
        {
            var factory = NewMainDatabase();
            var domain = NewDomain(factory);
            var folder = Path.Combine(Path.GetTempPath(), "p1-" + Guid.NewGuid().ToString("N"));
            var reader = new Batches(new List<PersistentHistoryItem> { Item(101, "ann@p1.test", 0, 100) },
                new List<PersistentHistoryItem> { Item(101, "ann@p1.test", 0, 150), Item(101, "ann@p1.test", 0, 130) });
            using (var portal = new Portal(PortalUrls.TRACKER_BASE_URL))
            using (var processor = Processor(factory, folder, out var aggregator, out var dictionary, reader))
            {
                processor.Initialise(Parameters(domain));
                processor.ProcessPeristentHistoryItems();
                processor.ProcessPeristentHistoryItems();

                Assert.Equal(130, dictionary.Get(101).Size);
                Assert.Equal(130, Assert.Single(aggregator.GetUserDataForDomainStatisticsPortal(domain, new DateTime(2000, 1, 1))).Size);
            }
        }
    }
}
