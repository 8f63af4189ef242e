/*
 * Keeps one statistics database per domain in step with a migration script. For each domain name
 * it checks the database over a master-catalog connection, then creates it, backs it up or skips
 * it as the flags say, and runs the batches of a script file from the application directory
 * against it. Databases backed up during a run are recorded so RevertToPreviousVersion can roll
 * each one back. During installation it also works out a domain's total archive migration time
 * from Archive rows, merging overlapping intervals, and stores it in a newly created database.
 * DeleteDb ends a domain database's sessions and drops it.
 */
using PoweredBy.DataAccess.DbManager.Interfaces;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using Dapper;

namespace PoweredBy.DataAccess.DbManager.SqlServer
{
    public partial class DomainStatisticsSqlDbManager : BaseSqlDbManager, IDomainStatisticsSqlDbManager
    {
        /// <summary>
        /// Resolved against the application's base directory and applied by the single-domain
        /// EnsureDbUpToDate to each domain database it reaches.
        /// </summary>
        private const string MIGRATION_SCRIPT_NAME = "DomainStatisticsTotalMigrationScript.sql";

        /// <summary>
        /// The supplied connection string with its catalog switched to the master database; used to
        /// check, create, back up, revert and drop databases.
        /// </summary>
        private readonly string _serverConnectionString;
        /// <summary>
        /// The connection string as supplied; used to read domain names and Archive rows, and
        /// switched to a domain database with ChangeDatabase before the script runs.
        /// </summary>
        private readonly string _dbConnectionString;

        /// <summary>
        /// Names of databases backed up in the current run. The single-domain EnsureDbUpToDate
        /// fills it, RevertToPreviousVersion reads and empties it, and the two all-domain update
        /// methods clear it first.
        /// </summary>
        private readonly List<string> _backupDatabases = new List<string>();

        public DomainStatisticsSqlDbManager(IConnectionFactory connectionFactory)
            : this(connectionFactory.ConnectionString)
        {
        }

        public DomainStatisticsSqlDbManager(string connectionString)
        {
            var builder = new SqlConnectionStringBuilder(connectionString) { InitialCatalog = MASTER_DATABASE_NAME };
            _serverConnectionString = builder.ConnectionString;
            _dbConnectionString = connectionString;
        }

        /// <summary>
        /// The database name goes inside brackets; simple recovery and auto-close off are set right
        /// after creation.
        /// </summary>
        private const string CREATE_DATABASE_SCRIPT = "CREATE DATABASE [{0}]; ALTER DATABASE [{0}] SET RECOVERY SIMPLE; ALTER DATABASE [{0}] SET AUTO_CLOSE OFF;";
        private const string DELETE_DATABASE_SCRIPT = "IF EXISTS(SELECT * FROM SYS.DATABASES WHERE NAME = '{0}') DROP DATABASE [{0}]";
        /// <summary>
        /// Builds one KILL statement for each session attached to the named database and runs them,
        /// so a following DROP is not blocked by open connections.
        /// </summary>
        private const string KILL_SESSIONS = "DECLARE @KillSessions VARCHAR(8000) = ''; SELECT @KillSessions = @KillSessions + 'KILL ' + CONVERT(VARCHAR(5), session_id) + ';' FROM sys.dm_exec_sessions WHERE database_id  = db_id('{0}'); IF (@KillSessions IS NOT NULL AND @KillSessions != '') BEGIN EXEC(@KillSessions); END";

        private const string GET_OVERALL_MIGRATION_TIME_DOMAIN_SCRIPT = @"
        SELECT [StartDate], [CompletedDate]
        FROM[dbo].[Archive]
        WHERE[DestinationDomain]= @DomainName";

        private const string INSERT_MIGRATION_TIME_SCRIPT = @"
	    INSERT [dbo].[MigrationTime] ([Start], [End])
	    VALUES (@Start, @End)";


        /// <summary>
        /// Runs the per-domain update for every name GetDomainNames returns. The backup list is
        /// reset first, so a later revert only touches this run's backups.
        /// </summary>
        public void EnsureDbUpToDate(bool createIfNotExists = false, bool backUpDatabase = false)
        {
            _backupDatabases.Clear();
            
            var domains = GetDomainNames(_dbConnectionString);
            
            using (new SqlConnection(_dbConnectionString))
            {
                domains.ForEach(domain => EnsureDbUpToDate(domain, createIfNotExists, backUpDatabase));
            }
        }

