/*
 * Contract for environment scan reports, each keyed by configuration and report type. A scan is
 * started with options and a progress state, then its status, file and mail reports are updated,
 * and the report can be read back.
 */
using PoweredBy.Common.Models.EnvironmentScan;
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Migration.Core.EnvironmentScan;
using PoweredBy.DataAccess.Models;
using System;

namespace PoweredBy.DataAccess.Repositories.Interfaces
{
    public interface IEnvironmentScanRepository
    {
        /// <summary>
        /// Records a new scan for the configuration and report type with its options and initial
        /// progress state.
        /// </summary>
        void StartScan(Guid configurationId, EnvironmentScanReportType scanReportType, string options, string progressState);

        void UpdateScanReport(Guid configurationId, EnvironmentScanReportType scanReportType, EnvironmentScannerStatus status, string fileReport, string mailReport, string progressState);

        EnvironmentScanEntry GetScanReport(Guid configurationId, EnvironmentScanReportType scanReportType);

        /// <summary>
        /// Stores when the scan's items were imported as migration items and how many.
        /// </summary>
        void UpdateImportItemsState(Guid configurationId, DateTime completedOn, int itemsCount);
    }
}
