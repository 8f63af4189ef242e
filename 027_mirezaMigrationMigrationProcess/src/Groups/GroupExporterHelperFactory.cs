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
        // Google sources get an exporter only when the target is Google Workspace.
        case MigrationPlatformExport.GoogleAppsMigration:
          switch (configuration.MigrationPlatformImport)
          {
            case MigrationPlatformImport.GoogleApps:
              exporter = new GoogleGroupsExporterHelper(configuration);
              break;
          }
          break;
        // The four GroupWise editions share the GroupWise exporter, again only for a Google
        // Workspace target.
        case MigrationPlatformExport.GroupWise65:
        case MigrationPlatformExport.GroupWise70:
        case MigrationPlatformExport.GroupWise80:
        case MigrationPlatformExport.GroupWise2014:
          switch (configuration.MigrationPlatformImport)
          {
            case MigrationPlatformImport.GoogleApps:
              exporter = new GroupWiseGroupsExporterHelper(configuration);
              break;
          }
          break;
        // Exchange web services sources (Exchange, Office 365) get the O365 group exporter
        // whatever the target platform.
        default:
          if (PlatformVersionHelper.IsExchangeWSExportPlatform(configuration.MigrationPlatform))
          {
            exporter = new O365GroupExporterHelper(configuration);
          }
          break;
      }
      return exporter;
    }
  }
}
