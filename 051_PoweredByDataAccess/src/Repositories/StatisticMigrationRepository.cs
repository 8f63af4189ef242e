/*
 * Reads migration statistics from SQL Server tables using Dapper and returns them as the model
 * types the callers use. Every query runs on a connection from the connection factory and may
 * first switch to the database named by applicationName. Some methods build multi-statement
 * batches and read the result sets back in order with QueryMultiple. The paged user-statistics
 * query copies the matching rows into a table variable, counts them, and then sorts and pages that
 * copy. Two shared builders produce the column list and the table-variable definition, and these
 * must stay aligned.
 */
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.ParallelMigration;
using Dapper;
using PoweredBy.Common.Models;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace PoweredBy.DataAccess.Repositories
{
    public partial class StatisticMigrationRepository : BaseQueryRepository, IStatisticMigrationRepository
    {
        public StatisticMigrationRepository(IConnectionFactory connectionFactory, IRetryExecuter retryExecuter)
            : base(connectionFactory, retryExecuter)
        { }


        public TotalStatisticEntry GetTotalStatistics(string applicationName)
        {
            // select * lets Dapper map each column of totalstatistics onto the TotalStatisticEntry
            // property with the same name; applicationName goes to the base helper along with the
            // query.
            return ExecuteSingleQueryInternal<TotalStatisticEntry>("select * from [dbo].[totalstatistics]", applicationName);
        }

        public BaseMigrationItemsStatisticsEntry GetBaseMigrationItemsStatistics(string applicationName)
        {
            var query = new StringBuilder();
            // Both counts run in one batch. Failed counts only the 'Failed' state, while Completed
            // treats 'Success' and 'Warning' rows as done, so rows in any other state appear in
            // neither count.
            query.AppendLine($"SELECT count(*) as 'Failed' FROM [userstatistics] WHERE [State] = 'Failed'");
            query.AppendLine($"SELECT count(*) as 'Completed' FROM [userstatistics] WHERE [State] = 'Success' OR [State] = 'Warning'");

            var result = new BaseMigrationItemsStatisticsEntry();

            // The lambda writes into the captured result, so if the retry executer runs it again,
            // the later run overwrites the earlier values.
            _retryExecuter.Execute(() =>
            {
                using (IDbConnection conn = _connectionFactory.CreateConnection())
                {
                    OpenConnection(conn, query.ToString());
                    // The database is switched only when a name is given and it differs from the
                    // one the connection opened on; null or empty keeps the connection's own
                    // database.
                    if (!String.IsNullOrEmpty(applicationName) && conn.Database != applicationName)
                    {
                        // If the switch fails, the lambda returns without querying and no error is
                        // raised, so the caller gets the result with its constructed values.
                        if (!ChangeDataBase(conn, applicationName))
                            return;
                    }

                    using (var reader = conn.QueryMultiple(query.ToString()))
                    {
                        // Reads must follow the SELECT order in the batch. Single is safe here
                        // because count(*) always returns exactly one row.
                        result.Failed = reader.Read<int>().Single();
                        result.Completed = reader.Read<int>().Single();
                    }
                }
            }, "Getting actual user statistics");
            return result;
        }

        /// <summary>
        /// Returns one sorted page of user rows together with three counts; pageNumber is
        /// zero-based, sortColumn must exactly match one of the column names listed in the ORDER BY
        /// below, and filter, states and failedItems narrow the rows that are paged and counted in
        /// Total.
        /// </summary>
        public MigrationItemsStatisticsEntry GetMigrationItemsStatistics(string applicationName, int pageSize, int pageNumber, string sortColumn, SortDirection sortDirection, string filter = null, List<MigrationState> states = null, bool failedItems = false)
        {
            var query = new StringBuilder();
            query.Append(BuildUserStatisticsTableVariableDefinitionString());
            // INSERT has no column list, so values are placed by position: the select list and the
            // table variable must declare the same columns in the same order with compatible
            // types.
            query.AppendFormat("INSERT @user_statistics {0}{1}", BuildUserStatisticsSelectQueryString(), Environment.NewLine);
            // A null filter keeps every row. An empty filter becomes LIKE '%%', which matches
            // every non-null UserId. A filter "ab" matches any UserId containing "ab".
            query.AppendLine($"FROM [userstatistics] WHERE (@Filter IS NULL OR [UserId] LIKE '%' + @Filter + '%')");

            if (states != null && states.Count > 0)
            {
                // Each state is written out by its enum name, so the list [Failed, Warning]
                // appends " AND [State] IN ('Failed','Warning')". A null or empty list adds no
                // state condition.
                query.Append($@" AND [State] IN ({ string.Join(",", states.Select((b) => $"'{b.ToString("G")}'"))})");
            }

            if(failedItems)
            {
                // The helper's text is joined straight onto the WHERE clause built so far, so it
                // continues the same predicate after any state condition.
                query.Append(FailedItemHelper.GetSupportedFailedItems(DatabaseProvider.MSSQL));
            }

            // @@ROWCOUNT still holds the number of rows the INSERT copied, which is every matching
            // row before paging; for example, 137 matches shown in pages of 20 still give Total
            // 137. Any statement placed between the INSERT and this line would reset it.
            query.AppendLine($@"SELECT @@ROWCOUNT as 'Total'");
            // These two counts read the whole userstatistics table and ignore the filter, states
            // and failedItems conditions.
            query.AppendLine($"SELECT count(*) as 'Failed' FROM [userstatistics] WHERE [State] = 'Failed'");
            query.AppendLine($"SELECT count(*) as 'Completed' FROM [userstatistics] WHERE [State] = 'Success' OR [State] = 'Warning'");
            // The page is read from the table variable, so only rows that passed the filters can
            // be sorted and returned.
            query.AppendLine($@"SELECT * FROM @user_statistics ");
            // sortOrder is taken only from the enum, so the only text concatenated into the SQL is
            // ASC or DESC.
            var sortOrder = sortDirection == SortDirection.Ascending ? "ASC" : "DESC";
            // Each CASE yields NULL unless @SortCol names its column, so only the matching
            // expression actually orders rows. A sortColumn that matches none leaves every key
            // NULL, and the page order is then not defined. A new sortable column needs its own
            // CASE line here.
            query.AppendLine("ORDER BY CASE WHEN @SortCol='UserId' THEN UserId END " + sortOrder + ",");
            query.AppendLine("CASE WHEN @SortCol='TotalImportSuccess' THEN TotalImportSuccess END " + sortOrder + ",");
            query.AppendLine("CASE WHEN @SortCol='TotalExportSuccess' THEN TotalExportSuccess END " + sortOrder + ",");
            query.AppendLine("CASE WHEN @SortCol='TotalExportFailure' THEN TotalExportFailure END " + sortOrder + ",");
            query.AppendLine("CASE WHEN @SortCol='TotalImportFailure' THEN TotalImportFailure END " + sortOrder + ",");
            query.AppendLine("CASE WHEN @SortCol='TotalExportWarnings' THEN TotalExportWarnings END " + sortOrder + ",");
            query.AppendLine("CASE WHEN @SortCol='TotalImportWarnings' THEN TotalImportWarnings END " + sortOrder + ",");
            query.AppendLine("CASE WHEN @SortCol='SizeImported' THEN SizeImported END " + sortOrder + ",");
            query.AppendLine("CASE WHEN @SortCol='Status' THEN Status END " + sortOrder + ",");
            query.AppendLine("CASE WHEN @SortCol='SlaveId' THEN SlaveId END " + sortOrder + ",");
            query.AppendLine("CASE WHEN @SortCol='State' THEN State END " + sortOrder + ",");
            query.AppendLine("CASE WHEN @SortCol='UserExportName' THEN UserExportName END " + sortOrder + ",");
            query.AppendLine("CASE WHEN @SortCol='ImportWarning' THEN ImportWarning END " + sortOrder + ",");
            query.AppendLine("CASE WHEN @SortCol='ExportWarning' THEN ExportWarning END " + sortOrder + ",");
            query.AppendLine("CASE WHEN @SortCol='EmailExportSuccess' THEN EmailExportSuccess END " + sortOrder + ",");
            query.AppendLine("CASE WHEN @SortCol='FolderExportFailure' THEN FolderExportFailure END " + sortOrder + ",");
            query.AppendLine("CASE WHEN @SortCol='FolderImportFailure' THEN FolderImportFailure END " + sortOrder + ",");
            query.AppendLine("CASE WHEN @SortCol='EmailExportFailure' THEN EmailExportFailure END " + sortOrder + ",");
            query.AppendLine("CASE WHEN @SortCol='AppointmentExportSuccess' THEN AppointmentExportSuccess END " + sortOrder + ",");
            query.AppendLine("CASE WHEN @SortCol='AppointmentExportFailure' THEN AppointmentExportFailure END " + sortOrder + ",");
            query.AppendLine("CASE WHEN @SortCol='OtherExportSuccess' THEN OtherExportSuccess END " + sortOrder + ",");
            query.AppendLine("CASE WHEN @SortCol='OtherExportFailure' THEN OtherExportFailure END " + sortOrder + ",");
            query.AppendLine("CASE WHEN @SortCol='DocumentExportSuccess' THEN DocumentExportSuccess END " + sortOrder + ",");
            query.AppendLine("CASE WHEN @SortCol='DocumentExportFailure' THEN DocumentExportFailure END " + sortOrder + ",");
            query.AppendLine("CASE WHEN @SortCol='DocumentFolderExportSuccess' THEN DocumentFolderExportSuccess END " + sortOrder + ",");
            query.AppendLine("CASE WHEN @SortCol='DocumentFolderExportFailure' THEN DocumentFolderExportFailure END " + sortOrder + ",");
            query.AppendLine("CASE WHEN @SortCol='ChatMessageExportSuccess' THEN ChatMessageExportSuccess END " + sortOrder + ",");
            query.AppendLine("CASE WHEN @SortCol='ChatMessageExportFailure' THEN ChatMessageExportFailure END " + sortOrder + ",");
            query.AppendLine("CASE WHEN @SortCol='ContactExportSuccess' THEN ContactExportSuccess END " + sortOrder + ",");
            query.AppendLine("CASE WHEN @SortCol='ContactExportFailure' THEN ContactExportFailure END " + sortOrder + ",");
            query.AppendLine("CASE WHEN @SortCol='EmailImportSuccess' THEN EmailImportSuccess END " + sortOrder + ",");
            query.AppendLine("CASE WHEN @SortCol='EmailImportFailure' THEN EmailImportFailure END " + sortOrder + ",");
            query.AppendLine("CASE WHEN @SortCol='AppointmentImportSuccess' THEN AppointmentImportSuccess END " + sortOrder + ",");
            query.AppendLine("CASE WHEN @SortCol='AppointmentImportFailure' THEN AppointmentImportFailure END " + sortOrder + ",");
            query.AppendLine("CASE WHEN @SortCol='TaskExportSuccess' THEN TaskExportSuccess END " + sortOrder + ",");
            query.AppendLine("CASE WHEN @SortCol='TaskExportFailure' THEN TaskExportFailure END " + sortOrder + ",");
            query.AppendLine("CASE WHEN @SortCol='TaskImportSuccess' THEN TaskImportSuccess END " + sortOrder + ",");
            query.AppendLine("CASE WHEN @SortCol='TaskImportFailure' THEN TaskImportFailure END " + sortOrder + ",");
            query.AppendLine("CASE WHEN @SortCol='NoteExportSuccess' THEN NoteExportSuccess END " + sortOrder + ",");
            query.AppendLine("CASE WHEN @SortCol='NoteExportFailure' THEN NoteExportFailure END " + sortOrder + ",");
            query.AppendLine("CASE WHEN @SortCol='NoteImportSuccess' THEN NoteImportSuccess END " + sortOrder + ",");
            query.AppendLine("CASE WHEN @SortCol='NoteImportFailure' THEN NoteImportFailure END " + sortOrder + ",");
            query.AppendLine("CASE WHEN @SortCol='OtherImportSuccess' THEN OtherImportSuccess END " + sortOrder + ",");
            query.AppendLine("CASE WHEN @SortCol='OtherImportFailure' THEN OtherImportFailure END " + sortOrder + ",");
            query.AppendLine("CASE WHEN @SortCol='DocumentImportSuccess' THEN DocumentImportSuccess END " + sortOrder + ",");
            query.AppendLine("CASE WHEN @SortCol='DocumentImportFailure' THEN DocumentImportFailure END " + sortOrder + ",");
            query.AppendLine("CASE WHEN @SortCol='DocumentFolderImportSuccess' THEN DocumentFolderImportSuccess END " + sortOrder + ",");
            query.AppendLine("CASE WHEN @SortCol='DocumentFolderImportFailure' THEN DocumentFolderImportFailure END " + sortOrder + ",");
            query.AppendLine("CASE WHEN @SortCol='ChatMessageImportSuccess' THEN ChatMessageImportSuccess END " + sortOrder + ",");
            query.AppendLine("CASE WHEN @SortCol='ChatMessageImportFailure' THEN ChatMessageImportFailure END " + sortOrder + ",");
            query.AppendLine("CASE WHEN @SortCol='ContactImportSuccess' THEN ContactImportSuccess END " + sortOrder + ",");
            query.AppendLine("CASE WHEN @SortCol='ContactImportFailure' THEN ContactImportFailure END " + sortOrder + ",");
            query.AppendLine("CASE WHEN @SortCol='GroupExportSuccess' THEN GroupExportSuccess END " + sortOrder + ",");
            query.AppendLine("CASE WHEN @SortCol='GroupExportFailure' THEN GroupExportFailure END " + sortOrder + ",");
            query.AppendLine("CASE WHEN @SortCol='GroupImportSuccess' THEN GroupImportSuccess END " + sortOrder + ",");
            query.AppendLine("CASE WHEN @SortCol='GroupImportFailure' THEN GroupImportFailure END " + sortOrder + ",");
            query.AppendLine("CASE WHEN @SortCol='GroupMemberExportSuccess' THEN GroupMemberExportSuccess END " + sortOrder + ",");
            query.AppendLine("CASE WHEN @SortCol='GroupMemberExportFailure' THEN GroupMemberExportFailure END " + sortOrder + ",");
            query.AppendLine("CASE WHEN @SortCol='GroupMemberImportSuccess' THEN GroupMemberImportSuccess END " + sortOrder + ",");
            query.AppendLine("CASE WHEN @SortCol='GroupMemberImportFailure' THEN GroupMemberImportFailure END " + sortOrder + ",");
            query.AppendLine("CASE WHEN @SortCol='ExportStartTime' THEN ExportStartTime END " + sortOrder + ",");
            query.AppendLine("CASE WHEN @SortCol='ExportEndTime' THEN ExportEndTime END " + sortOrder + ",");
            query.AppendLine("CASE WHEN @SortCol='ExportDuration' THEN ExportDuration END " + sortOrder + ",");
            query.AppendLine("CASE WHEN @SortCol='ImportStartTime' THEN ImportStartTime END " + sortOrder + ",");
            query.AppendLine("CASE WHEN @SortCol='ImportEndTime' THEN ImportEndTime END " + sortOrder + ",");
            // The last CASE has no trailing comma because OFFSET must follow the ORDER BY list
            // directly.
            query.AppendLine("CASE WHEN @SortCol='ImportDuration' THEN ImportDuration END " + sortOrder + "");
            // pageNumber is zero-based: pageSize 20 with pageNumber 2 skips 40 rows and returns
            // rows 41 to 60.
            query.AppendLine("OFFSET (@PageSize * @PageNumber) ROWS");
            query.AppendLine("FETCH NEXT @PageSize ROWS ONLY;");

            var result = new MigrationItemsStatisticsEntry();

            _retryExecuter.Execute(() =>
            {
                using (IDbConnection conn = _connectionFactory.CreateConnection())
                {
                    OpenConnection(conn, query.ToString());
                    if (!String.IsNullOrEmpty(applicationName) && conn.Database != applicationName)
                    {
                        if (!ChangeDataBase(conn, applicationName))
                            return;
                    }

                    // Filter, sort column and paging values are bound as parameters rather than
                    // written into the SQL text.
                    using (var reader = conn.QueryMultiple(query.ToString(), new { PageSize = pageSize, PageNumber = pageNumber, SortCol = sortColumn, Filter = filter }))
                    {
                        // The INSERT produces no result set, so the first grid read is the Total
                        // count, followed by Failed, Completed and then the page rows, in batch
                        // order.
                        result.Total = reader.Read<int>().Single();
                        result.Failed = reader.Read<int>().Single();
                        result.Completed = reader.Read<int>().Single();
                        result.Items = reader.Read<UserStatisticEntry>().ToList();
                    }
                }
            }, "Getting actual user statistics");
            return result;
        }

        public int GetFailedUsersCount(string applicationName)
        {
            // The state is bound as a parameter holding the enum name, the same text the other
            // queries compare [State] against.
            return ExecuteScalarQueryInternal<int>("select count(*) from [dbo].[userstatistics] where State=@State", applicationName, new { State = MigrationState.Failed.ToString("G") });
        }

        public int GetTotalSupportedFailedItemsCount(string applicationName)
        {
            return ExecuteScalarQueryInternal<int>(FailedItemHelper.GetTotalSupportedFailedItemsCount(DatabaseProvider.MSSQL), applicationName);
        }

        public UserStatisticEntry GetUserStatisticEntry(string applicationName, string userId)
        {
            // Returns null when no row has that UserId, because FirstOrDefault runs over an empty
            // list.
            return GetUserStatisticEntries(applicationName, new List<string> { userId }).FirstOrDefault();
        }

        public List<UserStatisticEntry> GetUserStatisticEntries(string applicationName, List<string> ids)
        {
            var query = new StringBuilder();
            query.AppendLine(BuildUserStatisticsSelectQueryString());
            // {0} is a string.Format placeholder that is later replaced by the parameter names;
            // the column list contains no braces that string.Format could misread.
            query.AppendLine("FROM [dbo].[userstatistics] WHERE UserId in ({0})");

            var parameters = new DynamicParameters();
            // Each id gets a positional parameter, so ["a","b"] adds p0 = "a" and p1 = "b", and
            // the clause becomes UserId in (@p0,@p1).
            ids.Select((item, i) => new { item, i }).ToList().ForEach(b => parameters.Add($"p{b.i}", b.item));

            var queryFinal = query.ToString();
            queryFinal = string.Format(queryFinal, string.Join(",", parameters.ParameterNames.Select(b => "@" + b)));

            return ExecuteListQueryInternal<UserStatisticEntry>(queryFinal, applicationName, parameters).ToList();
        }

        public IList<ItemResultEntry> GetMigrationDetails(string applicationName, string userId, MigrationResultType migrationResultType, ItemResult.OperationType operationType, ParallelMigrationType parallelMigrationType = ParallelMigrationType.None)
        {
            // Import reads the import result table; every other operation type reads the export
            // table.
            var tableName = operationType == ItemResult.OperationType.Import ? "[dbo].[itemresultimport]" : "[dbo].[itemresultexport]";

            var sql = $"select * from {tableName} where [userId]=@UserId ";

            // Success is code 200 or 201, Warning is 501, and Failed is any other code. A result
            // type not listed here adds no code condition, so all of the user's rows are returned.
            switch (migrationResultType)
            {
                case MigrationResultType.Success:
                    sql += " and [code] in (200, 201) ";
                    break;
                case MigrationResultType.Warning:
                    sql += " and [code] = 501";
                    break;
                case MigrationResultType.Failed:
                    sql += " and [code] not in (200, 201, 501) ";
                    break;
            }

            // ParallelDocuments keeps only Document and DocumentFolder rows, MigrationItems keeps
            // every other detailed type, and None adds no type condition.
            if (parallelMigrationType == ParallelMigrationType.ParallelDocuments)
            {
                sql += " and ([DetailedType] = 'Document' OR [DetailedType]='DocumentFolder')";
            }
            else if (parallelMigrationType == ParallelMigrationType.MigrationItems)
            {
                sql += " and [DetailedType] <> 'Document' AND [DetailedType] <> 'DocumentFolder' ";
            }

            return ExecuteListQueryInternal<ItemResultEntry>(sql, applicationName, new { UserId = userId });
        }

        public MigrationState GetMigrationItemState(string applicationName, string userId)
        {
            var sql = $"select [state] from [dbo].[userstatistics] where [userId]=@UserId";

            var status = ExecuteSingleQueryInternal<string>(sql, applicationName, new { UserId = userId });

            MigrationState migrationState;
            // A missing row or a state text that is not an enum name makes TryParse fail, and the
            // method then reports Waiting.
            return Enum.TryParse(status, out migrationState) ? migrationState : MigrationState.Waiting;
        }

        public List<ParallelStatistics> GetParallelStatistics(string applicationName, List<string> userIds)
        {
            var query = new StringBuilder();
            query.AppendLine("SELECT * FROM [dbo].[ParallelStatistics] WHERE [UserId] in ({0});");

            var parameters = new DynamicParameters();
            // Same positional naming as GetUserStatisticEntries: the ids become @p0, @p1 and so
            // on, in list order.
            userIds.Select((item, i) => new { item, i }).ToList().ForEach(b => parameters.Add($"p{b.i}", b.item));

            var queryFinal = query.ToString();
            queryFinal = String.Format(queryFinal, String.Join(",", parameters.ParameterNames.Select(b => "@" + b)));

            return ExecuteListQueryInternal<ParallelStatistics>(queryFinal, applicationName, parameters).ToList();
        }

        public string GetMigrationItemStatus(string applicationName, string userId)
        {
            var sql = $"select [status] from [dbo].[userstatistics] where [userId]=@UserId";
            // Returns the raw status text, or whatever the base helper returns when no row
            // matches.
            return ExecuteSingleQueryInternal<string>(sql, applicationName, new { UserId = userId });
        }

        public ActiveParallelStatsState GetParallelStatsState(string applicationName)
        {
            var query = new StringBuilder();
            // The interpolated enum gives its name, so each query compares [State] with the
            // InProgress name. The three counts are read back in this order.
            query.AppendLine($"SELECT COUNT(*) FROM [UserStatistics] WHERE [MigrateItemsInParallel] = 1 AND [State] = '{MigrationState.InProgress}';");
            query.AppendLine($"SELECT COUNT(*) FROM [ParallelStatistics] WHERE [State] = '{MigrationState.InProgress}';");
            query.AppendLine($"SELECT COUNT(*) FROM [UserStatistics] WHERE [MigrateItemsInParallel] = 0 AND [State] = '{MigrationState.InProgress}';");

            var result = new ActiveParallelStatsState();
            // The batch runs directly on a new connection rather than through _retryExecuter, so
            // an exception from it reaches the caller.
            using (IDbConnection conn = _connectionFactory.CreateConnection())
            {
                OpenConnection(conn, query.ToString());
                if (!String.IsNullOrEmpty(applicationName) && conn.Database != applicationName)
                {
                    // If the database switch fails, the result is returned with its constructed
                    // values.
                    if (!ChangeDataBase(conn, applicationName))
                        return result;
                }

                using (var reader = conn.QueryMultiple(query.ToString()))
                {
                    result.RunningUsersInParallel = reader.Read<int>().Single();
                    result.ActiveMigrationWorkers = reader.Read<int>().Single();
                    // ActiveMigrationWorkers adds in-progress ParallelStatistics rows to
                    // in-progress users not flagged for parallel migration. For example, 3
                    // parallel rows plus 2 non-parallel users gives 5.
                    result.ActiveMigrationWorkers += reader.Read<int>().Single();
                }
            }

            return result;
        }

        #region Build Query

        /// <summary>
        /// The same column list serves as the paged INSERT source and as the direct select for
        /// UserStatisticEntry lookups, so a new column added here also has to be added to the
        /// table-variable definition in the same position.
        /// </summary>
        private string BuildUserStatisticsSelectQueryString()
        {
            StringBuilder query = new StringBuilder();
            // Columns are selected without aliases, so each value comes back under its own
            // column name.
            query.Append($"SELECT [UserId],[TotalImportSuccess],[TotalExportSuccess],[TotalExportFailure],[TotalImportFailure],[TotalImportWarnings],[TotalExportWarnings],[Status],[State],[SlaveId],[SizeImported],[UserExportName], ");
            query.Append($"[FolderExportFailure],[EmailExportSuccess],[EmailExportFailure],[AppointmentExportSuccess],[AppointmentExportFailure],[OtherExportSuccess],[OtherExportFailure],[DocumentExportSuccess],[DocumentExportFailure],[DocumentFolderExportSuccess],[DocumentFolderExportFailure],[ChatMessageExportSuccess],[ChatMessageExportFailure],[ContactExportSuccess],[ContactExportFailure],[TaskExportSuccess],[TaskExportFailure],[GroupExportSuccess],[GroupExportFailure],[GroupMemberExportSuccess],[GroupMemberExportFailure], ");
            query.Append($"[EmailImportSuccess],[EmailImportFailure],[AppointmentImportSuccess],[AppointmentImportFailure],[TaskImportSuccess],[TaskImportFailure],[NoteExportSuccess],[NoteExportFailure],[NoteImportSuccess],[NoteImportFailure],[OtherImportSuccess],[OtherImportFailure],[FolderImportFailure],[DocumentImportSuccess],[DocumentImportFailure],[DocumentFolderImportSuccess],[DocumentFolderImportFailure],[ChatMessageImportSuccess],[ChatMessageImportFailure],[ContactImportSuccess],[ContactImportFailure],[GroupImportSuccess],[GroupImportFailure],[GroupMemberImportSuccess],[GroupMemberImportFailure], ");
            query.Append($"[ExportStartTime],[ExportEndTime],[ExportDuration],[ImportStartTime],[ImportEndTime],[ImportDuration],[ImportWarning],[ExportWarning],[MigrateItemsInParallel]");
            return query.ToString();
        }

        /// <summary>
        /// This declaration mirrors BuildUserStatisticsSelectQueryString column for column, because
        /// the INSERT that fills it relies on position.
        /// </summary>
        private string BuildUserStatisticsTableVariableDefinitionString()
        {
            StringBuilder query = new StringBuilder();
            query.Append("DECLARE @user_statistics TABLE (");
            query.Append($"[UserId] nvarchar(2048),[TotalImportSuccess] int,[TotalExportSuccess] int,[TotalExportFailure] int,[TotalImportFailure] int,[TotalImportWarnings] [int],[TotalExportWarnings] [int],[Status] nvarchar(2048),[State] nvarchar(2048), [SlaveId] nvarchar(2048),[SizeImported] bigint, [UserExportName] nvarchar(2048), ");
            query.Append($"[FolderExportFailure] [int],[EmailExportSuccess] [int],[EmailExportFailure] [int],[AppointmentExportSuccess] [int],[AppointmentExportFailure] [int],[OtherExportSuccess] [int],[OtherExportFailure] [int],[DocumentExportSuccess] [int],[DocumentExportFailure] [int],[DocumentFolderExportSuccess] [int],[DocumentFolderExportFailure] [int],[ChatMessageExportSuccess] [int],[ChatMessageExportFailure] [int],[ContactExportSuccess] [int],[ContactExportFailure] [int],[TaskExportSuccess] [int],[TaskExportFailure] [int],[GroupExportSuccess] [int],[GroupExportFailure] [int],[GroupMemberExportSuccess] [int],[GroupMemberExportFailure] [int], ");
            query.Append($"[EmailImportSuccess] [int],[EmailImportFailure] [int],[AppointmentImportSuccess] [int],[AppointmentImportFailure] [int],[TaskImportSuccess] [int],[TaskImportFailure] [int],[NoteExportSuccess] [int],[NoteExportFailure] [int],[NoteImportSuccess] [int],[NoteImportFailure] [int],[OtherImportSuccess] [int],[OtherImportFailure] [int],[FolderImportFailure] [int],[DocumentImportSuccess] [int],[DocumentImportFailure] [int],[DocumentFolderImportSuccess] [int],[DocumentFolderImportFailure] [int],[ChatMessageImportSuccess] [int],[ChatMessageImportFailure] [int],[ContactImportSuccess] [int],[ContactImportFailure] [int],[GroupImportSuccess] [int],[GroupImportFailure] [int],[GroupMemberImportSuccess] [int],[GroupMemberImportFailure] [int], ");
            query.Append($"[ExportStartTime] [nvarchar](2048),[ExportEndTime] [nvarchar](2048),[ExportDuration] [nvarchar](2048),[ImportStartTime] [nvarchar](2048),[ImportEndTime] [nvarchar](2048),[ImportDuration] [nvarchar](2048),[ImportWarning] [int],[ExportWarning] [int], [MigrateItemsInParallel] bit");
            // AppendLine ends the declaration with a newline so that the INSERT appended next
            // starts its own line in the batch.
            query.AppendLine(")");
            return query.ToString();
        }

        #endregion
    }
}
