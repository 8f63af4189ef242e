/*
 * Persists and reads configuration records, and the batch configurations that hang under a parent,
 * by calling SQL Server stored procedures through Dapper. Single-result calls go through the
 * inherited Execute, ExecuteScalar and GetList helpers. Reads that return several result sets open
 * their own connection inside _retryExecuter.Execute and join the sets in memory. Two private
 * builders turn a ConfigurationEntry into insert or update parameters. Both the plain Insert and
 * Update overloads and the overloads that take a caller's connection and transaction share these
 * builders. Timestamps come from DateTime.UtcNow at the moment the parameters are built.
 */
using MelveVia.Grpc.Common.Models.Enums;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Models.Paged;
using PoweredBy.DataAccess.Repositories.Interfaces;
using mireza.Common;
using Dapper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using mireza.Migration.Core;
using mireza.Migration.Core.Enums;
using PoweredBy.Common.Models;

namespace PoweredBy.DataAccess.Repositories
{
    public partial class ConfigurationRepository : Repository<ConfigurationEntry, Guid>, IConfigurationRepository
    {
        /// <summary>
        /// Names of the stored procedures the methods below call with CommandType.StoredProcedure;
        /// the string value, not the constant name, is what must match the database.
        /// </summary>
        private const string GET_LICENSE_KEY_SP = "GetConfigurationLicenseKey";
        private const string UPDATE_PROJECT_CONFIGURATION_SP = "UpdateConfigurationData";
        private const string RENAME_PROJECT_CONFIGURATION_SP = "RenameConfiguration";
        private const string UPDATE_CONFIGURATION_CONNECTIONS_IDS_SP = "UpdateConfigurationConnectionsIds";
        private const string GET_CONFIGURATIONS_COUNT = "GetConfigurationsCount";
        private const string GET_PARENT_CONFIGURATION_WITH_CHILDS_SP = "GetParentConfigurationWithChilds";
        private const string GET_HIERARCHY_CONFIGURATIONS_SP = "GetHierarchyConfigurations";
        private const string CREATE_BATCH_CONFIGURATION_SP = "CreateBatchConfiguration";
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
        private const string MARK_CONFIG_AS_UPGRADED = "MarkConfigurationAsUpgraded";

        /// <summary>
        /// Five procedure names go to the base class; _insertSp, _updateSp and _getByIdSp used
        /// below are not set in this class, so changing this list changes what Insert, Update and
        /// the listing methods call.
        /// </summary>
        public ConfigurationRepository(IConnectionFactory connectionFactory, mireza.Common.IRetryExecuter retryExecuter)
            : base(connectionFactory, retryExecuter, "GetConfigurations", "GetConfigurations", "InsertConfiguration", "DeleteConfigurationWithAllRelatedData", "UpdateConfiguration") { }

        public void Insert(ConfigurationEntry entity, Guid userId)
        {
            // The procedure returns the stored id as a scalar, and it is written back to the
            // entity so the caller can use it after the call.
            entity.Id = ExecuteScalar<Guid>(_insertSp, GetNewConfigurationParams(entity, userId));
        }

        public void Insert(ConfigurationEntry entity, Guid userId, IDbConnection connection, IDbTransaction transaction)
        {
            // Runs on the caller's connection and transaction, so committing or rolling back is up
            // to the caller; unlike the overload above, the result is discarded and entity.Id is
            // left as it was.
            connection.Execute(_insertSp, GetNewConfigurationParams(entity, userId), commandType: CommandType.StoredProcedure, transaction: transaction);
        }

        /// <summary>
        /// updateChangedOn defaults to true here, so ChangedOn is stamped with the current UTC time
        /// unless the caller passes false to keep entity.ChangedOn.
        /// </summary>
        public void Update(ConfigurationEntry entity, Guid userId, bool updateChangedOn = true)
        {
            Execute(_updateSp, GetUpdateConfigurationParams(entity, userId, updateChangedOn));
        }

        public void Update(ConfigurationEntry entity, Guid userId, IDbConnection connection, IDbTransaction transaction)
        {
            // No updateChangedOn is passed, so the builder's default of false applies and
            // ChangedOn keeps entity.ChangedOn, unlike the overload above.
            connection.Execute(_updateSp, GetUpdateConfigurationParams(entity, userId), commandType: CommandType.StoredProcedure, transaction: transaction);
        }

