/*
 * Reads migration statistics from PostgreSQL through the base query repository's helpers: per-user
 * rows in "UserStatistics", per-item results in the import and export result tables, and
 * parallel-migration counters. Several methods put multiple SELECT statements into one command
 * text and read the result sets in sequence with Dapper's QueryMultiple, so the order of the Read
 * calls must match the order in which the statements were appended. Lists of user ids become
 * numbered parameters p0, p1 and so on, and string.Format splices them into an IN clause. The
 * paged user query fills a temporary table, counts it, selects one page from it and drops it, all
 * within the same command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using mireza.Common;
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Migration.Core;
using mireza.Migration.Core.ParallelMigration;
using Dapper;
using PoweredBy.Common.Models;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;

namespace PoweredBy.DataAccess.PostgreRepositories;

public class StatisticMigrationRepositoryPostgre : BaseQueryRepositoryPostgre, IStatisticMigrationRepository
{
    public StatisticMigrationRepositoryPostgre(IConnectionFactory connectionFactory, IRetryExecuter retryExecuter) : base(connectionFactory, retryExecuter)
    {
    }

    /// <summary>
    /// Returns the single row of the "TotalStatistics" table as a TotalStatisticEntry.
    /// </summary>
    public TotalStatisticEntry GetTotalStatistics(string applicationName)
    {
        return ExecuteQuerySingle<TotalStatisticEntry>($"SELECT * FROM \"TotalStatistics\";", null, applicationName);
    }

    /// <summary>
    /// N.B. postgres does not support multi-reader functionality with dapper as SqlServer, so to avoid significant change of the backend I decided to wrap multiple queries in one string
    /// query, and use dapper multi-read capability. I had to wrap into action, because connection closes after the first time reader > read content;
    /// </summary>
    /// <param name="applicationName"></param>
    /// <returns></returns>
    public BaseMigrationItemsStatisticsEntry GetBaseMigrationItemsStatistics(string applicationName)
    {
        // Three counts are sent in one command so that one connection and one round trip serve all
        // three.
        StringBuilder query = new StringBuilder();
        query.AppendLine($"SELECT COUNT(*) as \"Total\" FROM \"UserStatistics\";");
        query.AppendLine($"SELECT COUNT(*) as \"Failed\" FROM \"UserStatistics\" WHERE \"State\" = '{MigrationState.Failed}';");
        query.AppendLine($"SELECT COUNT(*) as \"Completed\" FROM \"UserStatistics\" WHERE \"State\" = '{MigrationState.Success}' OR \"State\" = '{MigrationState.Warning}';");

        // The result is created outside the retried action, so a later attempt overwrites the
        // fields that an earlier failed attempt may have set.
        var result = new BaseMigrationItemsStatisticsEntry();
        
        //Postgre command returns readers instead of IDataReader
        _retryExecuter.Execute(() =>
        {
            // The connection is created inside the action, so each retry attempt works on a fresh
            // connection.
            using (var connection = GetConnectionForDataBase(applicationName))
            {
                OpenConnection(connection, query.ToString());
                using (var reader = connection.QueryMultiple(query.ToString()))
                {
                    // Each Read consumes the next result set in statement order: total, then
                    // failed, then completed, where completed counts both Success and Warning
                    // states.
                    result.Total = reader.Read<int>().Single();
                    result.Failed = reader.Read<int>().Single();
                    result.Completed = reader.Read<int>().Single();
                }
            }
       }, "Getting actual user statistics");
        
        return result;
    }

    public MigrationItemsStatisticsEntry GetMigrationItemsStatistics(string applicationName, 
        int? pageSize, 
        int? pageNumber, 
        string sortColumn, 
        SortDirection sortDirection,
        string filter = null,
        List<MigrationState> states = null)
    {
        // The command text runs in this order: create the temp table, fill it with the filtered
        // rows, count them, count all rows, count failed, count completed, select the page, and
        // drop the table.
        StringBuilder query = new StringBuilder();
        query.Append(BuildUserStatisticsTableVariableDefinitionString());

        // The INSERT has no column list, so values map by position, and the column order from
        // BuildUserStatisticsSelectQueryString must match the temp table definition.
        query.AppendFormat($"INSERT INTO user_statistics_temp {BuildUserStatisticsSelectQueryString()}{Environment.NewLine}");

        // A null @Filter keeps every row. Otherwise "UserId" must contain the filter text as a
        // substring, for example the filter "ann" matches "joanne".
        query.AppendLine("FROM \"UserStatistics\" WHERE (@Filter IS NULL OR \"UserId\" LIKE '%' || @Filter || '%')");
        if (states != null && states.Count > 0)
        {
            // States are written as their enum names in quotes, e.g. Failed and Warning give IN
            // ('Failed','Warning'). This matches how "State" is compared as text elsewhere in this
            // class.
            query.Append($" AND \"State\" IN ({string.Join(",", states.Select(b => "'" + b.ToString("G") + "'"))})");
        }
        query.AppendLine(";");

        // TotalFiltered counts only rows that passed the filter and state conditions, while the
        // next three counts cover the whole table.
        query.AppendLine("""SELECT COUNT(*) as "TotalFiltered" FROM user_statistics_temp;""" );
    
        query.AppendLine($"""SELECT COUNT(*) as "Total" FROM "UserStatistics";""");
        query.AppendLine($"""SELECT COUNT(*) as "Failed" FROM "UserStatistics" WHERE "State" = '{MigrationState.Failed}';""");
        query.AppendLine($"""SELECT COUNT(*) as "Completed" FROM "UserStatistics" WHERE "State" = '{MigrationState.Success}' OR "State" = '{MigrationState.Warning}';""");
        
        query.AppendLine($"SELECT * FROM user_statistics_temp ");
        
        //Sorting 
        string sortColumnName = GetSortColumnName(sortColumn);
        // Without a resolvable sort column, no ORDER BY is emitted and the page comes back in
        // whatever order the database returns.
        if (!string.IsNullOrEmpty(sortColumnName))
        {
            // The resolved property name is quoted because PostgreSQL quoted identifiers are
            // case-sensitive. Resolving "userid" to "UserId" is what makes this column reference
            // match.
            query.AppendLine($"""ORDER BY "{sortColumnName}" {(sortDirection == SortDirection.Ascending ? "ASC" : "DESC")}""");
        }

        if (pageSize != null && pageNumber != null)
        {
            // The offset is computed from a one-based page number. With PageSize 25 and PageNumber
            // 3 the offset is (3 - 1) * 25 = 50, so rows 51 to 75 are returned.
            query.AppendLine($"""LIMIT @PageSize OFFSET(@PageNumber - 1) * @PageSize;""");
        }
        else
        {
            // Without paging, the select is just terminated and returns every filtered row.
            query.AppendLine(";");
        }

        // Temp tables live for the database session, so dropping this one lets a later call on the
        // same session run CREATE TEMPORARY TABLE again. The DROP returns no result set, so only
        // five sets are read.
        query.AppendLine("DROP TABLE IF EXISTS user_statistics_temp;");
        
        // The SQL refers to @PageNumber rather than a literal, so this change still takes effect
        // after the text is built. A page number of 0 becomes 1, which gives offset 0 instead of a
        // negative offset.
        pageNumber = pageNumber == 0 ? 1 : pageNumber;

        //N.B. Postgre command returns readers instead of IDataReader
        var result = new MigrationItemsStatisticsEntry();

        //Same logic as in a GetBaseMigrationItemsStatistics. N.B. dapper.execute does not handle multiple commands.
        _retryExecuter.Execute(() =>
        {
            using (var connection = GetConnectionForDataBase(applicationName))
            {
                OpenConnection(connection, query.ToString());
                // Dapper binds the anonymous object's properties to the @ placeholders by name.
                using (var reader = connection.QueryMultiple(query.ToString(), new
                {
                    PageSize = pageSize,
                    PageNumber = pageNumber,
                    SortColumn = sortColumnName,
                    Filter = filter
                }))
                {
                    // The five reads follow the five SELECTs in order; the temp table's CREATE and
                    // INSERT produce no result sets.
                    result.TotalFiltered = reader.Read<int>().Single();
                    result.Total = reader.Read<int>().Single();
                    result.Failed = reader.Read<int>().Single();
                    result.Completed = reader.Read<int>().Single();
                    // The last result set is the page of rows itself, mapped to
                    // UserStatisticEntry.
                    result.Items = reader.Read<UserStatisticEntry>().ToList();
                }
            }
        }, "Getting actual user statistics");
        
        // Local function: maps a caller-supplied name, compared case-insensitively, to a property
        // name of UserStatistics, so the ORDER BY text only ever holds an actual property name.
        string GetSortColumnName(string columnName)
        {
            if(!string.IsNullOrEmpty(columnName))
            {
                return typeof(UserStatistics).GetProperties()
                    .FirstOrDefault(b => string.Compare(b.Name, columnName, StringComparison.InvariantCultureIgnoreCase) == 0).Name;
            }

            // A null or empty name passes through unchanged, which skips sorting.
            return columnName;
        }

        return result;
    }

    /// <summary>
    /// The state is bound as its enum name so it compares against the text stored in "State".
    /// </summary>
    public int GetFailedUsersCount(string applicationName)
    {
        return ExecuteQuerySingle<int>($"SELECT COUNT(*) FROM \"UserStatistics\" WHERE \"State\"=@State;", new { State = MigrationState.Failed.ToString("G") }, applicationName);
    }

    /// <summary>
    /// The SQL text comes from FailedItemHelper, selected for the PostgreSQL provider.
    /// </summary>
    public int GetTotalSupportedFailedItemsCount(string applicationName)
    {
        return ExecuteQuerySingle<int>(FailedItemHelper.GetTotalSupportedFailedItemsCount(DatabaseProvider.PostgreSql), null, applicationName);
    }

    /// <summary>
    /// Reuses the list query with one id and returns the first match, or the default when no row
    /// exists.
    /// </summary>
    public UserStatisticEntry GetUserStatisticEntry(string applicationName, string userId)
    {
        return GetUserStatisticEntries(applicationName, new List<string> { userId })
            .FirstOrDefault();
    }

    public List<UserStatisticEntry> GetUserStatisticEntries(string applicationName, List<string> ids)
    {
        StringBuilder queryBuilder = new StringBuilder();

        // The "{0}" placeholder on the next line is later replaced with the parameter names.
        queryBuilder.AppendLine($"{BuildUserStatisticsSelectQueryString()}");
        queryBuilder.AppendLine("FROM \"UserStatistics\" WHERE \"UserId\" in ({0})");

        DynamicParameters parameters = new DynamicParameters();
        // Each id gets a parameter named by its position, e.g. ids ["a","b"] become p0 = "a" and
        // p1 = "b".
        ids.Select((item, i) => new 
            {
                item = item,
                i = i
            })
            .ToList()
            .ForEach(b=> parameters.Add(string.Format("p{0}", b.i), b.item));

        var allQuery = queryBuilder.ToString();
        // The parameter names are turned into "@p0,@p1", so the clause reads "UserId" in (@p0,@p1)
        // and the id values themselves stay out of the SQL text.
        allQuery = string.Format(allQuery, string.Join(",", parameters.ParameterNames.Select(b => "@" + b)));
        return ExecuteQuery<UserStatisticEntry>(allQuery, parameters, applicationName).ToList();
    }

    /**
     * Returns MigrationItemDetails that was found from the database.
     */
    public MigrationDetailsFilteredResult GetMigrationDetails(
        string applicationName,
        string userId,
        MigrationItemsDetailsFilter filter
        )
    {
        // Decide the table that should be used.
        string tableItemResult = filter.ItemResultOperationType == ItemResult.OperationType.Import ? "\"ItemResultImport\"" : "\"ItemResultExport\"";
        // Builds the paged item query; each optional filter appends one AND condition to the WHERE
        // clause.
        StringBuilder queryBuilder = new StringBuilder();
        
        // nameof ties the column name to the ItemResultEntry property, so renaming the property
        // also changes the column queried.
        queryBuilder.AppendLine($"SELECT * FROM {tableItemResult} WHERE \"{nameof(ItemResultEntry.UserId)}\"=@UserId");

        // If the MigrationItemStatus is not 'All' then we need to decide for what we should filter state
        switch (filter.MigrationItemStatus)
        {
            // Codes 200 and 201 count as success.
            case MigrationResultType.Success: // Success
                queryBuilder.AppendLine("AND \"Code\" in (200, 201)");
                break;
                
            // Code 501 counts as skipped.
            case MigrationResultType.Skip: // Skip
                queryBuilder.AppendLine("AND \"Code\" = 501");
                break;
                
            // Failure is any code other than 200, 201 and 501. Any status not handled in this
            // switch adds no condition.
            case MigrationResultType.Failure: // Failure
                queryBuilder.AppendLine("AND \"Code\" not in (200, 201, 501)");
                break;
        }

        // Decide what from the type.
        switch (filter.ParallelMigrationType)
        {
            // Non-parallel items are those whose "DetailedType" is none of Document,
            // DocumentFolder or LinkParser, which are the types the other two cases select.
            case ParallelMigrationType.NonParallel:
                queryBuilder.AppendLine("AND \"DetailedType\" <> 'Document' AND \"DetailedType\" <> 'DocumentFolder' AND \"DetailedType\" <> 'LinkParser'");
                break;
            case ParallelMigrationType.LinkParser:
                queryBuilder.AppendLine("AND \"DetailedType\" = 'LinkParser'");
                break;
            case ParallelMigrationType.Document:
                queryBuilder.AppendLine("AND (\"DetailedType\" = 'Document' OR \"DetailedType\" = 'DocumentFolder')");
                break;
        }

        // Search based on what field?
        if (!string.IsNullOrEmpty(filter.SearchDetails))
        {
            // The search text matches as a substring of any of "Id", "Reason" or "Details".
            queryBuilder.AppendLine($"AND (\"Id\" LIKE '%' || @SearchDetails || '%' OR \"Reason\" LIKE '%' || @SearchDetails || '%' OR \"Details\" LIKE '%' || @SearchDetails || '%')");
        }
        
        // Add the sorting
        if (filter.SortingColumn != null)
        {
            // Like the user-statistics sort, the requested column is resolved case-insensitively
            // against ItemResultEntry property names.
            var sortingProp = typeof(ItemResultEntry).GetProperties()
                .FirstOrDefault(x => string.Compare(x.Name, filter.SortingColumn, StringComparison.InvariantCultureIgnoreCase) == 0)
                ?.Name;

            if (sortingProp == null)
            {
                // An unknown sort column is rejected before any query runs.
                throw new ArgumentException($"Invalid column sorting name: {filter.SortingColumn}");
            }

            queryBuilder.AppendLine($"ORDER BY \"{sortingProp}\" {(filter.SortDirection == SortDirection.Ascending ? "ASC" : "DESC")} ");
        }
        
        // PageStart is a row offset, not a page number: PageStart 40 with PageLength 20 returns
        // rows 41 to 60.
        queryBuilder.AppendLine("LIMIT @PageLength");  
        queryBuilder.AppendLine("OFFSET @PageStart;");

            // SearchDetails is added even when it is empty; the query only refers to it when the
            // search condition was appended.
            DynamicParameters parameters = new DynamicParameters();
            parameters.Add(nameof(ItemResultEntry.UserId), userId);
            parameters.Add(nameof(MigrationItemsDetailsFilter.PageStart), filter.PageStart);
            parameters.Add(nameof(MigrationItemsDetailsFilter.SearchDetails), filter.SearchDetails);
            parameters.Add(nameof(MigrationItemsDetailsFilter.PageLength), filter.PageLength);
            
            var queryResult =  ExecuteQuery<ItemResultEntry>(queryBuilder.ToString(), parameters, applicationName);
            
            // Now query the total count based on the TABLE, if we pass additional filter it wont give correct results.
            string baseCountQuery = $"SELECT COUNT(*) FROM {tableItemResult} WHERE \"{nameof(ItemResultEntry.UserId)}\"=@UserId;";
            // The same parameter set is reused, and the count query refers only to @UserId.
            int count = ExecuteQuerySingle<int>(baseCountQuery, parameters, applicationName);
            
            return new MigrationDetailsFilteredResult
            {
                MigrationItemDetails = queryResult,
                TotalCount = count
            };
    }
    
    /// <summary>
    /// Reads the user's "State" text and parses it into a MigrationState.
    /// </summary>
    public MigrationState GetMigrationItemState(string applicationName, string userId)
    {
        
        string queryString = "SELECT \"State\" FROM \"UserStatistics\" WHERE \"UserId\"=@UserId;";
        
        if(Enum.TryParse<MigrationState>(ExecuteQuerySingle<string>(queryString, new { UserId = userId }, applicationName), out MigrationState state))
        {
            return state;
        }
        
        // Any value that does not parse as a MigrationState name, including null, is reported as
        // Waiting.
        return MigrationState.Waiting;
    }

    public string GetMigrationItemStatus(string applicationName, string userId)
    {
        
        // Returns the raw "Status" text without parsing it.
        string queryString = "SELECT \"Status\" FROM \"UserStatistics\" WHERE \"UserId\"=@UserId;";
        return ExecuteQuerySingle<string>(queryString, new { UserId = userId }, applicationName);
    }


    #region Helper methods

    /// <summary>
    /// Column list for the UserStatistics SELECT. The paged query inserts it into the temp table by
    /// position, so its order must match BuildUserStatisticsTableVariableDefinitionString.
    /// </summary>
    private string BuildUserStatisticsSelectQueryString()
    {
        StringBuilder sb = new StringBuilder();

        sb.Append($$"""SELECT "UserId","TotalImportSuccess","TotalExportSuccess","TotalExportFailure","TotalImportFailure","TotalImportWarnings","TotalExportWarnings","Status","State","SlaveId","SizeImported","UserExportName", """);
        sb.Append($$"""
                   "FolderExportFailure","EmailExportSuccess","EmailExportFailure","AppointmentExportSuccess","AppointmentExportFailure","OtherExportSuccess","OtherExportFailure","DocumentExportSuccess","DocumentExportFailure","DocumentFolderExportSuccess","DocumentFolderExportFailure","ChatMessageExportSuccess","ChatMessageExportFailure","ContactExportSuccess","ContactExportFailure","TaskExportSuccess","TaskExportFailure","GroupExportSuccess","GroupExportFailure","GroupMemberExportSuccess","GroupMemberExportFailure", 
                   """);
        sb.Append($$"""
                    "EmailImportSuccess","EmailImportFailure","AppointmentImportSuccess","AppointmentImportFailure","TaskImportSuccess","TaskImportFailure","NoteExportSuccess","NoteExportFailure","NoteImportSuccess","NoteImportFailure","OtherImportSuccess","OtherImportFailure","FolderImportFailure","DocumentImportSuccess","DocumentImportFailure","DocumentFolderImportSuccess","DocumentFolderImportFailure","LinkParserExportSuccess","LinkParserExportFailure","LinkParserImportSuccess","LinkParserImportFailure","ChatMessageImportSuccess","ChatMessageImportFailure","ContactImportSuccess","ContactImportFailure","GroupImportSuccess","GroupImportFailure","GroupMemberImportSuccess","GroupMemberImportFailure", 
                    """);
        sb.Append($$"""
                    "ExportStartTime","ExportEndTime","ExportDuration","ImportStartTime","ImportEndTime","ImportDuration","ImportWarning","ExportWarning", "MigrateItemsInParallel"
                    """);

        return sb.ToString();
    }

    /// <summary>
    /// Defines user_statistics_temp with the same columns, in the same order, as the select list.
    /// Adding a column means changing both methods together.
    /// </summary>
    private string BuildUserStatisticsTableVariableDefinitionString()
    {
        StringBuilder sb = new StringBuilder();

        sb.Append("CREATE TEMPORARY TABLE user_statistics_temp (");
        //UserStatistics columns start
        sb.Append("\"UserId\" varchar(2048),\"TotalImportSuccess\" int,\"TotalExportSuccess\" int,\"TotalExportFailure\" int,\"TotalImportFailure\" int,\"TotalImportWarnings\" int,\"TotalExportWarnings\" int,\"Status\" varchar(2048),\"State\" varchar(2048), \"SlaveId\" varchar(2048),\"SizeImported\" bigint, \"UserExportName\" varchar(2048), ");
        sb.Append($$"""
                   "FolderExportFailure" int,"EmailExportSuccess" int,"EmailExportFailure" int,"AppointmentExportSuccess" int,"AppointmentExportFailure" int,"OtherExportSuccess" int,"OtherExportFailure" int,"DocumentExportSuccess" int,"DocumentExportFailure" int,"DocumentFolderExportSuccess" int,"DocumentFolderExportFailure" int,"ChatMessageExportSuccess" int,"ChatMessageExportFailure" int,"ContactExportSuccess" int,"ContactExportFailure" int,"TaskExportSuccess" int,"TaskExportFailure" int,"GroupExportSuccess" int,"GroupExportFailure" int,"GroupMemberExportSuccess" int,"GroupMemberExportFailure" int, 
                   """);
        sb.Append($$"""
                    "EmailImportSuccess" int,"EmailImportFailure" int,"AppointmentImportSuccess" int,"AppointmentImportFailure" int,"TaskImportSuccess" int,"TaskImportFailure" int,"NoteExportSuccess" int,"NoteExportFailure" int,"NoteImportSuccess" int,"NoteImportFailure" int,"OtherImportSuccess" int,"OtherImportFailure" int,"FolderImportFailure" int,"DocumentImportSuccess" int,"DocumentImportFailure" int,"DocumentFolderImportSuccess" int,"DocumentFolderImportFailure" int,"LinkParserExportSuccess" int,"LinkParserExportFailure" int,"LinkParserImportSuccess" int,"LinkParserImportFailure" int,"ChatMessageImportSuccess" int,"ChatMessageImportFailure" int,"ContactImportSuccess" int,"ContactImportFailure" int,"GroupImportSuccess" int,"GroupImportFailure" int,"GroupMemberImportSuccess" int,"GroupMemberImportFailure" int, 
                    """);
        sb.Append($$"""
                    "ExportStartTime" varchar(2048),"ExportEndTime" varchar(2048),"ExportDuration" varchar(2048),"ImportStartTime" varchar(2048),"ImportEndTime" varchar(2048),"ImportDuration" varchar(2048),"ImportWarning" int,"ExportWarning" int, "MigrateItemsInParallel" boolean
                    """);
        sb.AppendLine($");");

        return sb.ToString();
    } 
    #endregion
    #region Parallel Migration

    /// <summary>
    /// Uses the same numbered-parameter IN clause as GetUserStatisticEntries, here against
    /// "ParallelStatistics".
    /// </summary>
    public List<ParallelStatistics> GetParallelStatistics(string applicationName, List<string> userIds)
    {
        StringBuilder queryBuilder = new StringBuilder();
        queryBuilder.AppendLine("SELECT * FROM \"ParallelStatistics\" WHERE \"UserId\" in ({0});");
        
        DynamicParameters parameters = new DynamicParameters();
        userIds.Select((item, i) => new 
            {
                item = item,
                i = i
            })
            .ToList()
            .ForEach(b=> parameters.Add(string.Format("p{0}", b.i), b.item));

        var allQuery = queryBuilder.ToString();
        allQuery = string.Format(allQuery, string.Join(",", parameters.ParameterNames.Select(b => "@" + b)));
        return ExecuteQuery<ParallelStatistics>(allQuery, parameters, applicationName).ToList();
    }

    public List<ParallelStatistics> GetParallelStatisticsByStates(string applicationName, List<MigrationState> states)
    {
        // A null or empty state list returns an empty list without querying the database.
        if (states == null || states.Count == 0)
        {
            return new List<ParallelStatistics>();
        }

        // The ":G" format writes each state's enum name, e.g. InProgress becomes 'InProgress'.
        string statesCondition = string.Join(",", states.Select(state => $"'{state:G}'"));
        string query = $"SELECT * FROM \"ParallelStatistics\" WHERE \"State\" IN ({statesCondition});";
        
        return ExecuteQuery<ParallelStatistics>(query, null, applicationName);
    }

    public List<MultipleSourceAccountUserStatistics> GetMultipleSourceAccountUserStatistics(string applicationName, List<string> userIds)
    {
        // A null or empty id list returns an empty list without querying the database.
        if (userIds.IsNullOrEmpty())
            return new List<MultipleSourceAccountUserStatistics>();
        
        StringBuilder queryBuilder = new StringBuilder();
        queryBuilder.AppendLine("SELECT * FROM \"MultipleSourceAccountUserStatistics\" WHERE \"UserId\" in ({0});");
        
        DynamicParameters parameters = new DynamicParameters();
        userIds.Select((item, i) => new 
            {
                item = item,
                i = i
            })
            .ToList()
            .ForEach(b => parameters.Add($"p{b.i}", b.item));

        var allQuery = queryBuilder.ToString();
        allQuery = string.Format(allQuery, string.Join(",", parameters.ParameterNames.Select(b => "@" + b)));
        return ExecuteQuery<MultipleSourceAccountUserStatistics>(allQuery, parameters, applicationName).ToList();
    }

    /// <summary>
    /// Sends three counts in one command and reads them back in order.
    /// </summary>
    public ActiveParallelStatsState GetParallelStatsState(string applicationName)
    {
        StringBuilder query = new StringBuilder();

        // The first count is users in progress that migrate items in parallel.
        query.AppendLine($"SELECT COUNT(*) FROM \"UserStatistics\" WHERE \"MigrateItemsInParallel\" = true AND \"State\" = '{MigrationState.InProgress}';");
        query.AppendLine($"SELECT COUNT(*) FROM \"ParallelStatistics\" WHERE \"State\" = '{MigrationState.InProgress}';");
        query.AppendLine($"SELECT COUNT(*) FROM \"UserStatistics\" WHERE \"MigrateItemsInParallel\" = false AND \"State\" = '{MigrationState.InProgress}';");

        ActiveParallelStatsState activeParallelStatsStateState = new ActiveParallelStatsState();
        
        //Postgre command returns readers instead of IDataReader
        using (var connection = GetConnectionForDataBase(applicationName))
        {
            OpenConnection(connection, query.ToString());
            using (var reader = connection.QueryMultiple(query.ToString()))
            {
                // RunningUsersInParallel comes from the first count only.
                activeParallelStatsStateState.RunningUsersInParallel = (reader.Read<int>().Single());
                activeParallelStatsStateState.ActiveMigrationWorkers = (reader.Read<int>().Single());
                // ActiveMigrationWorkers adds in-progress parallel workers to in-progress
                // non-parallel users, e.g. 3 + 2 = 5.
                activeParallelStatsStateState.ActiveMigrationWorkers += (reader.Read<int>().Single());
            }
        }
        return activeParallelStatsStateState;
    }

    #endregion
}
