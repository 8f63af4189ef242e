/*
 * Stores and reads the migration items of a configuration in PostgreSQL, partly through named
 * database functions and partly through SQL assembled here. Read methods share one FROM/WHERE
 * clause built by BuildMigrationItemsQuery and add their own SELECT list, sorting and paging. Bulk
 * writes send whole arrays of MigrationItemPostgre or ArrayPostgre values through data sources
 * taken from NpgsqlDataSourceCache. Passwords are encrypted with the instance id on the way to the
 * database and decrypted on the way out, so callers work with clear values, and values that
 * IsPasswordEncrypted recognises are not encrypted again. Many methods put their database work in
 * a lambda passed to _retryExecuter.Execute together with a description, and each such lambda
 * opens its own connection.
 */
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Common;
using mireza.Migration.Core;
using Dapper;
using Npgsql;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Models.Paged;
using PoweredBy.DataAccess.Models.Postgre;
using PoweredBy.DataAccess.PostgreRepositories;
using PoweredBy.DataAccess.Repositories;
using PoweredBy.DataAccess.Repositories.Interfaces;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Text;

namespace PoweredBy.DataAccess.PostgreRepositories
{
    /// <summary>
    /// Extends the generic auditing repository, keyed by an int Id, with configuration-scoped
    /// operations. The GetById, GetAll, Insert and Update overrides below all pass the password
    /// through EncryptPassword or DecryptPassword.
    /// </summary>
    public class MigrationItemRepositoryPostgre : AuditingRepositoryPostgre<MigrationItem, int>, IMigrationItemRepository
    {
        /// <summary>
        /// Names of the PostgreSQL functions this class calls. QueryToExecuteFunction and the
        /// ExecuteFunction helpers build the call from them, and several names also serve as the
        /// description handed to _retryExecuter.
        /// </summary>
        private const string CHANGE_MIGRATION_FLAG_SP = "MigrationItem_ChangeMigrateFlag";
        private const string CHANGE_MIGRATE_ITEM_TYPE_FLAG = "MigrationItem_ChangeMigrateItemTypeFlag";
        private const string CHANGE_IMPORT_TYPE_FLAG_SP = "MigrationItem_ChangeImportType";
        private const string DELETE_MIGRATION_ITEMS_SP = "MigrationItem_Delete";
        private const string DELETE_MIGRATION_ITEMS_NOT_TYPE_SP = "MigrationItem_DeleteWhereNotType";
        private const string UPDATE_MIGRATION_ITEMS_SP = "MigrationItem_Update";
        private const string GET_SUMMARY_INFO_SP = "MigrationItem_GetSummaryInfo";
        private const string VALIDATE_ITEMS_SP = "MigrationItems_Validate";
        private const string ANY_ITEMS_HAS_SELECTED_DRIVE_OPTION_SP = "MigrationItem_AnyItemHasSelectedDriveOption";
        private const string ANY_ITEMS_HAS_SELECTED_MIGRATE_EMAIL_SP = "MigrationItem_AnyItemHasSelectedEmailOption";
        private const string GET_CONFIGURATION_MIGRATION_ITEMS = "GetConfigurationMigrationItems";
        private const string GET_CONFIGURATION_MIGRATION_ITEMS_BY_IDS = "GetConfigurationMigrationItemsByIds";
        private const string GET_CONFIGURATION_MIGRATION_ITEM_REFS_BY_IDS = "GetConfigurationMigrationItemRefsByIds";
        private const string GET_ID_ITEMS_BY_PROJECTID_SP = "MigrationItem_GetIdItemsByProjectId";
        private const string CHANGE_MIGRATE_ITEM_PRIORITY_SP = "MigrationItem_ChangePriority";
        private const string GET_PAGED_ITEMS_SP = "GetPagedMigrationItem";
        private const string INSERT_MIGRATION_ITEMS_SP = "MigrationItem_Insert";
        private const string CHANGE_MIGRATION_ITEMS_SP = "MigrationItem_Change";

        /// <summary>
        /// These names are passed to NpgsqlDataSourceCache.GetDataSource together with an element
        /// type: MIGRATION_ITEMS_TYPE goes with MigrationItemPostgre arrays and ARRAY_TYPE goes
        /// with ArrayPostgre id arrays.
        /// </summary>
        private const string MIGRATION_ITEMS_TYPE = "MigrationItems";
        private const string ARRAY_TYPE = "Array";
        /// <summary>
        /// Two more function names, read by GetItemsInfoForDomainScan and by
        /// GetConfigurationBatchType respectively.
        /// </summary>
        private const string GET_ITEMS_INFO_FOR_DOMAIN_SCAN = "MigrationItem_GetItemsInfoForDomainScan";
        private const string GET_CONFIGURATION_BATCH_TYPE_SP = "GetConfigurationBatchType";

        /// <summary>
        /// Passes the base class five function names: the by-id read,
        /// GET_CONFIGURATION_MIGRATION_ITEMS, and the insert, delete and update functions for the
        /// ConfigurationMigrationItem rows.
        /// </summary>
        public MigrationItemRepositoryPostgre(IConnectionFactory connectionFactory, IRetryExecuter retryExecuter)
            : base(connectionFactory, retryExecuter,
                "GetConfigurationMigrationItemById",
                GET_CONFIGURATION_MIGRATION_ITEMS,
                "InsertConfigurationMigrationItem",
                "DeleteConfigurationMigrationItem",
                "UpdateConfigurationMigrationItem")
        {
        }

        /// <summary>
        /// The password is encrypted only inside the parameter object, so entity.Password itself
        /// keeps its value. The parameter object goes through DbHelpers.ExtendWithAudit with userId
        /// before _insertSp runs, and p_UpdateTs is taken in UTC at the moment of the call.
        /// </summary>
        public override void Insert(MigrationItem entity, Guid userId)
        {
            ExecuteFunction(_insertSp, DbHelpers.ExtendWithAudit(new
            {
                p_IdField = entity.IdField,
                p_ConfigId = entity.ConfigurationId,
                p_ExportName = entity.ExportName,
                p_ImportName = entity.ImportName,
                p_Name = entity.Name,
                p_Desc = entity.Description,
                p_Password = EncryptPassword(entity.Password),
                p_DocumentsPath = entity.DocumentsPath,
                p_ArchivePath = entity.ArchivePath,
                p_Mail = entity.Mail,
                p_Contacts = entity.Contacts,
                p_Tasks = entity.Tasks,
                p_Drive = entity.Drive,
                p_Calendar = entity.Calendar,
                p_Sites = entity.Sites,
                p_ExportType = (int)entity.ExportType,
                p_ImportType = (int)entity.ImportType,
                p_Migrate = entity.Migrate,
                p_Priority = entity.Priority,
                p_Notes = entity.Notes,
                p_UserId = userId,
                p_UpdateTs = DateTime.UtcNow,
                p_ObjectRef = entity.ObjectRef,
                p_ImportObjectRef = entity.ImportObjectRef,
                p_Channels = entity.Channels,
                p_DestinationPath = entity.DocumentsDestinationPath,
                p_LinksParser = entity.LinksParser
            }, userId));
        }

