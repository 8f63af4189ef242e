/*
 * Reads and changes the migration items of one configuration by calling stored procedures through
 * Dapper. Most methods create their own connection inside `_retryExecuter.Execute`, open it with
 * `OpenConnection`, and run one procedure. Writes wrap their parameters with
 * `DbHelpers.ExtendWithAudit` and the acting user id. Lists of ints go to the database as
 * `[dbo].[Array]` table-valued parameters, and whole items go as `[dbo].[MigrationItems]`.
 * `SetMigrationItemsForConfiguration` and `InsertItemsForConfiguration` prepare the item list
 * first: they merge stored items where asked and give repeated `IdField` values fresh GUID
 * strings. `InsertItemsForConfiguration` runs on a connection and transaction owned by the caller.
 */
using AutoMapper;
using mireza.Common;
using mireza.Migration.Core;
using Dapper;
using PoweredBy.Common.Extensions;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Models.Paged;
using PoweredBy.DataAccess.Repositories.Interfaces;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace PoweredBy.DataAccess.Repositories
{
    public partial class MigrationItemRepository : AuditingRepository<MigrationItem, int>, IMigrationItemRepository
    {
        /// <summary>
        /// Stored procedure names, plus the two SQL table-type names that
        /// `DbHelpers.AsTableValuedParameter` uses to shape list parameters.
        /// </summary>
        private const string CHANGE_MIGRATION_FLAG_SP = "MigrationItem_ChangeMigrateFlag";
        private const string CHANGE_SEND_EMAIL_ON_COMPLETE_SP = "MigrationItem_ChangeMigrateFlag";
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
        private const string GET_ITEMS_TO_SEND_EMAIL_ON_COMPLETE_SP = "MigrationItem_GetItemsToSendEmailOnComplete";
        private const string GET_ID_ITEMS_BY_PROJECTID_SP = "MigrationItem_GetIdItemsByProjectId";
        private const string CHANGE_MIGRATE_ITEM_PRIORITY_SP = "MigrationItem_ChangePriority";
        private const string GET_PAGED_ITEMS_SP = "GetPagedMigrationItem";
        private const string INSERT_MIGRATION_ITEMS_SP = "MigrationItem_Insert";
        private const string CHANGE_MIGRATION_ITEMS_SP = "MigrationItem_Change";
        /// <summary>
        /// Table type for whole `MigrationItem` rows, used by the update, insert and change calls.
        /// </summary>
        private const string MIGRATION_ITEMS_TYPE = "[dbo].[MigrationItems]";
        /// <summary>
        /// Table type for a single-column list of ints; each id is wrapped in an `IntegerValue`
        /// before it is sent.
        /// </summary>
        private const string ARRAY_TYPE = "[dbo].[Array]";
        private const string GET_ITEMS_INFO_FOR_DOMAIN_SCAN = "MigrationItem_GetItemsInfoForDomainScan";
        /// <summary>
        /// Copies item lists in `SetMigrationItemsForConfiguration`, so that merging works on
        /// mapped lists rather than on the sequence the caller passed in.
        /// </summary>
        private readonly IMapper _mapper;

        /// <summary>
        /// Hands the base repository five procedure names along with the connection factory and the
        /// retry executer.
        /// </summary>
        public MigrationItemRepository(IConnectionFactory connectionFactory, IRetryExecuter retryExecuter, IMapper mapper)
            : base(connectionFactory, retryExecuter, "GetConfigurationMigrationItemById", "GetConfigurationMigrationItems", "InsertConfigurationMigrationItem", "DeleteConfigurationMigrationItem", "UpdateConfigurationMigrationItem")
        {
            _mapper = mapper;
        }

        /// <summary>
        /// Returns every stored item of the configuration. With no matching rows the result is
        /// empty, not null.
        /// </summary>
        public IEnumerable<MigrationItem> GetByConfigurationId(Guid configurationId)
        {
            // The query runs inside the retry executer, so a failed attempt is retried with a
            // fresh connection each time.
            return _retryExecuter.Execute(() =>
            {
                using (var cn = _connectionFactory.CreateConnection())
                {
                    OpenConnection(cn, GET_CONFIGURATION_MIGRATION_ITEMS);
                    // Dapper buffers rows by default, so the result is fully read before the
                    // `using` block closes the connection.
                    return cn.Query<MigrationItem>(GET_CONFIGURATION_MIGRATION_ITEMS, new
                    {
                        ConfigurationId = configurationId
                    }, commandType: CommandType.StoredProcedure);
                }
            }, QueryLogInfo(GET_CONFIGURATION_MIGRATION_ITEMS));
        }

        /// <summary>
        /// Writes the full item list of a configuration in one procedure call. The flags decide how
        /// the incoming list is combined with what is stored. `overwrite` false adds only new
        /// export names; `overwrite` true with removal allowed sends the list as given.
        /// `migrateDrive` false resets every `Drive` flag.
        /// </summary>
        public void SetMigrationItemsForConfiguration(Guid configurationId, Guid userId, IEnumerable<MigrationItem> migrationItems, bool overwrite = false, bool skipUpdateConfigurationFields = false, bool migrateDrive = true, bool isItemsRemovalAllowed = true)
        {
            // A null or empty list returns at once, so the stored items are left untouched and no
            // connection is opened.
            if (migrationItems == null || migrationItems.Count() <= 0)
            {
                return;
            }

            // Merge mode: stored items are kept, and incoming items are added only when their
            // `ExportName` is not stored yet. Example: stored {A, B} and incoming {B, C} give {A,
            // B, C}, where B keeps its stored values and the incoming B is dropped.
            if (!overwrite)
            {
                // Stored items are read before the write, outside the retry block of the update.
                var existingUsers = _mapper.Map<List<MigrationItem>>(GetByConfigurationId(configurationId));
                var newUsers = _mapper.Map<List<MigrationItem>>(migrationItems.Where(nu => !existingUsers.Any(u => u.ExportName == nu.ExportName)).ToList());
                migrationItems = _mapper.Map<List<MigrationItem>>(existingUsers.Union(newUsers).ToList());
            }
            else if (!isItemsRemovalAllowed)
            {
                // Overwriting without removal: the stored items the new list does not name stay.
                var incoming = migrationItems.ToList();
                var keptUsers = _mapper.Map<List<MigrationItem>>(GetByConfigurationId(configurationId)).Where(u => incoming.All(nu => nu.ExportName != u.ExportName));
                migrationItems = incoming.Concat(keptUsers).ToList();
            }

            var items = migrationItems.ToList();
            // With drive migration off, `Drive` becomes true only for items whose `ExportType` is
            // `UserType.OneDrive`. Every other item gets false, even if it had true before.
            if (!migrateDrive)
            {
                items.ForEach(n => n.Drive = n.ExportType == UserType.OneDrive);
            }

            // Makes `IdField` values unique before the table-valued parameter is built. Within
            // each group of repeats, the first item keeps its value and every later one gets a new
            // GUID string. Example: three items with the same `IdField` leave one unchanged and
            // give two new values.
            items.GroupBy(b => b.IdField).Where(b => b.Count() > 1).ToList().ForEach(b => b.Skip(1).ToList().ForEach(i =>
            {
                i.IdField = Guid.NewGuid().ToString();
            }));

            _retryExecuter.Execute(() =>
            {
                using (var cn = _connectionFactory.CreateConnection())
                {
                    // The audit extension adds the user id to these three parameters.
                    // `SkipUpdateConfigurationFields` is passed through to the procedure
                    // unchanged.
                    var data = DbHelpers.ExtendWithAudit(new
                    {
                        ConfigurationId = configurationId,
                        SkipUpdateConfigurationFields = skipUpdateConfigurationFields,
                        MigrationItems = DbHelpers.AsTableValuedParameter(items, MIGRATION_ITEMS_TYPE)
                    }, userId);

                    OpenConnection(cn, UPDATE_MIGRATION_ITEMS_SP);
                    // The 1000-second command timeout allows for a large item table in a single
                    // call.
                    cn.Execute(UPDATE_MIGRATION_ITEMS_SP, data, commandType: CommandType.StoredProcedure, commandTimeout: 1000);
                }
            }, QueryLogInfo(UPDATE_MIGRATION_ITEMS_SP), false);
        }

        /// <summary>
        /// Sets the migrate flag to `migrate` for the listed item ids of the configuration. A null
        /// or empty id list makes no database call.
        /// </summary>
        public void ChangeMigrateFlag(Guid configurationId, Guid userId, IEnumerable<int> ids, bool migrate)
        {
           if (ids == null || ids.Count() <= 0)
            {
                return;
            }

            _retryExecuter.Execute(() =>
            {
                using (var cn = _connectionFactory.CreateConnection())
                {                   
                    var param = DbHelpers.ExtendWithAudit(new
                    {
                        ConfigurationId = configurationId,
                        Ids = DbHelpers.AsTableValuedParameter(ids.Select(b => new IntegerValue(b)).ToList(), ARRAY_TYPE),
                        Migrate = migrate
                    }, userId);

                    OpenConnection(cn, CHANGE_MIGRATION_FLAG_SP);
                    cn.Execute(CHANGE_MIGRATION_FLAG_SP, param, commandType: CommandType.StoredProcedure);
                }
            }, QueryLogInfo(CHANGE_MIGRATION_FLAG_SP), false);
        }

        /// <summary>
        /// Sends the listed ids with `SendEmailOnComplete` set to the given value. A null or empty
        /// id list returns without a call.
        /// </summary>
        public void ChangeSendEmailOnComplete(Guid configurationId, Guid userId, IEnumerable<int> ids, bool sendEmailOnComplete)
        {
            if (ids == null || ids.Count() <= 0)
            {
                return;
            }

            _retryExecuter.Execute(() =>
            {
                using (var cn = _connectionFactory.CreateConnection())
                {
                    var param = DbHelpers.ExtendWithAudit(new
                    {
                        ConfigurationId = configurationId,
                        Ids = DbHelpers.AsTableValuedParameter(ids.Select(b => new IntegerValue(b)).ToList(), ARRAY_TYPE),
                        SendEmailOnComplete = sendEmailOnComplete
                    }, userId);

                    OpenConnection(cn, CHANGE_MIGRATION_FLAG_SP);
                    cn.Execute(CHANGE_MIGRATION_FLAG_SP, param, commandType: CommandType.StoredProcedure);
                }
            }, QueryLogInfo(CHANGE_MIGRATION_FLAG_SP), false);
        }

        /// <summary>
        /// Sends the listed ids with both a migrate flag and an item-type string in one call. A
        /// null or empty id list returns early.
        /// </summary>
        public void ChangeImportItemType(Guid configurationId, Guid userId, IEnumerable<int> ids, bool migrate, string migrateItemType)
        {
            if (ids == null || ids.Count() <= 0)
            {
                return;
            }

            _retryExecuter.Execute(() =>
            {
                using (var cn = _connectionFactory.CreateConnection())
                {
                    var param = DbHelpers.ExtendWithAudit(new
                    {
                        ConfigurationId = configurationId,
                        Ids = DbHelpers.AsTableValuedParameter(ids.Select(b => new IntegerValue(b)).ToList(), ARRAY_TYPE),
                        Migrate = migrate,
                        ImportItemType = migrateItemType
                    }, userId);

                    OpenConnection(cn, CHANGE_MIGRATE_ITEM_TYPE_FLAG);
                    cn.Execute(CHANGE_MIGRATE_ITEM_TYPE_FLAG, param, commandType: CommandType.StoredProcedure);
                }
            }, QueryLogInfo(CHANGE_MIGRATE_ITEM_TYPE_FLAG), false);
        }

        /// <summary>
        /// Sends the listed ids with a numeric import type and a `MigrationItemFlags` value. This
        /// method has no early return, so an empty list still reaches the procedure as an empty
        /// table.
        /// </summary>
        public void ChangeImportType(Guid configurationId, Guid userId, IEnumerable<int> ids, int importType, MigrationItemFlags flags)
        {
            _retryExecuter.Execute(() =>
            {
                using (var cn = _connectionFactory.CreateConnection())
                {
                    var param = DbHelpers.ExtendWithAudit(new
                    {
                        ConfigurationId = configurationId,
                        Ids = DbHelpers.AsTableValuedParameter(ids.Select(b => new IntegerValue(b)).ToList(), ARRAY_TYPE),
                        ImportType = importType,
                        Flags = flags
                    }, userId);

                    OpenConnection(cn, CHANGE_IMPORT_TYPE_FLAG_SP);
                    cn.Execute(CHANGE_IMPORT_TYPE_FLAG_SP, param, commandType: CommandType.StoredProcedure);
                }
            }, QueryLogInfo(CHANGE_IMPORT_TYPE_FLAG_SP), false);
        }

        /// <summary>
        /// Deletes by export type rather than by id: the procedure receives the configuration and
        /// `exportType`. The argument checks run before any connection is created.
        /// </summary>
        public void DeleteMigrationItemsNotType(Guid configurationId, Guid userId, int exportType)
        {
            ThrowIf.Argument.IsNull(configurationId, nameof(configurationId));
            ThrowIf.Argument.IsNull(userId, nameof(userId));

            _retryExecuter.Execute(() =>
            {
                using (var cn = _connectionFactory.CreateConnection())
                {
                    var data = DbHelpers.ExtendWithAudit(new
                    {
                        ConfigurationId = configurationId,
                        ExportType = exportType
                    }, userId);

                    OpenConnection(cn, DELETE_MIGRATION_ITEMS_NOT_TYPE_SP);
                    cn.Execute(DELETE_MIGRATION_ITEMS_NOT_TYPE_SP, data, commandType: CommandType.StoredProcedure);
                }
            }, QueryLogInfo(DELETE_MIGRATION_ITEMS_NOT_TYPE_SP), false);
        }

        /// <summary>
        /// Deletes the listed item ids of the configuration. A null or empty list returns without
        /// calling the procedure.
        /// </summary>
        public void DeleteMigrationItems(Guid configurationId, Guid userId, IEnumerable<int> ids)
        {
            if (ids == null || ids.Count() <= 0)
            {
                return;
            }

            _retryExecuter.Execute(() =>
            {
                using (var cn = _connectionFactory.CreateConnection())
                {
                    var data = DbHelpers.ExtendWithAudit(new
                    {
                        ConfigurationId = configurationId,
                        Ids = DbHelpers.AsTableValuedParameter(ids.Select(b => new IntegerValue(b)).ToList(), ARRAY_TYPE),
                    }, userId);

                    OpenConnection(cn, DELETE_MIGRATION_ITEMS_SP);
                    cn.Execute(DELETE_MIGRATION_ITEMS_SP, data, commandType: CommandType.StoredProcedure);
                }
            }, QueryLogInfo(DELETE_MIGRATION_ITEMS_SP), false);
        }

        public void DeleteMigrationItems(Guid configurationId, Guid userId)
        {
            // Reads the stored items of the configuration and passes all their ids to the
            // overload; with no stored items the call does not reach the database.
            DeleteMigrationItems(configurationId, userId, GetByConfigurationId(configurationId).Select(i => i.Id).ToList());
        }

        /// <summary>
        /// Changes the priority flag of one item, addressed by configuration and id. No input check
        /// is made before the call.
        /// </summary>
        public void SetPriority(Guid configurationId, Guid userId, int id, bool isPriority)
        {
            _retryExecuter.Execute(() =>
            {
                using (var cn = _connectionFactory.CreateConnection())
                {
                    var data = DbHelpers.ExtendWithAudit(new
                    {
                        ConfigurationId = configurationId,
                        Id = id,
                        Priority = isPriority
                    }, userId);

                    OpenConnection(cn, CHANGE_MIGRATE_ITEM_PRIORITY_SP);
                    cn.Execute(CHANGE_MIGRATE_ITEM_PRIORITY_SP, data, commandType: CommandType.StoredProcedure);
                }
            }, QueryLogInfo(CHANGE_MIGRATE_ITEM_PRIORITY_SP), false);
        }

        /// <summary>
        /// Reads one summary row for the configuration. `SingleOrDefault` returns null when the
        /// procedure yields no row and throws when it yields more than one.
        /// </summary>
        public MigrationItemsSummaryModel GetSummaryInfo(Guid configurationId)
        {
            return _retryExecuter.Execute(() =>
            {
                using (var cn = _connectionFactory.CreateConnection())
                {
                    OpenConnection(cn, GET_SUMMARY_INFO_SP);
                    return cn.Query<MigrationItemsSummaryModel>(GET_SUMMARY_INFO_SP, new
                    {
                        ConfigurationId = configurationId
                    }, commandType: CommandType.StoredProcedure).SingleOrDefault();
                }
            }, QueryLogInfo(GET_SUMMARY_INFO_SP));
        }

        /// <summary>
        /// Uses the same procedure as `GetByConfigurationId` but adds an `Ids` table to the
        /// parameters. Unlike that method, this one returns null, not an empty sequence, when `ids`
        /// is null or empty.
        /// </summary>
        public IEnumerable<MigrationItem> GetByIds(Guid configurationId, List<int> ids)
        {
            if (ids == null || ids.Count() <= 0)
            {
                return null;
            }

            return _retryExecuter.Execute(() =>
            {
                using (var cn = _connectionFactory.CreateConnection())
                {
                    OpenConnection(cn, GET_CONFIGURATION_MIGRATION_ITEMS);
                    return cn.Query<MigrationItem>(GET_CONFIGURATION_MIGRATION_ITEMS, new
                    {
                        ConfigurationId = configurationId,
                        Ids = DbHelpers.AsTableValuedParameter(ids.Select(b => new IntegerValue(b)).ToList(), ARRAY_TYPE),
                    }, commandType: CommandType.StoredProcedure);
                }
            }, QueryLogInfo(_getByIdSp));
        }

        /// <summary>
        /// Builds a `ValidateMigrationItemsResult` from three result sets, which must be read in
        /// the order the procedure returns them.
        /// </summary>
        public ValidateMigrationItemsResult ValidateItems(Guid configurationId)
        {
            return _retryExecuter.Execute(() =>
            {
                // The result is created inside the lambda, so each retry starts from an empty
                // result.
                var result = new ValidateMigrationItemsResult();
                using (var cn = _connectionFactory.CreateConnection())
                {
                    OpenConnection(cn, VALIDATE_ITEMS_SP);
                    using (var multi = cn.QueryMultiple(VALIDATE_ITEMS_SP, new
                    {
                        ConfigurationId = configurationId
                    }, commandType: CommandType.StoredProcedure))
                    {
                        // With no row in the first set, `SingleOrDefault` gives false, so the
                        // result reports that there is nothing to migrate.
                        result.HasItemsToMigrate = multi.Read<bool>().SingleOrDefault();
                        // The second and third sets are single string columns, each read into a
                        // list that may be empty.
                        result.DuplicateItems = multi.Read<string>().ToList();
                        result.MultipleSourceAccountsWithMismatchedTypes = multi.Read<string>().ToList();
                    }
                }
                return result;
            }, QueryLogInfo(VALIDATE_ITEMS_SP));
        }

        /// <summary>
        /// Returns the boolean scalar from the drive-option procedure through the base
        /// `ExecuteScalar` helper, which handles its own connection.
        /// </summary>
        public bool AnyItemsHasSelectedDriveOption(Guid configurationId)
        {
            return ExecuteScalar<bool>(ANY_ITEMS_HAS_SELECTED_DRIVE_OPTION_SP, new { ConfigurationId = configurationId });
        }

        /// <summary>
        /// Returns the boolean scalar from the email-option procedure through the same
        /// `ExecuteScalar` helper.
        /// </summary>
        public bool AnyItemsHasSelectedEmailOption(Guid configurationId)
        {
            return ExecuteScalar<bool>(ANY_ITEMS_HAS_SELECTED_MIGRATE_EMAIL_SP, new { ConfigurationId = configurationId });
        }

        /// <summary>
        /// Returns the entries from the send-email-on-complete procedure. `ToList` runs on the
        /// value the retry executer returns.
        /// </summary>
        public List<ItemToSendEmailOnCompleteMigrationEntry> GetItemsToSendEmailOnCompleteMigration(Guid configurationId)
        {
            return _retryExecuter.Execute(() =>
            {
                using (var cn = _connectionFactory.CreateConnection())
                {
                    OpenConnection(cn, GET_ITEMS_TO_SEND_EMAIL_ON_COMPLETE_SP);
                    return cn.Query<ItemToSendEmailOnCompleteMigrationEntry>(GET_ITEMS_TO_SEND_EMAIL_ON_COMPLETE_SP, new { ConfigurationId = configurationId }, commandType: CommandType.StoredProcedure);
                }
            }, QueryLogInfo(GET_ITEMS_TO_SEND_EMAIL_ON_COMPLETE_SP)).ToList();
        }

        /// <summary>
        /// Returns one page of items and the total count from a procedure with two result sets. The
        /// items come first, then a single count row. `pageNumber`, `pageSize` and `filter` are
        /// passed to the procedure without checks.
        /// </summary>
        public IPagedEntry<MigrationItem> GetPaged(Guid configurationId, int pageNumber, int pageSize, string filter = null)
        {
            // The result is created outside the lambda, and each attempt overwrites its `Items`
            // and `TotalCount`, so only the last attempt's values remain.
            var result = new MigrationItemPagedEntry();
            _retryExecuter.Execute(() =>
            {
                using (var cn = _connectionFactory.CreateConnection())
                {
                    OpenConnection(cn, GET_PAGED_ITEMS_SP);
                    using (var multi = cn.QueryMultiple(GET_PAGED_ITEMS_SP, new
                    {
                        ConfigurationId = configurationId,
                        PageNumber = pageNumber,
                        PageSize = pageSize,
                        Filter = filter,
                    }, commandType: CommandType.StoredProcedure))
                    {
                        result.Items = multi.Read<MigrationItem>().ToList();
                        // `Single` requires exactly one count row, so a missing second result set
                        // makes the attempt throw.
                        result.TotalCount = multi.Read<int>().Single();
                    }
                }
            }, $"Get paged migration items");

            return result;
        }

        /// <summary>
        /// Inserts items through the insert procedure on a connection it creates itself. Unlike the
        /// other writes, this method does not use the retry executer, so a failure reaches the
        /// caller directly. A null or empty list returns early.
        /// </summary>
        public void InsertMigrationItems(Guid configurationId, IEnumerable<MigrationItem> items, Guid userId)
        {
            if (items == null || items.Count() <= 0)
            {
                return;
            }

            using (var cn = _connectionFactory.CreateConnection())
            {
                var data = DbHelpers.ExtendWithAudit(new
                {
                    ConfigurationId = configurationId,
                    MigrationItems = DbHelpers.AsTableValuedParameter(items, MIGRATION_ITEMS_TYPE)
                }, userId);

                OpenConnection(cn, INSERT_MIGRATION_ITEMS_SP);
                cn.Execute(INSERT_MIGRATION_ITEMS_SP, data, commandType: CommandType.StoredProcedure);
            }
        }

        /// <summary>
        /// Sends changed items to the change procedure as a `[dbo].[MigrationItems]` table. This
        /// method neither merges stored items nor rewrites duplicate `IdField` values first.
        /// </summary>
        public void UpdateMigrationItems(Guid configurationId, IEnumerable<MigrationItem> items, Guid userId)
        {
            if (items == null || items.Count() <= 0)
            {
                return;
            }

            _retryExecuter.Execute(() =>
            {
                using (var cn = _connectionFactory.CreateConnection())
                {
                    var data = DbHelpers.ExtendWithAudit(new
                    {
                        ConfigurationId = configurationId,
                        MigrationItems = DbHelpers.AsTableValuedParameter(items, MIGRATION_ITEMS_TYPE)
                    }, userId);

                    OpenConnection(cn, CHANGE_MIGRATION_ITEMS_SP);
                    cn.Execute(CHANGE_MIGRATION_ITEMS_SP, data, commandType: CommandType.StoredProcedure);
                }
            }, QueryLogInfo(CHANGE_MIGRATION_ITEMS_SP), false);
        }

        /// <summary>
        /// Writes items through the same update procedure as `SetMigrationItemsForConfiguration`,
        /// but inside the caller's transaction. It does not merge stored items, does not touch
        /// `Drive` flags, and sends no `SkipUpdateConfigurationFields` parameter. The connection is
        /// checked for null even when the list is empty.
        /// </summary>
        public void InsertItemsForConfiguration(Guid configurationId, Guid userId, IEnumerable<MigrationItem> migrationItems, IDbConnection connection, IDbTransaction transaction)
        {
            ThrowIf.Argument.IsNull(connection, nameof(connection));

            if (migrationItems == null || migrationItems.Count() <= 0)
            {
                return;
            }

            var items = migrationItems.ToList();
            // This is the same deduplication as `SetMigrationItemsForConfiguration`: only the
            // first item of each `IdField` group keeps its value.
            items.GroupBy(b => b.IdField).Where(b => b.Count() > 1).ToList().ForEach(b => b.Skip(1).ToList().ForEach(i =>
            {
                i.IdField = Guid.NewGuid().ToString();
            }));

            var data = DbHelpers.ExtendWithAudit(new
            {
                ConfigurationId = configurationId,
                MigrationItems = DbHelpers.AsTableValuedParameter(items, MIGRATION_ITEMS_TYPE)
            }, userId);

            // Runs with no retry and no `OpenConnection` call. The caller must supply a usable
            // connection and transaction, and it keeps responsibility for closing them and for
            // commit or rollback.
            connection.Execute(UPDATE_MIGRATION_ITEMS_SP, data, transaction, commandType: CommandType.StoredProcedure);
        }

        /// <summary>
        /// Returns single string values for all items under a project rather than a configuration,
        /// with the rows buffered into a list before the connection closes.
        /// </summary>
        public List<string> GetIdItemsByProjectId(Guid projectId)
        {
            return _retryExecuter.Execute(() =>
            {
                using (var cn = _connectionFactory.CreateConnection())
                {
                    OpenConnection(cn, GET_ID_ITEMS_BY_PROJECTID_SP);
                    return cn.Query<string>(GET_ID_ITEMS_BY_PROJECTID_SP, new
                    {
                        ProjectId = projectId
                    }, commandType: CommandType.StoredProcedure).ToList();
                }
            }, QueryLogInfo(GET_ID_ITEMS_BY_PROJECTID_SP));
        }

        /// <summary>
        /// Reads one summary row for a domain scan, filtered by the given export types and the mail
        /// and drive scan flags. A null `exportTypes` throws before any call is made. An empty one
        /// is sent as an empty table. The method returns null when the procedure yields no row.
        /// </summary>
        public DomainScanItemsInfo GetItemsInfoForDomainScan(Guid configurationId, IEnumerable<int> exportTypes, bool mailScan, bool driveScan)
        {
            ThrowIf.Argument.IsNull(exportTypes, nameof(exportTypes));
            return _retryExecuter.Execute(() =>
            {
                using (var cn = _connectionFactory.CreateConnection())
                {
                    OpenConnection(cn, GET_ITEMS_INFO_FOR_DOMAIN_SCAN);
                    return cn.Query<DomainScanItemsInfo>(GET_ITEMS_INFO_FOR_DOMAIN_SCAN, new
                    {
                        ConfigurationId = configurationId,
                        MailScan = mailScan,
                        DriveScan = driveScan,
                        TypesTable = DbHelpers.AsTableValuedParameter(exportTypes.Select(b => new IntegerValue(b)), ARRAY_TYPE)
                    }, commandType: CommandType.StoredProcedure).SingleOrDefault();
                }
            }, QueryLogInfo(GET_ITEMS_INFO_FOR_DOMAIN_SCAN));
        }
    }
}
