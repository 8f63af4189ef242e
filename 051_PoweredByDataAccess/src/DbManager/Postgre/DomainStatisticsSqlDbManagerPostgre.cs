/*
 * Keeps one PostgreSQL statistics database per domain on the current schema. Each domain name maps
 * to a database name; the database is optionally created or backed up, then a combined migration
 * script from the application base directory is split and run piece by piece. Names backed up
 * during a batch run are kept in _backupDatabases, so RevertToPreviousVersion rolls back exactly
 * those. The installation path first sums a domain's archived migration durations with overlaps
 * merged, creates a missing database only when that sum is positive, and then records the sum as a
 * MigrationTime row.
 */
using mireza.Common;
using Dapper;
using Npgsql;
using PoweredBy.DataAccess.DbManager.Interfaces;
using PoweredBy.DataAccess.PostgreRepositories;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

namespace PoweredBy.DataAccess.DbManager.Postgre
{
    public class DomainStatisticsSqlDbManagerPostgre : BasePostgreDbManager, IDomainStatisticsSqlDbManager
    {
        private const string MIGRATION_SCRIPT_NAME = "PostgreDomainStatisticsTotalMigrationScript.sql";
        /// <summary>
        /// Databases backed up by EnsureDbUpToDate since the last batch run began; the batch
        /// methods clear it first, and RevertToPreviousVersion empties it after restoring.
        /// </summary>
        private readonly List<string> _backupDatabases = new List<string>();
        /// <summary>
        /// Runs through _connectionFactory.CreateConnection rather than a per-domain connection;
        /// each Archive row whose DestinationDomain matches gives one start and completion pair.
        /// </summary>
        private const string GET_OVERALL_MIGRATION_TIME_DOMAIN_SCRIPT = @"SELECT ""StartDate"", ""CompletedDate"" FROM ""Archive"" WHERE ""DestinationDomain""= @DomainName;";
        private const string INSERT_MIGRATION_TIME_SCRIPT = @"INSERT INTO ""MigrationTime"" (""Start"", ""End"") VALUES (@Start, @End);";

        public DomainStatisticsSqlDbManagerPostgre(string connectionString)
            : this(new PostgreConnectionFactory(connectionString))
        {
        }

        public DomainStatisticsSqlDbManagerPostgre(IConnectionFactory connectionFactory)
            : base(connectionFactory)
        {            
        }

        public void EnsureDbUpToDate(bool createIfNotExists = false, bool backUpDatabase = false)
        {
            // Clearing first means a later RevertToPreviousVersion restores only what this pass
            // backed up; the per-domain overload never clears the list.
            _backupDatabases.Clear();

            GetDomainNames().ForEach(domain =>
            {
                EnsureDbUpToDate(domain, createIfNotExists, backUpDatabase);
            });
        }

        /// <summary>
        /// Returns true only when this call created the database. A missing database with
        /// createIfNotExists false returns false before any script runs; an existing one returns
        /// false after the scripts ran, so every call re-runs the whole script against it.
        /// </summary>
        public bool EnsureDbUpToDate(string domainName, bool createIfNotExists = false, bool backUpDatabase = false)
        {
            ThrowIf.Argument.IsEmpty(domainName, "domainName");

            var wasDatabaseCreated = false;
            var databaseName = BaseDomainStatisticsRepositoryPostgre.GetDomainStatsDatabaseName(domainName);
            var baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            var dbSchemaSaver = BuildDbSchemaSaver(databaseName);

            if (!dbSchemaSaver.DatabaseExists())
            {
                if (createIfNotExists)
                {
                    dbSchemaSaver.CreateDatabase();
                    wasDatabaseCreated = true;
                }
                else
                {
                    return false;
                }
            }
            else if (backUpDatabase)
            {
                // Only a database that already existed is backed up; a freshly created one is
                // never backed up or recorded for revert.
                BackupDB(databaseName);
                _backupDatabases.Add(databaseName);
            }

            ReportProgress($"Applying scripts to database '{databaseName}'...");

            var totalScript = ReadScriptFromFile(Path.Combine(baseDirectory, MIGRATION_SCRIPT_NAME));

            // The builder parses the factory's connection string and only Database is replaced, so
            // server, credentials and options stay the same.
            var connectionString = new NpgsqlConnectionStringBuilder(_connectionFactory.ConnectionString);
            connectionString.Database = databaseName;
            var scripts = ParseTotalScript(totalScript);

            using (var connection = new NpgsqlConnection(connectionString.ConnectionString))
            {
                connection.Open();

                // Each parsed piece is sent as its own command, in order, on one connection; an
                // exception from a piece ends the loop with the earlier pieces already executed.
                foreach (var script in scripts)
                {                    
                    connection.Execute(script);
                }
            }

            mireza.Common.NpgsqlDataSourceCache.InvalidateDatabase(_connectionFactory.ConnectionString, databaseName);

            return wasDatabaseCreated;
        }