        /// <summary>
        /// Uses the same parameter set as the audited Insert plus p_Id, which picks the row. As in
        /// Insert, the password is encrypted only in the parameters, and a value that already
        /// passes IsPasswordEncrypted is sent unchanged.
        /// </summary>
        public override void Update(MigrationItem entity, Guid userId)
        {
            ExecuteFunction(_updateSp, DbHelpers.ExtendWithAudit(new
            {
                p_IdFiled = entity.IdField,
                p_ConfigId = entity.ConfigurationId,
                p_ExportName = entity.ExportName,
                p_ImportName = entity.ImportName,
                p_Name = entity.Name,
                p_Desc = entity.Description,
                p_Password = EncryptPassword(entity.Password),
                p_DocumentsPath = entity.DocumentsPath,
                p_ArchivePath = entity.ArchivePath,
                p_Mail = entity.Mail,
                p_Contacts = entity.Contacts,
                p_Tasks = entity.Tasks,
                p_Drive = entity.Drive,
                p_Calendar = entity.Calendar,
                p_Sites = entity.Sites,
                p_ExportType = (int)entity.ExportType,
                p_ImportType = (int)entity.ImportType,
                p_Migrate = entity.Migrate,
                p_Priority = entity.Priority,
                p_Notes = entity.Notes,
                p_UserId = userId,
                p_UpdateTs = DateTime.UtcNow,
                p_ObjectRef = entity.ObjectRef,
                p_ImportObjectRef = entity.ImportObjectRef,
                p_Channels = entity.Channels,
                p_DestinationPath = entity.DocumentsDestinationPath,
                p_LinksParser = entity.LinksParser,
                p_Id = entity.Id
            }, userId));
        }

        /// <summary>
        /// The base Insert reads the password from the entity itself. ExecuteWithEncryptedPassword
        /// therefore swaps in the encrypted value for the duration of the call and restores the
        /// clear one afterwards, even if the insert throws.
        /// </summary>
        public override void Insert(MigrationItem entity)
        {
            ExecuteWithEncryptedPassword(entity, () => base.Insert(entity));
        }

        /// <summary>
        /// Uses the same swap as Insert: the base Update sees the encrypted password, and the
        /// caller's entity gets its clear value back once the call returns or fails.
        /// </summary>
        public override void Update(MigrationItem entity)
        {
            ExecuteWithEncryptedPassword(entity, () => base.Update(entity));
        }

        public override MigrationItem GetById(int id)
        {
            // If the base returns null, DecryptPassword hands that null back unchanged.
            return DecryptPassword(base.GetById(id));
        }

        public override IEnumerable<MigrationItem> GetAll()
        {
            // ToList materialises the rows so that DecryptPasswords can decrypt each item in place
            // before they are returned.
            return DecryptPasswords(base.GetAll().ToList());
        }

        /// <summary>
        /// Returns the configuration's items that match filter, ordered and optionally paged. A
        /// null filter adds no conditions, sorts by ImportName then Id, and applies no paging. The
        /// WHERE clause and parameters come from BuildMigrationItemsQuery, so this query, GetIds
        /// and the filtered count in GetByConfigurationIdWithTotalItems all select the same rows.
        /// </summary>
        public IEnumerable<MigrationItem> GetByConfigurationId(Guid configurationId, MigrationItemsFilter? filter = null)
        {
            var (fromClause, parameters) = BuildMigrationItemsQuery(configurationId, filter);

            var query = new StringBuilder();
            query.AppendLine("SELECT i.*");
            query.AppendLine(fromClause);

            // SortingColumn never reaches the SQL as given. GetSortColumnName maps it onto a
            // MigrationItem property name, and an unknown name throws ArgumentException before any
            // query runs.
            if (!string.IsNullOrEmpty(filter?.SortingColumn))
            {
                var sortColumnName = GetSortColumnName(filter.SortingColumn);
                // Id is added as a second sort key so that rows with equal sort values keep a
                // fixed order and consecutive pages split the rows consistently. Any
                // SortingDirection other than DESCENDING sorts ascending.
                query.AppendLine($"ORDER BY i.\"{sortColumnName}\" {(filter.SortingDirection == SortingDirection.DESCENDING ? "DESC" : "ASC")}, i.\"Id\" ASC");
            }
            else
            {
                query.AppendLine("ORDER BY i.\"ImportName\" ASC, i.\"Id\" ASC");
            }

            // LIMIT and OFFSET are added independently, so either one can be set alone. PageStart
            // is a row offset, not a page number: PageLength 50 with PageStart 100 returns rows
            // 101 to 150 of the ordered result.
            if (filter?.PageLength != null)
            {
                query.AppendLine("LIMIT @PageLength");
            }

            if (filter?.PageStart != null)
            {
                query.AppendLine("OFFSET @PageStart;");
            }

            // The data source is looked up in the cache by connection string. The lambda opens a
            // new connection from it each time it runs and disposes that connection at the end.
            var dataSource = mireza.Common.NpgsqlDataSourceCache.GetDataSource(_connectionFactory.ConnectionString);
            return _retryExecuter.Execute(() =>
            {
                using var connection = dataSource.OpenConnection();
                // ToList materialises the rows before the connection is disposed, and the items
                // are then decrypted in place.
                return DecryptPasswords(connection.Query<MigrationItem>(
                    query.ToString(),
                    parameters).ToList());
            }, "Get migration items by configuration ID and filters");

            // Helper method to get actual property name for sorting
            string GetSortColumnName(string columnName)
            {
                // The lookup uses an invariant, case-insensitive comparison, so "importname"
                // resolves to ImportName. The property's own spelling is then quoted into ORDER
                // BY, which means only MigrationItem property names can ever appear there.
                var property = typeof(MigrationItem).GetProperties()
                    .FirstOrDefault(p => string.Compare(p.Name, columnName, StringComparison.InvariantCultureIgnoreCase) == 0);

                if (property == null)
                {
                    throw new ArgumentException($"Invalid sorting column name: {columnName}");
                }

                return property.Name;
            }
        }

