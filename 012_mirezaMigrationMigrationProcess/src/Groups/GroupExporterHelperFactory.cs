/*
 * Picks the groups exporter helper that fits the configured export and import platforms. Google
 * export needs a Default or Google_Groups import to get a Google helper. Any of the four GroupWise
 * variants with the same imports gets a GroupWise helper. Exchange_WebServices gets the O365
 * helper whatever the import.
 */
using mireza.Migration.Core;
using mireza.Migration.Core.Groups;
using mireza.Migration.ExchangeWS.O365Group;
using mireza.Migration.Google;
using mireza.Migration.GroupWise;

namespace mireza.Migration.MigrationProcess.Groups {
  public static class GroupExporterHelperFactory {
    public static IGroupsExporterHelper BuildGroupsExporterHelper(Configuration configuration) {
      // A null configuration throws at once instead of failing later on a platform property.
      if( configuration == null ) {
				throw new System.ArgumentNullException("configuration");
			}
			// Stays null for every other combination, for example Google export with any other
			// import value, so callers must handle a null result.
			IGroupsExporterHelper groupsExporterHelper = null;

			if( configuration.MigrationPlatform == MigrationPlatformExport.Google) {
				if( configuration.MigrationPlatformImport == MigrationPlatformImport.Default || configuration.MigrationPlatformImport == MigrationPlatformImport.Google_Groups) {
					groupsExporterHelper = new GoogleGroupsExporterHelper(configuration);
				}
			} else if( configuration.MigrationPlatform == MigrationPlatformExport.GroupWise_Standard
					|| configuration.MigrationPlatform == MigrationPlatformExport.GroupWise_Enterprise
					|| configuration.MigrationPlatform == MigrationPlatformExport.GroupWise_126_Enterprise
					|| configuration.MigrationPlatform == MigrationPlatformExport.GroupWise_126_Standard) {
				if( configuration.MigrationPlatformImport == MigrationPlatformImport.Default
             || configuration.MigrationPlatformImport == MigrationPlatformImport.Google_Groups ) {
					groupsExporterHelper = new GroupWiseGroupsExporterHelper(configuration);
				}
      } else if (configuration.MigrationPlatform == MigrationPlatformExport.Exchange_WebServices) {
        groupsExporterHelper = new O365GroupExporterHelper(configuration);
			}
			return groupsExporterHelper;
		}
  }
}
