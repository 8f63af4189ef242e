/*
 * Checks that the on-premises SharePoint source runs the platform version the configuration
 * expects before handing setup to the shared export reader. It also exposes the report and
 * site-detail calls that environment scans use. SetUp has to succeed before the inherited reading
 * methods are used, because the base setup runs only after both version checks pass.
 */
using System;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.EnvironmentScan.SharePoint;
using mireza.Migration.Core.OneDriveSharePoint;
using static mireza.Migration.Core.OneDriveSharePoint.Delegates;
using mireza.Migration.Core.OneDriveSharePoint.Interfaces;
using mireza.Migration.SharePoint;
using mireza.Migration.SharePoint.Common;
using mireza.Migration.SharePoint.EnvironmentScan;
using NLog;
using Resources = mireza.Migration.SharePoint.Common.Resources;

internal sealed class OnPremiseSharePointReader : OneDriveExportReader, ISharePointReportServiceReader, IOneDriveServiceReader
{
    /// <summary>
    /// Passes the configured on-premises export admin name, password and domain to the base, along
    /// with the per-user credentials.
    /// </summary>
    public OnPremiseSharePointReader(Configuration configuration
        , string userName, string password
        , ISharePointAdminService sharePointAdminService) : base(configuration, sharePointAdminService, configuration.SharePointOnPremiseAdminNameExport, configuration.SharePointOnPremiseAdminPasswordExport, configuration.SharePointOnPremiseDomainNameExport, userName, password)
    {

    }

    public override void SetUp(bool useCsomRead, IOneDriveConfig config, bool v = false)
    {
        var configResolver = new ConfigurationResolver(_configuration, true, false);
        var restClient = new OneDriveRestClient(configResolver);
        // Reads a version string from a response header of the configured team site URL. An empty
        // or whitespace result leaves plat null, which leads to the determination error below.
        var version =
            restClient.FetchRequestHeader(_configuration
                .SharePointOnPremiseTeamSiteUrlExport, 0);

        MigrationPlatformExport? plat = null;
        if (!string.IsNullOrWhiteSpace(version))
        {
            // System.Version throws on text that is not a dotted number, so a malformed header
            // fails here rather than at the null check.
            plat = OneDriveHelper.GetSharePointVersion(new System.Version(version));
        }

        if (!plat.HasValue)
        {
            throw new SharePointExporterException(Resources.Version_Determination_Error);
        }

        if (!plat.Equals(_configuration.MigrationPlatform))
        {
            throw new SharePointExporterException(string.Format(Resources.Version_Error, plat, _configuration.MigrationPlatform));
        }

        // The base setup is reached only when the detected platform equals the configured one;
        // otherwise one of the two exceptions above stops setup first.
        base.SetUp(useCsomRead, config, v);
    }

    public void ProcessFilesFoldersReport(InternalSharePointList list,
        ProcessReportItemDelegate processReportItem,
        SharePointScanProcessUserContext context)
    {
        GetFilesFoldersReport(list, processReportItem, context);
    }

    public SharePointSiteDetail GetSiteDetails(string siteUrl)
    {
        return GetSiteAdminsSiteTitle(_config.AuthenticateUrl, 0);
    }
}