        /// <summary>
        /// Works like GetByConfigurationId but returns a PagedMigrationItemResult. It holds the
        /// page of items, a TotalCount of all items visible for the configuration, and a
        /// TotalFilteredCount of the items that match the filter, all read over one connection.
        /// </summary>
        public PagedMigrationItemResult GetByConfigurationIdWithTotalItems(Guid configurationId, MigrationItemsFilter? filter = null)
        {
            var (fromClause, parameters) =
                BuildMigrationItemsQuery(configurationId, filter);

            //
            // Items query
            //
            var itemsQuery = new StringBuilder();

            itemsQuery.AppendLine("SELECT i.*");
            itemsQuery.AppendLine(fromClause);

            // sorting
            if (!string.IsNullOrEmpty(filter?.SortingColumn))
            {
                // Performs the same case-insensitive property lookup as GetSortColumnName, written
                // inline. A null result means no property matched.
                var sortColumnName = typeof(MigrationItem)
                    .GetProperties()
                    .FirstOrDefault(p =>
                        string.Compare(
                            p.Name,
                            filter.SortingColumn,
                            StringComparison.InvariantCultureIgnoreCase) == 0)
                    ?.Name;

                if (sortColumnName == null)
                    throw new ArgumentException(
                        $"Invalid sorting column name: {filter.SortingColumn}");

                itemsQuery.AppendLine(
                    $"ORDER BY i.\"{sortColumnName}\" {(filter.SortingDirection == SortingDirection.DESCENDING ? "DESC" : "ASC")}, i.\"Id\" ASC");
            }
            else
            {
                itemsQuery.AppendLine("ORDER BY i.\"ImportName\" ASC, i.\"Id\" ASC");
            }

            // pagination
            if (filter?.PageLength != null)
                itemsQuery.AppendLine("LIMIT @PageLength");

            if (filter?.PageStart != null)
                itemsQuery.AppendLine("OFFSET @PageStart;");

            //
            // Count queries
            //
            var countQuery = @"SELECT COUNT(*)
FROM ""ConfigurationMigrationItems"" i
INNER JOIN ""Configurations"" c ON c.""Id"" = i.""ConfigurationId""
WHERE i.""ConfigurationId"" = @ConfigurationId
  AND (c.""MigrationItemsBatchType"" IS NULL OR c.""MigrationItemsBatchType"" = 100 OR i.""ExportType"" = c.""MigrationItemsBatchType"")";

            // countQuery above repeats only the configuration and batch-type conditions and
            // ignores the filter, which gives TotalCount. This filtered count reuses fromClause
            // without ORDER BY, LIMIT or OFFSET, so it counts every matching row and not just the
            // current page.
            var countQueryFiltered = new StringBuilder("SELECT COUNT(*)");
            countQueryFiltered.AppendLine(fromClause);

            var dataSource = mireza.Common.NpgsqlDataSourceCache.GetDataSource(_connectionFactory.ConnectionString);
            // The result object is created once, outside the lambda, and its three properties are
            // assigned inside it.
            var pagedItems = new PagedMigrationItemResult();

            return _retryExecuter.Execute(() =>
            {
                using var connection = dataSource.OpenConnection();

                // Items, TotalCount and TotalFilteredCount come from three separate statements run
                // on the same open connection.
                pagedItems.Items = DecryptPasswords(connection.Query<MigrationItem>(
                    itemsQuery.ToString(),
                    parameters).ToList());

                // countQuery uses only @ConfigurationId, so the remaining filter parameters are
                // passed along without being used.
                pagedItems.TotalCount = connection.ExecuteScalar<int>(
                    countQuery,
                    parameters);

                pagedItems.TotalFilteredCount = connection.ExecuteScalar<int>(
                    countQueryFiltered.ToString(),
                    parameters);

                return pagedItems;
            }, "Get migration items by configuration ID and filters with total count");
        }

        /// <summary>
        /// Returns only the Ids of matching rows, using the same conditions as GetByConfigurationId
        /// but with no ORDER BY, LIMIT or OFFSET. The paging fields in filter therefore have no
        /// effect, and the list comes back in whatever order the database returns.
        /// </summary>
        public List<int> GetIds(Guid configurationId, MigrationItemsFilter? filter = null)
        {
            var (fromClause, parameters) =
                BuildMigrationItemsQuery(configurationId, filter);

            var query = new StringBuilder();
            query.AppendLine("SELECT i.\"Id\"");
            query.AppendLine(fromClause);

            var dataSource = mireza.Common.NpgsqlDataSourceCache.GetDataSource(_connectionFactory.ConnectionString);
            return _retryExecuter.Execute(() =>
            {
                using var connection = dataSource.OpenConnection();
                return connection.Query<int>(
                    query.ToString(),
                    parameters).ToList();
            }, "Get migration ids by configuration ID and filters");
        }

