using mireza.Migration.Core;
using mireza.Migration.Core.MigrationStats;

namespace PoweredBy.MigrationStats;

public partial class StatsProcessor
{
    private int _processCalls = 0;

    /// <summary>
    /// One aggregation pass: reads the queued history items of the domain migration, counts each
    /// item seen for the first time (count 1, full size) and records size changes of known items
    /// (count 0, size delta), merges these per-minute aggregates into the domain statistics,
    /// writes the new and changed items to the master dictionary and removes the processed items
    /// from the queue. The poison-pill item ends the aggregation; the rest of its batch is still
    /// processed, and the final user and domain figures are then sent once. A call that finds
    /// another pass still running returns at once; a failure is logged and the queued items stay
    /// for the next pass.
    /// </summary>
    public void ProcessPeristentHistoryItems()
    {
        if (!_initialised)
        {
            throw new ApplicationException("Stats Processor Not Initialised!");
        }

        if (!Monitor.TryEnter(_syncRoot))
        {
            return;
        }

        try
        {
            if (!EndAggregation)
            {
                var migrationId = _parameters.ImportDomainName;
                var historyItems = _persistentHistoryItemReader.GetItems(migrationId);
                _logger.Debug("Retrieved {0} persistent history items for Domain Migration: {1}", historyItems.Count, migrationId);

                if (historyItems.Count > 0)
                {
                    var newItems = new Dictionary<long, PersistentHistoryItem>(historyItems.Count);
                    var updates = new Dictionary<long, MigratedItemInfo>();
                    var aggregates = new List<AggregateStatistics>();

                    foreach (var historyItem in historyItems)
                    {
                        _itemCount++;

                        // The processor itself queues this item to signal the end of the migration.
                        if (string.Equals(historyItem.Id, Constants.POISON_PILL_ID_VALUE, StringComparison.OrdinalIgnoreCase))
                        {
                            _logger.Debug("Received Poison Pill for Domain Migration: {0}", migrationId);
                            SetEndAggregation(true);
                            continue;
                        }

                        var key = historyItem.Key;
                        if (!_masterDictionaryManager.ContainsKey(key))
                        {
                            // A new item repeated within the batch is counted once, with its last size.
                            if (newItems.ContainsKey(key))
                            {
                                newItems[key].Size = historyItem.Size;
                            }
                            else
                            {
                                newItems.Add(key, historyItem);
                            }

                            continue;
                        }

                        var known = updates.ContainsKey(key) ? updates[key] : _masterDictionaryManager.Get(key);
                        if (known != null && known.Size != historyItem.Size)
                        {
                            UpdateStatisticsAndHistory(aggregates, updates, key, historyItem, historyItem.Size - known.Size);
                        }
                    }

                    aggregates.AddRange(newItems.Values.Select(x => new AggregateStatistics
                    {
                        UserId = ((InternalBase)x).UserId,
                        ItemType = x.ItemType,
                        Year = x.Time.Year,
                        Month = x.Time.Month,
                        Day = x.Time.Day,
                        Hour = x.Time.Hour,
                        Minute = x.Time.Minute,
                        Count = 1,
                        Size = x.Size
                    }));

                    if (aggregates.Count > 0)
                    {
                        _aggregatorRepository.Merge(migrationId, aggregates);
                        _logger.Debug("Saved {0} Aggregated Stats for Domain Migration: {1}", aggregates.Count, migrationId);
                    }

                    if (newItems.Count > 0 || updates.Count > 0)
                    {
                        _fileWriter.UpdateMasterDictionary(migrationId, newItems, updates);
                    }

                    _persistentHistoryItemReader.RemoveItems(migrationId, historyItems.Count);
                    _successCount += historyItems.Count;
                }
            }

            // About once an hour (the batch size is the number of passes per hour) the totals are
            // logged.
            _processCalls++;
            if (_batchSize > 0 && _processCalls % _batchSize == 0)
            {
                _logger.Info("Domain Migration {0}: {1} history items read, {2} processed.", _parameters.ImportDomainName, _itemCount, _successCount);
            }

            if (EndAggregation)
            {
                _tokenSourceUserAggregatesStatistics?.Cancel(false);
                _portalStatisticsDispatcher.SendUserAggregateStatistics();

                _tokenSourceDomainAggregatesStatistics?.Cancel(false);
                _portalStatisticsDispatcher.SendDomainAggregateStatistics();
            }
        }
        catch (Exception exc)
        {
            _logger.Error(exc, "Updating migration statistics for Domain Migration: {0} error: {1}", _parameters.ImportDomainName, exc.Message);
        }
        finally
        {
            Monitor.Exit(_syncRoot);
        }
    }
}
