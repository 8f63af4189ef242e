/*
 * Tracks, per migration id, the items currently requested to run on a node, with each item's start
 * and last-update times. Items are added once per id, refreshed while running, and removed on
 * completion, which reports how long they ran; a whole migration can also be dropped at once. The
 * key set lives in a ConcurrentDictionary, each per-migration List is changed only under _syncObj,
 * and the copy handed out is made of clones, so callers do not share the live lists.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using PoweredBy.Common.Utils;

namespace PoweredBy.MigrationInterface.Models
{
    public class AvalabilityNodeState
    {
        /// <summary>
        /// Guards the plain per-migration lists and the check-then-add sequence in
        /// AddMigrationItem, neither of which the concurrent dictionary makes atomic.
        /// </summary>
        readonly object _syncObj = new object();
        private ConcurrentDictionary<string, List<MigrationItemInfo>> _overallRequestedItemsToRun;

        public AvalabilityNodeState()
        {
            _overallRequestedItemsToRun = new ConcurrentDictionary<string, List<MigrationItemInfo>>();
        }

        /// <summary>
        /// Sums list sizes across all migrations, e.g. one migration with 3 items and one with 2
        /// give 5; an empty state gives 0.
        /// </summary>
        public int TotalRequestedToMigrateItems
        {
            get
            {
                if (_overallRequestedItemsToRun != null && _overallRequestedItemsToRun.Count > 0)
                {
                    return _overallRequestedItemsToRun.Sum(k => k.Value.Count);
                }

                return 0;
            }
        }

        /// <summary>
        /// Each item is cloned into new lists, so the caller can change the result without touching
        /// live state; with nothing tracked, an empty dictionary is returned.
        /// </summary>
        public Dictionary<string, List<MigrationItemInfo>> GetCopyRunningMigration()
        {
            lock (_syncObj)
            {
                if (_overallRequestedItemsToRun != null &&
                _overallRequestedItemsToRun.Count > 0)
                {
                    return _overallRequestedItemsToRun.ToDictionary(k => k.Key, v => v.Value.Select(i => i.Clone() as MigrationItemInfo).ToList());
                }
            }

            return new Dictionary<string, List<MigrationItemInfo>>();
        }

        /// <summary>
        /// Searches only the migrations whose key is in migrationIds and matches item ids ignoring
        /// case, so ABC matches abc here, while AddMigrationItem and TryRemoveRequestedItem compare
        /// ids exactly.
        /// </summary>
        public bool ContainsRunningItem(IEnumerable<string> migrationIds, string itemId)
        {
            lock (_syncObj)
            {
                if (_overallRequestedItemsToRun == null ||
                    _overallRequestedItemsToRun.Count == 0)
                {
                    return false;
                }

                foreach (var kv in _overallRequestedItemsToRun)
                {
                    if (migrationIds.Contains(kv.Key) && kv.Value.Exists(i => string.Compare(i.ItemId, itemId, StringComparison.OrdinalIgnoreCase) == 0))
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        public int TotalRequestedToMigrateItemsForOverallMigration(string migrationId)
        {
            var count = 0;

            if (_overallRequestedItemsToRun != null &&
                _overallRequestedItemsToRun.TryGetValue(migrationId, out var migrationItems))
            {
                count = migrationItems.Count;
            }

            return count;
        }

        /// <summary>
        /// Returns TimeSpan.MinValue as a not-found result when the migration or the item is
        /// absent; otherwise it removes the item and returns the time since its StartTime, e.g. 90
        /// seconds for an item started 90 seconds ago.
        /// </summary>
        public TimeSpan TryRemoveRequestedItem(string migrationId, string itemId)
        {
            var durationInProcess = TimeSpan.MinValue;

            lock (_syncObj)
            {
                if (_overallRequestedItemsToRun != null && _overallRequestedItemsToRun.Count > 0)
                {
                    if (_overallRequestedItemsToRun.TryGetValue(migrationId, out var migrationItems))
                    {
                        SafeActionUtil.Execute(() =>
                        {
                            var item = migrationItems.FirstOrDefault(i => i.ItemId == itemId);

                            if (item != null)
                            {
                                migrationItems.Remove(item);
                                durationInProcess = DateTime.UtcNow - item.StartTime;
                            }
                        });
                    }
                }
            }

            return durationInProcess;
        }

        /// <summary>
        /// Changes only UpdatedTime; StartTime stays, so the duration reported on removal still
        /// counts from the first start. Unknown ids are ignored.
        /// </summary>
        public void RefreshItemUpdatedTime(string migrationId, string itemId)
        {
            lock (_syncObj)
            {
                MigrationItemInfo item;
                List<MigrationItemInfo> migrationItems;

                if (_overallRequestedItemsToRun != null &&
                    _overallRequestedItemsToRun.TryGetValue(migrationId, out migrationItems))
                {
                    item = migrationItems.FirstOrDefault(i => i.ItemId == itemId);

                    if (item != null)
                    {
                        item.UpdatedTime = DateTime.UtcNow;
                    }
                }
            }
        }

        /// <summary>
        /// Drops the migration together with all its items; an unknown id has no effect.
        /// </summary>
        public void TryRemoveOverallMigration(string migrationId)
        {
            lock (_syncObj)
            {
                if (_overallRequestedItemsToRun != null && _overallRequestedItemsToRun.Count > 0)
                {
                    _overallRequestedItemsToRun.TryRemove(migrationId, out var mItems);
                }
            }
        }

        /// <summary>
        /// Creates the migration's list on first use, and returns false when an item with exactly
        /// the same ItemId is already present, leaving that entry and its times unchanged.
        /// </summary>
        public bool AddMigrationItem(string migrationId, MigrationItemInfo item)
        {
            var isAdded = false;

            lock (_syncObj)
            {
                if (!_overallRequestedItemsToRun.ContainsKey(migrationId))
                {
                    _overallRequestedItemsToRun.TryAdd(migrationId, new List<MigrationItemInfo>());
                }

                //Check if item exists
                if (!_overallRequestedItemsToRun[migrationId].Exists(i => i.ItemId == item.ItemId))
                {
                    _overallRequestedItemsToRun[migrationId].Add(item);

                    isAdded = true;
                }
            }

            return isAdded;
        }
    }
}
