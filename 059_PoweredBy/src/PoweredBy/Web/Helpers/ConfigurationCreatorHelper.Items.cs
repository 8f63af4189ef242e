using System.Collections.Generic;
using System.Linq;
using PoweredBy.DataAccess.Models;

namespace PoweredBy.Web.Helpers
{
    public partial class ConfigurationCreatorHelper
    {
        /// <summary>
        /// The users listed in the uploaded configuration file, as the new configuration's
        /// migration items (the portal's UserConfiguration to MigrationItem map).
        /// </summary>
        private List<MigrationItem> ExtractMigrationItemsFromConfigData()
        {
            var userConfigurations = _config?.UserConfigurations;
            if ( userConfigurations == null || userConfigurations.Count == 0 )
            {
                return new List<MigrationItem>();
            }

            return userConfigurations.Select( user => _dependencies.Mapper.Map<mireza.Migration.Core.UserConfiguration, MigrationItem>( user ) ).ToList();
        }
    }
}
