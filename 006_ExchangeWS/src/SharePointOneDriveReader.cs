/*
 * Exposes OneDriveServiceReader through the SharePoint report interfaces by pure forwarding. The
 * constructor passes every argument to the base. ProcessFilesFoldersReport calls ScanLibrary with
 * the same arguments, including the default null position and zero lookup threshold, and
 * GetSiteDetails calls GetSiteDetail.
 */
using mireza.Migration.Core;
using mireza.Migration.Core.EnvironmentScan.SharePoint;
using mireza.Migration.ExchangeWS;
using mireza.Migration.ExchangeWS.EnvironmentScan;
using Microsoft.SharePoint.Client;

internal sealed class SharePointOneDriveReader : OneDriveServiceReader, ISharePointReportServiceReader,
    IOneDriveServiceReader
{
    public SharePointOneDriveReader(Configuration config, string userGuid, string mailbox,
        string materID, string dailyDate, bool isNextGen, string tenantAdminUrl, string refreshToken)
        : base(config, userGuid, mailbox, materID, dailyDate, isNextGen, tenantAdminUrl, refreshToken)
    {
    }

    public void ProcessFilesFoldersReport(int fileInfoVersion, InternalSharePointList spList,
        ProcessReportItemDelegate processReportItemDelegate,
        SharePointScanProcessUserContext context,
        ListItemCollectionPosition position = null,
        int viewLookupThreshold = 0)
    {
        ScanLibrary(fileInfoVersion, spList, processReportItemDelegate, context, position,
            viewLookupThreshold);
    }

    public SharePointSiteDetail GetSiteDetails(string url, int version = 0)
    {
        return GetSiteDetail(url, version);
    }
}
