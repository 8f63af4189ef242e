using Dapper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;

namespace PoweredBy.DataAccess.DbManager.SqlServer
{
    /// <summary>
    /// Backups into and restores from a folder the caller names (the server must be able to reach
    /// it), and progress messages for callers that follow a long run.
    /// </summary>
    public abstract partial class BaseSqlDbManager
    {
        public Action<string> OnProgress { get; set; }

        protected void ReportProgress(string message)
        {
            OnProgress?.Invoke(message);
        }

        protected static string GetBackupFilePath(string backupDir, string databaseName)
        {
            return Path.Combine(backupDir, $"{databaseName}.bak");
        }

        /// <summary>
        /// Backs up each existing database to backupDir\name.bak and returns the names backed up,
        /// the list RestoreDatabases takes back.
        /// </summary>
        protected List<string> BackupDatabases(string serverConnectionString, IEnumerable<string> databaseNames, string backupDir)
        {
            if (string.IsNullOrEmpty(backupDir))
            {
                throw new ArgumentNullException(nameof(backupDir));
            }

            var backedUp = new List<string>();
            using (IDbConnection connection = new SqlConnection(serverConnectionString))
            {
                connection.Open();
                foreach (string databaseName in databaseNames)
                {
                    if (!CheckDatabaseExists(databaseName, connection))
                    {
                        continue;
                    }

                    ReportProgress($"Backing up database {databaseName}");
                    connection.Execute($"BACKUP DATABASE [{databaseName}] TO DISK = @Path WITH FORMAT;",
                        new { Path = GetBackupFilePath(backupDir, databaseName) }, null, 15 * 60 * 1000);
                    backedUp.Add(databaseName);
                }
            }

            return backedUp;
        }

        /// <summary>
        /// Restores each named database from backupDir\name.bak; a database without a backup file
        /// there is left as it is.
        /// </summary>
        protected void RestoreDatabases(string serverConnectionString, IEnumerable<string> databaseNames, string backupDir)
        {
            if (databaseNames == null)
            {
                return;
            }

            using (IDbConnection connection = new SqlConnection(serverConnectionString))
            {
                connection.Open();
                foreach (string databaseName in databaseNames)
                {
                    string backupFile = GetBackupFilePath(backupDir, databaseName);
                    if (!FileExistsOnServer(connection, backupFile))
                    {
                        ReportProgress($"No backup of database {databaseName} in {backupDir}");
                        continue;
                    }

                    ReportProgress($"Restoring database {databaseName}");
                    bool exists = CheckDatabaseExists(databaseName, connection);
                    string script = (exists ? $"ALTER DATABASE [{databaseName}] SET SINGLE_USER WITH ROLLBACK IMMEDIATE;" : string.Empty)
                        + $" RESTORE DATABASE [{databaseName}] FROM DISK = @Path WITH REPLACE;"
                        + $" ALTER DATABASE [{databaseName}] SET MULTI_USER;";
                    connection.Execute(script, new { Path = backupFile }, null, 15 * 60 * 1000);
                }
            }
        }
    }
}
