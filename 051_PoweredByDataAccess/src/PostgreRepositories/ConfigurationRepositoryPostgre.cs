/*
 * Stores and reads configuration records in PostgreSQL by calling named database functions, mostly
 * through helpers inherited from RepositoryPostgre, with arguments built as anonymous objects
 * whose property names name the function arguments. Simple calls go straight through those
 * helpers. Calls whose functions return several result sets open a connection and a transaction,
 * read cursor names from output parameters, fetch each cursor and join the rows in memory.
 * Whole-entry inserts and updates must pass a user id that is written to the audit columns,
 * because the base overloads without it throw. Overloads that take a connection and transaction
 * let a caller run the write inside its own transaction.
 */
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Common;
using Dapper;
using NLog;
using Npgsql;
using PoweredBy.Common.Models;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Models.Paged;
using PoweredBy.DataAccess.Repositories.Interfaces;
using mireza.Migration.Core;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace PoweredBy.DataAccess.PostgreRepositories
{
    /// <summary>
    /// Configuration repository keyed by Guid; most public methods are thin wrappers that pick a
    /// database function name and shape its arguments.
    /// </summary>
    public class ConfigurationRepositoryPostgre : RepositoryPostgre<ConfigurationEntry, Guid>, IConfigurationRepository
    {
        /// <summary>
        /// Names of the database functions this repository calls, one per operation; each string
        /// must match the function name on the server exactly.
        /// </summary>
        private const string GET_LICENSE_KEY_SP = "GetConfigurationLicenseKey";
        private const string UPDATE_PROJECT_CONFIGURATION_SP = "UpdateConfigurationData";
        private const string UPDATE_CONFIGURATION_CONNECTIONS_IDS_SP = "UpdateConfigurationConnectionsIds";
        private const string GET_CONFIGURATIONS_COUNT = "GetConfigurationsCount";
        private const string GET_PARENT_CONFIGURATION_WITH_CHILDS_SP = "GetParentConfigurationWithChilds";
        private const string GET_HIERARCHY_CONFIGURATIONS_SP = "GetHierarchyConfigurations";
        private const string DELETE_PARENT_CONFIGURATION_WITH_ALL_RELATED_DATA_SP = "DeleteParentConfigurationWithAllRelatedData";
        private const string GET_CHANGED_SINCE_DATE_SP = "GetConfigurationsChangedSinceDate";
        private const string GET_PAGED_CONFIGURATIONS_SP = "GetPagedConfigurations";
        private const string GET_PARENT_CONFIGURATION_NAME_SP = "GetParentConfigurationName";
        private const string GET_PROJECT_CONNECTION_BATCH_FOR_WIZARD_SP = "GetProjectConnectionBatchForWizard";
        private const string UPDATE_STATUS_CONFIGURATION_SP = "UpdateStatusConfiguration";
        private const string GET_ALL_EXISTING_PPROJECT_CONFIGURATION_TAGS = "GetAllExistingProjectConfigurationTags";
        private const string GET_CONFIGURATION_TAGS = "GetConfigurationTags";
        private const string UPDATE_CONFIGURATION_TAGS = "UpdateConfigurationTags";
        private const string UPDATE_BATCH_COLUMNS_PREFERENCES_CONFIGURATION_SP = "UpdateBatchColumnPrefsConfiguration";
        private const string GET_BATCH_COLUMNS_PREFERENCES_CONFIGURATION_SP = "GetBatchColumnPrefsConfiguration";
        private const string COPY_MIGRATION_ITEMS_TO_NEW_BATCH_SP = "CopyMigrationItemsToNewBatchConfiguration";
        private const string GET_SHORT_CONFIGURATION_INFO_SP = "GetShortConfigurationInfo";
        private const string COPY_BATCH_CONFIGURATION_SP = "CopyBatchConfiguration";
        private const string GET_OR_CREATE_DOMAIN_SCAN_CONFIG_SP = "GetOrCreateDomainScanConfiguration";
        private const string GET_DOMAIN_SCAN_CONFIG_ID_SP = "GetDomainScanConfigurationId";
        private const string GET_CONFIGS_BY_CONNECTION_ID_SP = "GetConfigsByConnectionId";
        private const string CHECK_IF_CONFIGURATION_NAME_EXISTS_FOR_PROJECT = "CheckIfConfigurationNameExistsForProject";
        private const string MARK_CONFIG_AS_UPGRADED = "MarkConfigurationAsUpgraded";

        /// <summary>
        /// Type name handed to NpgsqlDataSourceCache together with ArrayPostgre, so that a list of
        /// ids can be sent as an array of that type.
        /// </summary>
        private const string ARRAY_TYPE = "Array";

        /// <summary>
        /// GetAll and GetById both use the single "GetConfigurations" function; the by-project and
        /// by-customer queries below use it too and differ only in which of its four filter
        /// arguments are non-null.
        /// </summary>
        public ConfigurationRepositoryPostgre(IConnectionFactory connectionFactory, IRetryExecuter retryExecuter)
            : base(
            connectionFactory,
            retryExecuter,
            "GetConfigurations",    // _getAllSp
            "GetConfigurations",    // _getByIdSp
            "InsertConfiguration",
            "DeleteConfigurationWithAllRelatedData",
            "UpdateConfiguration"
            )
        { }

        /// <summary>
        /// Inserts through the base scalar helper and discards the Guid it returns. Unlike the
        /// transactional overload, it sends no p_UpgradeState argument. CreatedDate and UpdateDate
        /// each read DateTime.UtcNow separately, so the two stamps can differ by a few ticks.
        /// </summary>
        public void Insert(ConfigurationEntry entity, Guid userId)
        {
            // Nullable enums are cast to short? so a set value goes as its underlying number (an
            // enum value of 3 is sent as 3) and an unset one goes as null. p_IsDomainEnvScan is
            // fixed to false here; only GetOrCreateDomainScanConfig sends true.
            ExecuteScalarFunctionInternal<Guid>(_insertSp, new
            {
                p_Id = entity.Id,
                p_ProjectId = entity.ProjectId,
                p_Name = entity.Name,
                p_Description = entity.Description,

                p_CreatedDate = DateTime.UtcNow,
                p_CreatedBy = userId,

                p_Configuration = entity.Configuration,
                p_UpdateDate = DateTime.UtcNow,
                p_UpdatedBy = userId,
                p_ParentId = entity.ParentId,
                p_SourceConnectionId = entity.SourceConnectionId,
                p_DestinationConnectionId = entity.DestinationConnectionId,
                p_MigrationPhase = entity.MigrationPhase.HasValue ? (short?)entity.MigrationPhase.Value : null,
                p_MigrationItemsBatchType = entity.MigrationItemsBatchType.HasValue ? (short?)entity.MigrationItemsBatchType.Value : null,
                p_Status = entity.Status,
                p_Tags = entity.Tags,
                p_IsDomainEnvScan = false,
            });
        }

        /// <summary>
        /// Variant for callers that already hold an open connection and transaction. It calls
        /// connection.Execute directly, without _retryExecuter, so a failure surfaces to the
        /// caller, who owns commit or rollback.
        /// </summary>
        public void Insert(ConfigurationEntry entity, Guid userId, IDbConnection connection, IDbTransaction transaction)
        {
            var parameters = new
            {
                p_Id = entity.Id,
                p_ProjectId = entity.ProjectId,
                p_Name = entity.Name,
                p_Description = entity.Description,

                p_CreatedDate = DateTime.UtcNow,
                p_CreatedBy = userId,

                p_Configuration = entity.Configuration,
                p_UpdateDate = DateTime.UtcNow,
                p_UpdatedBy = userId,
                p_ParentId = entity.ParentId,
                p_SourceConnectionId = entity.SourceConnectionId,
                p_DestinationConnectionId = entity.DestinationConnectionId,
                p_MigrationPhase = entity.MigrationPhase.HasValue ? (short?)entity.MigrationPhase.Value : null,
                p_MigrationItemsBatchType = entity.MigrationItemsBatchType.HasValue ? (short?)entity.MigrationItemsBatchType.Value : null,
                p_Status = entity.Status,
                p_Tags = entity.Tags,
                p_IsDomainEnvScan = false,
                p_UpgradeState = entity.UpgradeState
            };

            // Builds the SQL text that calls the insert function; Dapper then binds the same
            // anonymous object to the parameters named in that text.
            var query = BaseQueryRepositoryPostgre.QueryToExecuteFunction(_insertSp, parameters);

            connection.Execute(query, parameters, transaction);
        }

        /// <summary>
        /// Disabled so that no insert can skip the user id needed for the audit columns.
        /// </summary>
        public override void Insert(ConfigurationEntry entity)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Sends only the editable fields plus the update stamp; creation fields, connection ids
        /// and MigrationItemsBatchType are not part of this call.
        /// </summary>
        public void Update(ConfigurationEntry entity, Guid userId)
        {
            var configuration = new
            {
                p_Id = entity.Id,
                p_ProjectId = entity.ProjectId,
                p_ParentId = entity.ParentId,
                p_Name = entity.Name,
                p_Description = entity.Description,
                p_UpdateDate = DateTime.UtcNow,
                p_UpdatedBy = userId,
                p_Configuration = entity.Configuration,
                p_Status = entity.Status,
                p_Tags = entity.Tags,
                p_MigrationPhase = entity.MigrationPhase.HasValue ? (short?)entity.MigrationPhase.Value : null,
            };

            ExecuteFunction(_updateSp, configuration);
        }


        /// <summary>
        /// Same arguments as Update(entity, userId), but executed on the caller's connection and
        /// transaction without going through _retryExecuter.
        /// </summary>
        public void Update(ConfigurationEntry entity, Guid userId, IDbConnection connection, IDbTransaction transaction)
        {
            var parameters = new
            {
                p_Id = entity.Id,
                p_ProjectId = entity.ProjectId,
                p_ParentId = entity.ParentId,
                p_Name = entity.Name,
                p_Description = entity.Description,
                p_UpdateDate = DateTime.UtcNow,
                p_UpdatedBy = userId,
                p_Configuration = entity.Configuration,
                p_Status = entity.Status,
                p_Tags = entity.Tags,
                p_MigrationPhase = entity.MigrationPhase.HasValue ? (short?)entity.MigrationPhase.Value : null,
            };

            var query = BaseQueryRepositoryPostgre.QueryToExecuteFunction(_updateSp, parameters);

            connection.Execute(query, parameters, transaction);
        }

        /// <summary>
        /// Disabled for the same reason as the parameterless Insert: updates must record who made
        /// them.
        /// </summary>
        public override void Update(ConfigurationEntry entity)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The caller passes the configuration kind as a plain int, which is forwarded unchanged as
        /// p_configurationType.
        /// </summary>
        public void DeleteParentConfigurationWithAllRelatedData(Guid id, int deleteConfigurationType)
        {
            ExecuteFunction(
                DELETE_PARENT_CONFIGURATION_WITH_ALL_RELATED_DATA_SP,
                new
                {
                    p_id = id,
                    p_configurationType = deleteConfigurationType,
                });
        }

        /// <summary>
        /// Plain SQL rather than a function. The quoted table and column names keep their mixed
        /// case, because PostgreSQL folds unquoted identifiers to lower case. The CASE turns a row
        /// count into a boolean, so 0 rows gives false and any positive count gives true.
        /// </summary>
        public bool Exists(Guid configurationId)
        {
            return ExecuteQuerySingle<bool>("SELECT CASE WHEN COUNT(*)>0 THEN true ELSE false END FROM \"Configurations\" WHERE \"Id\"=@Id;", new
            {
                Id = configurationId,
            });
        }

        /// <summary>
        /// Creates a batch configuration from selected migration items of an existing configuration
        /// and returns the Guid that the function returns. An empty ids list is sent as an empty
        /// array.
        /// </summary>
        public Guid CopyMigrationItemsToNewBatchConfiguration(Guid configurationId, List<int> ids, string name, int batchConfigurationType, Guid userId, string tags)
        {
            ThrowIf.Argument.IsNull(configurationId, nameof(configurationId));
            ThrowIf.Argument.IsNull(userId, nameof(userId));
            ThrowIf.Argument.IsNull(ids, nameof(ids));
            ThrowIf.Argument.IsNull(name, nameof(name));

            // The whole body runs inside the executor, so a new p_Id Guid and a new timestamp are
            // produced each time the lambda runs.
            return _retryExecuter.Execute(() =>
            {
                // Uses a data source obtained for this connection string and ARRAY_TYPE rather
                // than _connectionFactory, so that the ArrayPostgre elements below can be sent as
                // a typed array.
                var source = NpgsqlDataSourceCache.GetDataSource<Models.Postgre.ArrayPostgre>(_connectionFactory.ConnectionString, ARRAY_TYPE);

                // One timestamp is shared by the created and updated stamps so that both are
                // identical.
                var now = DateTime.UtcNow;

                // Each int id becomes one ArrayPostgre element; for example, ids [5, 9] become two
                // elements with Id 5 and Id 9.
                var parameters = new
                {
                    p_Id = Guid.NewGuid(),
                    p_ConfigurationId = configurationId,
                    p_Name = name,
                    p_Ids = ids.Select(id => new Models.Postgre.ArrayPostgre { Id = id }).ToArray(),
                    p_BatchConfigurationType = batchConfigurationType,
                    p_CreatedDate = now,
                    p_CreatedBy = userId,
                    p_UpdateDate = now,
                    p_UpdatedBy = userId,
                    p_Tags = tags,
                };

                var query = BaseQueryRepositoryPostgre.QueryToExecuteFunctionWithReturnedValue(COPY_MIGRATION_ITEMS_TO_NEW_BATCH_SP, parameters);

                using (var connection = source.OpenConnection())
                {
                    // SingleOrDefault yields Guid.Empty when the function returns no row and
                    // throws if it returns more than one.
                    return connection.Query<Guid>(query, parameters).SingleOrDefault();
                }
            }, COPY_MIGRATION_ITEMS_TO_NEW_BATCH_SP);
        }

        /// <summary>
        /// Returns top-level configurations, each with its child configurations and scheduling
        /// attached. Three cursors are read: parents, children and scheduling rows.
        /// </summary>
        public List<HierarchyConfigurationEntry> GetHierarchyConfigurations(Guid projectId)
        {
            // Reassigned, not appended to, inside the lambda, so the result of each run of the
            // lambda replaces any earlier rows.
            var result = new List<HierarchyConfigurationEntry>();

            _retryExecuter.Execute(() =>
            {
                using (var connection = _connectionFactory.CreateConnection())
                {
                    OpenConnection(connection, GET_HIERARCHY_CONFIGURATIONS_SP);

                    // PostgreSQL closes cursors at the end of a transaction, so one is opened to
                    // keep the cursors named by the output parameters open until they are fetched
                    // below. The transaction is disposed without a commit.
                    using var transaction = connection.BeginTransaction();

                    var parameter = new DynamicParameters();
                    parameter.Add("p_ProjectId", projectId);
                    // Each output parameter receives the name of a cursor opened by the function.
                    // The order ref1, ref2, ref3 must match the order in which the function
                    // returns parents, children and scheduling.
                    parameter.Add("ref1", dbType: null, direction: ParameterDirection.Output);
                    parameter.Add("ref2", dbType: null, direction: ParameterDirection.Output);
                    parameter.Add("ref3", dbType: null, direction: ParameterDirection.Output);

                    // The name is quoted so that its mixed case is kept; it repeats
                    // GET_HIERARCHY_CONFIGURATIONS_SP by hand, so the two strings must stay in
                    // step.
                    connection.Execute("\"GetHierarchyConfigurations\"", parameter, commandType: CommandType.StoredProcedure);

                    var res1 = parameter.Get<string>("ref1");
                    var res2 = parameter.Get<string>("ref2");
                    var res3 = parameter.Get<string>("ref3");

                    // FetchQuery turns each cursor name into a query that reads that cursor's rows
                    // as ordinary result rows.
                    result = connection.Query<HierarchyConfigurationEntry>(BaseQueryRepositoryPostgre.FetchQuery(res1), commandType: CommandType.Text).ToList();

                    var childs = connection.Query<ChildConfigurationEntry>(BaseQueryRepositoryPostgre.FetchQuery(res2), commandType: CommandType.Text).ToList();
                    var scheduling = connection.Query<MigrationSchedulingEntry>(BaseQueryRepositoryPostgre.FetchQuery(res3), commandType: CommandType.Text).ToList();
                    // Joins in memory, scanning all children and scheduling rows for each parent.
                    // For example, parent A with children B and C and a scheduling row only for C
                    // gives B.Scheduled false, C.Scheduled true, and A becomes Group. Children
                    // whose ParentId matches no parent are left out of the result.
                    result.ForEach(o =>
                    {
                        o.ChildConfigurations = childs.FindAll(c => c.ParentId == o.Id);
                        o.ChildConfigurations.ForEach(c => c.Scheduled = scheduling.Exists(s => s.ConfigurationId == c.Id));
                        // A parent without children keeps the ConfigurationType read from its row;
                        // only a parent with at least one child is set to Group.
                        if (o.ChildConfigurations.Count > 0)
                            o.ConfigurationType = ConfigurationType.Group;

                        // Find returns the first matching scheduling row, or null when none
                        // matches, so ScheduleEntry can be null.
                        o.ScheduleEntry = scheduling.Find(s => s.ConfigurationId == o.Id);
                    });
                }
            }, "Getting hierarchy configurations");

            return result;
        }

        /// <summary>
        /// Two cursors are read: the configuration rows, then scheduling rows. Each row gets the
        /// first scheduling entry whose ConfigurationId equals its Id, or null.
        /// </summary>
        public List<ExtendedConfigurationEntry> GetParentConfigurationWithChilds(Guid configurationId)
        {
            var result = new List<ExtendedConfigurationEntry>();

            _retryExecuter.Execute(() =>
            {
                using (var connection = _connectionFactory.CreateConnection())
                {
                    OpenConnection(connection, GET_PARENT_CONFIGURATION_WITH_CHILDS_SP);

                    // Kept open so that both cursors can still be fetched after the function call
                    // returns.
                    using (var transaction = connection.BeginTransaction())
                    {
                        var parameter = new DynamicParameters();
                        parameter.Add("p_ConfigurationId", dbType: null, value: configurationId);
                        parameter.Add("ref1", dbType: null, direction: ParameterDirection.Output);
                        parameter.Add("ref2", dbType: null, direction: ParameterDirection.Output);

                        // Quoted to keep the mixed-case function name; it must match
                        // GET_PARENT_CONFIGURATION_WITH_CHILDS_SP.
                        connection.Execute("\"GetParentConfigurationWithChilds\"", parameter, commandType: CommandType.StoredProcedure);

                        var res1 = parameter.Get<string>("ref1");
                        var res2 = parameter.Get<string>("ref2");

                        result = connection.Query<ExtendedConfigurationEntry>(BaseQueryRepositoryPostgre.FetchQuery(res1), commandType: CommandType.Text).ToList();

                        var scheduling = connection.Query<MigrationSchedulingEntry>(BaseQueryRepositoryPostgre.FetchQuery(res2), commandType: CommandType.Text).ToList();
                        result.ForEach(o =>
                        {
                            o.ScheduleEntry = scheduling.Find(s => s.ConfigurationId == o.Id);
                        });
                    }
                }
            }, "Getting configuration with own childs");

            return result;
        }

        /// <summary>
        /// With the flag off, the filter argument is false; with it on, the argument is null rather
        /// than true. The same function name is used as for GetById.
        /// </summary>
        public IEnumerable<ConfigurationEntry> GetConfigurationsByProjectId(Guid projectId, bool includeDomainEnvScanConfigs = false)
        {
            return ExecuteListFunctionInternal<ConfigurationEntry>(_getByIdSp, new
            {
                id = (Guid?)null,
                projectId = projectId,
                customerId = (Guid?)null,
                isDomainEnvScan = includeDomainEnvScanConfigs ? (bool?)null : false,
            });
        }

        /// <summary>
        /// Always sends a null isDomainEnvScan, unlike the by-project query, which sends false
        /// unless asked otherwise.
        /// </summary>
        public IEnumerable<ConfigurationEntry> GetConfigurationsByCustomer(Guid customerId)
        {
            return ExecuteListFunctionInternal<ConfigurationEntry>(_getByIdSp, new
            {
                id = (Guid?)null,
                projectId = (Guid?)null,
                customerId = customerId,
                isDomainEnvScan = (bool?)null,
            });
        }

        public string GetProjectLicenseKey(Guid configurationId)
        {
            return ExecuteScalarFunctionInternal<string>(GET_LICENSE_KEY_SP, new { Id = configurationId });
        }

        /// <summary>
        /// Replaces only the configuration payload and the update stamp, and returns the entry that
        /// the function returns.
        /// </summary>
        public ConfigurationEntry UpdateConfigurationData(Guid configurationId, string configuration, Guid userId)
        {
            var parameters = new
            {
                p_Id = configurationId,
                p_UpdateDate = DateTime.UtcNow,
                p_UpdatedBy = userId,
                p_Configuration = configuration
            };

            return ExecuteSingleFunctionInternal<ConfigurationEntry>(UPDATE_PROJECT_CONFIGURATION_SP, parameters);
        }

        public void UpdateConnectionsIds(Guid id, int sourceConnectionId, int destinationConnectionId)
        {
            var parameters = new
            {
                p_Id = id,
                p_SourceConnectionId = sourceConnectionId,
                p_DestinationConnectionId = destinationConnectionId
            };

            ExecuteFunction(UPDATE_CONFIGURATION_CONNECTIONS_IDS_SP, parameters);
        }

        /// <summary>
        /// The argument name is lower-case p_customerId, unlike most calls here; it must match the
        /// function's own argument name.
        /// </summary>
        public int GetConfigurationsCountByCustomer(Guid customerId)
        {
            return ExecuteScalarFunctionInternal<int>(GET_CONFIGURATIONS_COUNT, new { p_customerId = customerId });
        }

        public IEnumerable<ChangedConfigurationEntry> GetConfigurationChangedFrom(DateTime changedSinceDate)
        {
            return GetList<ChangedConfigurationEntry>(GET_CHANGED_SINCE_DATE_SP, new
            {
                p_changedSinceDate = changedSinceDate,
            });
        }

        /// <summary>
        /// A pageNumber of zero or less is raised to 1 (0 or -3 both become 1); pageSize is passed
        /// through unchecked.
        /// </summary>
        public IPagedEntry<ConfigurationEntry> GetPaged(int pageNumber, int pageSize)
        {
            if (pageNumber <= 0)
            {
                pageNumber = 1;
            }

            // Filled inside the lambda. Items and TotalCount are overwritten, not added to, on
            // each run.
            var result = new ConfigurationPagedEntry();

            _retryExecuter.Execute(() =>
            {
                using (var connection = _connectionFactory.CreateConnection())
                {
                    OpenConnection(connection, GET_PAGED_CONFIGURATIONS_SP);

                    // Opened so that the item cursor and the count cursor can both be fetched
                    // after the call.
                    using (var transaction = connection.BeginTransaction())
                    {
                        var parameter = new DynamicParameters();
                        parameter.Add("p_PageNumber", pageNumber);
                        parameter.Add("p_PageSize", pageSize);
                        parameter.Add("ref1", dbType: null, direction: ParameterDirection.Output);
                        parameter.Add("ref2", dbType: null, direction: ParameterDirection.Output);

                        connection.Execute("\"GetPagedConfigurations\"", parameter, commandType: CommandType.StoredProcedure);

                        var res1 = parameter.Get<string>("ref1");
                        var res2 = parameter.Get<string>("ref2");

                        // ref1 holds the page of entries and ref2 the total count, matching the
                        // order in which the function fills its cursors.
                        result.Items = connection.Query<ConfigurationEntry>(BaseQueryRepositoryPostgre.FetchQuery(res1), commandType: CommandType.Text).ToList();
                        // SingleOrDefault gives 0 when the count cursor returns no row and throws
                        // if it returns several.
                        result.TotalCount = connection.Query<int>(BaseQueryRepositoryPostgre.FetchQuery(res2), commandType: CommandType.Text).SingleOrDefault();
                    }
                }
            }, "Get paged configurations");

            return result;
        }

        public string GetParentConfigurationName(Guid configurationId)
        {
            return ExecuteScalarFunctionInternal<string>(GET_PARENT_CONFIGURATION_NAME_SP, new { p_configurationId = configurationId });
        }

        public ProjectConnectionBatchWizardEntry GetProjectConnectionBatchWizardEntry(Guid configurationId)
        {
            return ExecuteSingleFunctionInternal<ProjectConnectionBatchWizardEntry>(GET_PROJECT_CONNECTION_BATCH_FOR_WIZARD_SP, new
            {
                p_configurationId = configurationId,
            });
        }

        /// <summary>
        /// Status is sent as free text with no check on its value.
        /// </summary>
        public void UpdateStatus(Guid id, string status)
        {
            var parameters = new
            {
                p_Id = id,
                p_Status = status
            };

            ExecuteFunction(UPDATE_STATUS_CONFIGURATION_SP, parameters);
        }

        /// <summary>
        /// The preferences travel as one int; the caller is responsible for packing them into that
        /// form and unpacking them again.
        /// </summary>
        public void UpdateBatchColumnPreferences(Guid id, int batchColumnPreferencesIntRepresenation)
        {
            var parameters = new
            {
                p_Id = id,
                p_BatchColumnPreferences = batchColumnPreferencesIntRepresenation
            };

            ExecuteFunction(UPDATE_BATCH_COLUMNS_PREFERENCES_CONFIGURATION_SP, parameters);
        }

        public int GetBatchColumnPreferences(Guid configurationId)
        {
            return ExecuteScalarFunctionInternal<int>(GET_BATCH_COLUMNS_PREFERENCES_CONFIGURATION_SP, new { p_configurationId = configurationId });
        }

        /// <summary>
        /// Tags are read for one project and one source connection only.
        /// </summary>
        public IEnumerable<string> GetAllExistingProjectConfigurationTags(Guid projectId, int sourceConnectionId)
        {
            return GetList<string>(GET_ALL_EXISTING_PPROJECT_CONFIGURATION_TAGS, new
            {
                p_ProjectId = projectId,
                p_SourceConnectionId = sourceConnectionId
            });
        }

        /// <summary>
        /// Returns the tags as the single string the function returns, the same form that
        /// UpdateConfigurationTags writes.
        /// </summary>
        public string GetConfigurationTags(Guid id)
        {
            return ExecuteScalarFunctionInternal<string>(GET_CONFIGURATION_TAGS, new { Id = id });
        }

        public void UpdateConfigurationTags(Guid id, string tags)
        {
            var parameters = new
            {
                p_Id = id,
                p_Tags = tags
            };

            ExecuteFunction(UPDATE_CONFIGURATION_TAGS, parameters);
        }

        public ConfigShortInfoEntry GetShortInfo(Guid configurationId)
        {
            return ExecuteSingleFunctionInternal<ConfigShortInfoEntry>(
                GET_SHORT_CONFIGURATION_INFO_SP,
                new
                {
                    p_configurationId = configurationId,
                });
        }

        /// <summary>
        /// Copies an existing batch configuration under a new name and a freshly generated id, and
        /// returns the Guid that the function returns. copyImportItems is passed through to the
        /// function as p_CopyImportItems.
        /// </summary>
        public Guid CopyBatchConfiguration(Guid configurationId, string name, bool copyImportItems, string tags, Guid userId)
        {
            ThrowIf.Argument.IsNull(configurationId, nameof(configurationId));
            ThrowIf.Argument.IsNull(userId, nameof(userId));
            ThrowIf.Argument.IsNull(name, nameof(name));

            // Shared by the created and updated stamps so that both are identical.
            var now = DateTime.UtcNow;

            var parameters = new
            {
                p_Id = Guid.NewGuid(),
                p_ConfigurationId = configurationId,
                p_Name = name,
                p_CopyImportItems = copyImportItems,
                p_CreatedDate = now,
                p_CreatedBy = userId,
                p_UpdateDate = now,
                p_UpdatedBy = userId,
                p_Tags = tags,
            };

            return ExecuteScalarFunctionInternal<Guid>(COPY_BATCH_CONFIGURATION_SP, parameters);
        }

        /// <summary>
        /// Sends the same arguments as the transactional Insert, but with p_IsDomainEnvScan set to
        /// true. It returns the Guid that the function returns.
        /// </summary>
        public Guid GetOrCreateDomainScanConfig(ConfigurationEntry entity, Guid userId)
        {
            return ExecuteScalarFunctionInternal<Guid>(GET_OR_CREATE_DOMAIN_SCAN_CONFIG_SP, new
            {
                p_Id = entity.Id,
                p_ProjectId = entity.ProjectId,
                p_Name = entity.Name,
                p_Description = entity.Description,
                p_CreatedDate = DateTime.UtcNow,
                p_CreatedBy = userId,
                p_Configuration = entity.Configuration,
                p_UpdateDate = DateTime.UtcNow,
                p_UpdatedBy = userId,
                p_ParentId = entity.ParentId,
                p_SourceConnectionId = entity.SourceConnectionId,
                p_DestinationConnectionId = entity.DestinationConnectionId,
                p_MigrationPhase = entity.MigrationPhase.HasValue ? (short?)entity.MigrationPhase.Value : null,
                p_MigrationItemsBatchType = entity.MigrationItemsBatchType.HasValue ? (short?)entity.MigrationItemsBatchType.Value : null,
                p_Status = entity.Status,
                p_Tags = entity.Tags,
                p_IsDomainEnvScan = true,
                p_UpgradeState = entity.UpgradeState
            });
        }

        /// <summary>
        /// Declared as Guid? so the function may return no id.
        /// </summary>
        public Guid? GetDomainScanConfigurationId(Guid projectId, int sourceConnectionId)
        {
            return ExecuteScalarFunctionInternal<Guid?>(GET_DOMAIN_SCAN_CONFIG_ID_SP, new
            {
                p_ProjectId = projectId,
                p_SourceConnectionId = sourceConnectionId
            });
        }

        /// <summary>
        /// The enum is sent as its underlying value cast to short.
        /// </summary>
        public IEnumerable<ConnectionConfigInfoEntry> GetConfigsByConnectionId(int connectionId, PlatformConnectionType connectionType)
        {
            return GetList<ConnectionConfigInfoEntry>(GET_CONFIGS_BY_CONNECTION_ID_SP, new
            {
                p_ConnectionId = connectionId,
                p_ConnectionType = (short)connectionType
            });
        }

        public void MarkConfigurationAsUpgraded(Guid configurationId)
        {
            ExecuteFunction(MARK_CONFIG_AS_UPGRADED, new { p_configurationId = configurationId });
        }

        #region Override

        /// <summary>
        /// Passes all four filters as null to the shared function.
        /// </summary>
        public override IEnumerable<ConfigurationEntry> GetAll()
        {
            return GetList<ConfigurationEntry>(_getAllSp, new
            {
                id = (Guid?)null,
                projectId = (Guid?)null,
                customerId = (Guid?)null,
                isDomainEnvScan = (bool?)null,
            });
        }

        /// <summary>
        /// Filters only by id; the other three arguments are null, as in GetAll.
        /// </summary>
        public override ConfigurationEntry GetById(Guid id)
        {
            return ExecuteSingleFunctionInternal<ConfigurationEntry>(_getByIdSp, new
            {
                id = id,
                projectId = (Guid?)null,
                customerId = (Guid?)null,
                isDomainEnvScan = (bool?)null,
            });
        }

        /// <summary>
        /// Sits in the Override region but overrides nothing; it reads one boolean row from the
        /// function.
        /// </summary>
        public bool CheckIfConfigurationNameExistsForProject(Guid projectId, string configurationName)
        {
            return ExecuteSingleFunctionInternal<bool>(CHECK_IF_CONFIGURATION_NAME_EXISTS_FOR_PROJECT, new
            {
                p_ProjectId = projectId,
                p_ConfigurationName = configurationName
            });
        }

        #endregion
    }
}
