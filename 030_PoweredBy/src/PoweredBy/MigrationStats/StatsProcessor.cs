/*
 * Drives statistics processing for one import domain. Initialise validates the parameters,
 * connects the history reader, builds the master dictionary and derives a batch size from the
 * sleep interval. Unless the master dictionary is disabled, it also configures the portal
 * dispatcher and starts its user and domain aggregate schedules, each with its own cancellation
 * source. UpdateStatisticsAndHistory turns one history item into a per-minute aggregate row and
 * records its size in a key-to-size updates map. Dispose shuts down the Redis connection helper
 * once.
 */
using mireza.Common;
using mireza.Common.Crypto;
using mireza.Migration.Core;
using mireza.Migration.Core.MigrationStats;
using NLog;
using PoweredBy.Common.Models;
using PoweredBy.DataAccess;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.MigrationStats.Interfaces;

namespace PoweredBy.MigrationStats;

public partial class StatsProcessor : IStatsProcessor, IDisposable
{
    private static readonly Logger _logger = LogManager.GetLogger(CrytoResource.ProgressLogger);

    private readonly object _syncRoot = new();
    private readonly IMigratedItemFileReader _fileReader;
    private readonly IMigratedItemFileWriter _fileWriter;
    private readonly IPersistentHistoryItemReader _persistentHistoryItemReader;
    private readonly IStatisticsAggregatorRepository _aggregatorRepository;
    private readonly IMasterDictionaryManager _masterDictionaryManager;
    private readonly IPortalStatisticsDispatcher _portalStatisticsDispatcher;
    private readonly IConnectionFactory _connectionFactory;
    private bool _initialised = false;
    private StatsProcessorParameters _parameters;
    /// <summary>
    /// Stays 1000 until Initialise replaces it with a value derived from the sleep interval.
    /// </summary>
    private int _batchSize = 1000;
    private bool _disposed = false;
    private int _itemCount = 0;
    private int _successCount = 0;
    /// <summary>
    /// Null before Initialise and while the master dictionary is disabled.
    /// </summary>
    private CancellationTokenSource? _tokenSourceUserAggregatesStatistics;
    private CancellationTokenSource? _tokenSourceDomainAggregatesStatistics;
    private bool _endAggregation = false;

    /// <summary>
    /// Changed only through SetEndAggregation.
    /// </summary>
    public bool EndAggregation => _endAggregation;

    private void SetEndAggregation(bool endAggregation)
    {
        _endAggregation = endAggregation;
    }

    public StatsProcessor(IMigratedItemFileReader fileReader,
                          IMigratedItemFileWriter fileWriter,
                          IPersistentHistoryItemReader persistentHistoryItemReader,
                          IStatisticsAggregatorRepository aggregatorRepository,
                          IMasterDictionaryManager masterDictionaryManager,
                          IPortalStatisticsDispatcher portalStatisticsDispatcher,
                          IConnectionFactory connectionFactory)
    {
        _fileReader = fileReader ?? throw new ArgumentNullException(nameof(fileReader));
        _fileWriter = fileWriter ?? throw new ArgumentNullException(nameof(fileWriter));
        _aggregatorRepository = aggregatorRepository ?? throw new ArgumentNullException(nameof(aggregatorRepository));
        _persistentHistoryItemReader = persistentHistoryItemReader ?? throw new ArgumentNullException(nameof(persistentHistoryItemReader));
        _masterDictionaryManager = masterDictionaryManager ?? throw new ArgumentNullException(nameof(masterDictionaryManager));
        _portalStatisticsDispatcher = portalStatisticsDispatcher ?? throw new ArgumentNullException(nameof(portalStatisticsDispatcher));
        _connectionFactory = connectionFactory ?? throw new ArgumentNullException(nameof(connectionFactory));
    }

    public void Initialise(StatsProcessorParameters parameters)
    {
        // CustomerId, ApplicationName, ImportDomainName and LicenseKey must be non-empty before
        // any dependency is touched.
        ThrowIf.Argument.IsNull(parameters, nameof(parameters));
        ThrowIf.Argument.IsEmpty(parameters.CustomerId, nameof(parameters.CustomerId));
        ThrowIf.Argument.IsEmpty(parameters.ApplicationName, nameof(parameters.ApplicationName));
        ThrowIf.Argument.IsEmpty(parameters.ImportDomainName, nameof(parameters.ImportDomainName));
        ThrowIf.Argument.IsEmpty(parameters.LicenseKey, nameof(parameters.LicenseKey));

        _parameters = parameters;

        _persistentHistoryItemReader.Initialise(_connectionFactory.ConnectionString, _connectionFactory.DatabaseProvider);
        // With the SQLite reader, this runs the manager's Initialise, which loads Disabled from
        // config; when both hold the same manager, this call must come before the Disabled check
        // below.
        _fileReader.BuildMasterDictionary(_parameters.ImportDomainName);

        _initialised = true;
        // 3,600,000 divided by the sleep interval, then floored: 1000 gives 3600, and 7000 gives
        // 514 (from about 514.3).
        _batchSize = (int)Math.Floor((decimal)(1 * 60 * 60 * 1000 / _parameters.SleepIntervalInMilliseconds));

        if (!_masterDictionaryManager.Disabled)
        {
            _portalStatisticsDispatcher.Configure(_parameters.ImportDomainName, _parameters.LicenseKey, _parameters.CustomerId.ToString());

            _tokenSourceUserAggregatesStatistics = new CancellationTokenSource();
            // The returned tasks are not awaited, so Initialise does not wait on either schedule.
            _portalStatisticsDispatcher.ScheduleSendUserAggregateStatistics(_tokenSourceUserAggregatesStatistics);

            _tokenSourceDomainAggregatesStatistics = new CancellationTokenSource();
            _portalStatisticsDispatcher.ScheduleSendDomainAggregateStatistics(_tokenSourceDomainAggregatesStatistics);
        }
    }

    public void Dispose()
    {
        // Repeat calls do nothing; only the Redis helper is shut down here.
        if (_disposed) return;

        _disposed = true;

        RedisConnectionHelper.Shutdown();
        _logger.Debug("During Dispose");
    }

    /// <summary>
    /// Adds one aggregate row stamped to the item's minute, with the given size and a Count of 0,
    /// and stores historyItem.Size in updates under the key hash; the two sizes can differ.
    /// </summary>
    private static void UpdateStatisticsAndHistory(List<AggregateStatistics> aggregates, Dictionary<long, MigratedItemInfo> updates, long itemKeyHash, PersistentHistoryItem historyItem, long size)
    {
        aggregates.Add(new AggregateStatistics
        {
            UserId = ((InternalBase)historyItem).UserId,
            ItemType = historyItem.ItemType,
            Size = size,
            Count = 0,
            Year = historyItem.Time.Year,
            Month = historyItem.Time.Month,
            Day = historyItem.Time.Day,
            Hour = historyItem.Time.Hour,
            Minute = historyItem.Time.Minute
        });

        // A later item for the same hash replaces the size: hash 7 with sizes 10 and then 25
        // leaves updates[7].Size at 25.
        if (updates.ContainsKey(itemKeyHash))
        {
            updates[itemKeyHash].Size = historyItem.Size;
        }
        else
        {
            updates.Add(itemKeyHash, new MigratedItemInfo() { Size = historyItem.Size });
        }
    }
}
