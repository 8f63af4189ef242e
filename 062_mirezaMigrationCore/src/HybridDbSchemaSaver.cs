/*
 * Fans each schema operation out to every saver registered through Add, running them with
 * Parallel.ForEach and returning only when all have finished. The boolean checks report true only
 * if every saver returns true, which includes the case where no saver is registered.
 */
using mireza.Common;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace mireza.Migration.Core {

    public class HybridDbSchemaSaver : IDbSchemaSaver {
        private readonly List<IDbSchemaSaver> dbSchemaSavers = new List<IDbSchemaSaver>();

        public HybridDbSchemaSaver() {
        }

        public void Add(IDbSchemaSaver saver) {
            dbSchemaSavers.Add(saver);
        }

        public void RemoveCacheFiles() {
            // An exception from any saver surfaces as an AggregateException after the loop ends.
            Parallel.ForEach(dbSchemaSavers, d => { d.RemoveCacheFiles(); });
        }

        public void RemoveDatabase(bool forceRemoteDbRemove) {
            bool force = forceRemoteDbRemove;

            Parallel.ForEach(dbSchemaSavers, delegate (IDbSchemaSaver o) {
                o.RemoveDatabase(force);
            });
        }

        public void CreateDatabase() {
            Parallel.ForEach(dbSchemaSavers, d => d.CreateDatabase());
        }

        public bool DatabaseExists() {
            return foreachSaver(d => d.DatabaseExists());
        }

        public bool TestConnection() {
            return foreachSaver(d => d.TestConnection());
        }

        /// <summary>
        /// Every saver is asked, even after one has returned false. For example, savers returning
        /// true, false, true give false. Threads only ever write false into allSucceeded, so the
        /// order of those writes does not change the result.
        /// </summary>
        private bool foreachSaver(System.Predicate<IDbSchemaSaver> predicate) {
            bool allSucceeded = true;

            Parallel.ForEach(dbSchemaSavers, delegate (IDbSchemaSaver o) {
                bool result = predicate(o);

                if (result == false)
                    allSucceeded = false;
            });

            return allSucceeded;
        }
    }
}
