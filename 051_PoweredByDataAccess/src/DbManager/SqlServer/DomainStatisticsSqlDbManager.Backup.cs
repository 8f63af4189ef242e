using PoweredBy.DataAccess.Repositories;
using System.Collections.Generic;
using System.Linq;

namespace PoweredBy.DataAccess.DbManager.SqlServer
{
    public partial class DomainStatisticsSqlDbManager
    {
        public void UpdateDomainStatisticsDatabasesDuringInstallation()
        {
            UpdateDomainStatisticsDatabasesDuringInstallation(true);
        }

        public List<string> BackupAllDatabases(string backupDir)
        {
            return BackupDatabases(_serverConnectionString,
                GetDomainNames(_dbConnectionString).Select(BaseDomainStatisticsRepository.GetDomainStatsDatabaseName),
                backupDir);
        }

        public void RestoreAllDatabases(List<string> databaseNames, string backupDir)
        {
            RestoreDatabases(_serverConnectionString, databaseNames, backupDir);
        }
    }
}