        public void DeleteParentConfigurationWithAllRelatedData(Guid id, int deleteConfigurationType)
        {
            // deleteConfigurationType is passed through as an int; the procedure decides what each
            // value means.
            Execute(DELETE_PARENT_CONFIGURATION_WITH_ALL_RELATED_DATA_SP, new { Id = id, DeleteConfigurationType = deleteConfigurationType });
        }

        public bool Exists(Guid configurationId)
        {
            // The CASE turns the row count into 1 or 0, which is read back as bool; an unknown id
            // gives false rather than an error.
            string query = @"SELECT CASE WHEN COUNT(*)>0 THEN 1 ELSE 0 END FROM [dbo].[Configurations] WHERE Id=@Id";
            return this.ExecuteScalarQueryInternal<bool>(query, null, new { id = configurationId });
        }

        public Guid CreateBatchConfiguration(Guid configurationId, List<int> ids, string name, string tags, int batchConfigurationType, Guid userId)
        {
            var now = DateTime.UtcNow;

            // The ids become a table-valued parameter of type [dbo].[Array], one row per id, so
            // all items go in one call; a null list throws from Select before any database work.
            var idsTable = DbHelpers.AsTableValuedParameter(ids.Select(b => new { id = b }), "[dbo].[Array]");
            // The batch id is made here rather than by the database, but the method returns
            // whatever scalar the procedure returns.
            var newBatchId = Guid.NewGuid();

            // CreatedOn and ChangedOn share one timestamp, so a new batch starts with equal
            // created and changed times.
            var parameters = new
            {
                Id = newBatchId,
                ParentId = configurationId,
                ItemIds = idsTable,
                Name = name,
                Tags = tags,
                BatchConfigurationType = batchConfigurationType,
                CreatedBy = userId,
                CreatedOn = now,
                ChangedBy = userId,
                ChangedOn = now
            };

            return ExecuteScalar<Guid>(CREATE_BATCH_CONFIGURATION_SP, parameters);
        }

        public Guid CopyMigrationItemsToNewBatchConfiguration(Guid configurationId, List<int> ids, string name, int batchConfigurationType, Guid userId, string tags)
        {
            // These checks run before the table-valued parameter is built, so a null ids or name
            // fails with the argument's name instead of deeper in the call.
            ThrowIf.Argument.IsNull(configurationId, nameof(configurationId));
            ThrowIf.Argument.IsNull(userId, nameof(userId));
            ThrowIf.Argument.IsNull(ids, nameof(ids));
            ThrowIf.Argument.IsNull(name, nameof(name));

            var now = DateTime.UtcNow;

            var idsTable = DbHelpers.AsTableValuedParameter(ids.Select(b => new { id = b }), "[dbo].[Array]");
            var newBatchId = Guid.NewGuid();

            var parameters = new
            {
                Id = newBatchId,
                ParentId = configurationId,
                ItemIds = idsTable,
                Name = name,
                BatchConfigurationType = batchConfigurationType,
                CreatedBy = userId,
                CreatedOn = now,
                ChangedBy = userId,
                ChangedOn = now,
                Tags = tags
            };

            // The parameter shape matches CreateBatchConfiguration; only the procedure differs,
            // and it decides what happens to the listed items.
            return ExecuteScalar<Guid>(COPY_MIGRATION_ITEMS_TO_NEW_BATCH_SP, parameters);
        }

