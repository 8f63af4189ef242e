using System.Collections.Concurrent;
using mireza.Migration.Core;

namespace PoweredBy.MasterService.MigrationHistory
{
    /// <summary>
    /// This class contain the ids for the migration history of the current migration
    /// </summary>
    public class MigrationHistoryState
    {
        /// <summary>
        /// Static, so every state instance shares a single lock, even across migrations.
        /// </summary>
        private static readonly object MigrationLocker = new();

        /// <summary>
        /// Maps item id to its stored position.
        /// </summary>
        private ConcurrentDictionary<string, int> _migrationHistory;
        private Configuration _configuration;

        public MigrationHistoryState(Configuration configuration)
        {
            _configuration = configuration;
            _migrationHistory = new ConcurrentDictionary<string, int>();
        }

        private ConcurrentDictionary<string, int> MigrationHistory
        {
            get => _migrationHistory;
            set => _migrationHistory = value;
        }

        public Configuration Configuration => _configuration;

        /// <summary>
        /// Add it in a locked way
        /// </summary>
        public void Add(string id, int index)
        {
            lock (MigrationLocker) MigrationHistory[id] = index;
        }

        /// <summary>
        /// Remove it in a locked way
        /// </summary>
        public void Remove(string id)
        {
            lock (MigrationLocker) MigrationHistory.TryRemove(id, out _);
        }

        /// <summary>
        /// Count the elements in a locled way
        /// </summary>
        public int Count()
        {
            lock (MigrationLocker) return _migrationHistory.Count;
        }

        /// <summary>
        /// Returns -1 for an unknown id, the same value that callers pass for an unknown position.
        /// </summary>
        public int GetIndex(string id)
        {
            lock (MigrationLocker)
            {
                if (!MigrationHistory.TryGetValue(id, out var index))
                {
                    index = -1;
                }
                return index;
            }
        }

        public void UpdateIndex(string id, int index)
        {
            lock (MigrationLocker) MigrationHistory[id] = index;
        }

        /// <summary>
        /// Returns a copy so callers can iterate it while items are added or removed.
        /// </summary>
        public Dictionary<string, int> GetItems()
        {
            lock (MigrationLocker)
            {
                return _migrationHistory.ToDictionary(e => e.Key, e => e.Value);
            }
        }
    }
}
