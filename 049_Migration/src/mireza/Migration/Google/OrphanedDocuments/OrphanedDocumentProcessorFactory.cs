/*
 * Creates a new orphaned-document processor from the given configuration, user, monitor,
 * statistics and data access objects, so callers can depend on the interface alone.
 */
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.Interfaces;

namespace mireza.Migration.Google.OrphanedDocuments
{
    public class OrphanedDocumentProcessorFactory : IOrphanedDocumentProcessorFactory
    {
        public IOrphanedDocumentProcessor GetProcessor(Core.Configuration configuration,
            UserConfiguration user,
            IImportMonitor importMonitor,
            IUserStatistics statistics,
            string userId,
            IDbAccess dbAccessInternalDocument,
            IDbAccess dbAccessItemResultExport)
        {
            // Each call returns a fresh instance with its own cached ids and created flag.
            return new OrphanedDocumentProcessor(configuration,
                user,
                importMonitor,
                statistics,
                userId,
                dbAccessInternalDocument,
                dbAccessItemResultExport);
        }
    }
}
