/*
 * Maps SharePoint scan analysis data into portal file scan data. It copies the common file-scan
 * counts, sizes and From/To range, then the library, site collection administrator and checked-out
 * file totals that only this mapper sets. A new object is made on each call, and no value is
 * computed here.
 */
using mireza.Common.Mappers;
using mireza.Migration.Core.EnvironmentScan.SharePoint;
using mireza.Migration.Report.EnvironmentScan;
using System.Diagnostics.CodeAnalysis;

namespace PoweredBy.Domain.Mappers;

public class SharePointReportAnalysisDatabaseToEnvironmentScanFileScanPortalDataMapper : IMappingService<SharePointReportAnalysisDatabase, EnvironmentScanFileScanPortalData>
{
    public EnvironmentScanFileScanPortalData Map([NotNull] SharePointReportAnalysisDatabase source)
    {
        // The library figures are copied independently. The portal gets TotalLibraryCount
        // alongside the empty, versioning-enabled and over-twelve-months counts with no check that
        // these subsets fit within it. A null source throws NullReferenceException despite the
        // [NotNull] hint.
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
            TotalSiteCollectionAdministrators = source.TotalSiteCollectionAdministrators,
            TotalLibraryCountLastModifiedOver12Months = source.TotalLibraryCountLastModifiedOver12Months,
            TotalLibraryCountEmpty = source.TotalLibraryCountEmpty,
            TotalLibraryCountVersioningEnabled = source.TotalLibraryCountVersioningEnabled,
            TotalLibraryCount = source.TotalLibraryCount,
            TotalCheckedOutFiles = source.TotalCheckedOutFiles,
            NegativeAclFolderCount = source.NegativeAclFolderCount,
            NegativeAclFileCount = source.NegativeAclFileCount,
            UserRemovedCount = source.UserRemovedCount,
            UserDowngradedCount = source.UserDowngradedCount
        };
        return destination;
    }
}
