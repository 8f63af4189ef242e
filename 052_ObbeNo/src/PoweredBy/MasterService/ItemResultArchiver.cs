/*
 * Moves item results for one application out of the project database in two table passes, both
 * filtered by the application's name. The archive is marked archived only when both MoveTable
 * calls report success; otherwise a warning is logged and the archive stays unmarked.
 */
using System.Collections.Generic;
using NLog;
using mireza.Migration.Core;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.MigrationService.Common;

namespace PoweredBy.MasterService
{
    public static partial class ItemResultArchiver
    {
        private static readonly Logger Log = LogManager.GetLogger(nameof(ItemResultArchiver));

        public static void ArchiveItemResultsFromProjectDb(mireza.Migration.Core.Configuration configuration, int archiveId, string applicationName, IArchiveStatisticMigrationRepository repository)
        {
            var filter = new Dictionary<string, object> { [nameof(ItemResult.ApplicationName)] = applicationName };
            // The second move runs even if the first fails, because it does not depend on
            // processingOk.
            bool processingOk = MoveTable<ItemResultExport>(configuration, archiveId, filter, 0, repository);
            bool loadingOk = MoveTable<ItemResultImport>(configuration, archiveId, filter, 1, repository);
            if (processingOk && loadingOk)
                repository.MarkItemResultsArchived(archiveId);
            else
                Log.Warn("ItemResults archival for archive {0} did not fully complete; will be retried. This is non-critical and does not affect migration data.", archiveId);
        }
    }
}
