using System.Collections.Generic;
using System.Linq;
using mireza.Migration.Core;
using PoweredBy.DataAccess.Models;

namespace PoweredBy.Web.Helpers
{
    public partial class ConfigurationToConnectionHelper
    {
        /// <summary>
        /// One migration item per user configuration of the uploaded configuration (the portal's
        /// UserConfiguration -> MigrationItem map); none when the file has no users.
        /// </summary>
        private List<MigrationItem> GetAllMigrationItems()
        {
            return (_configuration.UserConfigurations ?? new List<UserConfiguration>())
                .Select(userConfiguration => _commonWebDependencies.Mapper.Map<UserConfiguration, MigrationItem>(userConfiguration))
                .ToList();
        }
    }
}
