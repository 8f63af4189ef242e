/*
 * Creates an orphaned-document processor bound to one user's configuration, import monitor,
 * statistics and id, with separate IDbAccess handles for internal documents and for export item
 * results.
 */
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.Interfaces;

namespace mireza.Migration.Google.OrphanedDocuments
{
  public interface IOrphanedDocumentProcessorFactory
  {
    IOrphanedDocumentProcessor GetProcessor(
      Configuration configuration,
      UserConfiguration user,
      IImportMonitor importMonitor,
      IUserStatistics statistics,
      string userId,
      IDbAccess dbAccessInternalDocument,
      IDbAccess dbAccessItemResultExport);
  }
}
