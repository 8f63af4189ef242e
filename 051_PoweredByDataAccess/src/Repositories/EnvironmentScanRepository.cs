/*
 * Records the lifecycle of an environment scan through four stored procedures. A scan is keyed by
 * a configuration id and a report type. StartScan marks it in progress. UpdateScanReport writes
 * the final status and reports. GetScanReport reads the entry back. UpdateImportItemsState records
 * an import count against the configuration alone. Every call runs through the base class's query
 * helpers with CommandType.StoredProcedure, and the anonymous objects' property names are the
 * procedure parameter names.
 */
using PoweredBy.DataAccess.Repositories.Interfaces;
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Common;
using PoweredBy.Common.Interfaces;
using PoweredBy.Common.Models.EnvironmentScan;
using System;
using System.Data;

namespace PoweredBy.DataAccess.Repositories
{
    public class EnvironmentScanRepository : BaseQueryRepository, IEnvironmentScanRepository
    {
        /// <summary>
        /// The procedure names must match the database objects exactly, because each is sent as the
        /// command text of a stored procedure call.
        /// </summary>
        private const string START_SCAN_ENVIRONMENT_SP          = "StartScanEnvironment";
        private const string UPDATE_SCAN_ENVIRONMENT_REPORT_SP  = "UpdateScanEnvironmentReport";
        private const string UPDATE_SCAN_ENVIRONMENT_IMPORT_ITEMS_STATE_SP = "UpdateScanEnvironmentImportItemsState";
        private const string GET_SCAN_ENVIRONMENT_REPORT_SP     = "GetScanEnvironmentReport";

        public EnvironmentScanRepository(IConnectionFactory connectionFactory, IRetryExecuter retryExecuter) :
            base(connectionFactory, retryExecuter)
        { }

        /// <summary>
        /// Opens a scan. The status is fixed to InProgress here rather than taken from the caller,
        /// and StartedOn is this process's UTC clock at the moment of the call, not a database
        /// time.
        /// </summary>
        public void StartScan(Guid configurationId, EnvironmentScanReportType scanReportType, string options, string progressState)
        {
            this.ExecuteQuery(START_SCAN_ENVIRONMENT_SP,
                              parameters: new
                              {
                                  ConfigurationId   = configurationId,
                                  ScanType          = scanReportType,
                                  Status            = EnvironmentScannerStatus.InProgress,
                                  Options           = options,
                                  StartedOn         = DateTime.UtcNow,
                                  ProgressState     = progressState,
                              },
                              commandType: CommandType.StoredProcedure);
        }

        /// <summary>
        /// Closes or updates a scan with the caller's status and both reports. CompletedOn is
        /// stamped with the current UTC time on every call, so calling this again moves the
        /// completion time forward.
        /// </summary>
        public void UpdateScanReport(Guid configurationId, EnvironmentScanReportType scanReportType, EnvironmentScannerStatus status, string fileReport, string mailReport, string progressState)
        {
            this.ExecuteQuery(UPDATE_SCAN_ENVIRONMENT_REPORT_SP,
                              parameters: new
                              {
                                  ConfigurationId   = configurationId,
                                  ScanType          = scanReportType,
                                  Status            = status,
                                  FileReport        = fileReport,
                                  MailReport        = mailReport,
                                  CompletedOn       = DateTime.UtcNow,
                                  ProgressState     = progressState,
                              },
                              commandType: CommandType.StoredProcedure);
        }

        /// <summary>
        /// Returns a single EnvironmentScanEntry for the same configuration id and report-type pair
        /// used by StartScan and UpdateScanReport, so the pair must match for the entry to be
        /// found.
        /// </summary>
        public EnvironmentScanEntry GetScanReport(Guid configurationId, EnvironmentScanReportType scanReportType)
        {
            return this.ExecuteSingleQueryInternal<EnvironmentScanEntry>(GET_SCAN_ENVIRONMENT_REPORT_SP,
                                                                         parameters: new
                                                                         {
                                                                             ConfigurationId   = configurationId,
                                                                             ScanType          = scanReportType
                                                                         },
                                                                         commandType: CommandType.StoredProcedure);
        }

        /// <summary>
        /// Unlike the other calls, this one sends no scan type and takes the completion time from
        /// the caller, so it applies to the configuration as a whole.
        /// </summary>
        public void UpdateImportItemsState(Guid configurationId, DateTime completedOn, int itemsCount)
        {
            this.ExecuteQuery(UPDATE_SCAN_ENVIRONMENT_IMPORT_ITEMS_STATE_SP,
                              parameters: new
                              {
                                  ConfigurationId   = configurationId,
                                  CompletedOn       = completedOn,
                                  ItemsCount        = itemsCount
                              },
                              commandType: CommandType.StoredProcedure);
        }
    }
}