        public List<HierarchyConfigurationEntry> GetHierarchyConfigurations(Guid projectId)
        {
            // Reassigned on each attempt inside the retry lambda, so a retried call replaces any
            // partial result rather than adding to it.
            List<HierarchyConfigurationEntry> configs = new List<HierarchyConfigurationEntry>();

            _retryExecuter.Execute(() =>
              {
                  using (IDbConnection conn = _connectionFactory.CreateConnection())
                  {
                      OpenConnection(conn, GET_HIERARCHY_CONFIGURATIONS_SP);
                      // The procedure must return three result sets in this order: parents,
                      // children, then scheduling rows; reading them in another order maps the
                      // wrong columns.
                      using (SqlMapper.GridReader multi = conn.QueryMultiple(GET_HIERARCHY_CONFIGURATIONS_SP, new { ProjectId = projectId }, commandType: CommandType.StoredProcedure))
                      {
                          configs = multi.Read<HierarchyConfigurationEntry>().ToList();
                          var childs = multi.Read<ChildConfigurationEntry>().ToList();
                          var scheduling = multi.Read<MigrationSchedulingEntry>().ToList();

                          // Example: parent P with children C1 and C2 and one scheduling row for
                          // C2 gives C1.Scheduled false, C2.Scheduled true, P.ConfigurationType
                          // ApplicationBundles, and P.ScheduleEntry null because no row names P.
                          configs.ForEach(config =>
                          {
                              config.ChildConfigurations = childs.FindAll(c => c.ParentId == config.Id);
                              // A child counts as scheduled when at least one scheduling row names
                              // its id.
                              config.ChildConfigurations.ForEach(c => c.Scheduled = scheduling.Exists(s => s.ConfigurationId == c.Id));
                              // A parent with one or more children is set to ApplicationBundles
                              // whatever type the database returned; a parent with none keeps its
                              // stored type.
                              if (config.ChildConfigurations.Count > 0)
                              {
                                  config.ConfigurationType = ConfigurationType.ApplicationBundles;
                              }
                              // Find gives the first matching scheduling row, or null when the
                              // parent has none.
                              config.ScheduleEntry = scheduling.Find(s => s.ConfigurationId == config.Id);
                          });
                      }
                  }
              }, "Getting hierarchy configurations");

            return configs;
        }

        public List<ExtendedConfigurationEntry> GetParentConfigurationWithChilds(Guid configurationId)
        {
            List<ExtendedConfigurationEntry> config = new List<ExtendedConfigurationEntry>();

            _retryExecuter.Execute(() =>
            {
                using (IDbConnection conn = _connectionFactory.CreateConnection())
                {
                    OpenConnection(conn, GET_PARENT_CONFIGURATION_WITH_CHILDS_SP);
                    // Two result sets: the configurations, then their scheduling rows; only
                    // ScheduleEntry is filled here, and children are not grouped under parents as
                    // in GetHierarchyConfigurations.
                    using (SqlMapper.GridReader multi = conn.QueryMultiple(GET_PARENT_CONFIGURATION_WITH_CHILDS_SP, new { Id = configurationId }, commandType: CommandType.StoredProcedure))
                    {
                        config = multi.Read<ExtendedConfigurationEntry>().ToList();
                        var scheduling = multi.Read<MigrationSchedulingEntry>().ToList();

                        config.ForEach(c =>
                        {
                            c.ScheduleEntry = scheduling.Find(s => s.ConfigurationId == c.Id);
                        });
                    }
                }
           }, "Getting configuration with own childs");

            return config;
        }

        public IEnumerable<ConfigurationEntry> GetConfigurationsByProjectId(Guid projectId, bool includeDomainEnvScanConfigs = false)
        {
            // This method and GetConfigurationsByCustomer call the same procedure and differ only
            // in the filter parameter they send.
            return GetList(_getByIdSp, new { ProjectId = projectId, IncludeDomainEnvScanConfigs = includeDomainEnvScanConfigs });
        }

        public IEnumerable<ConfigurationEntry> GetConfigurationsByCustomer(Guid customerId)
        {
            return GetList(_getByIdSp, new { CustomerId = customerId });
        }

        public string GetProjectLicenseKey(Guid configurationId)
        {
            return ExecuteScalar<string>(GET_LICENSE_KEY_SP, new { id = configurationId });
        }

        public ConfigurationEntry UpdateConfigurationData(Guid configurationId, string configuration, Guid userId)
        {
            var now = DateTime.UtcNow;
            var parameters = new
            {
                Id = configurationId,
                Configuration = configuration,
                ChangedBy = userId,
                ChangedOn = now
            };
            // Returns the row the procedure gives back after the update, so the caller sees the
            // stored state rather than its own input.
            return ExecuteQuerySingle(UPDATE_PROJECT_CONFIGURATION_SP, parameters);
        }

        public void Rename(Guid id, string newName)
        {
            Execute(RENAME_PROJECT_CONFIGURATION_SP, new { Id = id, NewName = newName });
        }

        public void UpdateConnectionsIds(Guid id, int sourceConnectionId, int destinationConnectionId)
        {
            this.Execute(UPDATE_CONFIGURATION_CONNECTIONS_IDS_SP, new { Id = id, SourceConnectionId = sourceConnectionId, DestinationConnectionId = destinationConnectionId });
        }

        public int GetConfigurationsCountByCustomer(Guid customerId)
        {
            return ExecuteScalar<int>(GET_CONFIGURATIONS_COUNT, new { CustomerId = customerId });
        }