        /// <summary>
        /// Merges or replaces the configuration's item list and writes the result in one
        /// MigrationItem_Update call. Example with stored A and B and incoming B2 (same ExportName
        /// as B) and C: overwrite false gives A, B, C; overwrite true with isItemsRemovalAllowed
        /// false gives B2, C, A; overwrite true with removal allowed gives B2, C.
        /// </summary>
        public void SetMigrationItemsForConfiguration(Guid configurationId, Guid userId, IEnumerable<MigrationItem> migrationItems, bool overwrite = false, bool skipUpdateConfigurationFields = false, bool migrateDrive = true, bool isItemsRemovalAllowed = true)
        {
            // Get configuration to check MigrationItemsBatchType
            var batchType = GetConfigurationBatchType(configurationId);

            // Filter migration items based on batch type
            if (batchType.HasValue && batchType.Value != 100)
            {
                // A batch type other than null or 100 keeps only the incoming items whose
                // ExportType equals it. This is the same rule the read queries apply in SQL; for
                // example, batch type 2 keeps only items whose ExportType is (UserType)2.
                var allowedType = (UserType)batchType.Value;

                migrationItems = migrationItems.Where(i => i.ExportType == allowedType).ToList();
            }

            if (!overwrite)
            {
                // Stored items are read through GetByConfigurationId, so they already meet the
                // batch-type rule and arrive with decrypted passwords.
                // ToPostgreWithEncryptedPassword encrypts those passwords again further down.
                var existingUsers = GetByConfigurationId(configurationId);
                // Incoming items are matched to stored ones by ExportName only. An incoming item
                // whose ExportName already exists is dropped, so the stored row wins and is not
                // updated by this call.
                var newUsers = migrationItems.Where(nu => existingUsers.All(u => u.ExportName != nu.ExportName)).ToList();

                migrationItems = existingUsers.Union(newUsers).ToList();
            }
            else if (!isItemsRemovalAllowed)
            {
                // Overwriting without removal: the stored items the new list does not name stay.
                var incoming = migrationItems.ToList();
                // The stored items kept are those whose ExportName appears in no incoming item.
                // incoming is materialised first so that the All check does not re-enumerate the
                // caller's sequence for every stored row.
                var keptUsers = GetByConfigurationId(configurationId).Where(u => incoming.All(nu => nu.ExportName != u.ExportName));
                // Incoming items come first and the kept stored items follow. GroupBy keeps this
                // order within each group, so in the IdField deduplication below an incoming item
                // keeps its IdField over a stored one.
                migrationItems = incoming.Concat(keptUsers).ToList();
            }

            var items = migrationItems.ToList();

            // With migrateDrive false, Drive is overwritten on every item, stored ones included:
            // it becomes true for USER_RESOURCE_FOLDER export types and false for all others. The
            // objects are the caller's own or the ones just read, so the caller sees the change
            // after the call.
            if (!migrateDrive)
            {
                // exclude user drive from migration
                items.ForEach(n => n.Drive = n.ExportType == UserType.USER_RESOURCE_FOLDER);
            }

            // Example: for three items sharing IdField "x", the first keeps "x" and the other two
            // get fresh Guid strings. These objects are changed in place.
            var duplicates = items.GroupBy(b => b.IdField).Where(b => b.Count() > 1).ToList();
            duplicates.ForEach(b =>
            {
                // the first item in the group should remain with the same IdField.
                // for the duplicated records its @IdField must be set to a new value,
                // so they can be successfully inserted into the configuration_migration_items table
                b.Skip(1).ToList().ForEach(i => i.IdField = Guid.NewGuid().ToString());
            });

            // Unlike the other bulk writes here, this write is not wrapped in
            // _retryExecuter.Execute and opens its connection directly.
            var dataSource = mireza.Common.NpgsqlDataSourceCache.GetDataSource<MigrationItemPostgre>(_connectionFactory.ConnectionString, MIGRATION_ITEMS_TYPE);
            // Every item, whether merged or incoming, becomes a MigrationItemPostgre with an
            // encrypted password, and the whole array travels as a single parameter. All items
            // share one p_UpdateTs.
            var param = new
            {
                p_ConfigurationId = configurationId,
                p_MigrationItems = items.Select(ToPostgreWithEncryptedPassword).ToArray(),
                p_UpdateTs = DateTime.UtcNow,
                p_UserId = userId,
                p_SkipUpdateConfigurationFields = skipUpdateConfigurationFields
            };

            // QueryToExecuteFunction builds the function call from the parameter object, and
            // Dapper then binds that same object to it.
            var query = QueryToExecuteFunction(UPDATE_MIGRATION_ITEMS_SP, param);
            using var connection = dataSource.OpenConnection();
            connection.Execute(query, param);
        }

        /// <summary>
        /// Sets Migrate to migrate for the given Ids in one function call. The ids are wrapped as
        /// ArrayPostgre values so that they travel as a single array parameter.
        /// </summary>
        public void ChangeMigrateFlag(Guid configurationId, Guid userId, IEnumerable<int> ids, bool migrate)
        {
            _retryExecuter.Execute(() =>
            {
                // The data source is requested for ArrayPostgre under ARRAY_TYPE, the same pairing
                // every id-array call in this class uses.
                var dataSource = mireza.Common.NpgsqlDataSourceCache.GetDataSource<ArrayPostgre>(_connectionFactory.ConnectionString, ARRAY_TYPE);

                var param = new
                {
                    p_ConfigurationId = configurationId,
                    p_ArrayItems = ids.Select(id => new ArrayPostgre { Id = id }).ToArray(),
                    p_Migrate = migrate,
                    p_UpdateTs = DateTime.UtcNow,
                    p_UserId = userId
                };
                var query = QueryToExecuteFunction(CHANGE_MIGRATION_FLAG_SP, param);
                using var connection = dataSource.OpenConnection();
                connection.Execute(query, param);
            }, CHANGE_MIGRATION_FLAG_SP);
        }

        /// <summary>
        /// Sets or clears one kind of migration content for the given Ids. migrateItemType is
        /// lower-cased before it is sent, so "Mail" and "mail" reach the function the same way, and
        /// null is passed on as null.
        /// </summary>
        public void ChangeImportItemType(Guid configurationId, Guid userId, IEnumerable<int> ids, bool selected, string migrateItemType)
        {
            _retryExecuter.Execute(() =>
            {
                var dataSource = mireza.Common.NpgsqlDataSourceCache.GetDataSource<ArrayPostgre>(_connectionFactory.ConnectionString, ARRAY_TYPE);

                var param = new
                {
                    p_ConfigurationId = configurationId,
                    p_ArrayItems = ids.Select(id => new ArrayPostgre { Id = id }).ToArray(),
                    p_Selected = selected,
                    p_UpdateTs = DateTime.UtcNow,
                    p_UserId = userId,
                    p_MigrationItemType = migrateItemType?.ToLower()
                };
                var query = QueryToExecuteFunction(CHANGE_MIGRATE_ITEM_TYPE_FLAG, param);
                using var connection = dataSource.OpenConnection();
                connection.Execute(query, param);
            }, CHANGE_MIGRATE_ITEM_TYPE_FLAG);
        }

        /// <summary>
        /// Sends importType as a plain int and the MigrationItemFlags value as given, along with
        /// the id array and audit user.
        /// </summary>
        public void ChangeImportType(Guid configurationId, Guid userId, IEnumerable<int> ids, int importType, MigrationItemFlags flags)
        {
            _retryExecuter.Execute(() =>
            {
                var dataSource = mireza.Common.NpgsqlDataSourceCache.GetDataSource<ArrayPostgre>(_connectionFactory.ConnectionString, ARRAY_TYPE);

                var param = new
                {
                    p_ConfigurationId = configurationId,
                    p_ArrayItems = ids.Select(id => new ArrayPostgre { Id = id }).ToArray(),
                    p_ImportType = importType,
                    p_Flags = flags,
                    p_UpdateTs = DateTime.UtcNow,
                    p_UserId = userId
                };
                var query = QueryToExecuteFunction(CHANGE_IMPORT_TYPE_FLAG_SP, param);
                using var connection = dataSource.OpenConnection();
                connection.Execute(query, param);
            }, CHANGE_IMPORT_TYPE_FLAG_SP);
        }

        /// <summary>
        /// Calls MigrationItem_DeleteWhereNotType with the configuration, exportType and audit
        /// user. Unlike the array-based deletes, it goes through ExecuteFunction and not through a
        /// lambda of its own.
        /// </summary>
        public void DeleteMigrationItemsNotType(Guid configurationId, Guid userId, int exportType)
        {
            ThrowIf.Argument.IsNull(configurationId, nameof(configurationId));
            ThrowIf.Argument.IsNull(userId, nameof(userId));

            ExecuteFunction(DELETE_MIGRATION_ITEMS_NOT_TYPE_SP, new
            {
                p_ConfigurationId = configurationId,
                p_ExportType = exportType,
                p_UpdateTs = DateTime.UtcNow,
                p_UserId = userId
            });
        }

