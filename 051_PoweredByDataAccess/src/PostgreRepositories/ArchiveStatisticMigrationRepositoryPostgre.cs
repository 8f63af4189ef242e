/*
 * Copies one configuration's live migration statistics into archive tables in PostgreSQL and reads
 * those archives back, using Dapper and the query helpers inherited from
 * BaseQueryRepositoryPostgre. CreateArchive inserts an archive row and then, inside a transaction,
 * copies four statistics tables under the new archive id, building each INSERT from the columns
 * the live rows actually carry. The read side returns archives by configuration, project or id,
 * and GetArchiveMigration builds a filtered, sorted, paged per-user view plus counters from one
 * multi-statement batch. A second group writes, pages, counts and prunes per-item results in
 * ItemResultsArchive, and the paging and counting methods share AppendFilters so they apply the
 * same conditions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using MelveVia.Grpc.Common.Models;
using mireza.Common;
using mireza.Common.Extensions;
using mireza.Migration.Core;
using Dapper;
using Npgsql;
using PoweredBy.Common.Models;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Models.Paged;
using PoweredBy.DataAccess.Models.Postgre;
using PoweredBy.DataAccess.Repositories.Interfaces;

namespace PoweredBy.DataAccess.PostgreRepositories
{
    /// <summary>
    /// Repository for archived statistics; every database call goes either through the inherited
    /// helpers or through connections from _connectionFactory.
    /// </summary>
    public class ArchiveStatisticMigrationRepositoryPostgre : BaseQueryRepositoryPostgre, IArchiveStatisticMigrationRepository
    {
        /// <summary>
        /// Names of database functions, passed by name to the inherited helpers, so each must match
        /// a function that exists in the database.
        /// </summary>
        private const string INSERT_ARCHIVE_SP = "InsertArchive";
        private const string GET_BY_PROJECT_ID_SP = "GetArchivesByProjectId";
        private const string GET_OVERALL_MIGRATION_TIME_FOR_PROJECT_SP = "GetOverallMigrationTimeForProject";
        private const string GET_ARCHIVE_SP = "GetArchive";
        private const string GET_PAGED_ARCHIVES_SP = "GetPagedArchives";

        #region Tables names
        /// <summary>
        /// Quoted in the generated SQL, and quoted PostgreSQL identifiers are case-sensitive, so
        /// these must match the archive table names exactly.
        /// </summary>
        private const string TOTAL_STATISTICS_ARCHIVE_TABLE = "TotalStatisticsArchive";
        private const string USER_STATISTICS_ARCHIVE_TABLE = "UserStatisticsArchive";
        private const string MULTIPLE_SOURCE_USER_STATISTICS_ARCHIVE_TABLE = "MultipleSourceUserStatisticsArchive";
        /// <summary>
        /// A function name rather than a table, used by GetParallelStatistics.
        /// </summary>
        private const string GET_ARCHIVE_PARALLEL_STATISTICS = "GetArchiveParallelStatistics";
        private const string PARALLEL_STATISTICS_ARCHIVE_TABLE = "ParallelStatisticsArchive";
        /// <summary>
        /// Function name used by DeleteArchivesForConfiguration.
        /// </summary>
        private const string DELETE_ARCHIVES_FOR_CONFIGURATION = "DeleteArchivesForConfiguration";
        #endregion

        /// <summary>
        /// Both dependencies are handed to the base class, which exposes them as _connectionFactory
        /// and _retryExecuter used throughout this class.
        /// </summary>
        public ArchiveStatisticMigrationRepositoryPostgre(IConnectionFactory connectionFactory, IRetryExecuter retryExecuter)
            : base(connectionFactory, retryExecuter)
        { }

        /// <summary>
        /// Creates one archive and fills its statistics tables, returning the new archive id on
        /// success or -1 with the exception message if any step throws. The archive row is inserted
        /// first because every copied statistics row needs its id as ArchiveId.
        /// </summary>
        public ActionResult<int> CreateArchive(ArchiveEntry entry)
        {
            try
            {
                // The same object is passed to the query builder and to ExecuteScalar, so its
                // property names are the parameter names of the insert function call.
                var param = new
                {
                    @ConfigurationId = entry.ConfigurationId,
                    @StartDate = entry.StartDate,
                    @CompletedDate = entry.CompletedDate,
                    @SourcePlatform = entry.SourcePlatform,
                    @DestinationPlatform = entry.DestinationPlatform,
                    @DestinationDomain = entry.DestinationDomain,
                    @SerializedArchiveSummaryData = entry.SerializedArchiveSummaryData
                };

                var archiveId = 0;
                using (IDbConnection conn = _connectionFactory.CreateConnection())
                {
                    conn.Open();
                    // The four statistics inserts pass this transaction, so they are kept only if
                    // Commit is reached; disposing an uncommitted ADO.NET transaction rolls it
                    // back.
                    using (IDbTransaction transaction = conn.BeginTransaction())
                    {
                        var createArchiveQuery = QueryToExecuteFunctionWithReturnedValue(INSERT_ARCHIVE_SP, param);
                        // The scalar returned by the insert function is taken as the new archive
                        // id and stamped on every copied row by the read helpers below.
                        archiveId = conn.ExecuteScalar<int>(createArchiveQuery, param);

                        // The configuration id as a string is passed to the read helpers as their
                        // database argument, so the live statistics are read per configuration
                        // rather than through the connection opened above.
                        var configurationId = entry.ConfigurationId.ToString();

                        // Insert into TotalStatisticsArchive
                        var totalStatistics = ReadTotalStatistics(configurationId, archiveId);
                        // TotalStatistics is a single row, so it is written with one Execute call
                        // instead of a list.
                        if (totalStatistics is not null)
                        {
                            var totalInsertQuery = BuildInsertQuery(TOTAL_STATISTICS_ARCHIVE_TABLE, totalStatistics);
                            conn.Execute(totalInsertQuery, totalStatistics, transaction);
                        }

                        // Insert into UserStatisticsArchive
                        var userStatistics = ReadUserStatistics(configurationId, archiveId);
                        if (!userStatistics.IsNullOrEmpty())
                        {
                            // The column list comes from the first row only; all rows come from
                            // the same SELECT * and have had the same keys removed, so they share
                            // it. Dapper runs the statement once for each element of the list
                            // passed as parameters.
                            var userInsertQuery = BuildInsertQuery(USER_STATISTICS_ARCHIVE_TABLE, userStatistics.FirstOrDefault());
                            conn.Execute(userInsertQuery, userStatistics, transaction);
                        }

                        // Insert into MultipleSourceUserStatisticsArchive
                        var multiSourceAccountUserStatistics = ReadMultiSourceAccountUserStatistics(configurationId, archiveId);
                        if (!multiSourceAccountUserStatistics.IsNullOrEmpty())
                        {
                            var multiSourceUserInsertQuery = BuildInsertQuery(MULTIPLE_SOURCE_USER_STATISTICS_ARCHIVE_TABLE, multiSourceAccountUserStatistics.FirstOrDefault());
                            conn.Execute(multiSourceUserInsertQuery, multiSourceAccountUserStatistics, transaction);
                        }

                        // Insert into ParallelStatisticsArchive
                        var parallelStatistics = ReadParallelStatistics(configurationId, archiveId);
                        if (!parallelStatistics.IsNullOrEmpty())
                        {
                            var parallelInsertQuery = BuildInsertQuery(PARALLEL_STATISTICS_ARCHIVE_TABLE, parallelStatistics.FirstOrDefault());
                            conn.Execute(parallelInsertQuery, parallelStatistics, transaction);
                        }

                        // Reached only after every table that had rows was written.
                        transaction.Commit();
                    }
                }

                return new ActionResult<int>
                {
                    Status = new Status() { Success = true },
                    Value = archiveId
                };
            }
            catch (Exception ex)
            {
                // Failure result: Success is false, Message carries the exception text and Value
                // is -1, which a caller can tell apart from a real id.
                return new ActionResult<int>
                {
                    Status = new Status
                    {
                        Message = ex.Message,
                        Success = false
                    },
                    Value = -1
                };
            }

            // Exact, case-sensitive match; only this column is cast to jsonb in BuildInsertQuery.
            static bool IsLinkParserStatsColumn(string columnName)
                => string.Equals(columnName, nameof(UserStatisticEntry.LinkParserStats), StringComparison.Ordinal);

            // Reads the single TotalStatistics row as a dynamic row and works on it through its
            // dictionary view so columns can be removed and added by name. Id and the two folder
            // failure columns are dropped so they are not written to the archive table, and
            // ArchiveId is added.
            IDictionary<string, object> ReadTotalStatistics(string database, int archiveId)
            {
                var query = "SELECT * FROM \"TotalStatistics\";";
                var result = (IDictionary<string, object>)ExecuteQuerySingle<dynamic>(query, database: database);

                // Remove specific keys if they exist
                if (result.ContainsKey(nameof(TotalStatisticEntry.Id)))
                {
                    result.Remove(nameof(TotalStatisticEntry.Id));
                }
                if (result.ContainsKey(nameof(TotalStatisticEntry.FolderImportFailure)))
                {
                    result.Remove(nameof(TotalStatisticEntry.FolderImportFailure));
                }
                if (result.ContainsKey(nameof(TotalStatisticEntry.FolderExportFailure)))
                {
                    result.Remove(nameof(TotalStatisticEntry.FolderExportFailure));
                }

                // Add the ArchiveId
                result[nameof(TotalStatisticEntry.ArchiveId)] = archiveId;

                return result;
            }

            // Reads every UserStatistics row, drops the four calendar counters and SizeExported
            // from each and stamps ArchiveId on each. An empty table gives an empty list, which
            // CreateArchive skips.
            IList<IDictionary<string, object>> ReadUserStatistics(string database, int archiveId)
            {
                var query = "SELECT * FROM \"UserStatistics\";";
                var result = ExecuteQuery<dynamic>(query, database: database)
                    .Select(row => (IDictionary<string, object>)row)
                    .ToList();

                // Applied to each row in place, so the list returned holds the trimmed
                // dictionaries.
                result?.ForEach(result =>
                {
                    // Remove unwanted keys
                    if (result.ContainsKey(nameof(UserStatisticEntry.CalendarExportFailure)))
                    {
                        result.Remove(nameof(UserStatisticEntry.CalendarExportFailure));
                    }
                    if (result.ContainsKey(nameof(UserStatisticEntry.CalendarExportSuccess)))
                    {
                        result.Remove(nameof(UserStatisticEntry.CalendarExportSuccess));
                    }
                    if (result.ContainsKey(nameof(UserStatisticEntry.CalendarImportFailure)))
                    {
                        result.Remove(nameof(UserStatisticEntry.CalendarImportFailure));
                    }
                    if (result.ContainsKey(nameof(UserStatisticEntry.CalendarImportSuccess)))
                    {
                        result.Remove(nameof(UserStatisticEntry.CalendarImportSuccess));
                    }
                    if (result.ContainsKey(nameof(UserStatisticEntry.SizeExported)))
                    {
                        result.Remove(nameof(UserStatisticEntry.SizeExported));
                    }

                    // Add the ArchiveId
                    result[nameof(UserStatisticEntry.ArchiveId)] = archiveId;
                });

                return result;
            }

            // Reads MultipleSourceAccountUserStatistics for MultipleSourceUserStatisticsArchive,
            // dropping the same five columns as the user statistics plus UniqueId,
            // MigrateItemsInParallel and ContactSyncToken. Key names come from UserStatisticEntry
            // even though the rows come from a different table.
            IList<IDictionary<string, object>> ReadMultiSourceAccountUserStatistics(string database, int archiveId)
            {
                var query = "SELECT * FROM \"MultipleSourceAccountUserStatistics\";";

                var result = ExecuteQuery<dynamic>(query, database: database)
                    .Select(row => (IDictionary<string, object>)row)
                    .ToList();

                result?.ForEach(result =>
                {
                    // Remove unwanted keys
                    if (result.ContainsKey(nameof(UserStatisticEntry.CalendarExportFailure)))
                    {
                        result.Remove(nameof(UserStatisticEntry.CalendarExportFailure));
                    }
                    if (result.ContainsKey(nameof(UserStatisticEntry.CalendarExportSuccess)))
                    {
                        result.Remove(nameof(UserStatisticEntry.CalendarExportSuccess));
                    }
                    if (result.ContainsKey(nameof(UserStatisticEntry.CalendarImportFailure)))
                    {
                        result.Remove(nameof(UserStatisticEntry.CalendarImportFailure));
                    }
                    if (result.ContainsKey(nameof(UserStatisticEntry.CalendarImportSuccess)))
                    {
                        result.Remove(nameof(UserStatisticEntry.CalendarImportSuccess));
                    }
                    if (result.ContainsKey(nameof(UserStatisticEntry.SizeExported)))
                    {
                        result.Remove(nameof(UserStatisticEntry.SizeExported));
                    }
                    if (result.ContainsKey(nameof(UserStatisticEntry.UniqueId)))
                    {
                        result.Remove(nameof(UserStatisticEntry.UniqueId));
                    }
                    if (result.ContainsKey(nameof(UserStatisticEntry.MigrateItemsInParallel)))
                    {
                        result.Remove(nameof(UserStatisticEntry.MigrateItemsInParallel));
                    }
                    if (result.ContainsKey(nameof(UserStatisticEntry.ContactSyncToken)))
                    {
                        result.Remove(nameof(UserStatisticEntry.ContactSyncToken));
                    }

                    // Add the ArchiveId
                    result[nameof(UserStatisticEntry.ArchiveId)] = archiveId;
                });

                return result;
            }

            // Only Id is dropped here, so every other ParallelStatistics column is copied.
            IList<IDictionary<string, object>> ReadParallelStatistics(string database, int archiveId)
            {
                var query = "SELECT * FROM \"ParallelStatistics\";";

                var result = ExecuteQuery<dynamic>(query, database: database)
                    .Select(row => (IDictionary<string, object>)row)
                    .ToList();

                result?.ForEach(result =>
                {
                    // Remove unwanted keys
                    if (result.ContainsKey(nameof(ParallelStatsArchiveEntry.Id)))
                    {
                        result.Remove(nameof(ParallelStatsArchiveEntry.Id));
                    }

                    // Add the ArchiveId
                    result[nameof(UserStatisticEntry.ArchiveId)] = archiveId;
                });

                return result;
            }

            // Builds a parameterised INSERT whose columns and parameters are the dictionary keys
            // in the same order. Example: keys UserId, LinkParserStats, ArchiveId give INSERT INTO
            // "UserStatisticsArchive" ("UserId", "LinkParserStats", "ArchiveId") VALUES (@UserId,
            // @LinkParserStats::jsonb, @ArchiveId);
            string BuildInsertQuery(string tableName, IDictionary<string, object> values)
            {
                string columns = string.Join(", ", values.Keys.Select(key => $"\"{key}\""));
                string parameters = string.Join(", ", values.Keys.Select(key =>
                    IsLinkParserStatsColumn(key) ? $"@{key}::jsonb" : $"@{key}"));
                return $"INSERT INTO \"{tableName}\" ({columns}) VALUES ({parameters});";
            }
        }

        /// <summary>
        /// Latest means highest Id, not latest date; LIMIT 1 keeps only that row.
        /// </summary>
        public ArchiveEntry GetLatestArchive(Guid configurationId)
        {
            var query = "SELECT * FROM \"Archive\" WHERE \"ConfigurationId\" = @ConfigurationId ORDER BY \"Id\" DESC LIMIT 1;";
            var param = new { ConfigurationId = configurationId };
            return ExecuteQuerySingle<ArchiveEntry>(query, param);
        }

        public int GetArchiveCount(Guid configurationId)
        {
            var query = "SELECT COUNT(*) FROM \"Archive\" WHERE \"ConfigurationId\"= @ConfigurationId;";
            var param = new { ConfigurationId = configurationId };

            return ExecuteQuerySingle<int>(query, param);
        }

        /// <summary>
        /// Delegates to the database function and materialises its rows into a list.
        /// </summary>
        public List<ArchiveMigrationDurationsEntry> GetOverallMigrationTimeForProject(Guid projectId)
        {
            var parameters = new
            {
                ProjectId = projectId
            };
            var result = GetList<ArchiveMigrationDurationsEntry>(GET_OVERALL_MIGRATION_TIME_FOR_PROJECT_SP, parameters);

            return result.ToList();
        }

        /// <summary>
        /// Loads archived multi-source rows for several users in one query; the ids are sent as an
        /// array and matched with ANY.
        /// </summary>
        private List<UserStatisticEntry> GetMultipleSourceAccountDetailsArchive(int archiveId, IEnumerable<string> userIds)
        {
            var query = new StringBuilder();
            query.AppendLine("SELECT * FROM \"MultipleSourceUserStatisticsArchive\" WHERE \"ArchiveId\" = @ArchiveId AND \"UserId\" = ANY(@UserIds);");

            var result = ExecuteQuery<UserStatisticEntry>(query.ToString(), new { ArchiveId = archiveId, UserIds = userIds.ToArray() });
            return result.ToList();
        }

        /// <summary>
        /// Maps a caller's sort column to a UserStatistics property name ignoring case, so only
        /// names of real properties reach the ORDER BY. Example: "userid" becomes "UserId" if that
        /// property exists; an unknown name yields null and the sort is left out. Null or empty
        /// input is returned unchanged.
        /// </summary>
        private static string GetMatchingPropertyName(string columnName)
        {
            if (string.IsNullOrEmpty(columnName))
            {
                return columnName;
            }

            return typeof(UserStatistics).GetProperties()
                .FirstOrDefault(property => string.Compare(property.Name, columnName, StringComparison.InvariantCultureIgnoreCase) == 0)?.Name;
        }

        /// <summary>
        /// Builds a page of archived user statistics with counters. The archive and totals are read
        /// first, then one batch fills a temporary table with the filtered rows and returns five
        /// result sets, and finally each user on the page gets its multi-source details.
        /// </summary>
        public ArchiveMigrationEntry GetArchiveMigration(int archiveId, int pageSize, int pageNumber, string sortColumn, SortDirection sortDirection, string filter = null, List<MigrationState> states = null)
        {
            var archive = ExecuteQuerySingle<ArchiveEntry>("SELECT * FROM \"Archive\" WHERE \"Id\" = @ArchiveId;", new { ArchiveId = archiveId });
            var totalStatistic = ExecuteQuerySingle<TotalStatisticArchiveEntry>("SELECT * FROM \"TotalStatisticsArchive\" WHERE \"ArchiveId\" = @ArchiveId;", new { ArchiveId = archiveId });

            var result = new ArchiveMigrationEntry
            {
                Archive = archive,
                TotalStatistic = totalStatistic
            };

            StringBuilder query = new();
            // The temporary table holds the filtered rows once, so the filtered count and the page
            // are read from the same set.
            query.AppendLine("CREATE TEMPORARY TABLE user_statistics (\"UserId\" varchar, \"UserExportName\" varchar, \"ArchiveId\" int,\"TotalImportSuccess\" int,\"TotalExportSuccess\" int,\"TotalExportFailure\" int,\"TotalImportFailure\" int,\"Status\" varchar, \"State\" varchar, \"SlaveId\" varchar, \"SizeImported\" bigint, \"MigrateItemsInParallel\" boolean);");
            query.AppendLine("INSERT INTO user_statistics SELECT \"UserId\", \"UserExportName\", \"ArchiveId\",\"TotalImportSuccess\",\"TotalExportSuccess\",\"TotalExportFailure\",\"TotalImportFailure\",\"Status\",\"State\",\"SlaveId\", \"SizeImported\", \"MigrateItemsInParallel\"");
            // A null @Filter disables the condition; otherwise it is a case-insensitive substring
            // match on UserId, so "ANN" matches "joanna".
            query.AppendLine("FROM \"UserStatisticsArchive\" WHERE \"ArchiveId\" = @ArchiveId AND (@Filter IS NULL OR LOWER(\"UserId\") LIKE '%' || LOWER(@Filter) || '%')");

            // State names are written into the SQL as quoted literals using the enum's "G" name,
            // e.g. two states named A and B give AND "State" IN ('A','B'). Either branch ends the
            // INSERT with a semicolon.
            if (states != null && states.Count > 0)
                query.Append($" AND \"State\" IN ({string.Join(",", states.Select(b => "'" + b.ToString("G") + "'"))});");
            else
                query.Append(";");

            // Five result sets follow in a fixed order that the Read calls below depend on; Total,
            // Failed and Completed ignore the filter and states.
            query.AppendLine("SELECT COUNT(*) as \"TotalFiltered\" FROM user_statistics;");
            query.AppendLine("SELECT COUNT(*) as \"Total\" FROM \"UserStatisticsArchive\" WHERE \"ArchiveId\" = @ArchiveId;");
            query.AppendLine("SELECT COUNT(*) as \"Failed\" FROM \"UserStatisticsArchive\" WHERE \"ArchiveId\"= @ArchiveId AND \"State\" = 'Failed';");
            // Completed counts both Success and Warning states.
            query.AppendLine("SELECT COUNT(*) as \"Completed\" FROM \"UserStatisticsArchive\" WHERE \"ArchiveId\"=@ArchiveId AND (\"State\" = 'Success' OR \"State\" = 'Warning');");
            query.AppendLine("SELECT * FROM  user_statistics");

            var sortColumnName = GetMatchingPropertyName(sortColumn);

            if (!string.IsNullOrEmpty(sortColumnName))
            {
                // Only a name returned by GetMatchingPropertyName is placed into the SQL; any
                // direction other than Asc sorts descending.
                query.AppendLine(string.Format("ORDER BY \"{0}\" {1}", sortColumnName, sortDirection == SortDirection.Asc ? "ASC" : "DESC"));
            }

            // One-based paging: page 3 with size 20 gives OFFSET (3 - 1) * 20 = 40.
            query.AppendLine("LIMIT @PageSize OFFSET(@PageNumber - 1) * @PageSize;");
            // Temporary tables last for the whole database session, so dropping it here lets a
            // later CREATE on the same session succeed.
            query.AppendLine("DROP TABLE IF EXISTS user_statistics;");

            // A page number of 0 would give a negative offset, (0 - 1) * size, so it is treated as
            // page 1.
            if (pageNumber == 0)
                pageNumber = 1;

            // Each attempt opens its own connection and reassigns every result field, so a retry
            // does not mix values from a failed attempt.
            _retryExecuter.Execute(() =>
            {
                using var conn = _connectionFactory.CreateConnection();
                _retryExecuter.Execute(conn.Open, "Get archive migration - open database connection");
                using var multi = conn.QueryMultiple(query.ToString(), param: new { ArchiveId = archiveId, PageSize = pageSize, PageNumber = pageNumber, SortColumn = sortColumnName, Filter = filter }, commandType: CommandType.Text);
                // Read order must match the SELECT order of the batch: filtered count, total,
                // failed, completed, then the page rows.
                result.TotalFiltered = multi.Read<int>(true).Single();
                result.Total = multi.Read<int>(true).Single();
                result.Failed = multi.Read<int>(true).Single();
                result.Completed = multi.Read<int>(true).Single();
                result.Items = multi.Read<UserStatisticArchiveEntry>(true).ToList();

                // set default value here, to avoid nested calls to catch ToList exception
                if (result.TotalStatistic == null)
                {
                    result.TotalStatistic = new TotalStatisticArchiveEntry();
                }
            }, "Get archive migrations", false);

            // Only users on the current page are looked up, so the extra query grows with page
            // size, not archive size.
            var ids = result.Items.Select(x => x.UserId);
            if (ids.Any())
            {
                var multipleSourceAccounts = GetMultipleSourceAccountDetailsArchive(archiveId, ids);
                foreach (var item in result.Items)
                {
                    // Groups the single multi-source result in memory by UserId; users without
                    // rows get an empty list.
                    item.MultipleSourceAccountDetails = multipleSourceAccounts.Where(x => x.UserId == item.UserId)
                        .ToList();
                }
            }

            return result;
        }

        public IList<ArchiveEntry> GetAll(Guid configurationId)
        {
            var query = "SELECT * FROM \"Archive\" WHERE \"ConfigurationId\"=@ConfigurationId";
            var param = new { ConfigurationId = configurationId };

            return ExecuteQuery<ArchiveEntry>(query, param);
        }

        /// <summary>
        /// Delegates to the database function and copies its rows into a list.
        /// </summary>
        public IList<ArchiveEntry> GetByProjectId(Guid projectId)
        {
            var param = new
            {
                ProjectId = projectId
            };
            var archives = GetList<ArchiveEntry>(GET_BY_PROJECT_ID_SP, param);

            return archives.ToList();
        }

        public IList<UserStatisticArchiveEntry> GetUserStatistics(Guid configurationId, int archiveId)
        {
            var query = "SELECT * FROM \"UserStatisticsArchive\" WHERE \"ArchiveId\" = @ArchiveId";
            var param = new { ArchiveId = archiveId };

            return ExecuteQuery<UserStatisticArchiveEntry>(query, param).ToList();
        }

        public TotalStatisticArchiveEntry GetTotalStatistics(Guid configurationId, int archiveId)
        {
            var query = "SELECT * FROM \"TotalStatisticsArchive\" WHERE \"ArchiveId\" = @ArchiveId";
            var param = new { ArchiveId = archiveId };

            return ExecuteQuerySingle<TotalStatisticArchiveEntry>(query, param);
        }

        /// <summary>
        /// Deletes everything tied to one archive in one command: the child tables first, then the
        /// Archive row itself last.
        /// </summary>
        public void DeleteArchive(int archiveId)
        {
            StringBuilder query = new();
            query.AppendLine("DELETE FROM \"TotalStatisticsArchive\" WHERE \"ArchiveId\" = @ArchiveId;");
            query.AppendLine("DELETE FROM \"UserStatisticsArchive\" WHERE \"ArchiveId\" = @ArchiveId;");
            query.AppendLine("DELETE FROM \"MigrationResults\" WHERE \"ArchiveId\" = @ArchiveId;");
            query.AppendLine("DELETE FROM \"ParallelStatisticsArchive\" WHERE \"ArchiveId\" = @ArchiveId;");
            query.AppendLine("DELETE FROM \"MultipleSourceUserStatisticsArchive\" WHERE \"ArchiveId\" = @ArchiveId;");
            query.AppendLine("DELETE FROM \"Archive\" WHERE \"Id\" = @ArchiveId;");

            ExecuteQuery(query.ToString(), new { ArchiveId = archiveId });
        }

        /// <summary>
        /// Reads through the GetArchive function with both ids as arguments.
        /// </summary>
        public ArchiveEntry GetArchive(Guid configurationId, int archiveId)
        {
            var param = new
            {
                ConfigurationId = configurationId,
                ArchiveId = archiveId
            };

            return ExecuteSingleFunctionInternal<ArchiveEntry>(GET_ARCHIVE_SP, param);
        }

        /// <summary>
        /// Selects an explicit column list, including EditableLabel and ItemResultsArchived,
        /// instead of every column.
        /// </summary>
        public ArchiveEntry GetArchiveById(int archiveId)
        {
            var query = @"SELECT ""Id"",""ConfigurationId"",""StartDate"",""CompletedDate"",""SourcePlatform"",""DestinationPlatform"",""DestinationDomain"",
            ""SerializedArchiveSummaryData"",""EditableLabel"",""ItemResultsArchived""
	        FROM ""Archive"" WHERE ""Id"" = @ArchiveId;";
            var param = new { ArchiveId = archiveId };
            return ExecuteQuerySingle<ArchiveEntry>(query, param);
        }

        /// <summary>
        /// The function returns the page together with a total count, which are wrapped into an
        /// ArchivePagedEntry.
        /// </summary>
        public IPagedEntry<ArchiveEntry> GetPaged(Guid configurationId, int pageNumber, int pageSize)
        {
            var param = new { ConfigurationId = configurationId, PageNumber = pageNumber, PageSize = pageSize };
            var paginatedReturnValue = GetPagedResult<ArchiveEntry, int>(GET_PAGED_ARCHIVES_SP, param);

            ArchivePagedEntry result = new ArchivePagedEntry
            {
                Items = paginatedReturnValue.Data,
                TotalCount = paginatedReturnValue.TotalCount,
            };
            return result;
        }

        /// <summary>
        /// Updates editable label for specific archive
        /// </summary>
        public void UpdateLabel(int archiveId, string labelValue)
        {
            var query = "UPDATE \"Archive\" SET \"EditableLabel\"=@LabelValue WHERE \"Id\" = @ArchiveId;";
            ExecuteQuery(query, new { ArchiveId = archiveId, LabelValue = labelValue });
        }

        /// <summary>
        /// Gets parallel stats for archive
        /// </summary>
        public List<ParallelStatsArchiveEntry> GetParallelStatistics(int archiveId, List<string> userIds)
        {
            // An empty user list is rejected before any database work.
            ThrowIf.Argument.IsEmpty(userIds, nameof(userIds));
            // Each id is wrapped in ArrayStringPostgre, and the data source is obtained for that
            // type under the name ArrayString, so the ids are sent as an array of that type.
            var arrayIds = userIds.Select(id => new ArrayStringPostgre { Id = id });
            var schema = NpgsqlDataSourceCache.GetDataSource<ArrayStringPostgre>(_connectionFactory.ConnectionString, "ArrayString");
            var param = new { ArchiveId = archiveId, UserIds = arrayIds.ToArray() };

            var procedure = QueryToExecuteFunctionWithReturnedValue(GET_ARCHIVE_PARALLEL_STATISTICS, param);

            // The connection is opened from that data source rather than from _connectionFactory.
            using var conn = schema.OpenConnection();
            return conn.Query<ParallelStatsArchiveEntry>(procedure, param).ToList();
        }

        /// <summary>
        /// Deletes archives for the specific configuration
        /// </summary>
        public void DeleteArchivesForConfiguration(Guid configurationId)
        {
            var parameters = new { ConfigurationId = configurationId };

            ExecuteFunction(DELETE_ARCHIVES_FOR_CONFIGURATION, parameters);
        }

        #region Item Results Archive

        /// <summary>
        /// Gets paginated item results from archive
        /// </summary>
        public IList<ItemResultArchiveEntry> GetItemResults(int archiveId, int pageNumber, int pageSize, int? operation = null, string[] detailedTypes = null, string[] excludedDetailedTypes = null, int[] codes = null, string userId = null, string search = null, string sortColumn = null, SortDirection sortDirection = SortDirection.Desc)
        {
            // Valid column names for sorting
            var validColumns = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "Id", "ItemId", "UserId", "Operation", "DetailedType", "Code", "Reason", "Details", "ProcessedAt" };
            var query = new StringBuilder();
            query.Append("SELECT * FROM \"ItemResultsArchive\" WHERE \"ArchiveId\" = @ArchiveId");
            AppendFilters(query, operation, detailedTypes, excludedDetailedTypes, codes, userId, search);

            var direction = sortDirection == SortDirection.Asc ? "ASC" : "DESC";
            // Only a column in validColumns is placed into the SQL; otherwise rows sort by Id, and
            // the requested direction applies in both cases.
            if (!string.IsNullOrEmpty(sortColumn) && validColumns.Contains(sortColumn))
            {
                query.Append($" ORDER BY \"{sortColumn}\" {direction}");
            }
            else
            {
                query.Append($" ORDER BY \"Id\" {direction}");
            }

            // Zero-based paging, unlike GetArchiveMigration: page 0 is the first page, and page 2
            // with size 50 gives OFFSET 100.
            query.Append(" LIMIT @PageSize OFFSET @PageNumber * @PageSize;");

            var parameters = new
            {
                ArchiveId = archiveId,
                Operation = operation,
                DetailedTypes = detailedTypes,
                ExcludedDetailedTypes = excludedDetailedTypes,
                Codes = codes,
                UserId = userId,
                Search = !string.IsNullOrEmpty(search) ? $"%{search}%" : null,
                PageSize = pageSize,
                PageNumber = pageNumber
            };

            return ExecuteQuery<ItemResultArchiveEntry>(query.ToString(), parameters).ToList();
        }

        /// <summary>
        /// Gets count of item results in archive
        /// </summary>
        public int GetItemResultsCount(int archiveId, int? operation = null, string[] detailedTypes = null, string[] excludedDetailedTypes = null, int[] codes = null, string userId = null, string search = null)
        {
            // Uses the same AppendFilters conditions as GetItemResults, so the count matches the
            // rows that paging returns.
            var query = new StringBuilder();
            query.Append("SELECT COUNT(*) FROM \"ItemResultsArchive\" WHERE \"ArchiveId\" = @ArchiveId");
            AppendFilters(query, operation, detailedTypes, excludedDetailedTypes, codes, userId, search);
            query.Append(";");

            var parameters = new
            {
                ArchiveId = archiveId,
                Operation = operation,
                DetailedTypes = detailedTypes,
                ExcludedDetailedTypes = excludedDetailedTypes,
                Codes = codes,
                UserId = userId,
                Search = !string.IsNullOrEmpty(search) ? $"%{search}%" : null
            };

            return ExecuteQuerySingle<int>(query.ToString(), parameters);
        }

        /// <summary>
        /// Writes item results to archive storage
        /// </summary>
        public void WriteItemResultsToArchive(int archiveId, IList<ItemResultArchiveEntry> items)
        {
            // Null or empty input writes nothing.
            if (items == null || items.Count == 0)
            {
                return;
            }

            // Batch inserts for large datasets
            const int batchSize = 1000;
            // Items are sent in multi-row INSERTs of up to 1000 rows: 2500 items give three
            // statements of 1000, 1000 and 500 rows. Nine parameters per row make at most 9000 per
            // statement, well under PostgreSQL's 65535 bind-parameter limit.
            for (int i = 0; i < items.Count; i += batchSize)
            {
                var batch = items.Skip(i).Take(batchSize).ToList();

                // Build multi-row insert query
                var insertQuery = new StringBuilder();
                insertQuery.Append("INSERT INTO \"ItemResultsArchive\" (\"ArchiveId\", \"ItemId\", \"UserId\", \"Operation\", \"DetailedType\", \"Code\", \"Reason\", \"Details\", \"ProcessedAt\") VALUES ");

                // A fresh DynamicParameters per batch lets the suffix j restart at 0 in every
                // batch without name clashes.
                var parameters = new Dapper.DynamicParameters();
                for (int j = 0; j < batch.Count; j++)
                {
                    // Rows after the first are separated by commas so the VALUES list stays valid.
                    if (j > 0) insertQuery.Append(", ");
                    insertQuery.Append($"(@ArchiveId{j}, @ItemId{j}, @UserId{j}, @Operation{j}, @DetailedType{j}, @Code{j}, @Reason{j}, @Details{j}, @ProcessedAt{j})");

                    parameters.Add($"ArchiveId{j}", archiveId);
                    parameters.Add($"ItemId{j}", batch[j].ItemId);
                    parameters.Add($"UserId{j}", batch[j].UserId);
                    // The operation is stored as its integer value.
                    parameters.Add($"Operation{j}", (int)batch[j].Operation);
                    parameters.Add($"DetailedType{j}", batch[j].DetailedType);
                    parameters.Add($"Code{j}", batch[j].Code);
                    parameters.Add($"Reason{j}", batch[j].Reason);
                    parameters.Add($"Details{j}", batch[j].Details);
                    parameters.Add($"ProcessedAt{j}", batch[j].ProcessedAt);
                }

                insertQuery.Append(";");

                // Each batch is sent as its own call to ExecuteQuery.
                ExecuteQuery(insertQuery.ToString(), parameters);
            }
        }

        /// <summary>
        /// Marks archive as having item results archived
        /// </summary>
        public void MarkItemResultsArchived(int archiveId)
        {
            // Sets the flag only; the item rows themselves are written by
            // WriteItemResultsToArchive.
            var query = "UPDATE \"Archive\" SET \"ItemResultsArchived\" = TRUE WHERE \"Id\" = @ArchiveId;";
            ExecuteQuery(query, new { ArchiveId = archiveId });
        }

        /// <summary>
        /// Cleans up old item results archives, keeping only the last N runs
        /// </summary>
        public int CleanupOldItemResultArchives(Guid configurationId, int maxRunsToKeep)
        {
            // Calls the CleanupItemResultsArchive database function with both arguments and
            // returns the integer it yields.
            var query = "SELECT \"CleanupItemResultsArchive\"(@ConfigurationId, @MaxRunsToKeep);";
            var parameters = new
            {
                ConfigurationId = configurationId,
                MaxRunsToKeep = maxRunsToKeep
            };

            return ExecuteQuerySingle<int>(query, parameters);
        }

        /// <summary>
        /// Appends one AND condition for each filter that has a value, after the ArchiveId
        /// condition the caller wrote. The parameter names match the properties both callers
        /// supply, and a null or empty filter adds nothing.
        /// </summary>
        private static void AppendFilters(StringBuilder query, int? operation, string[] detailedTypes, string[] excludedDetailedTypes, int[] codes, string userId, string search)
        {
            if (operation.HasValue)
            {
                query.Append(" AND \"Operation\" = @Operation");
            }

            if (detailedTypes != null && detailedTypes.Length > 0)
            {
                query.Append(" AND \"DetailedType\" = ANY(@DetailedTypes)");
            }

            if (excludedDetailedTypes != null && excludedDetailedTypes.Length > 0)
            {
                // Excludes rows whose DetailedType is any of the listed values.
                query.Append(" AND NOT (\"DetailedType\" = ANY(@ExcludedDetailedTypes))");
            }

            if (codes != null && codes.Length > 0)
            {
                query.Append(" AND \"Code\" = ANY(@Codes)");
            }

            if (!string.IsNullOrEmpty(userId))
            {
                query.Append(" AND \"UserId\" = @UserId");
            }

            if (!string.IsNullOrEmpty(search))
            {
                // Case-insensitive match across five text columns; the % wrapping of @Search is
                // done by the callers.
                query.Append(" AND (\"ItemId\" ILIKE @Search OR \"UserId\" ILIKE @Search OR \"DetailedType\" ILIKE @Search OR \"Reason\" ILIKE @Search OR \"Details\" ILIKE @Search)");
            }
        }

        #endregion
    }
}
