/*
 * Reads per-item export or import results for an application from a database table, with optional
 * filters on item status, parallel migration type and a code substring. GetItemResults builds two
 * SQL statements from the same filters: one selects a page of rows with their operation name, and
 * one counts every matching row. Both run through one IDbAccess with one parameter dictionary. The
 * rows are copied into ItemResultModel objects and returned beside the total count. The overloads
 * without a search text pass null for it and leave type and status at their default values.
 */
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Common;
using mireza.Common.Database;
using mireza.Migration.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MelveVia.Grpc.Common.Models;
using Configuration = mireza.Migration.Core.Configuration;
using ErrorMessages = PoweredBy.ResultsProvider.Resources.ErrorMessages;

namespace PoweredBy.ResultsProvider
{
    public class ResultsService : IResultsService
    {
        #region Functions

        public ItemResultWrapper GetExportResults(string applicationName, string userId, string search, Paging paging = null, string customerFolderPath = null, ParallelMigrationType parallelMigrationType = default, MigrationResultType migrationItemStatus = default)
        {
            // Reads from [dbo].[PW#ExportAppLogFile]; BuildQuery adds the PW# prefix to the name
            // passed here.
            return GetItemResults<ItemResultExport>("ExportAppLogFile", applicationName, userId, search, paging, customerFolderPath, parallelMigrationType, migrationItemStatus);
        }

        public ItemResultWrapper GetImportResults(string applicationName, string userId, string search, Paging paging = null, string customerFolderPath = null, ParallelMigrationType parallelMigrationType = default, MigrationResultType migrationItemStatus = default)
        {
            return GetItemResults<ItemResultImport>("ImportAppLogFile", applicationName, userId, search, paging, customerFolderPath, parallelMigrationType, migrationItemStatus);
        }

        /// <summary>
        /// The service contract's form: no search text, all parallel types and item states.
        /// </summary>
        public ItemResultWrapper GetExportResults(string applicationName, string userId, Paging paging = null, string customerFolderPath = null)
        {
            return GetExportResults(applicationName, userId, null, paging, customerFolderPath);
        }

        public ItemResultWrapper GetImportResults(string applicationName, string userId, Paging paging = null, string customerFolderPath = null)
        {
            return GetImportResults(applicationName, userId, null, paging, customerFolderPath);
        }

        private ItemResultWrapper GetItemResults<T>(string /* databse table without prefix */ databaseTableName, string applicationName, string userId, string search, Paging paging, string customerFolderPath, ParallelMigrationType parallelMigrationType, MigrationResultType migrationItemStatus) where T : ItemResult, new()
        {
            // Opens data access from a configuration built for this application and its optional
            // customer folder, passing the result type T along with the user id.
            IDbAccess dbAccess = DbAccessFactory.Create(BuildConfiguration(applicationName, customerFolderPath), typeof(T), userId, true, false, false);
            string query = BuildFullQueryForResults(databaseTableName, search, paging, parallelMigrationType, migrationItemStatus);
            string queryCount = BuildQueryForCountResults(databaseTableName, search, parallelMigrationType, migrationItemStatus);

            // One dictionary serves both queries, so the page and the count see the same filter
            // values. @Code is added only when BuildQuery also emits the search condition that
            // uses it.
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            if (!string.IsNullOrEmpty(search))
            {
                parameters.Add(DatabaseConstants.Code, search);
            }

            List<T> items = dbAccess.GetObjectsByCustomQuery<T>(query, parameters);
            var retValCount = dbAccess.ExecuteCustomQuery(queryCount, parameters);
            // The count query yields a single value; an empty result is read as zero rows.
            int rowsCount = retValCount.Count > 0 ? Convert.ToInt32(retValCount.Values.First()) : 0;

            // TotalCount is the filtered total, not the page size, so a caller can work out the
            // number of pages from it.
            return new ItemResultWrapper() { Items = items.Select(i => ConvertItemToModel(i)).ToList(), TotalCount = rowsCount };
        }