        /// <summary>
        /// Deletes by id list in one function call. ids is enumerated inside the lambda, so a lazy
        /// sequence is evaluated again each time the lambda runs.
        /// </summary>
        public void DeleteMigrationItems(Guid configurationId, Guid userId, IEnumerable<int> ids)
        {
            _retryExecuter.Execute(() =>
            {
                var dataSource = mireza.Common.NpgsqlDataSourceCache.GetDataSource<ArrayPostgre>(_connectionFactory.ConnectionString, ARRAY_TYPE);
                var param = new
                {
                    p_ConfigurationId = configurationId,
                    p_ArrayItems = ids.Select(id => new ArrayPostgre { Id = id }).ToArray(),
                    p_UpdateTs = DateTime.UtcNow,
                    p_UserId = userId
                };
                var query = QueryToExecuteFunction(DELETE_MIGRATION_ITEMS_SP, param);
                using var connection = dataSource.OpenConnection();
                connection.Execute(query, param);
            }, DELETE_MIGRATION_ITEMS_SP);
        }

        /// <summary>
        /// Delegates with an empty id list, so the function receives an empty array in
        /// p_ArrayItems.
        /// </summary>
        public void DeleteMigrationItems(Guid configurationId, Guid userId)
        {
            DeleteMigrationItems(configurationId, userId, new List<int>());
        }

        /// <summary>
        /// Marks or unmarks as priority the single item chosen by id within the configuration.
        /// </summary>
        public void SetPriority(Guid configurationId, Guid userId, int id, bool isPriority)
        {
            ExecuteFunction(CHANGE_MIGRATE_ITEM_PRIORITY_SP, new
            {
                p_ConfigurationId = configurationId,
                p_Id = id,
                p_IsPriority = isPriority,
                p_UpdateTs = DateTime.UtcNow,
                p_UserId = userId
            });
        }

        public MigrationItemsSummaryModel GetSummaryInfo(Guid configurationId)
        {
            // Reads one summary row for the configuration through ExecuteSingleFunctionInternal.
            return ExecuteSingleFunctionInternal<MigrationItemsSummaryModel>(GET_SUMMARY_INFO_SP, new { p_ConfigurationId = configurationId });
        }

        /// <summary>
        /// Returns full items for the given ids and decrypts their passwords. The function is
        /// called through QueryToExecuteFunctionWithReturnedValue so that its rows can be read with
        /// Query.
        /// </summary>
        public IEnumerable<MigrationItem> GetByIds(Guid configurationId, List<int> ids)
        {
            return _retryExecuter.Execute(() =>
            {
                var dataSource = mireza.Common.NpgsqlDataSourceCache.GetDataSource<ArrayPostgre>(_connectionFactory.ConnectionString, ARRAY_TYPE);
                var param = new
                {
                    p_ConfigurationId = configurationId,
                    p_ArrayItems = ids.Select(id => new ArrayPostgre { Id = id }).ToArray()
                };
                var query = QueryToExecuteFunctionWithReturnedValue(GET_CONFIGURATION_MIGRATION_ITEMS_BY_IDS, param);
                using var connection = dataSource.OpenConnection();
                return DecryptPasswords(connection.Query<MigrationItem>(query, param).ToList());
            }, GET_CONFIGURATION_MIGRATION_ITEMS_BY_IDS);
        }

        /// <summary>
        /// Returns MigrationItemRef rows for the given ids, with no password handling.
        /// </summary>
        public List<MigrationItemRef> GetRefsByIds(Guid configurationId, List<int> ids)
        {
            return _retryExecuter.Execute(() =>
            {
                var dataSource = mireza.Common.NpgsqlDataSourceCache.GetDataSource<ArrayPostgre>(_connectionFactory.ConnectionString, ARRAY_TYPE);
                var param = new
                {
                    p_ConfigurationId = configurationId,
                    p_ArrayItems = ids.Select(id => new ArrayPostgre { Id = id }).ToArray()
                };
                var query = QueryToExecuteFunctionWithReturnedValue(GET_CONFIGURATION_MIGRATION_ITEM_REFS_BY_IDS, param);
                using var connection = dataSource.OpenConnection();
                return connection.Query<MigrationItemRef>(query, param).ToList();
            }, GET_CONFIGURATION_MIGRATION_ITEM_REFS_BY_IDS);
        }

        /// <summary>
        /// Runs MigrationItems_Validate, which hands back three refcursors: one bool saying whether
        /// anything is to be migrated, and two string lists, one of duplicate items and one of
        /// source accounts with mismatched types.
        /// </summary>
        public ValidateMigrationItemsResult ValidateItems(Guid configurationId)
        {
            return _retryExecuter.Execute(() =>
            {
                var result = new ValidateMigrationItemsResult();

                using (var connection = _connectionFactory.CreateConnection())
                {
                    OpenConnection(connection, VALIDATE_ITEMS_SP);

                    // PostgreSQL refcursors stay open only inside the transaction that created
                    // them, so the procedure call and the three fetches must share this
                    // transaction. It is never committed and ends when disposed.
                    using var transaction = connection.BeginTransaction();

                    var parameters = new DynamicParameters();
                    parameters.Add("p_ConfigurationId", configurationId);
                    // These output parameters receive the cursor names chosen by the function, and
                    // each name is then fetched through BaseQueryRepositoryPostgre.FetchQuery.
                    parameters.Add("ref1", null, direction: ParameterDirection.Output);
                    parameters.Add("ref2", null, direction: ParameterDirection.Output);
                    parameters.Add("ref3", null, direction: ParameterDirection.Output);
                    connection.Execute($"\"{VALIDATE_ITEMS_SP}\"", parameters, transaction, commandType: CommandType.StoredProcedure);

                    var recordRefcursor1 = parameters.Get<string>("ref1");
                    var recordRefcursor2 = parameters.Get<string>("ref2");
                    var recordRefcursor3 = parameters.Get<string>("ref3");

                    // HasItemsToMigrate is false when the first cursor yields no row, and
                    // SingleOrDefault throws if the cursor yields more than one row.
                    result.HasItemsToMigrate = connection.Query<bool>(BaseQueryRepositoryPostgre.FetchQuery(recordRefcursor1)).SingleOrDefault();
                    result.DuplicateItems = connection.Query<string>(BaseQueryRepositoryPostgre.FetchQuery(recordRefcursor2)).ToList();
                    result.MultipleSourceAccountsWithMismatchedTypes = connection.Query<string>(BaseQueryRepositoryPostgre.FetchQuery(recordRefcursor3)).ToList();
                }

                return result;

            }, "Validate migration items");
        }

