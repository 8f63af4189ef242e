/*
 * Maps the shared base file report data into portal file scan data, covering only the fields
 * common to every file scan source. The Dropbox, Google Drive and SharePoint mappers here repeat
 * this same field list and add their own extras, so a new common field has to be copied in each of
 * them as well as here.
 */
using mireza.Common.Mappers;
using mireza.Migration.Core.EnvironmentScan;
using mireza.Migration.Report.EnvironmentScan;
using System.Diagnostics.CodeAnalysis;

namespace PoweredBy.Domain.Mappers;

public class FileReportDataBaseToEnvironmentScanFileScanPortalDataMapper : IMappingService<FileReportDataBase, EnvironmentScanFileScanPortalData>
{
    public EnvironmentScanFileScanPortalData Map([NotNull] FileReportDataBase source)
    {
        // No team, external-sharing or library fields are set. When data arrives through this
        // mapper, those portal properties stay at their construction values.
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
            NegativeAclFolderCount = source.NegativeAclFolderCount,
            NegativeAclFileCount = source.NegativeAclFileCount,
            UserRemovedCount = source.UserRemovedCount,
            UserDowngradedCount = source.UserDowngradedCount
        };
        return destination;
    }
}
