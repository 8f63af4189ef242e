/*
 * Report-oriented reader built on OneDriveServiceReader. The constructor fills the base with the
 * export admin name, password, domain and SharePoint admin URL from the configuration, plus the
 * request and auth URLs. Both methods delegate straight to base members, one streaming report
 * items for a library and one fetching a site's admins and title.
 */
using System.Security.Cryptography;
using global::mireza.Migration.Core;
using global::mireza.Migration.Core.EnvironmentScan.SharePoint;
using static global::mireza.Migration.Core.OneDriveSharePoint.Delegates;
using global::mireza.Migration.Core.OneDriveSharePoint.Interfaces;
using global::mireza.Migration.SharePoint;
using global::mireza.Migration.SharePoint.EnvironmentScan;

internal sealed class SharePointReportServiceReader : OneDriveServiceReader, ISharePointReportServiceReader, IOneDriveServiceReader
{
	public SharePointReportServiceReader(Configuration config, string requestUrl, string authUrl, ISharePointAdminService sps) : base(config, sps, config.ExchangeWsAdminNameExport, config.ExchangeWsAdminPasswordExport, config.ExchangeWsDomainNameExport, config.SharePointAdminUrlExport, false, requestUrl, authUrl) { }

	public void ProcessFilesFoldersReport(InternalSharePointList library, ProcessReportItemDelegate processReportItem, SharePointScanProcessUserContext ctx)
	{
		GetFilesFoldersReport(library, processReportItem, ctx);
	}
	public SharePointSiteDetail GetSiteDetails(string siteUrl)
	{
		return GetSiteAdminsSiteTitle(siteUrl);
	}
}