        public IEnumerable<ChangedConfigurationEntry> GetConfigurationChangedFrom(DateTime changedSinceDate)
        {
            // The anonymous member's name, changedSinceDate, becomes the parameter name the
            // procedure receives.
            return GetList<ChangedConfigurationEntry>(GET_CHANGED_SINCE_DATE_SP, new { changedSinceDate });
        }
        
        public IPagedEntry<ConfigurationEntry> GetPaged(int pageNumber, int pageSize)
        {
            // Page numbers below 1 are raised to 1, so 0 or -3 both return the first page;
            // pageSize is passed through unchecked.
            if (pageNumber <= 0)
                pageNumber = 1;

            // Created outside the retry, so the Items and TotalCount of the last successful
            // attempt are what is returned.
            var configurations = new ConfigurationPagedEntry();

            _retryExecuter.Execute(() =>
            {
                using (IDbConnection conn = _connectionFactory.CreateConnection())
                {
                    OpenConnection(conn, GET_PAGED_CONFIGURATIONS_SP);
                    using (SqlMapper.GridReader multi = conn.QueryMultiple(GET_PAGED_CONFIGURATIONS_SP, new { PageNumber = pageNumber, PageSize = pageSize }, commandType: CommandType.StoredProcedure))
                    {
                        configurations.Items = multi.Read<ConfigurationEntry>().ToList();
                        // The second result set must hold exactly one row; Single throws if it
                        // holds none or several.
                        configurations.TotalCount = multi.Read<int>().Single();
                    }
                }
            }, "Get paged configurations");

            return configurations;
        }

        /// <summary>
        /// UserId is the caller's userId, while ChangedBy is copied from the entity; DateTime and
        /// ChangedOn get the same UTC time.
        /// </summary>
        private object GetNewConfigurationParams(ConfigurationEntry entity, Guid userId, bool domainScanEnvironment = false)
        {
            var now = DateTime.UtcNow;

            // A null Status becomes "Not started" and a null MigrationItemsBatchType becomes
            // Directly; DomainScanEnvironment is true only when called from
            // GetOrCreateDomainScanConfig.
            var parameters = new
            {
                UserId = userId,
                DateTime = now,
                ChangedBy = entity.ChangedBy,
                ChangedOn = now,
                Configuration = entity.Configuration,
                Description = entity.Description,
                Id = entity.Id,
                Name = entity.Name,
                ParentId = entity.ParentId,
                ProjectId = entity.ProjectId,
                SourceConnectionId = (int?)entity.SourceConnectionId,
                DestinationConnectionId = (int?)entity.DestinationConnectionId,
                MigrationPhase = entity.MigrationPhase,
                MigrationItemsBatchType = entity.MigrationItemsBatchType ?? MigrationItemsBatchType.Directly,
                Status = entity.Status ?? "Not started",
                Tags = entity.Tags,
                DomainScanEnvironment = domainScanEnvironment,
                UpgradeState = entity.UpgradeState                
            };

            return parameters;
        }

        /// <summary>
        /// Unlike the insert builder, ChangedBy is the caller's userId, Status is sent without a
        /// default, and connection ids, batch type and upgrade state are not sent; with
        /// updateChangedOn false the entity's own ChangedOn is sent back unchanged.
        /// </summary>
        private object GetUpdateConfigurationParams(ConfigurationEntry entity, Guid userId, bool updateChangedOn = false)
        {
            var now = DateTime.UtcNow;
            var parameters = new
            {
                ChangedBy = userId,
                ChangedOn = updateChangedOn ? now : entity.ChangedOn,
                MigrationPhase = entity.MigrationPhase,
                Configuration = entity.Configuration,
                Description = entity.Description,
                Id = entity.Id,
                Name = entity.Name,
                ParentId = entity.ParentId,
                ProjectId = entity.ProjectId,
                Status = entity.Status,
                Tags = entity.Tags
            };

            return parameters;
        }

        public string GetParentConfigurationName(Guid configurationId)
        {
            return ExecuteScalar<string>(GET_PARENT_CONFIGURATION_NAME_SP, new { Id = configurationId} );
        }

        public ProjectConnectionBatchWizardEntry GetProjectConnectionBatchWizardEntry(Guid configurationId)
        {
            return ExecuteQuerySingleInternal<ProjectConnectionBatchWizardEntry>(GET_PROJECT_CONNECTION_BATCH_FOR_WIZARD_SP, new { Id = configurationId });
        }

