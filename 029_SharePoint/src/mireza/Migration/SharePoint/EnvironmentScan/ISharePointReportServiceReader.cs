/*
 * Report reader that extends IOneDriveServiceReader with two operations: it passes a list's
 * files-and-folders report to a caller-supplied ProcessReportItemDelegate together with a scan
 * user context, and it returns the details of a site looked up by URL.
 */
using mireza.Migration.Core;
using mireza.Migration.Core.EnvironmentScan.SharePoint;
using static mireza.Migration.Core.OneDriveSharePoint.Delegates;

namespace mireza.Migration.SharePoint.EnvironmentScan
{
    public interface ISharePointReportServiceReader : IOneDriveServiceReader
    {
        void ProcessFilesFoldersReport(InternalSharePointList library, ProcessReportItemDelegate processItem, SharePointScanProcessUserContext sharePointScanProcessUserContext);
        SharePointSiteDetail GetSiteDetails(string siteUrl);
    }
}