        public void UpdateDomainStatisticsDatabasesDuringInstallation()
		{
            UpdateDomainStatisticsDatabasesDuringInstallation(true);
		}

		public void UpdateDomainStatisticsDatabasesDuringInstallation(bool backUpDatabase)
		{
            _backupDatabases.Clear();

            var domainNames = GetDomainNames();

            foreach (var domain in domainNames)
            {
                bool createIfNotExists;
                long totalMigrationTime;

                using (var connection = _connectionFactory.CreateConnection())
                {
                    // Rows are sorted by StartDate because the merge in
                    // CalculateMigrationTimeBasedOnMigrationArchive relies on each entry starting
                    // no earlier than the ones already kept.
                    var archiveEntry = connection.Query<Models.ArchiveMigrationDurationsEntry>(GET_OVERALL_MIGRATION_TIME_DOMAIN_SCRIPT, new { DomainName = domain }).OrderBy(x => x.StartDate).ToList();

                    totalMigrationTime = CalculateMigrationTimeBasedOnMigrationArchive(archiveEntry);
                    // A domain with no archived migration time gets no new statistics database,
                    // but an existing one is still updated.
                    createIfNotExists = (totalMigrationTime > 0);
                }

                var wasDbCreated = EnsureDbUpToDate(domain, createIfNotExists, backUpDatabase);

                // The duration is written only into a database created just now, so running the
                // installation again does not add a second MigrationTime row.
                if (wasDbCreated && totalMigrationTime > 0)
                {
                    var connectionString = new NpgsqlConnectionStringBuilder(_connectionFactory.ConnectionString);
                    connectionString.Database = BaseDomainStatisticsRepositoryPostgre.GetDomainStatsDatabaseName(domain);
                    using (var connection = new NpgsqlConnection(connectionString.ConnectionString))
                    {
                        // Backdates the start so that End minus Start equals the merged duration;
                        // for example, 1,200,000 ms gives a 20-minute span ending now.
                        var startDate = DateTime.Now.AddMilliseconds(-totalMigrationTime);
                        var endDate = DateTime.Now;
                        connection.Execute(INSERT_MIGRATION_TIME_SCRIPT, new { Start = startDate, End = endDate });
                    }
                }
            }
		}

        /// <summary>
        /// Creates and updates only the statistics databases of domains with a positive merged
        /// duration, with no backup and no MigrationTime row; it leaves _backupDatabases as it is.
        /// </summary>
        public void MigrateArchiveMigrationTime()
		{
            var domainNames = GetDomainNames();

            foreach (var domain in domainNames)
            {                
                using (var connection = _connectionFactory.CreateConnection())
                {
                    var archiveEntry = connection.Query<Models.ArchiveMigrationDurationsEntry>(GET_OVERALL_MIGRATION_TIME_DOMAIN_SCRIPT, new { DomainName = domain }).OrderBy(x => x.StartDate).ToList();

					var totalMigrationTime = CalculateMigrationTimeBasedOnMigrationArchive(archiveEntry);
					var createIfNotExists = (totalMigrationTime > 0);

                    if (totalMigrationTime > 0)
                    {
                        EnsureDbUpToDate(domain, createIfNotExists, false);
                    }
                }
            }
        }

