/*
 * Read-write shape of an exported team site: import name, server-relative URL, site URL and name.
 */
namespace mireza.Migration.Core.OneDriveSharePoint.Interfaces
{
    public interface ISharePointTeamSiteExport
    {
        string UserImportName { get; set; }
        string ServerRelativeUrl { get; set; }
        string SiteUrl { get; set; }
        string Name { get; set; }
    }
}
