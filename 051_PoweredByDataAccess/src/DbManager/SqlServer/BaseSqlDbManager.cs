/*
 * Shared SQL Server helpers for the database managers. They back up a database into the server's
 * configured backup directory and restore it from there, check whether a database exists, split
 * migration scripts into batches, and switch AUTO_CLOSE off. Backup and restore both find the
 * folder through GetBackupFolder and use the file name <database>.bak, so a restore only finds
 * what BackupDB wrote under the same name. GetDomainNames collects domain names from decrypted
 * connection settings and from projects without connections. TurnOffAutoCloseOption then applies
 * the setting to those domains, their statistics databases, every configuration database and two
 * fixed names.
 */
using Dapper;
using Newtonsoft.Json.Linq;
using PoweredBy.Common.EncryptionManager;
using PoweredBy.DataAccess.Repositories;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace PoweredBy.DataAccess.DbManager.SqlServer
{
    public abstract partial class BaseSqlDbManager
    {
        /// <summary>
        /// Set to true once BackupDB has run on this instance; nothing here resets it to false.
        /// </summary>
        protected bool _backuped = false;

        protected BaseSqlDbManager()
        {
        }

        protected const string MASTER_DATABASE_NAME = "master";
        protected const string DESKTOP_DATABASE_NAME = "ZenroVo";
        protected const string GET_CONFIGURATIONS_SCRIPT = "SELECT [ID] FROM [dbo].[Configurations]";
        /// <summary>
        /// string.Format fills {0} with the database name. The IF EXISTS guard turns the ALTER into
        /// a no-op when no such database exists, so callers can pass names that may have no
        /// database.
        /// </summary>
        protected const string AUTO_CLOSE_OFF_SCRIPT = "IF EXISTS(SELECT * FROM sys.databases WHERE NAME = '{0}') ALTER DATABASE [{0}] SET AUTO_CLOSE OFF;";

        /// <summary>
        /// GROUP BY returns each destination connection id once, even when several projects use it.
        /// The inner join keeps only connections whose project row exists.
        /// </summary>
        protected const string GET_PROJECT_CONNECTIONS_SCRIPT = @"SELECT [PC].[DestinationConnectionId]
FROM ProjectConnections as [PC]
INNER JOIN Projects as [P] on [P].Id = [PC].ProjectId
GROUP BY [PC].DestinationConnectionId";

        protected const string GET_CONNECTION_DATA_SCRIPT = "SELECT [Settings] FROM [dbo].[PlatformConnections] WHERE [Id] = {0}";

        /// <summary>
        /// Returns the domains of projects that have a Configurations row but no ProjectConnections
        /// row; the LEFT JOIN with the IS NULL filter keeps exactly those projects.
        /// </summary>
        protected const string GET_PROJECT_DOMAINS_WITHOUT_RELATIONS_TO_CONNECTIONS_SCRIPT = @"SELECT [P].[Domain]
FROM Projects as [P]
INNER JOIN [Configurations] as [C] on [P].Id =[C].ProjectId 
LEFT JOIN ProjectConnections as [PC] on [P].Id = [PC].ProjectId
WHERE [PC].ProjectId IS NULL";

        /// <summary>
        /// Restores databaseName from &lt;backup folder&gt;&lt;separator&gt;&lt;name&gt;.bak, but
        /// only when that file exists on the server; otherwise it does nothing and raises no error.
        /// SINGLE_USER WITH ROLLBACK IMMEDIATE disconnects other sessions so RESTORE can get
        /// exclusive access, and MULTI_USER reopens the database afterwards.
        /// </summary>
        protected static void RevertToPreviousVersion(string serverConnectionString, string databaseName)
        {
            using (IDbConnection connection = new SqlConnection(serverConnectionString))
            {
                string backupPath = GetBackupFolder(connection);
                // Path.DirectorySeparatorChar comes from the machine running this code, while the
                // path itself is resolved on the SQL Server host.
                if (FileExistsOnServer(connection, $@"{backupPath}{Path.DirectorySeparatorChar}{databaseName}.bak"))
                {
                    string revertToPreviousVersionScript = $@"
ALTER DATABASE [{databaseName}] SET SINGLE_USER WITH ROLLBACK IMMEDIATE
RESTORE DATABASE [{databaseName}] FROM DISK = '{backupPath}{Path.DirectorySeparatorChar}{databaseName}.bak'
ALTER DATABASE [{databaseName}] SET MULTI_USER";
                    // Dapper's fourth argument is the command timeout in seconds; 15 * 60 * 1000
                    // gives 900000, so a long restore is not cut off by the default timeout.
                    connection.Execute(revertToPreviousVersionScript, null, null, 15 * 60 * 1000);
                }
            }
        }

        /// <summary>
        /// Writes a full backup to &lt;backup folder&gt;&lt;separator&gt;&lt;name&gt;.bak. WITH
        /// FORMAT overwrites the existing media, so each call replaces the previous backup of that
        /// database and only the latest one can be restored.
        /// </summary>
        protected void BackupDB(string databaseName, IDbConnection connection)
        {
            string backupPath = GetBackupFolder(connection);
            string backupDbScript = $@"
BACKUP DATABASE [{databaseName}]
    TO DISK = '{backupPath}{Path.DirectorySeparatorChar}{databaseName}.bak' 
    WITH FORMAT;";

            connection.Execute(backupDbScript, null, null, 15 * 60 * 1000);
            _backuped = true;
        }

        protected static string GetBackupFolder(IDbConnection connection)
        {
            string backupFolderScript = @"
DECLARE @path NVARCHAR(4000) 
EXEC master.dbo.xp_instance_regread 
    N'HKEY_LOCAL_MACHINE', 
    N'Software\Microsoft\MSSQLServer\MSSQLServer',N'BackupDirectory', 
    @path OUTPUT,  
    'no_output' 
    SELECT @PATH
";

            return connection.ExecuteScalar<string>(backupFolderScript);
        }

        private static bool FileExistsOnServer(IDbConnection connection, string filePath)
        {
            // Checks the path on the server machine, where the backup folder lives.
            string fileExistsScript = @"
DECLARE @exists INT
EXEC master.dbo.xp_fileexist @filePath, @exists OUTPUT
SELECT @exists";

            // xp_fileexist writes 1 into @exists when the file exists; any other value counts as
            // absent.
            return connection.ExecuteScalar<int>(fileExistsScript, new { filePath }) == 1;
        }

        /// <summary>
        /// Looks for an exact name match in sys.databases. The CASE expression is cast to BIT so
        /// Dapper maps the single value straight to bool.
        /// </summary>
        protected static bool CheckDatabaseExists(string databaseName, IDbConnection connection)
        {
            string exitsDbScript = @"
SELECT CAST(
CASE WHEN EXISTS(SELECT database_id FROM sys.databases WHERE Name = @databaseName) THEN 1 ELSE 0 END
AS BIT)";

            return connection.ExecuteScalar<bool>(exitsDbScript, new { databaseName });
        }

        /// <summary>
        /// Splits on GO in any letter case, since Execute cannot run the GO batch separator itself.
        /// The \b anchors leave words such as GOTO alone. Example: "A\nGO\nB" gives "A\n" and
        /// "\nB". Empty pieces are dropped, but pieces containing only whitespace are kept.
        /// </summary>
        protected string[] ParseSqlBatch(string script)
        {
            return Regex.Split(script, @"\bGO\b", RegexOptions.IgnoreCase)
                .Where(b => !string.IsNullOrEmpty(b))
                .ToArray();
        }

        /// <summary>
        /// Takes the name after the first "CREATE DATABASE [" and replaces every bracketed
        /// occurrence of it with [database]. Example: "CREATE DATABASE [Tmpl]; USE [Tmpl]" with
        /// database "X" becomes "CREATE DATABASE [X]; USE [X]". A script without CREATE DATABASE
        /// comes back unchanged.
        /// </summary>
        protected static string SetDbNameFromConnectionString(string originalScript, string database)
        {
            Regex rgx = new Regex(@"(?<=CREATE DATABASE \[).+(?=\].*)", RegexOptions.IgnoreCase);
            MatchCollection matchCollection = rgx.Matches(originalScript);
            if (matchCollection.Count == 0)
            {
                return originalScript;
            }
            string nameOfdb = matchCollection[0].Value;

            return originalScript.Replace($"[{nameOfdb}]", $"[{database}]");
        }

        /// <summary>
        /// GetDomainNames opens its own connections; this single connection runs every ALTER.
        /// Order: domain databases, then their statistics databases, then one database per
        /// configuration Guid, then the desktop database and mainDatabase.
        /// </summary>
        protected static void TurnOffAutoCloseOption(string connectionString, string mainDatabase)
        {
            using (IDbConnection connection = new SqlConnection(connectionString))
            {
                List<string> domains = GetDomainNames(connectionString);
                domains.ForEach(domain =>
                {
                    TurnOffAutoCloseOption(connection, domain);
                });

                domains.ForEach(domain =>
                {
                    TurnOffAutoCloseOption(connection, BaseDomainStatisticsRepository.GetDomainStatsDatabaseName(domain));
                });

                // Configuration ids are read from the default catalog of connectionString, so that
                // database must hold the Configurations table.
                connection.Query<Guid>(GET_CONFIGURATIONS_SCRIPT).ToList().ForEach(id =>
                {
                    TurnOffAutoCloseOption(connection, id.ToString());
                });

                TurnOffAutoCloseOption(connection, DESKTOP_DATABASE_NAME);
                TurnOffAutoCloseOption(connection, mainDatabase);
            }
        }

        /// <summary>
        /// The name is put into the script text, because ALTER DATABASE cannot take its database
        /// name as a parameter.
        /// </summary>
        protected static void TurnOffAutoCloseOption(IDbConnection connection, string databaseName)
        {
            connection.Execute(string.Format(AUTO_CLOSE_OFF_SCRIPT, databaseName));
        }

        /// <summary>
        /// OpenText reads the whole file as UTF-8 text.
        /// </summary>
        protected string ReadScriptFromFile(string fileName)
        {
            FileInfo name = new FileInfo(fileName);
            return name.OpenText().ReadToEnd();
        }
        /// <summary>
        /// Builds a case-insensitive set from two sources: BaseDomainName in each destination
        /// connection's decrypted Settings JSON, and the Domain column of configured projects that
        /// have no connections. Null or empty names are skipped.
        /// </summary>
        protected static List<string> GetDomainNames(string connectionString)
        {
            ConnectionEncryption connectionEncrypter = new ConnectionEncryption();
            HashSet<string> domains = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            List<int> destinationIds;
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                destinationIds = connection.Query<int>(GET_PROJECT_CONNECTIONS_SCRIPT).ToList();
            }

            foreach (int destinationId in destinationIds)
            {
                // Opens a new connection for each destination id.
                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    string connectionData = connection.ExecuteScalar<string>(string.Format(GET_CONNECTION_DATA_SCRIPT, destinationId));
                    // Connections with no Settings value are skipped, not treated as errors.
                    if (string.IsNullOrEmpty(connectionData))
                    {
                        continue;
                    }

                    string domain = ExtractDomainName(connectionData);

                    if (!string.IsNullOrEmpty(domain))
                        domains.Add(domain);
                }
            }

            List<string> domainsWithoutRelationToConnections;
            using (IDbConnection conn = new SqlConnection(connectionString))
            {
                domainsWithoutRelationToConnections = conn.Query<string>(GET_PROJECT_DOMAINS_WITHOUT_RELATIONS_TO_CONNECTIONS_SCRIPT).ToList();
            }

            foreach (string domain in domainsWithoutRelationToConnections)
            {
                if (!string.IsNullOrEmpty(domain))
                    domains.Add(domain);
            }

            // The set has already merged names that differ only in case, so lowercasing here adds
            // no duplicates. Example: "Shop.com" and "shop.com" come back as one "shop.com".
            return domains.Select(domain => domain.ToLower()).ToList();

            // Returns an empty string when decryption or JSON parsing throws, or when
            // BaseDomainName is missing (the indexer then gives null and ToString throws). The
            // catch swallows the error and the caller skips the empty name.
            string ExtractDomainName(string connectionData)
            {
                string domain = string.Empty;
                try
                {
                    JObject jObject = JObject.Parse(connectionEncrypter.Decrypt(connectionData));
                    domain = jObject["BaseDomainName"].ToString();
                }
                catch
                {
                    /* do nothing */
                }
                return domain;
            }
        }

        /// <summary>
        /// Returns the id of each Configurations row; other code uses each id's string form as a
        /// database name.
        /// </summary>
        protected static List<Guid> GetConfigurationIds(string connectionString)
        {
            using (IDbConnection connection = new SqlConnection(connectionString))
            {
                return connection.Query<Guid>(GET_CONFIGURATIONS_SCRIPT).ToList();
            }
        }
    }
}