        public bool AnyItemsHasSelectedDriveOption(Guid configurationId)
        {
            return ExecuteScalarFunctionInternal<bool>(ANY_ITEMS_HAS_SELECTED_DRIVE_OPTION_SP, new { p_ConfigurationId = configurationId });
        }

        public bool AnyItemsHasSelectedEmailOption(Guid configurationId)
        {
            return ExecuteScalarFunctionInternal<bool>(ANY_ITEMS_HAS_SELECTED_MIGRATE_EMAIL_SP, new { p_ConfigurationId = configurationId });
        }

        /// <summary>
        /// Uses the GetPagedMigrationItem function instead of BuildMigrationItemsQuery. Paging goes
        /// by pageNumber and pageSize, and filtering by the single filter string, all of it
        /// interpreted in the database.
        /// </summary>
        public IPagedEntry<MigrationItem> GetPaged(Guid configurationId, int pageNumber, int pageSize, string filter = null)
        {
            var result = new MigrationItemPagedEntry();

            _retryExecuter.Execute(() =>
            {
                using (var connection = _connectionFactory.CreateConnection())
                {
                    OpenConnection(connection, GET_PAGED_ITEMS_SP);

                    // As in ValidateItems, the transaction keeps both refcursors open until they
                    // have been fetched.
                    using var transaction = connection.BeginTransaction();

                    var parameters = new DynamicParameters();
                    // Set input parameters
                    parameters.Add("p_ConfigurationId", configurationId);
                    parameters.Add("p_PageNumber", pageNumber);
                    parameters.Add("p_PageSize", pageSize);

                    // Set output parameters
                    parameters.Add("ref1", null, direction: ParameterDirection.Output);
                    parameters.Add("ref2", null, direction: ParameterDirection.Output);
                    parameters.Add("p_Filter", filter);

                    // Execute SP
                    connection.Execute($"\"{GET_PAGED_ITEMS_SP}\"", parameters, transaction, commandType: CommandType.StoredProcedure);

                    // Retrieve ref cursorts
                    var recordRefcursor1 = parameters.Get<string>("ref1");
                    var recordRefcursor2 = parameters.Get<string>("ref2");

                    result.Items = DecryptPasswords(connection.Query<MigrationItem>(BaseQueryRepositoryPostgre.FetchQuery(recordRefcursor1)).ToList());
                    // TotalCount is 0 when the second cursor yields no row.
                    result.TotalCount = connection.Query<int>(BaseQueryRepositoryPostgre.FetchQuery(recordRefcursor2)).SingleOrDefault();
                }
            }, "Get paged migration items"); // the lambda opens its own transaction for the ref cursors

            // result is filled inside the lambda and returned after Execute completes.
            return result;
        }

        /// <summary>
        /// Sends all items to MigrationItem_Insert as one MigrationItemPostgre array with encrypted
        /// passwords. Unlike SetMigrationItemsForConfiguration, it applies no merge, batch-type
        /// filter or IdField deduplication.
        /// </summary>
        public void InsertMigrationItems(Guid configurationId, IEnumerable<MigrationItem> items, Guid userId)
        {
            _retryExecuter.Execute(() =>
            {
                var dataSource = mireza.Common.NpgsqlDataSourceCache.GetDataSource<MigrationItemPostgre>(_connectionFactory.ConnectionString, MIGRATION_ITEMS_TYPE);
                var param = new
                {
                    p_ConfigurationId = configurationId,
                    p_MigrationItems = items.Select(ToPostgreWithEncryptedPassword).ToArray(),
                    p_UpdateTs = DateTime.UtcNow,
                    p_UserId = userId
                };
                var query = QueryToExecuteFunction(INSERT_MIGRATION_ITEMS_SP, param);
                using var connection = dataSource.OpenConnection();
                connection.Execute(query, param);
            }, INSERT_MIGRATION_ITEMS_SP);
        }

        /// <summary>
        /// Has the same shape as InsertMigrationItems but calls MigrationItem_Change.
        /// </summary>
        public void UpdateMigrationItems(Guid configurationId, IEnumerable<MigrationItem> items, Guid userId)
        {
            _retryExecuter.Execute(() =>
            {
                var dataSource = mireza.Common.NpgsqlDataSourceCache.GetDataSource<MigrationItemPostgre>(_connectionFactory.ConnectionString, MIGRATION_ITEMS_TYPE);
                var param = new
                {
                    p_ConfigurationId = configurationId,
                    p_MigrationItems = items.Select(ToPostgreWithEncryptedPassword).ToArray(),
                    p_UpdateTs = DateTime.UtcNow,
                    p_UserId = userId
                };
                var query = QueryToExecuteFunction(CHANGE_MIGRATION_ITEMS_SP, param);
                using var connection = dataSource.OpenConnection();
                connection.Execute(query, param);
            }, CHANGE_MIGRATION_ITEMS_SP);
        }

        /// <summary>
        /// Writes items through MigrationItem_Update on the caller's connection and transaction, so
        /// it joins the caller's unit of work and leaves commit or rollback to the caller. It
        /// deduplicates IdField like SetMigrationItemsForConfiguration but skips the merge, the
        /// batch-type filter and the Drive handling.
        /// </summary>
        public void InsertItemsForConfiguration(Guid configurationId, Guid userId, IEnumerable<MigrationItem> migrationItems,
            IDbConnection connection, IDbTransaction transaction)
        {
            var items = migrationItems.ToList();
            var duplicates = items.GroupBy(b => b.IdField).Where(b => b.Count() > 1).ToList();
            duplicates.ForEach(b =>
            {
                // the first item in the group should remain with the same IdField.
                // for the duplicated records its @IdField must be set to a new value,
                // so they can be successfully inserted into the configuration_migration_items table
                b.Skip(1).ToList().ForEach(i => i.IdField = Guid.NewGuid().ToString());
            });

            var param = new
            {
                p_ConfigurationId = configurationId,
                p_MigrationItems = items.Select(ToPostgreWithEncryptedPassword).ToArray(),
                p_UpdateTs = DateTime.UtcNow,
                p_UserId = userId
            };
            var query = QueryToExecuteFunction(UPDATE_MIGRATION_ITEMS_SP, param);
            connection.Execute(query.ToString(), param, transaction);
        }

        public List<string> GetIdItemsByProjectId(Guid projectId)
        {
            // Returns the strings produced by MigrationItem_GetIdItemsByProjectId for the project
            // as a list.
            return ExecuteListFunctionInternal<string>(GET_ID_ITEMS_BY_PROJECTID_SP, new { p_ProjectId = projectId }).ToList();
        }

