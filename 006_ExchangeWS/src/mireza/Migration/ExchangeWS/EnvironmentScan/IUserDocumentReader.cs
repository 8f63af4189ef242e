/*
 * Contract for reading SharePoint report data: the reader extends the OneDrive reader, pages
 * through a library's items using the given batch size and an optional list position, passes each
 * item to a callback along with the scan context, and fetches a site's details.
 */
using mireza.Migration.Core;
using mireza.Migration.Core.EnvironmentScan.SharePoint;
using Microsoft.SharePoint.Client;


namespace mireza.Migration.ExchangeWS.EnvironmentScan
{
    public interface ISharePointReportServiceReader : IOneDriveServiceReader
    {
        void ProcessFilesFoldersReport(
                int sharePointBatchSizeExport,
                Migration.Core.InternalSharePointList library,
                ProcessReportItemDelegate processItem,
                SharePointScanProcessUserContext userContext,
                ListItemCollectionPosition itemPosition = null,
                int retryCount = 0
            );

        Core.SharePointSiteDetail GetSiteDetails(string siteUrl, int retryCount = 0);
    }

    public delegate bool ProcessReportItemDelegate(InternalSharePointList library, InternalSharePointItem reportItem, SharePointScanProcessUserContext context);
}
