/*
 * Hands out total-statistics collectors and readers, each pointed at the statistics database named
 * by a migration process or configuration id and cached for 30 minutes so repeated calls for that
 * id share one instance. Lookup-or-create runs under a lock per service kind. A collector built
 * with a domain name gets a callback that turns the users' link parser rows into entries with
 * MapToEntries and merges them into that domain's statistics through the aggregator repository.
 * MapToEntries drops unusable rows and keeps the latest row for each user.
 */
namespace PoweredBy.Domain.TotalStatistics
{
    using mireza.Common;
    using mireza.Migration.Core;
    using mireza.Migration.Core.SqlDatabase.Interfaces;
    using mireza.Migration.Core.SqlDatabase.Repositories.Postgre;
    using mireza.Migration.Core.TotalStats;
    using PoweredBy.DataAccess;
    using PoweredBy.DataAccess.Models.DomainStatistics;
    using PoweredBy.DataAccess.Repositories.Interfaces;
    using System.Collections.Concurrent;

    /// <summary>Creates connection-scoped total statistics services using the application connection string projection.</summary>
    public class TotalStatisticsFactory : ITotalStatisticsFactory
    {
        private readonly IRepositoryFactory repositoryFactory;
        private readonly IConnectionFactory connectionFactory;
        private readonly ICacheManager cacheManager;
        private readonly IStatisticsAggregatorRepository statisticsAggregatorRepository;
        
        /// <summary>
        /// Separate locks per service kind let a collector and a reader be created at the same time
        /// while same-kind creations wait on each other.
        /// </summary>
        private readonly object createCollectorLock = new object();
        private readonly object createReaderLock = new object();
        private readonly object createSchemaHelperLock = new object();

        public TotalStatisticsFactory(
            IConnectionFactory connectionFactory,
            IRepositoryFactory repositoryFactory,
            ICacheManager cacheManager,
            IStatisticsAggregatorRepository statisticsAggregatorRepository)
        {
            this.connectionFactory = connectionFactory ?? throw new ArgumentNullException(nameof(connectionFactory));
            this.repositoryFactory = repositoryFactory ?? throw new ArgumentNullException(nameof(repositoryFactory));
            this.cacheManager = cacheManager ?? throw new ArgumentNullException(nameof(cacheManager));
            this.statisticsAggregatorRepository = statisticsAggregatorRepository ?? throw new ArgumentNullException(nameof(statisticsAggregatorRepository));
        }

        /// <summary>
        /// Returns an empty list for null rows. Rows with no stats or an empty user id are skipped,
        /// as are rows where the parser did not run and every counter is zero. A repeated user id
        /// replaces the earlier entry in place, so rows A1, B, A2 give [A2, B].
        /// </summary>
        public static List<UserLinkParserStatisticsEntry> MapToEntries(Guid configurationId, IReadOnlyList<LinkParserUserRow> rows)
        {
            List<UserLinkParserStatisticsEntry> entries = new List<UserLinkParserStatisticsEntry>();
            if (rows == null)
            {
                return entries;
            }

            // Ordinal comparison means user ids that differ only in letter case count as different
            // users.
            Dictionary<string, int> insertIndex = new Dictionary<string, int>(StringComparer.Ordinal);
            foreach (LinkParserUserRow row in rows)
            {
                if (row?.Stats == null || string.IsNullOrEmpty(row.UserId))
                {
                    continue;
                }

                // A null LinkParserRan counts as false, yet a row is still kept if any counter is
                // non-zero even though the parser did not run.
                if (!row.Stats.LinkParserRan.GetValueOrDefault() && !HasAnyCounters(row.Stats))
                {
                    continue;
                }

                // GoogleDriveLinksFound takes part in HasAnyCounters but is not copied here, so a
                // row whose only non-zero counter is that one yields an entry of zero counts.
                UserLinkParserStatisticsEntry entry = new UserLinkParserStatisticsEntry
                {
                    UserId = row.UserId,
                    ConfigurationId = configurationId,
                    Scanned = (long)row.Stats.Scanned,
                    Mapped = (long)row.Stats.Mapped,
                    Replaced = (long)row.Stats.Replaced,
                    AlreadyReplaced = (long)row.Stats.AlreadyReplaced,
                    ReplacedDocs = (long)row.Stats.ReplacedDocs,
                    ReplacedSheets = (long)row.Stats.ReplacedSheets,
                    ReplacedSlides = (long)row.Stats.ReplacedSlides,
                    ReplacedFolders = (long)row.Stats.ReplacedFolders,
                    ReplacedOther = (long)row.Stats.ReplacedOther,
                    HadNoLinks = row.Stats.HadNoLinks,
                };

                // insertIndex maps each user id to its position in entries, so a later duplicate
                // overwrites in place instead of adding a second entry.
                if (insertIndex.TryGetValue(row.UserId, out int existingIndex))
                {
                    entries[existingIndex] = entry;
                }
                else
                {
                    insertIndex[row.UserId] = entries.Count;
                    entries.Add(entry);
                }
            }

            return entries;
        }