        /// <summary>
        /// The count form has no column list, no ordering and no paging, so it covers every row the
        /// filters match.
        /// </summary>
        private string BuildQueryForCountResults(string databaseTableName, string search, ParallelMigrationType parallelMigrationType, MigrationResultType migrationItemStatus)
        {
            return BuildQuery(databaseTableName, search, parallelMigrationType, migrationItemStatus, false, null);
        }

        private string BuildFullQueryForResults(string databaseTableName, string search, Paging paging, ParallelMigrationType parallelMigrationType, MigrationResultType migrationItemStatus)
        {
            return BuildQuery(databaseTableName, search, parallelMigrationType, migrationItemStatus, true, paging);
        }

        /// <summary>
        /// Builds the statement in a fixed clause order: SELECT or COUNT, then a WHERE from the
        /// status, then AND clauses for parallel type and search. ORDER BY and OFFSET follow only
        /// for row queries. The table name is interpolated into the text, and here it comes only
        /// from the constant names in the public methods.
        /// </summary>
        private string BuildQuery(string databaseTableName, string search, ParallelMigrationType parallelMigrationType, MigrationResultType migrationItemStatus, bool selectRows, Paging paging)
        {
            StringBuilder sb = new StringBuilder();

            if (selectRows)
            {
                // The LEFT JOIN keeps items whose Operation has no match in PW#Operations; their
                // DetailedType is then null.
                sb.AppendLine($@"SELECT
                                _t.[Code]
                                ,[Reason]
                                ,_t.[Operation]
                                ,t.[Operation] AS DetailedType
                                ,[Details]
                                ,_t.[Id]
                                ,[UserId]
                             FROM 
                                 [dbo].[PW#{databaseTableName}] _t
                             LEFT JOIN [dbo].[PW#Operations] t ON (_t.[Operation] = t.[Id])
                             ");
            }
            else
            {
                // COUNT(_t.Code) skips rows whose Code is NULL, unlike COUNT(*).
                sb.AppendLine($"SELECT COUNT(_t.Code) FROM    [dbo].[PW#{databaseTableName}] _t");
            }

            // Any other status adds a WHERE clause that matches every row, so a worker or search
            // filter that follows can start with AND.
            switch (migrationItemStatus)
            {
                case MigrationResultType.Current:
                    // Current also takes rows with no status yet, so items without a stored status
                    // count as current.
                    sb.AppendLine($"WHERE (_t.{MigrateItemBase.FieldNameStatus} = {(int)MigrationResultType.Current} OR _t.{MigrateItemBase.FieldNameStatus} IS NULL)");
                    break;

                case MigrationResultType.Completed:
                    sb.AppendLine($"WHERE _t.{MigrateItemBase.FieldNameStatus} = {(int)MigrationResultType.Completed}");
                    break;

                case MigrationResultType.Failed:
                    sb.AppendLine($"WHERE _t.{MigrateItemBase.FieldNameStatus} = {(int)MigrationResultType.Failed}");
                    break;

                default:
                    sb.AppendLine("WHERE 1 = 1");
                    break;
            }

            // Only the three named parallel types restrict by worker number and stored type code;
            // any other value adds no condition.
            switch (parallelMigrationType)
            {
                case ParallelMigrationType.Internal:
                    sb.AppendLine(@"AND (_t.[Worker_No] = @WorkerNumber AND _t.[ParallelMigrationType] = 3)");
                    break;

                case ParallelMigrationType.ImportSessionManager:
                    sb.AppendLine(@"AND (_t.[Worker_No] = @WorkerNumber AND _t.[ParallelMigrationType] = 1)");
                    break;

                case ParallelMigrationType.External:
                    sb.AppendLine(@"AND (_t.[Worker_No] = @WorkerNumber AND _t.[ParallelMigrationType] = 2)");
                    break;
            }

            if (!string.IsNullOrEmpty(search))
            {
                // Parameterised substring match: the search text ab matches codes such as xaby.
                // The wildcard characters % and _ inside the search keep their LIKE meaning.
                sb.AppendLine(@"AND (_t.[Code] LIKE '%' + @Code + '%')");
            }

            // The count query stops here because it must span all matching rows, and SQL Server
            // rejects an ORDER BY on a non-aggregated column in it.
            if (!selectRows)
            {
                return sb.ToString();
            }
            bool hasOrderBy = false;
            if (paging?.SortColumns != null && paging.SortColumns.Count > 0)
            {
                // Only the first sort column is used; later entries are ignored, and an empty
                // column name leaves the rows unordered.
                SortColumn sortColumn = paging.SortColumns[0];
                if (!string.IsNullOrEmpty(sortColumn.ColumnName))
                {
                    // The name is placed straight into the SQL text, so it must appear in
                    // AllowedSortColumns first. Matching ignores case, and the name is then used
                    // as the caller spelled it.
                    if (!AllowedSortColumns.Contains(sortColumn.ColumnName))
                    {
                        throw new ArgumentException($"Invalid sort column '{sortColumn.ColumnName}'. Allowed: {string.Join(", ", AllowedSortColumns)}");
                    }

                    // Any direction other than Ascending sorts descending.
                    var sortOrder = sortColumn.SortDirection == SortDirection.Ascending ? "ASC" : "DESC";
                    sb.AppendLine($"ORDER BY _t.[{sortColumn.ColumnName}] {sortOrder}");
                    hasOrderBy = true;
                }
            }

            // OFFSET is only valid in SQL Server after ORDER BY, so paging without a sort column
            // uses an unspecified order. PageNumber starts at 1: page 3 with size 20 skips 40 rows.
            // A page number of 0 or less starts at the first row.
            if (paging?.PageSize > 0)
            {
                if (!hasOrderBy)
                {
                    sb.AppendLine("ORDER BY (SELECT NULL)");
                }
                sb.AppendLine($"OFFSET {paging.PageSize * Math.Max(0, (paging.PageNumber ?? 1) - 1)} ROWS FETCH NEXT {paging.PageSize} ROWS ONLY");
            }

            return sb.ToString();

        }

        /// <summary>
        /// These are the sort columns callers may name, compared case-insensitively; Worker_No is
        /// listed as a literal beside the DatabaseConstants names.
        /// </summary>
        private static readonly HashSet<string> AllowedSortColumns = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase)
        {
            DatabaseConstants.Id,
            DatabaseConstants.Code,
            DatabaseConstants.UserId,
            DatabaseConstants.Operation,
            DatabaseConstants.Reason,
            "Worker_No"
        };

        /// <summary>
        /// Without a customer folder, only ApplicationName is set. With one, internal storage at
        /// that folder is set, and InitStorageContext runs after both storage fields are assigned.
        /// </summary>
        private Configuration BuildConfiguration(string applicationName, string customerFolderPath)
        {
            Configuration configuration = new Configuration { ApplicationName = applicationName };
            if (!string.IsNullOrEmpty(customerFolderPath))
            {
                configuration.StorageLocation = mireza.Common.StorageLocation.Internal;
                configuration.StorageLocationFolder = customerFolderPath;
                configuration.InitStorageContext();
            }
            return configuration;
        }

        /// <summary>
        /// Copies the seven shared ItemResult fields; whether the item came from an export or an
        /// import read is not carried into the model.
        /// </summary>
        private ItemResultModel ConvertItemToModel(ItemResult item)
        {
            return new ItemResultModel()
            {
                Code = item.Code,
                Operation = item.Operation,
                DetailedType = item.DetailedType,
                Details = item.Details,
                Id = item.Id,
                Reason = item.Reason,
                UserId = item.UserId
            };
        }

        #endregion
    }
}
