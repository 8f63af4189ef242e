using Dapper;
using mireza.Common;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace PoweredBy.DataAccess.DbManager.SqlServer
{
    public partial class DomainSqlDbManager
    {
        /// <summary>
        /// Drops the domain's database (named by the lower-cased domain) after closing its open
        /// sessions; a missing database is no error.
        /// </summary>
        public void DeleteDb(string domainName)
        {
            ThrowIf.Argument.IsEmpty(domainName, nameof(domainName));
            string databaseName = domainName.ToLowerInvariant();

            using (IDbConnection connection = new SqlConnection(_serverConnectionString))
            {
                connection.Open();
                if (!CheckDatabaseExists(databaseName, connection))
                {
                    return;
                }

                connection.Execute($"ALTER DATABASE [{databaseName}] SET SINGLE_USER WITH ROLLBACK IMMEDIATE; DROP DATABASE [{databaseName}];");
            }
        }

        public List<string> BackupAllDatabases(string backupDir)
        {
            return BackupDatabases(_serverConnectionString, GetDomainNames(_dbConnectionString), backupDir);
        }

        public void RestoreAllDatabases(List<string> databaseNames, string backupDir)
        {
            RestoreDatabases(_serverConnectionString, databaseNames, backupDir);
        }
    }
}
