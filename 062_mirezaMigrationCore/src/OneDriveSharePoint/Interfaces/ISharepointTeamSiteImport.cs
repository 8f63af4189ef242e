/*
 * Read-only shape of a subsite to import: its URL and name.
 */
namespace mireza.Migration.Core.OneDriveSharePoint.Interfaces
{
    public interface ISharePointTeamSiteImport
    {
        string SubSiteUrl { get; }
        string Name { get; }
    }
}