        /// <summary>
        /// exportTypes are sent as ArrayPostgre Ids, reusing the id array type for type numbers,
        /// and mailScan and driveScan are passed as flags. SingleOrDefault yields null when the
        /// function returns no row.
        /// </summary>
        public DomainScanItemsInfo GetItemsInfoForDomainScan(Guid configurationId, IEnumerable<int> exportTypes, bool mailScan, bool driveScan)
        {
            return _retryExecuter.Execute(() =>
            {
                var dataSource = mireza.Common.NpgsqlDataSourceCache.GetDataSource<ArrayPostgre>(_connectionFactory.ConnectionString, ARRAY_TYPE);
                var param = new
                {
                    p_ConfigId = configurationId,
                    p_ArrayItems = exportTypes.Select(id => new ArrayPostgre { Id = id }).ToArray(),
                    p_MailScan = mailScan,
                    p_DriveScan = driveScan
                };
                var query = QueryToExecuteFunctionWithReturnedValue(GET_ITEMS_INFO_FOR_DOMAIN_SCAN, param);
                using var connection = dataSource.OpenConnection();
                return connection.Query<DomainScanItemsInfo>(query, param).SingleOrDefault();
            }, GET_ITEMS_INFO_FOR_DOMAIN_SCAN);
        }

        /// <summary>
        /// Encrypts plaintext migration item passwords. Rows already encrypted with any known format
        /// (v3 or v2, see <see cref="IsPasswordEncrypted"/>) are left unchanged. UPDATE statements are guarded with the original column
        /// value to avoid overwriting a concurrent update.
        /// </summary>
        /// <returns>The number of migration item rows updated.</returns>
        public int EncryptPlaintextPasswords()
        {
            // Only encrypt when the instance id is already known.
            if (string.IsNullOrEmpty(InstanceHelper.GetInstanceId()))
                return 0;

            // Without an instance id, EncryptPassword would return every value unchanged, and each
            // guarded UPDATE would rewrite a row with its own value while still counting it. The
            // early return avoids that.
            return _retryExecuter.Execute(() =>
            {
                using (var connection = _connectionFactory.CreateConnection())
                {
                    OpenConnection(connection, "Encrypt plaintext migration item passwords");

                    // Empty and NULL passwords are excluded in SQL, since NULL <> '' is not true.
                    // The encrypted check needs Base64 decoding, so it runs in memory on the
                    // fetched rows.
                    var items = connection.Query<MigrationItem>(@"SELECT i.""Id"", i.""Password""
FROM ""ConfigurationMigrationItems"" i
WHERE i.""Password"" <> ''")
                        .Where(item => !IsPasswordEncrypted(item.Password)).ToList();

                    var updatedRows = 0;
                    // Each row is updated on its own. The WHERE on the original value makes a row
                    // changed since the SELECT match nothing, so that row adds 0. For example,
                    // four plaintext rows of which one was edited in the meantime give a result of
                    // 3.
                    foreach (var item in items)
                    {
                        updatedRows += connection.Execute(@"UPDATE ""ConfigurationMigrationItems""
SET ""Password"" = @Password
WHERE ""Id"" = @Id AND ""Password"" = @CurrentPassword", new
                        {
                            Id = item.Id,
                            Password = EncryptPassword(item.Password),
                            CurrentPassword = item.Password
                        });
                    }

                    return updatedRows;
                }
            }, "Encrypt plaintext migration item passwords");
        }

        private int? GetConfigurationBatchType(Guid configurationId)
        {
            // Returns null when the function yields null. SetMigrationItemsForConfiguration treats
            // null and 100 alike as no restriction.
            return ExecuteScalarFunctionInternal<int?>(GET_CONFIGURATION_BATCH_TYPE_SP, new
            {
                p_ConfigurationId = configurationId
            });
        }

        // Empty and already encrypted values are returned unchanged.
        // If the instance id is not available yet, the current value is kept as well;
        // a later EncryptPlaintextPasswords() call picks this up once the instance is ready.
        private static string EncryptPassword(string password)
        {
            // Example: "secret" with a known instance id becomes the output of StringUtil.EncStr,
            // while "" or a value already passing IsPasswordEncrypted comes back as is.
            var instanceId = InstanceHelper.GetInstanceId();
            if (string.IsNullOrEmpty(password) || string.IsNullOrEmpty(instanceId) || IsPasswordEncrypted(password))
                return password;

            return StringUtil.EncStr(password, instanceId);
        }

        private static MigrationItem DecryptPassword(MigrationItem item)
        {
            var instanceId = InstanceHelper.GetInstanceId();
            // Changes and returns the same item. A null item, an empty password, a missing
            // instance id, or a value that does not look encrypted all pass through untouched.
            if (item == null || string.IsNullOrEmpty(item.Password) || string.IsNullOrEmpty(instanceId) || !IsPasswordEncrypted(item.Password))
                return item;

            // A value that looks encrypted but fails to decrypt keeps its stored form, so one bad
            // password never makes a whole read fail.
            try
            {
                item.Password = StringUtil.DeStr(item.Password, instanceId);
            }
            catch (FormatException)
            {
                // undecodable value (malformed Base64) - leave stored value as is
            }
            catch (System.Security.Cryptography.CryptographicException)
            {
                // undecryptable value - leave stored value as is
            }

            return item;
        }

        private static List<MigrationItem> DecryptPasswords(List<MigrationItem> items)
        {
            // Decrypts in place and returns the same list instance so that callers can return it
            // directly.
            items.ForEach(item => DecryptPassword(item));
            return items;
        }

        // A password counts as encrypted when it carries a "v3:" or "v2:" prefix followed by Base64 data
        // that decodes to a non-empty multiple of 16 bytes; anything else is treated as plaintext.
        private static bool IsPasswordEncrypted(string password)
        {
            // password must not be null, because StartsWith would throw. Every caller here either
            // tests for null or empty first or passes rows filtered on a non-empty password.
            string payload = null;
            // "v3:" is tested before "v2:". A value with neither prefix, such as "secret", leaves
            // payload null and returns false at once.
            if (password.StartsWith("v3:"))
            {
                payload = password.Substring("v3:".Length);
            }
            else if (password.StartsWith("v2:"))
            {
                payload = password.Substring("v2:".Length);
            }

            if (payload == null)
                return false;

            // Only a whole number of 16-byte blocks counts as ciphertext. For example, "v3:" plus
            // 24 Base64 characters that decode to 16 bytes passes, while a value that decodes to
            // 12 bytes is treated as plaintext and gets encrypted again on the next save.
            // (net48 has no TryFromBase64String: malformed Base64 throws FormatException.)
            try
            {
                // Example: "v2:abc" has a three-character payload, which is not valid Base64, so
                // FromBase64String throws and the value counts as plaintext.
                var bytesWritten = Convert.FromBase64String(payload).Length;
                return bytesWritten >= 16 && bytesWritten % 16 == 0;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        private static MigrationItemPostgre ToPostgreWithEncryptedPassword(MigrationItem item)
        {
            // Builds the Postgres form from item through its constructor, then overwrites only
            // Password with the encrypted value; item's own Password is left as it was.
            var postgreItem = new MigrationItemPostgre(item);
            postgreItem.Password = EncryptPassword(item.Password);
            return postgreItem;
        }

        // Wraps a write operation so the database receives the encrypted password while the entity (and the callers
        // relying on it) keeps the clear value.
        private static void ExecuteWithEncryptedPassword(MigrationItem entity, Action databaseAction)
        {
            // The clear value is captured first so that the finally block can restore it whether
            // databaseAction succeeds or throws.
            var clearPassword = entity.Password;
            entity.Password = EncryptPassword(clearPassword);
            try
            {
                databaseAction();
            }
            finally
            {
                entity.Password = clearPassword;
            }
        }

        /// <summary>
        /// Builds FROM clause and parameters for MigrationItem queries based on configuration and filters
        /// </summary>
        private (string fromClause, DynamicParameters parameters) BuildMigrationItemsQuery(
            Guid configurationId,
            MigrationItemsFilter? filter)
        {
            // Replacing null with an empty filter lets the checks below read its properties
            // without null tests.
            filter ??= new MigrationItemsFilter();

            var fromClause = new StringBuilder();
            // The alias i is what the SELECT lists and ORDER BY clauses built by the callers refer
            // to.
            fromClause.AppendLine(@"FROM ""ConfigurationMigrationItems"" as i");
            fromClause.AppendLine(@"INNER JOIN ""Configurations"" as c ON c.""Id"" = i.""ConfigurationId""");
            fromClause.AppendLine(@"WHERE i.""ConfigurationId"" = @ConfigurationId");
            // An item is visible when its configuration has no batch type, has 100, or has a batch
            // type equal to the item's ExportType. SetMigrationItemsForConfiguration applies the
            // same rule in memory before writing.
            fromClause.AppendLine(@"AND (c.""MigrationItemsBatchType"" IS NULL OR c.""MigrationItemsBatchType"" = 100 OR i.""ExportType"" = c.""MigrationItemsBatchType"")");

            // Additional filters
            if (filter.ExportUserTypes != null && filter.ExportUserTypes.Any())
            {
                // Null or empty lists add no condition. Otherwise ANY matches a row whose value
                // equals one of the array's elements.
                fromClause.AppendLine(@"AND i.""ExportType"" = ANY(@ExportUserTypes)");
            }

            if (filter.ImportUserTypes != null && filter.ImportUserTypes.Any())
            {
                fromClause.AppendLine(@"AND i.""ImportType"" = ANY(@ImportUserTypes)");
            }

            if (filter.ImportNames != null && filter.ImportNames.Any())
            {
                fromClause.AppendLine(@"AND i.""ImportName"" = ANY(@ImportNames)");
            }

            if (filter.Migrate != null)
            {
                // Each nullable filter adds an equality test only when it is set, so null means
                // any value while false means only rows holding false.
                fromClause.AppendLine(@"AND i.""Migrate"" = @Migrate");
            }

            if (filter.Priority != null)
            {
                fromClause.AppendLine(@"AND i.""Priority"" = @Priority");
            }

            if (filter.Mail != null)
            {
                fromClause.AppendLine(@"AND i.""Mail"" = @Mail");
            }

            if (filter.Contacts != null)
            {
                fromClause.AppendLine(@"AND i.""Contacts"" = @Contacts");
            }

            if (filter.Tasks != null)
            {
                fromClause.AppendLine(@"AND i.""Tasks"" = @Tasks");
            }

            if (filter.Drive != null)
            {
                fromClause.AppendLine(@"AND i.""Drive"" = @Drive");
            }

            if (filter.Sites != null)
            {
                fromClause.AppendLine(@"AND i.""Sites"" = @Sites");
            }

            if (filter.Calendar != null)
            {
                fromClause.AppendLine(@"AND i.""Calendar"" = @Calendar");
            }

            if (filter.Notes != null)
            {
                fromClause.AppendLine(@"AND i.""Notes"" = @Notes");
            }

            if (filter.Channels != null)
            {
                fromClause.AppendLine(@"AND i.""Channels"" = @Channels");
            }

            if (filter.LinksParser != null)
            {
                fromClause.AppendLine(@"AND i.""LinksParser"" = @LinksParser");
            }

            if (!string.IsNullOrEmpty(filter.SearchText))
            {
                // This is a case-insensitive substring match on either name: SearchText "ann"
                // matches ExportName "Joanna" or ImportName "ANNE".
                fromClause.AppendLine(@"AND (LOWER(i.""ExportName"") LIKE LOWER(CONCAT('%', @SearchText, '%')) OR LOWER(i.""ImportName"") LIKE LOWER(CONCAT('%', @SearchText, '%')))");
            }

            // Every parameter is added whether or not its clause was emitted, so one parameter set
            // serves the items, id and count queries, including PageLength and PageStart, which
            // only the items queries use.
            var parameters = new DynamicParameters();
            parameters.Add("ConfigurationId", configurationId);
            parameters.Add("PageLength", filter.PageLength);
            parameters.Add("PageStart", filter.PageStart);
            parameters.Add("SearchText", filter.SearchText);
            // Enum lists become int arrays to match the int values that Insert and Update write
            // for ExportType and ImportType, and null lists stay null.
            parameters.Add("ExportUserTypes", filter.ExportUserTypes?.Select(t => (int)t).ToArray());
            parameters.Add("ImportUserTypes", filter.ImportUserTypes?.Select(t => (int)t).ToArray());
            parameters.Add("ImportNames", filter.ImportNames?.ToArray());
            parameters.Add("Migrate", filter.Migrate);
            parameters.Add("Priority", filter.Priority);
            parameters.Add("Mail", filter.Mail);
            parameters.Add("Contacts", filter.Contacts);
            parameters.Add("Tasks", filter.Tasks);
            parameters.Add("Drive", filter.Drive);
            parameters.Add("Sites", filter.Sites);
            parameters.Add("Calendar", filter.Calendar);
            parameters.Add("Notes", filter.Notes);
            parameters.Add("Channels", filter.Channels);
            parameters.Add("LinksParser", filter.LinksParser);

            return (fromClause.ToString(), parameters);
        }
    }
}
