/*
 * Keeps per-domain migration statistics current by draining batches of persistent history items
 * and turning them into aggregate rows. Initialise must run first: it sets up the item reader,
 * builds the master dictionary from the domain's file and schedules user and domain statistics
 * sends. Each processing call sorts items by key into unseen items, counted once with their full
 * size, and known items whose size changed, recorded as a size delta with a zero count. It merges
 * those rows into the repository, passes both sets to the file writer, then removes the batch from
 * the reader. A poison pill or a long run of empty polls sets EndAggregation, after which the
 * scheduled sends are cancelled and final user and domain statistics are sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using NLog;
using PoweredBy.Common.Models;
using PoweredBy.MigrationStats.Processor.Interfaces;
using mireza.Migration.Core;
using mireza.Migration.Core.MigrationStats;
using PoweredBy.DataAccess;
using PoweredBy.DataAccess.Repositories.Interfaces;

namespace PoweredBy.MigrationStats.Processor
{
    public class StatsProcessor : IStatsProcessor
    {
        private static readonly Logger _logger = LogManager.GetLogger("StatsProcessor");
        /// <summary>
        /// Guards ProcessPeristentHistoryItems with Monitor.TryEnter, so a call that overlaps a
        /// running one returns at once and does nothing.
        /// </summary>
        private readonly object _syncRoot = new object();
        private readonly IMigratedItemFileReader _fileReader;
        private readonly IMigratedItemFileWriter _fileWriter;
        private readonly IFileLocationProvider _fileLocationProvider;
        private readonly IPersistentHistoryItemReader _persistentHistoryItemReader;
        private readonly IStatisticsAggregatorRepository _aggregatorRepository;
        private readonly IMasterDictionaryManager _masterDictionaryManager;
        private readonly IPortalStatisticsDispatcher _portalStatisticsDispatcher;
        private readonly IConnectionFactory _connectionFactory;
        private bool _initialised;
        private StatsProcessorParameters _processorParameters;
        private string _filePath;
        private bool _isDisposed;
        /// <summary>
        /// Number of consecutive empty polls that ends aggregation; Initialise replaces this
        /// default using the sleep interval.
        /// </summary>
        private int _maxNoItemCount = 1000;
        /// <summary>
        /// Every non-empty batch resets this to zero, so only an unbroken run of empty polls
        /// counts.
        /// </summary>
        private int _noItemCounter;
        /// <summary>
        /// Used as milliseconds: Initialise divides it by the sleep interval, so 3600000 / 5000
        /// gives 720 empty polls, about an hour of idle time.
        /// </summary>
        private const int MAX_HOURS_IN_SECONDS = 3600000;
        private CancellationTokenSource _timeAggregatedStatisticsCancellationToken;
        private CancellationTokenSource _userAggregatedStatisticsCancellationToken;
        private CancellationTokenSource _domainAggregatedStatisticsCancellationToken;


        /// <summary>
        /// Set by a poison pill or by the empty-poll limit and never cleared; Program's loop stops
        /// once it reads true.
        /// </summary>
        public bool EndAggregation { get; private set; }

        /// <summary>
        /// All eight dependencies are required; a null one throws ArgumentNullException before any
        /// field is set.
        /// </summary>
        public StatsProcessor(IMigratedItemFileReader fileReader, IMigratedItemFileWriter fileWriter,
            IFileLocationProvider fileLocationProvider, IPersistentHistoryItemReader persistentHistoryItemReader,
            IStatisticsAggregatorRepository aggregatorRepository, IMasterDictionaryManager masterDictionaryManager, IPortalStatisticsDispatcher portalStatisticsDispatcher,
            IConnectionFactory connectionFactory)
        {
            if (fileReader == null) throw new ArgumentNullException(nameof(fileReader));
            if (fileWriter == null) throw new ArgumentNullException(nameof(fileWriter));
            if (aggregatorRepository == null) throw new ArgumentNullException(nameof(aggregatorRepository));
            if (fileLocationProvider == null) throw new ArgumentNullException(nameof(fileLocationProvider));
            if (persistentHistoryItemReader == null) throw new ArgumentNullException(nameof(persistentHistoryItemReader));
            if (masterDictionaryManager == null) throw new ArgumentNullException(nameof(masterDictionaryManager));
            if (portalStatisticsDispatcher == null) throw new ArgumentNullException(nameof(portalStatisticsDispatcher));
            if (connectionFactory == null) throw new ArgumentNullException(nameof(connectionFactory));
         
            _fileReader = fileReader;
            _fileWriter = fileWriter;
            _aggregatorRepository = aggregatorRepository;
            _fileLocationProvider = fileLocationProvider;
            _persistentHistoryItemReader = persistentHistoryItemReader;
            _masterDictionaryManager = masterDictionaryManager;
            _portalStatisticsDispatcher = portalStatisticsDispatcher;
            _connectionFactory = connectionFactory;
        }

        /// <summary>
        /// Rejects a null parameter object and a blank CustomerId, ApplicationName,
        /// ImportDomainName or LicenseKey before touching any dependency. Order matters: the reader
        /// gets the connection string, then the file path is resolved and the master dictionary
        /// built from it, all before _initialised is set. The import domain name is passed where
        /// the file reader takes a migration id.
        /// </summary>
        public void Initialise(StatsProcessorParameters parameters)
        {
            if (parameters == null) throw new ArgumentNullException(nameof(parameters));
            if (string.IsNullOrWhiteSpace(parameters.CustomerId))
                throw new ArgumentException("parameters.CustomerId");
            if (string.IsNullOrWhiteSpace(parameters.ApplicationName))
                throw new ArgumentException("parameters.ApplicationName");
            if (string.IsNullOrWhiteSpace(parameters.ImportDomainName))
                throw new ArgumentException("parameters.ImportDomainName");
            if (string.IsNullOrWhiteSpace(parameters.LicenseKey))
                throw new ArgumentException("parameters.LicenseKey");
            _processorParameters = parameters;
            _persistentHistoryItemReader.Initialise(_connectionFactory.ConnectionString);
            _filePath = _fileLocationProvider.GetFilePath(_processorParameters);
            _fileReader.BuildMasterDictionaryFromFile(_filePath, _processorParameters.ImportDomainName);
            // _initialised is set before the empty-poll limit is computed, so a zero
            // SleepIntervalInMilliseconds throws DivideByZeroException here with the flag already
            // true. The division is integer division, so Math.Floor already sees a whole number.
            _initialised = true;
            //calculate number of items to reach MAX_HOURS_IN_SECONDS
            _maxNoItemCount = (int)Math.Floor((decimal)(MAX_HOURS_IN_SECONDS / _processorParameters.SleepIntervalInMilliseconds));

            // The dispatcher is configured before either schedule starts. The returned tasks are
            // not awaited here; the token sources are kept in fields so the end-of-aggregation
            // branch can cancel them.
            _portalStatisticsDispatcher.Configure(_processorParameters.ImportDomainName, _processorParameters.LicenseKey, _processorParameters.CustomerId);

            _userAggregatedStatisticsCancellationToken = new CancellationTokenSource();
            _portalStatisticsDispatcher.ScheduleSendUserAggregateStatistics(_userAggregatedStatisticsCancellationToken);
            _domainAggregatedStatisticsCancellationToken = new CancellationTokenSource();
            _portalStatisticsDispatcher.ScheduleSendDomainAggregateStatistics(_domainAggregatedStatisticsCancellationToken);
        }

        /// <summary>
        /// Throws ApplicationException until Initialise has completed. Each call reads at most one
        /// batch. Later exceptions are logged and swallowed so the caller's loop continues, and a
        /// failure before RemoveItems leaves the batch with the reader.
        /// </summary>
        public void ProcessPeristentHistoryItems()
        {
            if (_initialised == false)
                throw new ApplicationException("Stats Processor Not Initialised!");
            if (Monitor.TryEnter(_syncRoot))
            {
                try
                {
                    if (EndAggregation == false)
                    {
                        _logger.Debug("Processing persistent history items for Domain Migration: {0}", _processorParameters.ImportDomainName);
                        // The import domain name serves as the reader's migration id, both here
                        // and in RemoveItems.
                        var persistentHistoryItems = _persistentHistoryItemReader.GetItems(_processorParameters.ImportDomainName);
                        _logger.Debug("Retrieved {0} persistent history items from Redis for Domain Migration: {1}", persistentHistoryItems.Count, _processorParameters.ImportDomainName);
                        if (persistentHistoryItems.Count > 0)
                        {
                            _noItemCounter = 0;
                            // updatesToAppend holds keys missing from the master dictionary,
                            // updatesToMaster holds new absolute sizes for keys already in it, and
                            // historyStats collects the rows to merge.
                            var updatesToAppend = new Dictionary<long, PersistentHistoryItem>(persistentHistoryItems.Count);
                            var updatesToMaster = new Dictionary<long, MigratedItemInfo>();
                            var historyStats = new List<AggregateStatistics>();
                            foreach (var persistentHistoryItem in persistentHistoryItems)
                            {
                                //This item gets manually added by the processor to signal the end of the process
                                if (persistentHistoryItem.Id.Equals(Constants.POISON_PILL_ID_VALUE,
                                    StringComparison.OrdinalIgnoreCase))
                                {
                                    // The pill ends aggregation, but the loop keeps going, so the
                                    // rest of the batch is still processed. The pill itself is
                                    // also counted in the RemoveItems total.
                                    _logger.Debug("Received Poison Pill for Domain Migration: {0}", _processorParameters.ImportDomainName);
                                    EndAggregation = true;
                                    continue;
                                }
                                var key = persistentHistoryItem.Key;
                                // A first-seen key may repeat within one batch. The first item is
                                // kept and only its Size is overwritten, so the row carries the
                                // first item's user, type and time, the last item's size and a
                                // count of one.
                                if (_masterDictionaryManager.ContainsKey(key) == false)
                                {
                                    if (updatesToAppend.ContainsKey(key) == false)
                                    {
                                        updatesToAppend.Add(key, persistentHistoryItem);
                                    }
                                    else
                                    {
                                        updatesToAppend[key].Size = persistentHistoryItem.Size;
                                    }
                                    continue;
                                }
                                //if the item is already in the master dictionary, only update the size if smaller or bigger
                                var migratedItemInfo = updatesToMaster.ContainsKey(key) ? updatesToMaster[key] : _masterDictionaryManager.Get(key);
                                // A pending update from earlier in the batch takes precedence over
                                // the master entry, so successive changes chain. Master size 100
                                // followed by items of 150 and 120 gives deltas of +50 and -30, a
                                // net +20, and a pending size of 120. An unchanged size produces
                                // neither a row nor an update.
                                if (persistentHistoryItem.Size < migratedItemInfo.Size)
                                {
                                    // The delta (old - new) * -1 is negative: a shrink from 100 to
                                    // 60 records -40.
                                    ProcessSizeUpdate(historyStats, updatesToMaster, key, persistentHistoryItem,
                                        migratedItemInfo.SizePosition, ((migratedItemInfo.Size - persistentHistoryItem.Size) * -1));
                                }
                                else if (persistentHistoryItem.Size > migratedItemInfo.Size)
                                {
                                    ProcessSizeUpdate(historyStats, updatesToMaster, key, persistentHistoryItem,
                                       migratedItemInfo.SizePosition, (persistentHistoryItem.Size - migratedItemInfo.Size));
                                }
                            }
                            // A batch holding only unchanged sizes or the poison pill writes
                            // nothing here, but it is still removed below.
                            if (updatesToAppend.Any() || updatesToMaster.Any())
                            {
                                _logger.Debug("{0} Unique persistent history items for Domain Migration: {1}", updatesToAppend.Count, _processorParameters.ImportDomainName);
                                _logger.Debug("{0} Updates to persistent history items for Domain Migration: {1}", updatesToMaster.Count, _processorParameters.ImportDomainName);
                                // Each new key becomes one row with Count 1 and its full size,
                                // bucketed to the minute of the item's Time.
                                historyStats.AddRange(updatesToAppend.Values.Select(x => new AggregateStatistics
                                {
                                    UserId = x.UserId,
                                    ItemType = x.ItemType,
                                    Year = x.Time.Year,
                                    Month = x.Time.Month,
                                    Day = x.Time.Day,
                                    Hour = x.Time.Hour,
                                    Minute = x.Time.Minute,
                                    Count = 1,
                                    Size = x.Size
                                }));
                                // Merge runs before the file update. If it throws, the file writer
                                // and RemoveItems are skipped. If the writer throws after a
                                // successful Merge, the rows stay merged while the batch stays
                                // with the reader.
                                if (historyStats.Any())
                                {
                                    //push the items to sql
                                    _aggregatorRepository.Merge(_processorParameters.ImportDomainName, historyStats);
                                    _logger.Debug("Saved {0} Aggregated Stats for Domain Migration: {1}", historyStats.Count, _processorParameters.ImportDomainName);
                                }
                                //append items to file and update the master dictionary
                                _fileWriter.UpdateMasterDictionary(_filePath, _processorParameters.ImportDomainName, updatesToAppend, updatesToMaster);
                            }
                            //Remove all the items we have just processed
                            _persistentHistoryItemReader.RemoveItems(_processorParameters.ImportDomainName, persistentHistoryItems.Count);
                        }
                        else
                        {
                            // Only empty polls count toward the idle limit; reaching the default
                            // of 1000, or the value computed in Initialise, ends aggregation.
                            _noItemCounter++;
                            _logger.Debug("No Item Counter {0} for Domain Migration: {1}", _noItemCounter, _processorParameters.ImportDomainName);
                            if (_noItemCounter >= _maxNoItemCount)
                            {
                                EndAggregation = true;
                            }
                        }
                    }

                    // Runs on the call that sets EndAggregation and again on any later call, which
                    // then reads no batch. Each scheduled send is cancelled before its final send
                    // runs directly.
                    if (EndAggregation)
                    {
                        _userAggregatedStatisticsCancellationToken.Cancel(false);
                        _portalStatisticsDispatcher.SendUserAggregateStatistics();
                        
                        _domainAggregatedStatisticsCancellationToken.Cancel(false);
                        _portalStatisticsDispatcher.SendDomainAggregateStatistics();
                    }
                }
                catch (Exception exc)
                {
                    _logger.Error(exc, "Updating migration process performance for Domain Migration: {0} error: {1}", _processorParameters.ImportDomainName, exc.Message);
                }
                finally
                {
                    Monitor.Exit(_syncRoot);
                }
            }
        }

        /// <summary>
        /// Only marks the instance disposed and logs once; repeat calls return early.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
                return;
            _isDisposed = true;
            _logger.Debug("Disposed Stats Processor");
        }

        /// <summary>
        /// Records a size change as a row with Count 0 and the signed delta, timed from the
        /// incoming item, and stores the item's new absolute size for the key. A key already
        /// pending keeps its earlier SizePosition and only has Size replaced; a new entry takes
        /// sizePosition from the master entry.
        /// </summary>
        private static void ProcessSizeUpdate(List<AggregateStatistics> stats,
            Dictionary<long, MigratedItemInfo> updatesToMaster, long key,
            PersistentHistoryItem persistentHistoryItem, long sizePosition, long size)
        {
           stats.Add(new AggregateStatistics
            {
                UserId = persistentHistoryItem.UserId,
                ItemType = persistentHistoryItem.ItemType,
                Size = size,
                Count = 0,
                Year = persistentHistoryItem.Time.Year,
                Month = persistentHistoryItem.Time.Month,
                Day = persistentHistoryItem.Time.Day,
                Hour = persistentHistoryItem.Time.Hour,
                Minute = persistentHistoryItem.Time.Minute
            });
            if (updatesToMaster.ContainsKey(key))
            {
                updatesToMaster[key].Size = persistentHistoryItem.Size;
                return;
            }
            updatesToMaster.Add(key, new MigratedItemInfo { Size = persistentHistoryItem.Size, SizePosition = sizePosition });
        }
    }
}
