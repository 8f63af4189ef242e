/*
 * Generates migration reports for a configuration: for one item, or asynchronously for one item or
 * a list of ids, a completed-migration report with elapsed time, in-progress CSV reports, and a
 * failure-items report. Only the asynchronous overloads and GenerateCompletedMigrationReport
 * return a GenerateReportResult; the void methods give the caller no result.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PoweredBy.Common.User;
using mireza.Migration.Core;
using mireza.Migration.Report;

namespace PoweredBy.MasterService.Report
{
    public interface IReportManager
    {
        void GenerateReport(Guid configurationId, string migrationItemId, ReportType reportType);
        Task<GenerateReportResult> GenerateReportAsync(Guid configurationId, string migrationItemId, ReportType reportType);
        Task<GenerateReportResult> GenerateReportAsync(Guid configurationId, List<string> ids, ReportType reportType);

        GenerateReportResult GenerateCompletedMigrationReport(Guid configurationId, Configuration configuration, TimeSpan elapsedTime);
        void ProduceInProgressCsvReports(Configuration configuration, Guid customerId, string configurationId, string itemId, DateTime startTimeMigration);
        void GenerateFailureItemsReport(Guid configurationId, string migrationItemId);
    }
}
