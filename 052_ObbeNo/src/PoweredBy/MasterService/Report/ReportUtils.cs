using mireza.Common;
using mireza.Common.Database;
using mireza.Migration.Core;
using mireza.Migration.MigrationProcess.MigrationResults;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PoweredBy.MasterService.Report
{
    /// <summary>
    /// CSV reports of one migration item's results while its migration still runs: the failures
    /// (codes 400 and 500) or the warnings (code 501) of the item, written over the last report of
    /// that kind under the configuration's temp folder, InProgressReports\{customer}\{kind}\.
    /// </summary>
    public class ReportUtils<T> where T : ItemResult, new()
    {
        private static readonly Logger log = LogManager.GetLogger("ReportManager");

        public static string ProduceFailuresReportInProgress(Func<T> creator, Guid customerId, string itemId, string configurationId)
        {
            return ProduceReportInProgress(creator, customerId, itemId, configurationId, "Failures", ItemResult.RESULT_FAILURE, ItemResult.RESULT_FAILURE_EXISTS);
        }

        public static string ProduceWarningsReportInProgress(Func<T> creator, Guid customerId, string itemId, string configurationId)
        {
            return ProduceReportInProgress(creator, customerId, itemId, configurationId, "Warnings", ItemResult.RESULT_WARNING);
        }

        private static string ProduceReportInProgress(Func<T> creator, Guid customerId, string itemId, string configurationId, string kind, params int[] codes)
        {
            Configuration configuration = creator().Configuration;
            // Multi-server results share one table per configuration (user id "1"), selected by UserId.
            IDbAccess dataAccess = configuration.MultiServerMigration
                ? DbAccessFactory.CreateNonCached(configuration, typeof(T), "1", true, true, false)
                : DbAccessFactory.CreateNonCached(configuration, typeof(T), itemId, true, false, false);
            IEnumerable<T> items = codes.SelectMany(code => dataAccess.GetObjectsDeferred<T>(new List<DbConstraint>
            {
                new DbConstraint { Name = "UserId", Value = itemId },
                new DbConstraint { Name = "Code", Value = code.ToString() }
            }));

            string folder = Path.Combine(configuration.StorageContext.GetTempFolder(configurationId), "InProgressReports", customerId.ToString(), kind) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(folder);
            string fileName = folder + typeof(T).Name + "-" + (itemId ?? string.Empty).Replace('/', '-') + ".csv";
            if (File.Exists(fileName))
            {
                File.Delete(fileName);
            }
            MigrationResultsGenerator.WriteDataSetToFile(items, folder, itemId);
            log.Debug("In-progress {0} report of item {1} written to {2}", kind, itemId, fileName);
            return fileName;
        }
    }

    public class ReportUtilsItemResultExport : ReportUtils<ItemResultExport>
    {
    }

    public class ReportUtilsItemResultImport : ReportUtils<ItemResultImport>
    {
    }
}
