/*
 * Provides shared SQL Server maintenance steps for database managers: backing up to the server's
 * backup folder and restoring from the same file, checking existence, splitting scripts into GO
 * batches, renaming the CREATE DATABASE target, and turning AUTO_CLOSE off. Backup and restore use
 * one path: the backup folder read from the server, then the database name with a .bak suffix. A
 * restore therefore finds a file only after a backup under that name. GetDomainNames gathers
 * domains from project connection settings and from projects without connections.
 * TurnOffAutoCloseOption applies the setting to those domains, their statistics databases, every
 * configuration database and two fixed databases.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Dapper;
using System.Linq;
using System.Text.RegularExpressions;
using System.IO;
using PoweredBy.DataAccess.Repositories;
using Newtonsoft.Json.Linq;
using PoweredBy.Common.EncryptionManager;

namespace PoweredBy.DataAccess.DbManger
{
    public abstract class BaseSqlDbManager
    {
        /// <summary>
        /// Tells us whether database was backed up.
        /// </summary>
        protected bool _backuped =  false;

        protected const string MASTER_DATABASE_NAME = "master";
        protected const string DESKTOP_DATABASE_NAME = "ZenroVo";
        /// <summary>
        /// Configuration IDs are GUIDs, and elsewhere in this code each ID's string form is also
        /// used as a database name.
        /// </summary>
        protected const string GET_CONFIGURATIONS_SCRIPT = "SELECT [ID] FROM [dbo].[Configurations]";
        /// <summary>
        /// The {0} placeholder is filled twice with the database name, and the IF EXISTS guard
        /// makes the statement do nothing for a name that has no database.
        /// </summary>
        protected const string AUTO_CLOSE_OFF_SCRIPT = "IF EXISTS(SELECT * FROM sys.databases WHERE NAME = '{0}') ALTER DATABASE [{0}] SET AUTO_CLOSE OFF;";
        /// <summary>
        /// Returns the destination connection IDs used by at least one existing project, and GROUP
        /// BY returns each ID once.
        /// </summary>
        protected const string GET_PROJECT_CONNECTIONS_SCRIPT = @"SELECT [PC].[DestinationConnectionId]
FROM ProjectConnections as [PC]
INNER JOIN Projects as [P] on [P].Id = [PC].ProjectId
GROUP BY [PC].DestinationConnectionId";
        /// <summary>
        /// {0} is filled with an integer connection ID, and GetDomainNames decrypts the returned
        /// Settings value and parses it as JSON.
        /// </summary>
        protected const string GET_CONNECTION_DATA_SCRIPT = "SELECT [Settings] FROM [dbo].[PlatformConnections] WHERE [Id] = {0}";
        /// <summary>
        /// Selects domains of projects that have a configuration but no ProjectConnections row; the
        /// LEFT JOIN with IS NULL keeps only the unmatched projects.
        /// </summary>
        protected const string GET_PROJECT_DOMAINS_WITHOUT_RELATIONS_TO_CONNECTIONS_SCRIPT = @"SELECT [P].[Domain]
FROM Projects as [P]
INNER JOIN [Configurations] as [C] on [P].Id =[C].ProjectId 
LEFT JOIN ProjectConnections as [PC] on [P].Id = [PC].ProjectId
WHERE [PC].ProjectId IS NULL";

        /// <summary>
        /// Restores databaseName from the .bak file that BackupDB writes, and does nothing when
        /// xp_fileexist reports no such file on the server. SINGLE_USER WITH ROLLBACK IMMEDIATE
        /// rolls back other sessions so RESTORE can get exclusive access, and MULTI_USER reopens
        /// the database afterwards.
        /// </summary>
        protected static void RevertToPreviousVersion(string serverConnectionString, string databaseName)
        {
            using (IDbConnection connection = new SqlConnection(serverConnectionString))
            {
                string backupFolder = GetBackupFolder(connection);
                if (BackupFileExists(connection, $"{backupFolder}{Path.DirectorySeparatorChar}{databaseName}.bak"))
                {
                    string query = $@"
ALTER DATABASE [{databaseName}] SET SINGLE_USER WITH ROLLBACK IMMEDIATE
RESTORE DATABASE [{databaseName}] FROM DISK = '{backupFolder}{Path.DirectorySeparatorChar}{databaseName}.bak'
ALTER DATABASE [{databaseName}] SET MULTI_USER";

                    // The fourth argument is Dapper's command timeout in seconds, set high so a
                    // long restore is not cut off.
                    connection.Execute(query, null, null, 900_000);
                }
            }
        }
        /// <summary>
        /// Writes a full backup to &lt;backup folder&gt;&lt;separator&gt;&lt;name&gt;.bak on the
        /// server, the exact path RevertToPreviousVersion checks later. WITH FORMAT overwrites
        /// earlier backup media at that path, so only the latest backup of each name remains.
        /// </summary>
        protected void BackupDB(string databaseName, IDbConnection connection)
        {
            string backupFolder = GetBackupFolder(connection);
            string backupScript = $@"
BACKUP DATABASE [{databaseName}]
    TO DISK = '{backupFolder}{Path.DirectorySeparatorChar}{databaseName}.bak' 
    WITH FORMAT;";
            connection.Execute(backupScript, null, null, 900_000);
            // Reached only after the BACKUP statement returns without an exception.
            _backuped = true;
        }
        /// <summary>
        /// Reads the instance's default backup directory from the server's registry through
        /// xp_instance_regread, so the path belongs to the database server's file system.
        /// </summary>
        protected static string GetBackupFolder(IDbConnection connection)
        {
            string script = @"
DECLARE @path NVARCHAR(4000) 
EXEC master.dbo.xp_instance_regread 
    N'HKEY_LOCAL_MACHINE', 
    N'Software\Microsoft\MSSQLServer\MSSQLServer',N'BackupDirectory', 
    @path OUTPUT,  
    'no_output' 
    SELECT @PATH
";
            string backupFolder = connection.ExecuteScalar<string>(script);
            return backupFolder;
        }
        /// <summary>
        /// Checks for the file on the database server's own file system.
        /// </summary>
        private static bool BackupFileExists(IDbConnection connection, string path)
        {
            string script = @"
DECLARE @exists INT
EXEC master.dbo.xp_fileexist @path, @exists OUTPUT
SELECT @exists";
            // xp_fileexist sets @exists to 1 for an existing file, and every other value is
            // treated as absent.
            return connection.ExecuteScalar<int>(script, new { path }) == 1;
        }
        protected static bool CheckDatabaseExists(string databaseName, IDbConnection connection)
        {
            var query = @"
SELECT CAST(
CASE WHEN EXISTS(SELECT database_id FROM sys.databases WHERE Name = @databaseName) THEN 1 ELSE 0 END
AS BIT)";
            var exists = connection.ExecuteScalar<bool>(query, new { databaseName });
            return exists;
        }
        /// <summary>
        /// Splits on GO as a whole word in any letter case, so "go" splits a batch but "ago" does
        /// not. Empty pieces are dropped and whitespace-only pieces are kept, so "A\nGO\nB" yields
        /// "A\n" and "\nB".
        /// </summary>
        protected string[] ParseSqlBatch(string script)
        {
            return Regex.Split(script, @"\bGO\b", RegexOptions.IgnoreCase).Where(b => !string.IsNullOrEmpty(b)).ToArray();
        }
        /// <summary>
        /// Takes the name from the first CREATE DATABASE [name] match and replaces every bracketed
        /// occurrence of it, so later USE statements follow. For "CREATE DATABASE [Old]\nUSE [Old]"
        /// with database "New", both become [New]. A script with no match is returned unchanged.
        /// </summary>
        protected static string SetDbNameFromConnectionString(string originalScript, string database)
        {
            var regex = new Regex(@"(?<=CREATE DATABASE \[).+(?=\].*)", RegexOptions.IgnoreCase);
            var matches = regex.Matches(originalScript);
            if (matches.Count == 0)
            {
                return originalScript;
            }
            string dbNameToReplace = matches[0].Value;
            return originalScript.Replace($"[{dbNameToReplace}]", $"[{database}]");
        }
        protected static void TurnOffAutoCloseOption(string connectionString, string mainDatabase)
        {
            using (IDbConnection connection = new SqlConnection(connectionString))
            {
                // Databases named after collected domains may not exist, and the IF EXISTS guard
                // in the script skips those.
                var stringList = GetDomainNames(connectionString);
                stringList.ForEach((domain) => TurnOffAutoCloseOption(connection, domain));
                stringList.ForEach((domain) => TurnOffAutoCloseOption(connection, BaseDomainStatisticsRepository.GetDomainStatsDatabaseName(domain)));

                // Configuration databases are named by the string form of their GUID ID.
                connection.Query<Guid>(GET_CONFIGURATIONS_SCRIPT).ToList().ForEach((id) => TurnOffAutoCloseOption(connection, id.ToString()));
                TurnOffAutoCloseOption(connection, DESKTOP_DATABASE_NAME);
                TurnOffAutoCloseOption(connection, mainDatabase);
            }
        }
        protected static void TurnOffAutoCloseOption(IDbConnection connection, string databaseName)
        {
            connection.Execute(string.Format(AUTO_CLOSE_OFF_SCRIPT, databaseName));
        }
        protected string ReadScriptFromFile(string fileName)
        {
            FileInfo fi = new FileInfo(fileName);
            return fi.OpenText().ReadToEnd();
        }

        /// <summary>
        /// Returns domain names from two sources: decrypted settings of the connections used by
        /// projects, and the domains of projects without connections. A connection whose settings
        /// are empty, fail to decrypt or parse, or lack BaseDomainName is skipped instead of
        /// failing the whole call.
        /// </summary>
        protected static List<string> GetDomainNames(string connectionString)
        {
            var connectionEncrypter = new ConnectionEncryption();
            string ExtractDomainName(string connectionData)
            {
                var decrypted = string.Empty;
                try
                {
                    var json = JObject.Parse(connectionEncrypter.Decrypt(connectionData, null));
                    // A missing BaseDomainName key gives null, so ToString throws here, and the
                    // catch leaves the empty string that the caller skips.
                    decrypted = (json["BaseDomainName"]).ToString();
                }
                catch
                {
                    // Fail nicely
                }

                return decrypted;
            }
            // OrdinalIgnoreCase makes "Alpha" and "ALPHA" count as one domain, and the casing
            // added first is kept.
            var result = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            List<int> connectionIdList;
            using (var db = new SqlConnection(connectionString))
            {

                connectionIdList = db.Query<int>(GET_PROJECT_CONNECTIONS_SCRIPT).ToList();
            }

            foreach (var id in connectionIdList)
            {
                using (var db = new SqlConnection(connectionString))
                {
                    var connectionData = db.ExecuteScalar<string>(string.Format(GET_CONNECTION_DATA_SCRIPT, id));
                    if (string.IsNullOrEmpty(connectionData))
                    {
                        continue;
                    }

                    var baseDomain = ExtractDomainName(connectionData);
                    if (string.IsNullOrEmpty(baseDomain))
                    {
                        continue;
                    }

                    result.Add(baseDomain);
                }
            }
            List<string> domainsWithoutRelations;
            using (var db = new SqlConnection(connectionString))
            {
                domainsWithoutRelations = db.Query<string>(GET_PROJECT_DOMAINS_WITHOUT_RELATIONS_TO_CONNECTIONS_SCRIPT).ToList();
            }
            foreach (var domain in domainsWithoutRelations)
            {
                if (string.IsNullOrEmpty(domain))
                {
                    continue;
                }
                result.Add(domain);
            }

            return result.ToList();
        }

        protected static List<Guid> GetConfigurationIds(string connectionString)
        {
            using (var db = new SqlConnection(connectionString))
            {
                return db.Query<Guid>(GET_CONFIGURATIONS_SCRIPT).ToList();
            }
        }
    }
}