        public void UpdateStatus(Guid id, string status)
        {
            Execute(UPDATE_STATUS_CONFIGURATION_SP, new { Id = id, Status = status });
        }

        public void UpdateBatchColumnPreferences(Guid id, int batchColumnPreferencesIntRepresenation)
        {
            // Column preferences travel as one int both ways; GetBatchColumnPreferences reads back
            // the same value.
            this.Execute(UPDATE_BATCH_COLUMNS_PREFERENCES_CONFIGURATION_SP, new { Id = id, Preferences = batchColumnPreferencesIntRepresenation });
        }

        public int GetBatchColumnPreferences(Guid configurationId)
        {
            return this.ExecuteScalar<int>(GET_BATCH_COLUMNS_PREFERENCES_CONFIGURATION_SP, new { Id = configurationId });
        }

        public IEnumerable<string> GetAllExistingProjectConfigurationTags(Guid projectId, int sourceConnectionId)
        {
            // Each returned row maps to one tag string; the procedure filters by both project and
            // source connection.
            return GetList<string>(GET_ALL_EXISTING_PPROJECT_CONFIGURATION_TAGS, new { ProjectId = projectId, SourceConnectionId = sourceConnectionId });
        }

        public string GetConfigurationTags(Guid id)
        {
            return ExecuteQuerySingleInternal<string>(GET_CONFIGURATION_TAGS, new { id });
        }

        public void UpdateConfigurationTags(Guid id, string tags)
        {
            Execute(UPDATE_CONFIGURATION_TAGS, new { Id = id, Tags = tags });
        }

        public ConfigShortInfoEntry GetShortInfo(Guid configurationId)
        {
            return ExecuteQuerySingleInternal<ConfigShortInfoEntry>(GET_SHORT_CONFIGURATION_INFO_SP, new { Id = configurationId });
        }

        public Guid CopyBatchConfiguration(Guid configurationId, string name, bool copyImportItems, string tags, Guid userId)
        {
            // No item ids are sent here; copyImportItems goes to the procedure as a flag, and the
            // new batch id is made client-side as in the other batch methods.
            ThrowIf.Argument.IsNull(configurationId, nameof(configurationId));
            ThrowIf.Argument.IsNull(userId, nameof(userId));
            ThrowIf.Argument.IsNull(name, nameof(name));
            var now = DateTime.UtcNow;

            var newBatchId = Guid.NewGuid();

            var parameters = new
            {
                Id = newBatchId,
                ParentId = configurationId,
                Name = name,
                CopyImportItems = copyImportItems,
                CreatedBy = userId,
                CreatedOn = now,
                ChangedBy = userId,
                ChangedOn = now,
                Tags = tags
            };

            return ExecuteScalar<Guid>(COPY_BATCH_CONFIGURATION_SP, parameters);
        }

        public Guid GetOrCreateDomainScanConfig(ConfigurationEntry entity, Guid userId)
        {
            // Reuses the insert builder with DomainScanEnvironment true; there is no write-back to
            // entity.Id here, so the caller must use the returned id.
            return ExecuteScalar<Guid>(GET_OR_CREATE_DOMAIN_SCAN_CONFIG_SP, GetNewConfigurationParams(entity, userId, true));
        }

        public Guid? GetDomainScanConfigurationId(Guid projectId, int sourceConnectionId)
        {
            // Reading as Guid? lets the result be null instead of an empty Guid.
            return ExecuteScalar<Guid?>(GET_DOMAIN_SCAN_CONFIG_ID_SP, new { ProjectId = projectId, SourceConnectionId = sourceConnectionId });
        }

        public IEnumerable<ConnectionConfigInfoEntry> GetConfigsByConnectionId(int connectionId, PlatformConnectionType connectionType)
        {
            return GetList<ConnectionConfigInfoEntry>(GET_CONFIGS_BY_CONNECTION_ID_SP, new { ConnectionId = connectionId, ConnectionType = connectionType });
        }

        public void MarkConfigurationAsUpgraded(Guid configurationId)
        {
            // Only the configuration id is sent; the procedure decides what it changes on the
            // stored record.
            Execute(MARK_CONFIG_AS_UPGRADED, new { ConfigurationId = configurationId });
        }
    }
}
