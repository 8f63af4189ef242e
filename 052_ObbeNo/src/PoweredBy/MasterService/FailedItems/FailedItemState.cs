/*
 * Keeps the set of failed item ids for one configuration, with adding, removing, counting and
 * retrieval each taken under a lock. The lock object is static, so every instance shares it, and
 * calls on separate instances wait on each other.
 */
using mireza.Common;
using mireza.Migration.Core;

namespace PoweredBy.MasterService.FailedItems
{
    public class FailedItemState
    {
        private static readonly object SLock = new object();
        private readonly ConcurrentHashSet<string> _failedItems;
        private readonly Configuration _configuration;

        public FailedItemState(Configuration configuration)
        {
            _configuration = configuration;
            _failedItems = new ConcurrentHashSet<string>();
        }

        public Configuration Configuration
        {
            get { return _configuration; }
        }

        private ConcurrentHashSet<string> GetFaieldItems()
        {
            return _failedItems;
        }

        public void Add(string itemId)
        {
            lock (SLock)
                GetFaieldItems().Add(itemId);
        }

        public void Remove(string id)
        {
            lock (SLock)
                GetFaieldItems().Remove(id);
        }

        public int Count()
        {
            lock (SLock)
                return GetFaieldItems().Count;
        }

        /// <summary>
        /// Returns the live set rather than a copy, so the lock covers only the handoff and not the
        /// caller's later use.
        /// </summary>
        public ConcurrentHashSet<string> GetItems()
        {
            lock (SLock)
                return GetFaieldItems();
        }
    }
}
