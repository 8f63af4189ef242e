using mireza.Common;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace mireza.Migration.Core
{
    /// <summary>
    /// Database schema saver composite that iterates all underlying implementations
    /// </summary>
    public class HybridDbSchemaSaver : IDbSchemaSaver
    {
        /// <summary>
        /// The underlying schema savers.
        /// </summary>
        private readonly List<IDbSchemaSaver> _savers = new List<IDbSchemaSaver>();

        /// <summary>
        /// Adds the specified saver.
        /// </summary>
        /// <param name="saver">The saver.</param>
        public void Add(IDbSchemaSaver saver)
        {
            _savers.Add(saver);
        }

        /// <summary>
        /// Removes the cache files.
        /// </summary>
        public void RemoveCacheFiles()
        {
            // Savers run in parallel, so they must not depend on one another's order or share
            // unsynchronised state.
            Parallel.ForEach(_savers, (i => i.RemoveCacheFiles()));
        }

        /// <summary>
        /// Removes the database.
        /// </summary>
        /// <param name="forceRemoteDbRemove">if set to <c>true</c> [force remote database remove].</param>
        public void RemoveDatabase(bool forceRemoteDbRemove)
        {
            Parallel.ForEach(_savers, (i => i.RemoveDatabase(forceRemoteDbRemove)));
        }

        /// <summary>
        /// Creates the database.
        /// </summary>
        public void CreateDatabase()
        {
            Parallel.ForEach(_savers, (i => i.CreateDatabase()));
        }

        /// <summary>
        /// Determines if the database already exists or not
        /// </summary>
        /// <returns>a value indicating if db exists or not</returns>
        public bool DatabaseExists()
        {
            return IterateSaver((i => i.DatabaseExists()));
        }

        /// <summary>
        /// Tests the connection.
        /// </summary>
        /// <returns></returns>
        public bool TestConnection()
        {
            return IterateSaver((i => i.TestConnection()));
        }

        /// <summary>
        /// True only when every saver returns true; with no savers it is true.
        /// </summary>
        private bool IterateSaver(System.Predicate<IDbSchemaSaver> singleSaverAction)
        {
            int successCounter = 0;

            Parallel.ForEach(_savers, i => {
                bool result = singleSaverAction(i);
                // Failures are counted rather than successes, so zero means none failed.
                int counter = result ? 0 : 1;
                // The counter is shared across parallel workers, so it needs the atomic add.
                System.Threading.Interlocked.Add(ref successCounter, counter);
            });

            return successCounter == 0;
        }
    }
}