        /// <summary>
        /// True when any of the counters is non-zero; HadNoLinks and LinkParserRan are not
        /// considered.
        /// </summary>
        private static bool HasAnyCounters(LinkParserUserStatistics stats)
        {
            return stats.Scanned != 0
                || stats.Mapped != 0
                || stats.Replaced != 0
                || stats.AlreadyReplaced != 0
                || stats.GoogleDriveLinksFound != 0
                || stats.ReplacedDocs != 0
                || stats.ReplacedSheets != 0
                || stats.ReplacedSlides != 0
                || stats.ReplacedFolders != 0
                || stats.ReplacedOther != 0;
        }

        /// <summary>
        /// The collector that recalculates the totals of a migration process from its statistics
        /// database; one per process (and domain) is kept for 30 minutes.
        /// </summary>
        public ITotalStatisticsCollector GetCollector(Guid migrationProcessId)
        {
            // With a null domain the cache key ends in a bare underscore and the callback never
            // merges anything.
            return GetCollector(migrationProcessId, null);
        }

        /// <summary>
        /// As GetCollector(Guid); with a domain name, the link parser figures of the users that the
        /// collector reads are also merged into the domain statistics.
        /// </summary>
        public ITotalStatisticsCollector GetCollector(Guid migrationProcessId, string domainName)
        {
            // The key holds both the process id and the domain name, so one process used with two
            // domains gets two separate collectors.
            return GetOrAdd<ITotalStatisticsCollector>(
                createCollectorLock,
                $"TotalStatisticsCollector_{migrationProcessId}_{domainName}",
                () => new TotalStatisticsCollector(
                    migrationProcessId,
                    BuildAppConnectionString(migrationProcessId),
                    connectionFactory.DatabaseProvider,
                    repositoryFactory,
                    rows =>
                    {
                        if (!string.IsNullOrEmpty(domainName))
                        {
                            statisticsAggregatorRepository.MergeLinkParserStats(domainName, migrationProcessId, MapToEntries(migrationProcessId, rows));
                        }
                    }));
        }

        /// <summary>
        /// The reader of a configuration's stored totals; one per configuration is kept for 30
        /// minutes.
        /// </summary>
        public ITotalStatisticsReader GetReader(Guid configurationId)
        {
            // Readers are keyed and connected by configuration id alone; the same 30-minute cache
            // lifetime applies.
            return GetOrAdd<ITotalStatisticsReader>(
                createReaderLock,
                $"TotalStatisticsReader_{configurationId}",
                () => new TotalStatisticsReader(configurationId, BuildAppConnectionString(configurationId), connectionFactory.DatabaseProvider));
        }

        private TService GetOrAdd<TService>(object lockObject, string cacheKey, Func<TService> factory)
            where TService : class
        {
            // Holding the lock across the cache call makes lookup and creation one step for each
            // kind, so a slow constructor delays every other caller of that kind.
            lock (lockObject)
            {
                // The expiry is an absolute local time 30 minutes after this call, not a sliding
                // window.
                return cacheManager.GetOrAddClass(cacheKey, factory, DateTime.Now.AddMinutes(30));
            }
        }

        private string BuildAppConnectionString(Guid statisticsDatabaseId)
        {
            // Guid.ToString() uses the default hyphenated lowercase form, and that text is the
            // database name handed to the connection factory.
            return connectionFactory.BuildConnectionStringForDatabase(statisticsDatabaseId.ToString());
        }
    }
}
