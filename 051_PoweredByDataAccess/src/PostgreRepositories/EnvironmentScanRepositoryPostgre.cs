/*
 * Tracks an environment scan for each configuration and report type through named database
 * functions. StartScan writes the in-progress row with a start time. UpdateScanReport later writes
 * the status, the reports and an end time, and GetScanReport reads the row back. Enum values are
 * sent as short integers, so the database holds their numeric values. UpdateImportItemsState is a
 * separate write that records when an import completed and how many items it covered.
 */
using PoweredBy.DataAccess.Repositories.Interfaces;
using System;
using mireza.Common;
using MelveVia.Grpc.Common.Models.Enums;
using PoweredBy.Common.Interfaces;
using PoweredBy.Common.Models.EnvironmentScan;

namespace PoweredBy.DataAccess.PostgreRepositories;

public class EnvironmentScanRepositoryPostgre : BaseQueryRepositoryPostgre, IEnvironmentScanRepository
{
    private const string StartScanEnvironmentSp = "StartScanEnvironment";
    private const string UpdateScanEnvironmentReportSp = "UpdateScanEnvironmentReport";
    private const string UpdateScanEnvironmentImportItemsStateSp = "UpdateScanEnvironmentImportItemsState";
    private const string GetScanEnvironmentReportSp = "GetScanEnvironmentReport";

    public EnvironmentScanRepositoryPostgre(IConnectionFactory connectionFactory, IRetryExecuter retryExecuter)
        : base(connectionFactory, retryExecuter)
    {
    }
    
    public void StartScan(Guid configurationId, EnvironmentScanReportType scanReportType, string options, string progressState)
    {
        // The status is always sent as InProgress here. Any other status can only be written
        // through UpdateScanReport.
        ExecuteFunction(StartScanEnvironmentSp,
            new
            {
                ConfigurationId = configurationId,
                ScanReportTypeId = (short) scanReportType,
                StatusId = (short) EnvironmentScannerStatus.InProgress,
                Options = options,
                StartDate = DateTime.UtcNow,
                State = progressState
            });
    }

    public void UpdateScanReport(Guid configurationId, EnvironmentScanReportType scanReportType, EnvironmentScannerStatus status,
        string fileReport, string mailReport, string progressState)
    {
        // EndDate is the UTC time of this call, so it marks each time a report is written,
        // whatever status is passed.
        ExecuteFunction(UpdateScanEnvironmentReportSp,
            new
            {
                ConfigurationId = configurationId,
                ScanReportTypeId = (short) scanReportType,
                StatusId = (short) status,
                FileReport = fileReport,
                MailReport = mailReport,
                EndDate = DateTime.UtcNow,
                State = progressState
            });
    }
    
    public EnvironmentScanEntry GetScanReport(Guid configurationId, EnvironmentScanReportType scanReportType)
    {
        // Looks up the row by the same configuration id and short report type that StartScan
        // wrote.
        return ExecuteSingleFunctionInternal<EnvironmentScanEntry>(GetScanEnvironmentReportSp,
                new
                {
                    ConfigurationId = configurationId,
                    ScanReportTypeId = (short) scanReportType
                }
            );
    }

    public void UpdateImportItemsState(Guid configurationId, DateTime completedOn, int itemsCount)
    {
        // Parameter names come from the argument names as written, so they are camel-cased here,
        // unlike the Pascal-cased names in the other calls.
        ExecuteFunction(UpdateScanEnvironmentImportItemsStateSp,
            new
            {
                configurationId,
                completedOn,
                itemsCount
            });
    }
}