        /// <summary>
        /// Returns true only when this call created the database. When the database is missing and
        /// createIfNotExists is false it returns false without running the script. An existing
        /// database is backed up first when backUpDatabase is set.
        /// </summary>
        public bool EnsureDbUpToDate(string domainName, bool createIfNotExists = false, bool backUpDatabase = false)
        {
            var domainCreated = false;

            string databaseName = BaseDomainStatisticsRepository.GetDomainStatsDatabaseName(domainName);
            string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;

            using (IDbConnection connection = new SqlConnection(_serverConnectionString))
            {
                connection.Open();
                if (!CheckDatabaseExists(databaseName, connection))
                {
                    if (createIfNotExists)
                    {
                        connection.Execute(string.Format(CREATE_DATABASE_SCRIPT, databaseName));
                        domainCreated = true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else if (backUpDatabase)
                {
                    BackupDB(databaseName, connection);
                    _backupDatabases.Add(databaseName);
                }
            }

            var migrationFileName = Path.Combine(baseDirectory, MIGRATION_SCRIPT_NAME);
            var migrationScript = ReadScriptFromFile(migrationFileName);

            var queries = ParseSqlBatch(migrationScript);

            using (IDbConnection connection = new SqlConnection(_dbConnectionString))
            {
                connection.Open();
                // Replaces the stored catalog with the domain database, so the script batches run
                // inside that database.
                connection.ChangeDatabase(databaseName);
                // Batches run in the order ParseSqlBatch returns them; an exception from any batch
                // stops the remaining ones and propagates to the caller.
                queries.ToList().ForEach(query => connection.Execute(query));
            }

            return domainCreated;
        }
        /// <summary>
        /// For each domain, a positive archive migration time decides whether a missing statistics
        /// database is created. When this call created it, one MigrationTime row is written whose
        /// span equals that total.
        /// </summary>
        public void UpdateDomainStatisticsDatabasesDuringInstallation(bool backUpDatabase)
        {
            _backupDatabases.Clear();
            var domainNames = GetDomainNames(_dbConnectionString);
            foreach (var domainName in domainNames)
            {
                long totalDuration;
                bool databaseExists;
                using (IDbConnection connection = new SqlConnection(_dbConnectionString))
                {
                    // Rows are sorted by StartDate because the merge in
                    // CalculateMigrationTimeBasedOnMigrationArchive trims each entry against
                    // intervals that started earlier.
                    List<ArchiveMigrationDurationsEntry> allDurations = connection.Query<ArchiveMigrationDurationsEntry>(GET_OVERALL_MIGRATION_TIME_DOMAIN_SCRIPT, new { DomainName = domainName }).OrderBy(x => x.StartDate).ToList();
                    totalDuration = CalculateMigrationTimeBasedOnMigrationArchive(allDurations);
                    // The positive-total test becomes the create flag for EnsureDbUpToDate, so
                    // domains with no archived migration time get no new database.
                    databaseExists = totalDuration > 0;
                }
                var result = EnsureDbUpToDate(domainName, databaseExists, backUpDatabase);
                if (result && totalDuration > 0)
                {
                    SqlConnectionStringBuilder migrationTimeDbToBackUpConnectionStringBuilder = new SqlConnectionStringBuilder(_dbConnectionString);
                    migrationTimeDbToBackUpConnectionStringBuilder.InitialCatalog = BaseDomainStatisticsRepository.GetDomainStatsDatabaseName(domainName);
                    using (IDbConnection connection = new SqlConnection(migrationTimeDbToBackUpConnectionStringBuilder.ConnectionString))
                    {
                        // Start is backdated by the total in milliseconds. For example, a total of
                        // 90000 gives a row spanning the last 90 seconds.
                        connection.Execute(INSERT_MIGRATION_TIME_SCRIPT, new { Start = DateTime.Now.AddMilliseconds(-totalDuration), End = DateTime.Now });
                    }
                }

            }
        }

        /// <summary>
        /// Creates and updates the statistics database for each domain whose archive rows give a
        /// positive total, and skips domains whose total is zero. The backup list is neither
        /// cleared nor reverted here.
        /// </summary>
        public void MigrateArchiveMigrationTime()
        {
            var domainNames = GetDomainNames(_dbConnectionString);
            foreach (var domainName in domainNames)
            {
                using (IDbConnection connection = new SqlConnection(_dbConnectionString))
                {
                    List<ArchiveMigrationDurationsEntry> allDurations = connection.Query<ArchiveMigrationDurationsEntry>(GET_OVERALL_MIGRATION_TIME_DOMAIN_SCRIPT, new { DomainName = domainName }).OrderBy(x => x.StartDate).ToList();
                    long durationTime = CalculateMigrationTimeBasedOnMigrationArchive(allDurations);
                    if (durationTime > 0)
                    {
                        EnsureDbUpToDate(domainName, true);
                    }
                }
            }
        }

        /// <summary>
        /// Reverts each database backed up since the last clear over the master-catalog connection,
        /// then empties the list so a second call does nothing.
        /// </summary>
        public void RevertToPreviousVersion()
        {
            _backupDatabases.ForEach(backupedDatabase => RevertToPreviousVersion(_serverConnectionString, backupedDatabase));
            _backupDatabases.Clear();
        }

        public void DeleteDb(string domainName)
        {
            string databaseName = BaseDomainStatisticsRepository.GetDomainStatsDatabaseName(domainName);
            var script = new StringBuilder();
            // The KILL statements come before the drop in one batch, so the database has no
            // sessions when DROP runs. The drop is skipped if the database is already gone.
            script.AppendFormat(KILL_SESSIONS, databaseName);
            script.AppendLine();
            script.AppendFormat(DELETE_DATABASE_SCRIPT, databaseName);

            using (IDbConnection connection = new SqlConnection(_serverConnectionString))
            {
                connection.Open();
                connection.Execute(script.ToString());
                connection.Close();
            }
        }

        /// <summary>
        /// Sums interval lengths in milliseconds after removing time counted twice. It expects
        /// entries in StartDate order and moves StartDate forward on entries it trims, which
        /// changes the caller's objects. An empty list gives 0. Any exception is swallowed and the
        /// total reached so far is returned, which is 0 if it fails before the summing step.
        /// </summary>
        private long CalculateMigrationTimeBasedOnMigrationArchive(List<ArchiveMigrationDurationsEntry> archiveMigrationDurations)
        {
            var totalDuration = 0L;
            try
            {
                var validMigrationDurations = new List<ArchiveMigrationDurationsEntry>();
                foreach (var entry in archiveMigrationDurations)
                {
                    if (validMigrationDurations.Count == 0)
                    {
                        validMigrationDurations.Add(entry);
                        continue;
                    }
                    bool isEntryDuplicated;
                    // An entry lying fully inside a kept interval adds no time and is skipped; for
                    // example, 10:05–10:25 inside 10:00–10:30.
                    isEntryDuplicated = validMigrationDurations.Any(b => entry.StartDate >= b.StartDate && entry.CompletedDate <= b.CompletedDate);
                    if (!isEntryDuplicated)
                    {
                        var max = validMigrationDurations.Max(b => b.CompletedDate);
                        // An entry that starts after every kept interval has ended cannot overlap
                        // them, so it is kept as is.
                        if (max < entry.StartDate)
                        {
                            validMigrationDurations.Add(entry);
                        }
                        else
                        {
                            var overlaps = validMigrationDurations.FindAll(b => entry.StartDate < b.CompletedDate).ToList();
                            foreach (var item in overlaps)
                            {
                                if (entry.StartDate < item.CompletedDate)
                                {
                                    // Sets StartDate to the overlapping interval's end, cutting
                                    // off the shared part. For example, with 10:00–10:30 kept, an
                                    // entry of 10:20–10:50 becomes 10:30–10:50, and the total is
                                    // 30 + 20 = 50 minutes.
                                    entry.StartDate = entry.StartDate.Add(item.CompletedDate - entry.StartDate);
                                }
                                if (entry.StartDate > entry.CompletedDate)
                                {
                                    break;
                                }
                            }
                            // Entries trimmed to zero or negative length are dropped.
                            if (entry.StartDate < entry.CompletedDate)
                            {
                                validMigrationDurations.Add(entry);
                            }
                        }
                    }
                }
                validMigrationDurations.ForEach(uniqueEntry => totalDuration = totalDuration + (long)(uniqueEntry.CompletedDate - uniqueEntry.StartDate).TotalMilliseconds);
            }
            catch (Exception)
            {

            }

            return totalDuration;
        }
    }
}
