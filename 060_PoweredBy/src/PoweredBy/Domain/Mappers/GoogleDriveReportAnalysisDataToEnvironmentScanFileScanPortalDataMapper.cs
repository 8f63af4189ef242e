/*
 * Converts Google Drive scan analysis data into portal file scan data by copying the common
 * file-scan counts and sizes, then the Drive-specific external sharing and user figures, into a
 * new object. Each call is independent and keeps no state. Nothing is summed or derived: each
 * target gets exactly one source property of the same name.
 */
using mireza.Common.Mappers;
using mireza.Migration.Core.EnvironmentScan.GoogleDrive;
using mireza.Migration.Report.EnvironmentScan;
using System.Diagnostics.CodeAnalysis;

namespace PoweredBy.Domain.Mappers;

public class GoogleDriveReportAnalysisDataToEnvironmentScanFileScanPortalDataMapper : IMappingService<GoogleDriveReportAnalysisData, EnvironmentScanFileScanPortalData>
{
    public EnvironmentScanFileScanPortalData Map([NotNull] GoogleDriveReportAnalysisData source)
    {
        // Shared-externally and owned-externally counts are kept as separate folder and file
        // pairs. UniqueDomainUsers and UniqueExternalUsers are copied side by side and never
        // combined here. A null source throws NullReferenceException despite the [NotNull] hint.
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
            FolderCountSharedExternally = source.FolderCountSharedExternally,
            FileCountSharedExternally = source.FileCountSharedExternally,
            FolderCountOwnedExternally = source.FolderCountOwnedExternally,
            FileCountOwnedExternally = source.FileCountOwnedExternally,
            UniqueDomainUsers = source.UniqueDomainUsers,
            UniqueExternalUsers = source.UniqueExternalUsers,
            UsersDifferentfromOwnerCount = source.UsersDifferentfromOwnerCount,
            NegativeAclFolderCount = source.NegativeAclFolderCount,
            NegativeAclFileCount = source.NegativeAclFileCount,
            UserRemovedCount = source.UserRemovedCount,
            UserDowngradedCount = source.UserDowngradedCount
        };
        return destination;
    }
}
