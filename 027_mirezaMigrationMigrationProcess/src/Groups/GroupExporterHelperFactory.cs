using System;

using mireza.Migration.Core;
using mireza.Migration.Core.Groups;
using mireza.Migration.GroupWise;
using mireza.Migration.Google;
using mireza.Migration.SharePoint.O365Group;

namespace mireza.Migration.MigrationProcess.Groups
{
  /// <summary>
  /// Chooses the group exporter helper from the source platform and, for some sources, also the
  /// target platform.
  /// </summary>
  public class GroupExporterHelperFactory : IGroupExporterHelperFactory
  {
    public GroupExporterHelperFactory()
    {
    }

    public IGroupsExporterHelper BuildGroupsExporterHelper(Configuration configuration)
    {
      if (configuration == null) throw new ArgumentNullException("configuration");
      IGroupsExporterHelper exporter = null;
      // Returns null for any pair not listed here, so callers must handle a missing exporter.
      switch (configuration.MigrationPlatform)
      {
        // Google sources get an exporter only when the target is GoogleWorkspaces or
        // TransportFile.
        case MigrationPlatformExport.GoogleAppsMigration:
          switch (configuration.MigrationPlatformImport)
          {
            case MigrationPlatformImport.GoogleApps:
            case MigrationPlatformImport.TransportFile:
              exporter = new GoogleGroupsExporterHelper(configuration);
              break;
          }
          break;
        // These four sources share the GroupWise exporter, again only for GoogleWorkspaces or
        // TransportFile targets.
        case MigrationPlatformExport.GroupWise:
        case MigrationPlatformExport.Office365:
        case MigrationPlatformExport.ExchangeOnlineArchive:
        case MigrationPlatformExport.OfflineLoad:
          switch (configuration.MigrationPlatformImport)
          {
            case MigrationPlatformImport.GoogleApps:
            case MigrationPlatformImport.TransportFile:
              exporter = new GroupWiseGroupsExporterHelper(configuration);
              break;
          }
          break;
        // O365Group sources ignore the target platform.
        case MigrationPlatformExport.O365Group:
          exporter = new O365GroupExporterHelper(configuration);
          break;
      }
      return exporter;
    }
  }
}