        public void RevertToPreviousVersion()
        {
            // Calls the base per-database overload for each name recorded in the last batch, then
            // empties the list, so a second call restores nothing.
            _backupDatabases.ForEach(RevertToPreviousVersion);
            _backupDatabases.Clear();
        }

        /// <summary>
        /// Backs up into backupDir only the statistics databases that exist and returns their
        /// names; pass that list and the same directory to RestoreAllDatabases. _backupDatabases is
        /// not touched.
        /// </summary>
        public List<string> BackupAllDatabases(string backupDir)
        {
            var backuped = new List<string>();

            foreach (var domain in GetDomainNames())
            {
                var databaseName = BaseDomainStatisticsRepositoryPostgre.GetDomainStatsDatabaseName(domain);
                if (BuildDbSchemaSaver(databaseName).DatabaseExists())
                {
                    BackupDB(databaseName, backupDir);
                    backuped.Add(databaseName);
                }
            }

            return backuped;
        }

        public void RestoreAllDatabases(List<string> databaseNames, string backupDir)
        {
            foreach (var databaseName in databaseNames)
                RevertToPreviousVersion(databaseName, backupDir);
        }

        public void DeleteDb(string domainName)
        {
            ThrowIf.Argument.IsEmpty(domainName, "domainName");

            var databaseName = BaseDomainStatisticsRepositoryPostgre.GetDomainStatsDatabaseName(domainName);
            BuildDbSchemaSaver(databaseName).RemoveDatabase(true);
        }
        /// <summary>
        /// Sums, in milliseconds, the time covered by the union of the intervals, so overlapping
        /// archive runs are not counted twice. An entry inside a kept interval is dropped; one
        /// starting after every kept end is kept whole; one that overlaps is trimmed to start at
        /// the latest end it overlaps, which changes the caller's entry object. Example: 0–10, 5–15
        /// and 20–25 minutes keep 0–10, 10–15 and 20–25, totalling 20 minutes or 1,200,000 ms. An
        /// exception while merging returns 0.
        /// </summary>
        private long CalculateMigrationTimeBasedOnMigrationArchive(List<Models.ArchiveMigrationDurationsEntry> archiveMigrationDurations)
		{
            var totalDuration = 0L;

            try
            {
                var combinedDates = new List<Models.ArchiveMigrationDurationsEntry>();

                foreach (var entry in archiveMigrationDurations)
                {
                    if (combinedDates.Count == 0)
                    {
                        combinedDates.Add(entry);
                    }
                    else if (!combinedDates.Any(a => (entry.StartDate >= a.StartDate && entry.CompletedDate <= a.CompletedDate)))
                    {
                        // Because entries are sorted, starting after the latest kept end means no
                        // overlap, so the entry is kept whole.
                        if (combinedDates.Max(x => x.CompletedDate) < entry.StartDate)
                        {
                            combinedDates.Add(entry);
                        }
                        else
                        {
                            var overlappingArchiveEntries = combinedDates.FindAll(e => entry.StartDate < e.CompletedDate);
                            foreach (var existingArchiveEntry in overlappingArchiveEntries.ToList())
                            {
                                if (entry.StartDate < existingArchiveEntry.CompletedDate)
                                {
                                    // Moves the start up to that interval's end, which cuts off
                                    // the overlapping part.
                                    entry.StartDate = entry.StartDate.Add(existingArchiveEntry.CompletedDate - entry.StartDate);
                                }

                                if (entry.StartDate > entry.CompletedDate)
                                {
                                    break;
                                }
                            }

                            // A zero or negative remainder is dropped, so time that is already
                            // covered is never counted again.
                            if (entry.StartDate < entry.CompletedDate)
                            {
                                combinedDates.Add(entry);
                            }
                        }
                    }
                }

                combinedDates.ForEach(c => { totalDuration += (long)(c.CompletedDate - c.StartDate).TotalMilliseconds; });
            }
            catch (Exception)
            {
            }

            return totalDuration;
        }
    }
}
