/*
 * Flattens Dropbox scan analysis data into the portal's file scan data by copying counts, sizes
 * and the From/To range into a new object. It sets the shared file-scan fields that the generic,
 * Google Drive and SharePoint mappers here also set, plus the team folder and team file values
 * that only this mapper sets. Any portal property not listed keeps whatever value the portal type
 * gives it on construction.
 */
using mireza.Common.Mappers;
using mireza.Migration.Core.EnvironmentScan.Dropbox;
using mireza.Migration.Report.EnvironmentScan;
using System.Diagnostics.CodeAnalysis;

namespace PoweredBy.Domain.Mappers;

public class DropboxReportAnalysisDataToEnvironmentScanFileScanPortalDataMapper : IMappingService<DropboxReportAnalysisData, EnvironmentScanFileScanPortalData>
{
    /// <summary>
    /// [NotNull] only informs nullable analysis. Nothing here checks the argument, so a null source
    /// still throws NullReferenceException at the first property read.
    /// </summary>
    public EnvironmentScanFileScanPortalData Map([NotNull] DropboxReportAnalysisData source)
    {
        var destination = new EnvironmentScanFileScanPortalData()
        {
            From = source.From,
            To = source.To,
            UniqueFolderCount = source.UniqueFolderCount,
            UniqueFileCount = source.UniqueFileCount,
            TotalFolderCount = source.TotalFolderCount,
            TotalFileCount = source.TotalFileCount,
            TotalPermissionCount = source.TotalPermissionCount,
            UniqueFileSize = source.UniqueFileSize,
            TotalFileSize = source.TotalFileSize,
            MigrationLimit = source.MigrationLimit,
            TotalSkippedFilesCount = source.TotalSkippedFilesCount,
            ErrorCount = source.ErrorCount,
            LimitationCount = source.LimitationCount,
            TotalExternalPermissionCount = source.TotalExternalPermissionCount,
            TeamFoldersCount = source.TeamFoldersCount,
            TeamFilesSize = source.TeamFilesSize,
            TeamFilesCount = source.TeamFilesCount,
            NegativeAclFolderCount = source.NegativeAclFolderCount,
            NegativeAclFileCount = source.NegativeAclFileCount,
            UserRemovedCount = source.UserRemovedCount,
            UserDowngradedCount = source.UserDowngradedCount
        };
        return destination;
    }
}
