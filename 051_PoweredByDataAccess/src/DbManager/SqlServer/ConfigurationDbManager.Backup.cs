using System.Collections.Generic;
using System.Linq;

namespace PoweredBy.DataAccess.DbManager.SqlServer
{
    public partial class ConfigurationDbManager
    {
        public List<string> BackupAllDatabases(string backupDir)
        {
            return BackupDatabases(_serverConnectionString, GetConfigurationIds(_dbConnectionString).Select(id => id.ToString()), backupDir);
        }

        public void RestoreAllDatabases(List<string> databaseNames, string backupDir)
        {
            RestoreDatabases(_serverConnectionString, databaseNames, backupDir);
        }
    }
}
